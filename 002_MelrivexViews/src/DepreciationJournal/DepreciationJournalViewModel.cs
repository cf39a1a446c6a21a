/*
 * Backs the depreciation journal window for one data set. It builds one journal line per asset
 * group and row type, loads the source's accounts and all classifications for pick lists, and
 * exposes the save, preview, cancel and clear-accounts commands. Lines are grouped by asset group
 * through a CollectionViewSource. Each line's PropertyChanged is watched, so entering a display
 * account number fills in the account name and classification. Subscriptions follow later
 * additions and removals and are dropped when the window closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using Serilog;
using static System.DateTime;

namespace Melrivex.Views.DepreciationJournal {
    public class DepreciationJournalViewModel : ViewModelBase {

        private readonly Dispatcher _currentDispatcher;
        /// <summary>
        /// The commands use Window as the owner of their error dialogs. It may be null, and the
        /// commands then skip those dialogs.
        /// </summary>
        public readonly MahApps.Metro.Controls.MetroWindow Window;
        public int DataSetId;

        public ObservableCollection<DepreciationJournalRow> JournalLines { get; set; }
        public IEnumerable<Accounts> allAccounts { get; set; }
        public ObservableCollection<Accounts> accounts {
            get {
                return _accounts;
            }
            set {
                _accounts = value;
                OnPropertyChanged("accounts");
            }
        }
        private ObservableCollection<Accounts> _accounts;

        public ObservableCollection<Classification> Classifications { get; set; }
        public CollectionViewSource journalLinesCVS { get; set; }
        public CollectionViewSource accountsCVS { get; set; }

        public String accountsFilter { get; set; }
        /// <summary>
        /// Case-insensitive substring match on either the display account number or the account
        /// name, with a null number treated as empty. For example, searching "rent" matches an
        /// account named "Office Rent".
        /// </summary>
        public System.Windows.Controls.AutoCompleteFilterPredicate<object> AccountFilter {
            get {
                return delegate (string searchText, object obj) {
                    Accounts account = (Accounts)obj;
                    string search = searchText.ToUpper();
                    string accountNo = account.DisplayAccountNo == null ? "" : account.DisplayAccountNo.ToUpper();
                    return (accountNo.Contains(search) || (account.AccountName != null && account.AccountName.ToUpper().Contains(search)));
                };
            }
        }
        public String accountNameFilter { get; set; }
        /// <summary>
        /// Like AccountFilter, but it matches the account name only.
        /// </summary>
        public System.Windows.Controls.AutoCompleteFilterPredicate<object> AccountNameFilter {
            get {
                return delegate (string searchText, object obj) {
                    string search = searchText.ToUpper();
                    return ((obj as Accounts).AccountName != null && (obj as Accounts).AccountName.ToUpper().Contains(search));
                };
            }
        }

        public ICommand SaveCommand { get; set; }
        public ICommand PreviewCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        public ICommand ClearAccountsCommand { get; set; }

        public DepreciationJournalViewModel(DataSet dataset, MahApps.Metro.Controls.MetroWindow window = null) {
            _currentDispatcher = Dispatcher.CurrentDispatcher;
            Window = window;

            DataSetId = dataset.Id;
            var existingLines = new DepreciationJournalRowRepository().FindForDataSet(dataset.Id);
            SetupJournalLines(existingLines, dataset);

            // Accounts are limited to the data set's source and sorted by AccountNo. The accounts
            // collection copies them into the observable list that the DisplayAccountNo lookup
            // searches.
            allAccounts = new AccountsRepository().Find(new { SourceId = dataset.SourceId }, false).OrderBy(s => s.AccountNo);
            accounts = new ObservableCollection<Accounts>(allAccounts);

            var classificationRepository = new ClassificationRepository();
            Classifications = new ObservableCollection<Classification>(classificationRepository.ReadAll(false));

            SaveCommand = new SaveCommand(this);
            PreviewCommand = new PreviewCommand(this);
            CancelCommand = new CancelCommand(this);
            ClearAccountsCommand = new ClearAccountsCommand(this);
        }

        
        /// <summary>
        /// With G asset groups for the data set's entity and T DepreciationRowType values, G×T
        /// lines are appended; 2 groups and 3 types give 6 lines. An existing row is reused when
        /// its group Id and type match, and the first match wins. Rows for groups the entity no
        /// longer has are left out. JournalLines is created only while it is still null.
        /// </summary>
        public void SetupJournalLines(IEnumerable<DepreciationJournalRow> lines, DataSet dataset) {
            // Create a journal line for each asset group and row type, reusing existing ones.

            if (JournalLines == null) {
                JournalLines = new ObservableCollection<DepreciationJournalRow>();
            }

            var groupRepository = new AssetGroupRepository();
            var entity = dataset.Entity;
            var groups = groupRepository.Find(new { EntityId = entity.Id }, false);
            var types = Enum.GetValues(typeof(DepreciationRowType)).Cast<DepreciationRowType>();
            foreach (var group in groups) {
                foreach (var type in types) {
                    var line = lines.FirstOrDefault(l => (l.AssetGroupId == group.Id && l.Type == type))
                        ?? new DepreciationJournalRow(dataset.Id, group.Id, type);
                    // Every line of a group gets the same AssetGroup instance, which is the key
                    // the view groups by below, so reused rows land in the right group.
                    line.AssetGroup = group;
                    JournalLines.Add(line);
                }
            }

            // Create and populate a CollectionViewSource for the data.  Groups by asset group.
            journalLinesCVS = new CollectionViewSource();
            journalLinesCVS.Source = JournalLines;
            journalLinesCVS.View.GroupDescriptions.Add(new PropertyGroupDescription("AssetGroup"));

            // Lines already present are subscribed here; JournalLinesChanged covers lines added or
            // removed later.
            JournalLines.CollectionChanged += JournalLinesChanged;
            foreach (var item in JournalLines) {
                item.PropertyChanged += JournalLinePropertyChanged;
            }
        }

        /// <summary>
        /// Keeps PropertyChanged subscriptions in step with the collection: removed lines are
        /// detached and added lines attached, so removed lines stop triggering account lookups.
        /// </summary>
        public void JournalLinesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            if (e.OldItems != null) {
                foreach (DepreciationJournalRow item in e.OldItems) {
                    item.PropertyChanged -= JournalLinePropertyChanged;
                }
            }
            if (e.NewItems != null) {
                foreach (DepreciationJournalRow item in e.NewItems) {
                    item.PropertyChanged += JournalLinePropertyChanged;
                }
            }
        }

        public void JournalLinePropertyChanged(object sender, PropertyChangedEventArgs e) {
            var line = sender as DepreciationJournalRow;
            if (line != null && e.PropertyName == "DisplayAccountNo") {
                // The account's AccountNo is compared with the line's DisplayAccountNo. If no
                // account matches, the line keeps its existing name and classification.
                var account = accounts.Where(a => a.AccountNo == line.DisplayAccountNo).FirstOrDefault();
                if (account != null) {
                    line.AccountName = account.AccountName;
                    line.ClassificationId = account.ClassificationId;
                }
            }
        }

        /// <summary>
        /// Detaches the handlers attached in SetupJournalLines and JournalLinesChanged; the screen
        /// wires this method to its Closing event.
        /// </summary>
        internal void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e) {
            JournalLines.CollectionChanged -= JournalLinesChanged;
            foreach (DepreciationJournalRow item in JournalLines) {
                item.PropertyChanged -= JournalLinePropertyChanged;
            }
        }
    }
}
