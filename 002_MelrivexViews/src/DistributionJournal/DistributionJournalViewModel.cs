/*
 * Backs the distribution journal screen. On construction it loads the data set's saved rows and
 * splits them into distribution account rows and journal lines. There is at least one account row,
 * made blank if none is stored, and the journal lines are padded to five. It also loads the
 * source's accounts ordered by number and all classifications, then builds the commands. Each
 * row's PropertyChanged goes to JournalLinePropertyChanged: a new account number fills in the name
 * and classification, and a balance or percent change re-raises the totals. JournalLinesChanged
 * keeps subscriptions in step with adds and removes, and OnWindowClosing detaches them.
 */
using MahApps.Metro.Controls;
using Melrivex.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace Melrivex.Views.DistributionJournal
{
    public class DistributionJournalViewModel : ViewModelBase
    {
        private readonly Dispatcher _currentDispatcher;

        /// <summary>
        /// Owner for message dialogs; it may be null, and the commands then skip their dialogs.
        /// </summary>
        public readonly MetroWindow Window;
        public int DataSetId;

        public ObservableCollection<DistributionRow> JournalLines { get; set; }

        public ICommand SaveCommand { get; set; }
        public ICommand PreviewCommand { get; set; }
        public ICommand CancelCommand { get; set; }


        private IEnumerable<DistributionRow> _distributionAccount;
        public IEnumerable<DistributionRow> DistributionAccount
        {
            get { return _distributionAccount; }
            set
            {
                _distributionAccount = value;
                OnPropertyChanged("DistributionAccount");
            }
        }

        public ICommand DeleteLineCommand { get; set; }
        public ICommand AddLineCommand { get; set; }
        public ICommand RemoveAllLinesCommand { get; set; }

        /// <summary>
        /// Both totals are recomputed on each read over JournalLines only, so distribution account
        /// rows never count: percents of 40, 35 and 25 give TotalPercent 100. Views learn of
        /// changes only through CalculateTotals.
        /// </summary>
        public decimal TotalBalance { get { return JournalLines.Sum(l => l.Balance); } }
        public decimal TotalPercent { get { return JournalLines.Sum(l => l.Percent); } }


        public ICommand JournalLineSelectAccountCommand { get; set; }

        public IEnumerable<Accounts> allAccounts { get; set; }

        private ObservableCollection<Accounts> _accounts;
        public ObservableCollection<Accounts> accounts
        {
            get { return _accounts; }
            set
            {
                _accounts = value;
                OnPropertyChanged("accounts");
            }
        }

        public ObservableCollection<Classification> Classifications { get; set; }

        public CollectionViewSource journalLinesCVS { get; set; }
        public ListCollectionView journalLinesLCV { get; set; }

        public CollectionViewSource accountsCVS { get; set; }
        public string accountsFilter { get; set; }
        public AutoCompleteFilterPredicate<object> AccountFilter
        {
            get
            {
                // Case-insensitive substring match on number or name, with a null number read as
                // empty text, so "sal" matches an account named "Sales". Items must be Accounts,
                // or the cast throws.
                return new AutoCompleteFilterPredicate<object>((searchText, obj) =>
                {
                    Accounts acc = (Accounts)obj;
                    var searchString = searchText.ToUpper();
                    var accNo = acc.DisplayAccountNo == null ? "" : acc.DisplayAccountNo.ToUpper();
                    return accNo.Contains(searchString) || (acc.AccountName != null && acc.AccountName.ToUpper().Contains(searchString));
                });
            }
        }
        public string accountNameFilter { get; set; }
        public AutoCompleteFilterPredicate<object> AccountNameFilter
        {
            get
            {
                // Matches on the name alone, so an account with no name never matches.
                return new AutoCompleteFilterPredicate<object>((searchText, obj) =>
                {
                    var searchString = searchText.ToUpper();
                    return (obj as Accounts).AccountName != null && (obj as Accounts).AccountName.ToUpper().Contains(searchString);
                });
            }
        }

        public DistributionJournalViewModel(DataSet dataset, MetroWindow window = null)
        {
            _currentDispatcher = Dispatcher.CurrentDispatcher;

            Window = window;
            // DataSetId is set before the setup calls because both create blank rows with it.
            DataSetId = dataset.Id;

            var lines = new DistributionRowRepository().FindForDataSet(dataset.Id);

            SetupDistributionAccount(lines);
            SetupJournalLines(lines);

            // Accounts are fetched for the data set's SourceId and ordered by AccountNo, and the
            // accounts collection is filled from that ordered result.
            allAccounts = new AccountsRepository().Find(new { dataset.SourceId }, false).OrderBy(s => s.AccountNo);

            accounts = new ObservableCollection<Accounts>(allAccounts);

            Classifications = new ObservableCollection<Classification>(new ClassificationRepository().ReadAll());

            SaveCommand = new SaveCommand(this);
            PreviewCommand = new PreviewCommand(this);
            CancelCommand = new CancelCommand(this);
            DeleteLineCommand = new DeleteLineCommand(this);
            AddLineCommand = new AddLineCommand(this);
            RemoveAllLinesCommand = new RemoveAllLinesCommand(this);
            JournalLineSelectAccountCommand = new JournalLineSelectAccountCommand(this);
        }

        public void SetupDistributionAccount(IEnumerable<DistributionRow> lines)
        {
            // Only rows flagged IsDistributionAccount are kept; if none are stored, one blank
            // flagged row is added, so at least one always exists.
            DistributionAccount = lines.Where(l => l.IsDistributionAccount).ToList();

            if (DistributionAccount.IsEmpty())
            {
                DistributionAccount = new List<DistributionRow>
                {
                    new DistributionRow(DataSetId) {IsDistributionAccount = true},
                };
            }

            foreach (DistributionRow line in DistributionAccount)
            {
                line.PropertyChanged += JournalLinePropertyChanged;
            }
        }

        public void SetupJournalLines(IEnumerable<DistributionRow> lines)
        {
            // The collection is created once and reused when RemoveAllLinesCommand calls this
            // again, so bindings to JournalLines stay valid.
            if (JournalLines == null)
            {
                JournalLines = new ObservableCollection<DistributionRow>();
            }

            foreach (DistributionRow line in lines.Where(l => l.IsDistributionAccount == false))
            {
                JournalLines.Add(line);
            }

            // Blank rows are added until there are five: two saved lines get three blanks, and
            // seven saved lines get none.
            while (JournalLines.Count < 5)
            {
                JournalLines.Add(new DistributionRow(DataSetId));
            }

            journalLinesCVS = new CollectionViewSource();
            journalLinesCVS.Source = JournalLines;
            journalLinesLCV = (ListCollectionView)journalLinesCVS.View;

            // Rows already in the collection, including this padding, were added before this
            // subscription, so the loop below hooks them.
            JournalLines.CollectionChanged += JournalLinesChanged;
            foreach (DistributionRow line in JournalLines)
            {
                line.PropertyChanged += JournalLinePropertyChanged;
            }
        }

        public void JournalLinesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Subscriptions follow membership on adds, removes and replaces, but a Reset carries
            // no OldItems, so nothing is unhooked on that path.
            if (e.OldItems != null)
            {
                foreach (DistributionRow line in e.OldItems)
                {
                    line.PropertyChanged -= JournalLinePropertyChanged;
                }
            }
            if (e.NewItems != null)
            {
                foreach (DistributionRow line in e.NewItems)
                {
                    line.PropertyChanged += JournalLinePropertyChanged;
                }
            }
        }

        public void JournalLinePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var line = sender as DistributionRow;
            if (line != null)
            {
                // DisplayAccountNo is compared exactly, and case-sensitively, with each AccountNo.
                // The first match supplies the name and classification; with no match, the row
                // keeps its values.
                if (e.PropertyName == "DisplayAccountNo")
                {
                    var acc = accounts.Where(a => a.AccountNo == line.DisplayAccountNo).FirstOrDefault();
                    if (acc != null)
                    {
                        line.AccountName = acc.AccountName;
                        line.ClassificationId = acc.ClassificationId;
                    }
                }

                // Distribution account rows also arrive here, so their changes re-raise the totals
                // even though the totals leave them out.
                if (e.PropertyName == "Balance" || e.PropertyName == "Percent")
                {
                    CalculateTotals();
                }
            }
        }

        /// <summary>
        /// Only raises notifications; bound views then reread the computed totals.
        /// </summary>
        internal void CalculateTotals()
        {
            OnPropertyChanged("TotalBalance");
            OnPropertyChanged("TotalPercent");
        }

        /// <summary>
        /// The collection handler and every row handler are detached so that rows stop calling back
        /// into this view model after the window closes.
        /// </summary>
        internal void OnWindowClosing(object sender, CancelEventArgs e)
        {
            JournalLines.CollectionChanged -= JournalLinesChanged;
            foreach (DistributionRow line in JournalLines)
            {
                line.PropertyChanged -= JournalLinePropertyChanged;
            }

            foreach (DistributionRow line in DistributionAccount)
            {
                line.PropertyChanged -= JournalLinePropertyChanged;
            }

        }

    }
}
