/*
 * View model behind a WPF dialog that edits one dataset (name, type, period dates, source, opening
 * dataset) and shows its balances and journals. The constructor opens an edit session on the
 * DataSet, which OnWindowClosing later cancels. Between those points it loads the other datasets
 * of the same entity as opening candidates, fills either consolidated balances (group datasets) or
 * filtered account balances, and loads the journals. ViewType decides which of Ledgers, Accounts
 * or ConsolidatedBalances is current, and the totals sum only that one. Choosing a new opening
 * dataset runs CalculateOpeningBalances, which can save the dataset, clear data from a replaced
 * source, import through a confirmation dialog and refresh. MostRecentImportedSource holds the
 * source of the last import and is used to detect a source change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using Melrivex.Common.DTOs;
using Melrivex.Common.DTOs.Mappers;
using Melrivex.Common.Model.Reports;
using Melrivex.Views.Journals;
using System.Windows;
using GongSolutions.Wpf.DragDrop;

namespace Melrivex.Views.DataSetsDetail
{
    public class DataSetsDetailViewModel : ValidationViewModelBase<DataSet>, IDropTarget
    {
        /// <summary>
        /// Created once in the constructor and shared by the refresh, import and reorder methods
        /// below.
        /// </summary>
        public readonly DataSetsRepository dataSetsRepository;
        public readonly JournalRepository journalRepository;
        public readonly EditableLedgerRepository editableLedgerRepository;
        public readonly LedgerRepository ledgerRepository;

        /// <summary>
        /// Captured from the thread that constructs the view model, normally the UI thread.
        /// </summary>
        private readonly Dispatcher CurrentDispatcher;

        public MetroWindow Window { get; set; }

        public DataSet DataSet { get; set; }
        public string Name { get { return DataSet.Name; } set { DataSet.Name = value; OnPropertyChanged("Name"); } }
        /// <summary>
        /// Builds a hint from the year of the prior financial-year end, prefixed with "eg " and
        /// followed by " Actual"; it is recomputed from today's date on every read.
        /// </summary>
        public string SuggestedName { get { return "eg " + new FYDates(DateTime.Today).priorFYEnd.Year + " Actual"; } }
        public string DataType { get { return DataSet.DataType; } set { DataSet.DataType = value; OnPropertyChanged("DataType"); } }

        public string PeriodStartDate
        {
            get
            {
                DateTime startDate;
                // A stored value that parses as a date is shown in display format. Anything else
                // is returned unchanged, so text the user typed that is not a date stays visible
                // instead of being lost.
                if (DateTime.TryParse(DataSet.PeriodStartDate, out startDate))
                {
                    return DateConv.DateToDisplay(new DateTime?(startDate));
                }
                else
                {
                    return DataSet.PeriodStartDate;
                }
            }

            set
            {
                DateTime startDate;
                // Parseable input is stored in SQL format. Unparseable text is stored raw, so the
                // user's entry is kept for validation to report.
                if (DateTime.TryParse(value, out startDate))
                    DataSet.PeriodStartDate = DateConv.DateToSQL(startDate);
                else
                    DataSet.PeriodStartDate = value;

                // Both period names are raised so that any binding depending on either date
                // refreshes, along with the DateTime view of the start.
                OnPropertyChanged("PeriodStartDate");
                OnPropertyChanged("PeriodEndDate");
                OnPropertyChanged("StartDate");
            }
        }

        public string PeriodEndDate
        {
            get
            {
                DateTime endDate;
                if (DateTime.TryParse(DataSet.PeriodEndDate, out endDate))
                {
                    return DateConv.DateToDisplay(new DateTime?(endDate));
                }
                else
                {
                    return DataSet.PeriodEndDate;
                }
            }
            set
            {
                DateTime endDate;
                if (DateTime.TryParse(value, out endDate))
                    DataSet.PeriodEndDate = DateConv.DateToSQL(endDate);
                else
                    DataSet.PeriodEndDate = value;

                // Mirrors the start setter, raising EndDate rather than StartDate alongside both
                // period strings.
                OnPropertyChanged("PeriodStartDate");
                OnPropertyChanged("PeriodEndDate");
                OnPropertyChanged("EndDate");
            }
        }

        public DateTime StartDate
        {
            get
            {
                var startDate = DateConv.SQLToDate(DataSet.PeriodStartDate);
                // A stored value that converts to DateTime.MinValue (for example an empty date)
                // falls back to the prior financial-year start. This default is only returned for
                // display and is not written into DataSet.
                if (startDate == DateTime.MinValue)
                    return new FYDates(DateTime.Today).priorFYStart;
                return DateConv.SQLToDate(DataSet.PeriodStartDate);
            }
            set
            {
                DataSet.PeriodStartDate = DateConv.DateToSQL(value);
                OnPropertyChanged("PeriodStartDate");
                OnPropertyChanged("StartDate");
            }
        }

        public DateTime EndDate
        {
            get
            {
                var endDate = DateConv.SQLToDate(DataSet.PeriodEndDate);
                // Same fallback as StartDate, using the prior financial-year end.
                if (endDate == DateTime.MinValue)
                    return new FYDates(DateTime.Today).priorFYEnd;
                return DateConv.SQLToDate(DataSet.PeriodEndDate);
            }
            set
            {
                DataSet.PeriodEndDate = DateConv.DateToSQL(value);
                OnPropertyChanged("PeriodEndDate");
                OnPropertyChanged("EndDate");
            }
        }

        public DataSet OpeningDataSet
        {
            get
            {
                return DataSet.OpeningDataSet;
            }
            set
            {
                // Computed before the assignment, so the comparison is against the opening id held
                // before this call. A null value, a zero id, or the same dataset chosen again
                // never triggers a recalculation.
                bool executeOpeningBalances = value != null && !value.Id.IsNullOrZero() && value.Id != DataSet.OpeningDataSetId;

                DataSet.OpeningDataSet = value;
                OnPropertyChanged("OpeningDataSet");
                OnPropertyChanged("LoadMessage");
                // Selecting a different saved opening dataset starts the async import at once; the
                // setter does not wait for it to finish.
                if (executeOpeningBalances)
                {
                    CalculateOpeningBalances();
                }
            }
        }

        public bool IsSaved
        {
            // A zero Id means the dataset has not been saved yet.
            get { return DataSet.Id != 0; }
        }

        /// <summary>
        /// Source of the last import or roll-over. TestForChangeSource compares DataSet.SourceId
        /// against it, and a null value means there is no imported data to protect.
        /// </summary>
        public Source MostRecentImportedSource { get; set; }

        public ObservableCollection<DataSetGroup> ChildDataSetGroups { get; set; }

        public CollectionViewSource DataSetsViewSource { get; set; }
        
        /// <summary>
        /// True when the file holds imported lines for this dataset, the lines that no journal owns.
        /// </summary>
        private bool HasImportedLedgers
        {
            // Queries the repository on every read, so each evaluation of LoadMessage that reaches
            // this check costs a lookup.
            get { return ledgerRepository.Find(new { DataSetsId = DataSet.Id }).Any(l => l.JournalId.IsNullOrZero()); }
        }

        public string LoadMessage
        {
            get
            {
                // Messages are only given once the dataset has a source with a nonzero id;
                // otherwise the result is empty and HasLoadMessage is false.
                if (DataSet.Source != null && DataSet.SourceId != 0)
                {
                    // A non-file source that has no imported ledgers yet prompts the user to load.
                    // A non-file source that already has imported ledgers falls through to the
                    // empty string.
                    if (DataSet.Source.APIType != APIType.File && !HasImportedLedgers)
                    {
                        return "Click the 'Load Data' button below to import your trial balance";
                    }
                    else if (DataSet.Source != null && DataSet.Source.APIType == APIType.File)
                    {
                        // With an opening dataset, only movements are expected from Excel, because
                        // the opening balances come from the other dataset.
                        if (DataSet.OpeningDataSet != null)
                        {
                            return "You can now use the 'Import Trial Balance' button on the Melrivex tab in Excel to import a movement journal for this dataset";
                        }
                        return "You can now use the 'Import Trial Balance' button on the Melrivex tab in Excel to import a complete trial balance";
                    }
                }
                return string.Empty;
            }
        }

        public bool HasLoadMessage
        {
            get { return !string.IsNullOrEmpty(LoadMessage); }
        }

        public bool ShowLoadButton 
        {
            get
            {
                // True only for a source with a nonzero id whose APIType is not File; file sources
                // are imported from Excel instead.
                if (DataSet.Source != null && DataSet.SourceId != 0)
                    if (DataSet.Source != null && DataSet.Source.APIType != APIType.File)
                        return true;
                return false;
            }
        }

        private bool _UseOpeningBalances;

        public bool UseOpeningBalances
        {
            get { return _UseOpeningBalances; }
            set
            {
                _UseOpeningBalances = value;
                // Turning opening balances off also clears the opening dataset through its setter.
                // That setter sees null, so it never starts an import.
                if (value == false)
                {
                    OpeningDataSet = null;
                }
                OnPropertyChanged("UseOpeningBalances");
            }
        }

        public bool CanUseOpeningBalances
        {
            // Requires a valid dataset and a chosen source, the same two checks that
            // CalculateOpeningBalances makes before doing anything.
            get { return validationItem.IsValid() && DataSet.Source != null; }
        }

        public bool ViewLedgers
        {
            get { return ViewType == BalanceType.Ledger; }
        }

        private ObservableCollection<Ledger> _Ledgers;
        public ObservableCollection<Ledger> Ledgers
        {
            get { return _Ledgers; }
            set
            {
                // Raises and recalculates totals only when a different collection instance is
                // assigned. ChangeFilter always builds a new one, so a refresh always notifies.
                if (_Ledgers != value)
                {
                    _Ledgers = value;
                    OnPropertyChanged("Ledgers");
                    CalculateTotals();
                }
            }
        }

        private ObservableCollection<Accounts> _Accounts;
        public ObservableCollection<Accounts> Accounts
        {
            get { return _Accounts; }
            set
            {
                // Unlike Ledgers, this setter always notifies, even when the same instance is
                // assigned again.
                _Accounts = value;
                OnPropertyChanged("Accounts");
                CalculateTotals();
            }
        }

        private IEnumerable<AccountBalance> _consolidatedBalances;

        public IEnumerable<AccountBalance> ConsolidatedBalances
        {
            get { return _consolidatedBalances; }
            set
            {
                _consolidatedBalances = value;
                OnPropertyChanged("ConsolidatedBalances");
            }
        }

        public decimal TotalDebit
        {
            get
            {
                // Only the collection matching the current ViewType is summed, so the collections
                // for the other views can be stale or unset without affecting the totals.
                switch (ViewType)
                {
                    case BalanceType.Ledger:
                        return Ledgers.Sum(l => l.Debit);

                    case BalanceType.Accounts:
                        return Accounts.Sum(a => a.Debit);

                    case BalanceType.Consolidated:
                        return ConsolidatedBalances.Sum(a => a.Debit);
                }
                return decimal.Zero;
            }
        }

        public decimal TotalCredit
        {
            get
            {
                switch (ViewType)
                {
                    case BalanceType.Ledger:
                        return Ledgers.Sum(l => l.Credit);

                    case BalanceType.Accounts:
                        return Accounts.Sum(a => a.Credit);

                    case BalanceType.Consolidated:
                        return ConsolidatedBalances.Sum(a => a.Credit);
                }
                return decimal.Zero;
            }
        }

        private BalanceType _viewType;

        public BalanceType ViewType
        {
            get { return _viewType; }
            set
            {
                _viewType = value;
                OnPropertyChanged("ViewType");
                OnPropertyChanged("ViewLedgers");
            }
        }

        public string PostJournalButtonText
        {
            get
            {
                // The button text depends on whether the dataset's import repository supports
                // posting. With no repository, or one that cannot post, journals are only marked
                // as posted.
                var importRepo = Import.GetImportRepository(DataSet);
                if (importRepo != null && importRepo.CanPostJournal())
                {
                    return "Post Journal to Live File";
                }
                else
                {
                    return "Mark Journals as Posted";
                }
            }
        }

        public bool CanPostJournals
        {
            // Posting is offered only while the view shows unposted exportable (balancing)
            // journals.
            get { return BalanceDisplay == BalanceDisplayType.BalancingJournals; }
        }

        private BalanceDisplayType _balanceDisplay;

        public BalanceDisplayType BalanceDisplay
        {
            get { return _balanceDisplay; }
            set
            {
                // The filter is rebuilt only when the display type actually changes. The two
                // notifications after the if are raised on every assignment.
                if (_balanceDisplay != value)
                {
                    _balanceDisplay = value;
                    ChangeFilter(value);
                    OnPropertyChanged("BalanceDisplay");
                }
                OnPropertyChanged("CanPostJournals");
                OnPropertyChanged("PostJournalButtonText");
            }
        }

        private ConsolidationMode _consolidationDisplay;

        public ConsolidationMode ConsolidationDisplay
        {
            get { return _consolidationDisplay; }
            set
            {
                // Consolidated balances are reloaded only when the mode changes; the constructor
                // calls RefreshConsolidatedBalances directly for the initial mode.
                if (_consolidationDisplay != value)
                {
                    _consolidationDisplay = value;
                    RefreshConsolidatedBalances(value);
                    OnPropertyChanged("ConsolidationDisplay");
                }
            }
        }

        public string LedgerDisplay { get; set; }

        public ConsolidationMode LedgerConsolidationMode { get; set; }

        public ObservableCollection<Journal> journals { get; set; }

        private CollectionViewSource _JournalsViewSource { get; set; }

        public CollectionViewSource JournalsViewSource
        {
            get { return _JournalsViewSource; }
            set
            {
                _JournalsViewSource = value;
                OnPropertyChanged("JournalsViewSource");
            }
        }

        private Journal _SelectedJournal;
        public Journal SelectedJournal
        {
            get
            {
                return _SelectedJournal;
            }
            set
            {
                _SelectedJournal = value;

                if (_SelectedJournal == null)
                {
                    JournalControl = null;
                }
                else
                {
                    // Each new selection gets a fresh JournalControl, so edits in a previous
                    // control are not carried over.
                    JournalControl = new JournalControl(SelectedJournal);
                }
                OnPropertyChanged("SelectedJournal");
            }
        }

        private JournalControl _JournalControl;
        public JournalControl JournalControl
        {
            get
            {
                return _JournalControl;
            }
            set
            {
                _JournalControl = value;
                OnPropertyChanged("JournalControl");
            }
        }

        public ICommand OKCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand LoadDataCommand { get; set; }
        public ICommand RollOverBalancesCommand { get; set; }
        public ICommand DeleteDataCommand { get; set; }
        public ICommand AddJournalCommand { get; set; }
        public ICommand EditJournalCommand { get; set; }
        public ICommand DeleteJournalCommand { get; set; }
        public ICommand ExportBalancesCommand { get; set; }
        public ICommand ExportLedgerCommand { get; set; }
        public ICommand UpdatePostJournalCommand { get; set; }
        public ICommand AddDataSetCommand { get; set; }
        public ICommand RemoveDataSetCommand { get; set; }
        public ICommand EditDataSetCommand { get; set; }
        public ICommand EditDistributionJournalCommand { get; set; }
        public ICommand EditDepreciationJournalCommand { get; set; }
        public ICommand ProcessAutoJournalsCommand { get; set; }
        public ICommand CopyAutoJournalsCommand { get; set; }
        public ICommand BalanceDetailCommand { get; set; }
        public ICommand ExportJournalsCommand { get; set; }

        public DataSetsDetailViewModel(DataSet _DataSet, MetroWindow _window)
        {
            // Fields are assigned in order because later steps depend on earlier ones:
            // validationItem and DataSet come before any property that reads them, and the
            // repositories come before the balance filters that use them.
            CurrentDispatcher = Dispatcher.CurrentDispatcher;
            Window = _window;

            // Repository for refreshing component view
            dataSetsRepository = new DataSetsRepository();

            // Setup inital balance tables
            validationItem = _DataSet;
            DataSet = _DataSet;

            // Child groups of a group dataset are loaded here so they can be written back when
            // CalculateOpeningBalances saves the dataset.
            if (DataSet.IsGroupDataSet)
            {
                var repository = new DataSetGroupRepository();
                ChildDataSetGroups = new ObservableCollection<DataSetGroup>(repository.ReadAllForDataSet(DataSet.Id));
            }

            // The edit session starts before the opening-dataset assignments below, so those
            // assignments fall within it.
            DataSet.BeginEdit();

            // Candidate opening datasets are the other datasets of the same entity; the dataset
            // being edited is excluded.
            var opening_datasets = new DataSetsRepository().Find(new { EntityId = DataSet.EntityId }).Where(d => d.Id != DataSet.Id);
            // This picks the dataset whose Id already equals OpeningDataSetId, so the setter's
            // recalculation condition is false and no import starts during construction.
            OpeningDataSet = opening_datasets.FirstOrDefault(d => d.Id == DataSet.OpeningDataSetId);
            // If movement journals are off, this setter clears the opening dataset that was just
            // assigned.
            UseOpeningBalances = DataSet.UseMovementJournals;

            DataSetsViewSource = new CollectionViewSource();
            DataSetsViewSource.Source = opening_datasets;
            // The candidates are grouped by entity name and sorted with the latest period end
            // first.
            DataSetsViewSource.View.GroupDescriptions.Add(new PropertyGroupDescription("Entity.Name"));
            DataSetsViewSource.View.SortDescriptions.Add(new SortDescription("PeriodEndDate", ListSortDirection.Descending));

            // Other repositories
            editableLedgerRepository = new EditableLedgerRepository();
            ledgerRepository = new LedgerRepository();
            journalRepository = new JournalRepository();

            // Group datasets show consolidated balances only. With ViewType set to Consolidated,
            // ChangeFilter returns without doing anything, so balance display changes have no
            // effect.
            if (DataSet.IsGroupDataSet)
            {
                ViewType = BalanceType.Consolidated;
                RefreshConsolidatedBalances(ConsolidationDisplay);
            }
            else
            {
                BalanceDisplay = BalanceDisplayType.Complete;
                // Called explicitly because the BalanceDisplay setter skips ChangeFilter when the
                // value is unchanged. This guarantees the accounts load even if Complete is
                // already the current value.
                ChangeFilter(BalanceDisplay);
            }

            // Subscribed after initial setup, so only changes made after this point reach the
            // handler; OnWindowClosing removes the subscription.
            DataSet.PropertyChanged += dataSet_PropertyChanged;

            // The source is stashed only when the dataset has a source and imported ledgers exist.
            // TestForChangeSource treats a null value as nothing to protect.
            if (DataSet.SourceId != null && DataSet.SourceId != 0 && HasImportedLedgers)
                // If we load data the source may change while editing, stash the original source.
                MostRecentImportedSource = new SourceRepository().FindById(DataSet.SourceId.Value);
            else
                MostRecentImportedSource = null;

            RefreshJournals();

            // Every command receives this view model and works through its public members.
            OKCommand = new OKCommand(this);
            CancelCommand = new CancelCommand(this);
            LoadDataCommand = new LoadDataCommand(this);
            RollOverBalancesCommand = new RollOverBalancesCommand(this);
            DeleteDataCommand = new DeleteDataCommand(this);
            AddJournalCommand = new AddJournalCommand(this);
            EditJournalCommand = new EditJournalCommand(this);
            DeleteJournalCommand = new DeleteJournalCommand(this);
            ExportBalancesCommand = new ExportBalancesCommand(this);
            ExportLedgerCommand = new ExportLedgerCommand(this);
            UpdatePostJournalCommand = new UpdatePostJournalCommand(this);
            AddDataSetCommand = new AddDataSetCommand(this);
            RemoveDataSetCommand = new RemoveDataSetsCommand(this);
            EditDataSetCommand = new EditDataSetsCommand(this);
            EditDistributionJournalCommand = new EditDistributionJournalCommand(this);
            EditDepreciationJournalCommand = new EditDepreciationJournalCommand(this);
            ProcessAutoJournalsCommand = new ProcessAutoJournalsCommand(this);
            CopyAutoJournalsCommand = new CopyAutoJournalsCommand(this);
            BalanceDetailCommand = new BalanceDetailCommand(this);
            ExportJournalsCommand = new ExportJournalsCommand(this);
        }

        private void dataSet_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A source change affects the load message, the load button and the selection prompt,
            // so their bindings are refreshed together.
            if (e.PropertyName == "Source")
            {
                OnPropertyChanged("LoadMessage");
                OnPropertyChanged("HasLoadMessage");
                OnPropertyChanged("ShowLoadButton");
                OnPropertyChanged("ShowSelectMessage");
            }
            // Raised for any dataset change, because CanUseOpeningBalances depends on overall
            // validity as well as on the source.
            OnPropertyChanged("CanUseOpeningBalances");
        }


        /// <summary>
        /// Being async void, callers such as the OpeningDataSet setter cannot await this method.
        /// Exceptions are caught and reported inside it rather than passed back to the caller.
        /// </summary>
        public async void CalculateOpeningBalances(bool showWarning = true)
        {
            try
            {
                // Returns silently when the dataset is invalid or has no source, matching
                // CanUseOpeningBalances.
                if (!validationItem.IsValid() || DataSet.Source == null)
                {
                    return;
                }

                if (DataSet.OpeningDataSetId.IsNullOrZero())
                {
                    await DialogManager.ShowMessageAsync(Window, "Select opening dataset", "Sorry, you must select a dataset to calculate opening balances from first.");
                    return;
                }

                // Opening balances are imported against DataSet.Id, so an unsaved dataset must be
                // saved first. Without a window to ask the user, the method stops.
                if (DataSet.Id == 0)
                {
                    if (Window != null)
                    {
                        var save = await DialogManager.ShowMessageAsync(Window, "Save Dataset", "You must save this dataset before importing opening balances, would you like to save now?", MessageDialogStyle.AffirmativeAndNegative);
                        if (save == MessageDialogResult.Affirmative)
                        {
                            // The source check runs before saving, so that data imported from a
                            // replaced source can be deleted first.
                            await TestForChangeSource();
                            // EndEdit commits the session for the save, and BeginEdit reopens it
                            // afterwards so the dialog stays editable and can still be cancelled.
                            DataSet.EndEdit();
                            new DataSetsRepository().Save(DataSet);
                            if (DataSet.IsGroupDataSet)
                            {
                                var repository = new DataSetGroupRepository();
                                repository.BulkUpdateChildDataSetsList(ChildDataSetGroups, DataSet.Id);
                            }
                            DataSet.BeginEdit();
                        }
                        else return;
                    }
                    else return;
                }
                else if (Window != null && showWarning)
                {
                    // For an already saved dataset, the user is asked before importing unless
                    // showWarning is false or there is no window; without a window the import goes
                    // ahead without asking.
                    var settings = new MetroDialogSettings { AffirmativeButtonText = "Yes", NegativeButtonText = "No" };
                    var button = await DialogManager.ShowMessageAsync(Window, "Load Now", "Would you like Melrivex to create the opening balances for you now?", MessageDialogStyle.AffirmativeAndNegative, settings);
                    if (button != MessageDialogResult.Affirmative) return;
                }

                // The import calls ConfirmationMethod to show the proposed ledgers and continues
                // only if the user accepts them.
                var method = new ConfirmImportMethod(ConfirmationMethod);
                var imported = await Import.ImportOpeningBalanceLedgers(DataSet, (int)DataSet.OpeningDataSetId, method, Window);
                if (imported)
                {
                    // Only the last-updated fields are copied from the stored row, so the import's
                    // stamp appears without discarding other unsaved edits to DataSet.
                    var dataSet = dataSetsRepository.FindById(DataSet.Id);
                    DataSet.LastUpdatedDate = dataSet.LastUpdatedDate;
                    DataSet.LastUpdatedBy = dataSet.LastUpdatedBy;
                    RefreshLedgersAndAccounts();
                    // The imported data now comes from the current source, so later source changes
                    // are measured against it.
                    MostRecentImportedSource = DataSet.Source;
                }
            }
            catch (Exception ex)
            {
                // Every failure is reported through AppState. The user is also told when a window
                // is available.
                AppState.Report(ex);
                if (Window != null)
                {
                    DialogManager.ShowMessageAsync(Window, "Error", "Failed to roll over accounts. " + ex.Message);
                }
            }
        }
        
        public void ChangeFilter(BalanceDisplayType balancesDisplayType)
        {
            // Consolidated views are filled by RefreshConsolidatedBalances instead, so this method
            // leaves them untouched.
            if (ViewType == BalanceType.Consolidated)
                return;

            var accountRepository = new AccountsRepository();

            // f selects which ledgers count toward account balances. It stays null for
            // ImportedLedgers, which skips the accounts step below.
            Func<Ledger, bool> f = null;
            switch (balancesDisplayType)
            {
                case BalanceDisplayType.Complete:
                    // Complete takes ledgers with no journal plus those whose journal is not yet
                    // exported.
                    f = (a => a.Journal == null || !a.Journal.IsExported);
                    ViewType = BalanceType.Accounts;
                    break;

                case BalanceDisplayType.BalancingJournals:
                    // BalancingJournals takes only journal ledgers that are exportable and not yet
                    // exported.
                    f = (a => a.Journal != null && a.Journal.IsExportable && !a.Journal.IsExported);
                    ViewType = BalanceType.Accounts;
                    break;

                case BalanceDisplayType.PostedJournals:
                    // PostedJournals takes only ledgers whose journal is already exported.
                    f = (a => a.Journal != null && a.Journal.IsExported);
                    ViewType = BalanceType.Accounts;
                    break;

                case BalanceDisplayType.DisplayJournals:
                    // DisplayJournals takes journal ledgers that are not exportable.
                    f = (a => a.Journal != null && !a.Journal.IsExportable);
                    ViewType = BalanceType.Accounts;
                    break;

                case BalanceDisplayType.ImportedLedgers:
                    // Imported ledgers are the rows of this dataset with no journal id; they are
                    // shown raw rather than rolled up into accounts.
                    Ledgers = new ObservableCollection<Ledger>(ledgerRepository.Find(new { DataSetsId = DataSet.Id }).Where(l => l.JournalId.IsNullOrZero()).ToList());
                    ViewType = BalanceType.Ledger;
                    break;
            }

            if (ViewType == BalanceType.Accounts)
            {
                var retrievedAccounts = accountRepository.ReadAll();
                // Owned ledgers are attached only for a saved dataset; an unsaved one has no Id to
                // match them against.
                if (DataSet.Id != 0)
                    accountRepository.GetOwnedLedgers(retrievedAccounts, DataSet.Id, f);

                // Accounts with a zero balance are dropped. The rest are ordered by classification
                // sort order, then by account number.
                Accounts = new ObservableCollection<Accounts>(retrievedAccounts.Where(a => a.Balance != 0).OrderBy(a => a.Classification.SortOrder).ThenBy(a => a.AccountNo));
            }
            // The setters above already raise the totals, so this call also covers display types
            // that assign no collection.
            CalculateTotals();
        }

        public void RefreshJournals()
        {
            var repository = new JournalRepository();
            journals = new ObservableCollection<Journal>(repository.Find(new { DataSetsId = DataSet.Id }));
            // Each loaded journal is pointed at the edited DataSet instance rather than a
            // separately loaded copy.
            journals.ForEach(j => j.DataSet = DataSet);
            // A new view source is created on each refresh; its setter notifies, so bindings
            // switch to the new journal list.
            JournalsViewSource = new CollectionViewSource();
            JournalsViewSource.Source = journals;
            // Journals are shown in SortOrder, the order that Drop updates through the repository.
            JournalsViewSource.SortDescriptions.Add(new SortDescription("SortOrder", ListSortDirection.Ascending));
        }

        public async Task<bool> TestForChangeSource()
        {
            // Asks only when there is an earlier imported source and the current SourceId differs
            // from it. It returns true when there is nothing to protect or the user agrees, and
            // false on cancel.
            if (MostRecentImportedSource != null && DataSet.SourceId != MostRecentImportedSource.Id)
            {
                var settings = new MetroDialogSettings { AffirmativeButtonText = "Yes", NegativeButtonText = "Cancel" };
                var button = await DialogManager.ShowMessageAsync(Window, "Source Changed", "The source has changed but there is still imported data from the previous source. If you proceed, this will delete this imported data. Are you sure you want to proceed?", MessageDialogStyle.AffirmativeAndNegative, settings);
                if (button == MessageDialogResult.Affirmative)
                {
                    // The dataset's imported data is deleted, then accounts are bulk-created. The
                    // stash and the last-updated stamp are cleared because no imported data
                    // remains.
                    editableLedgerRepository.DeleteLedgerFromDataSet(DataSet.Id, false, false);
                    new AccountsRepository().BulkCreateAccounts();
                    MostRecentImportedSource = null;
                    DataSet.LastUpdatedBy = null;
                    DataSet.LastUpdatedDate = null;
                    return true;
                }
                else return false;
            }
            return true;
        }

        public void UpdateAfterReimport()
        {
            // Performs the same post-import refresh as the end of CalculateOpeningBalances, for
            // use after a reimport.
            var dataSet = dataSetsRepository.FindById(DataSet.Id);
            DataSet.LastUpdatedDate = dataSet.LastUpdatedDate;
            DataSet.LastUpdatedBy = dataSet.LastUpdatedBy;
            RefreshLedgersAndAccounts();
            MostRecentImportedSource = DataSet.Source;
        }

        public void RefreshLedgersAndAccounts()
        {
            // Reapplies the current display filter, which rereads ledgers and accounts from the
            // repositories.
            ChangeFilter(BalanceDisplay);
        }

        public void RefreshConsolidatedBalances(ConsolidationMode value)
        {
            ReportLineToAccountBalanceMapper mapper = new ReportLineToAccountBalanceMapper();
            // Only a saved dataset is queried; otherwise the previous ConsolidatedBalances value
            // is kept.
            if (DataSet.Id != 0)
                ConsolidatedBalances = new GeneralLedgerService().ClientBalances(DataSet.Id, value);

            CalculateTotals();
        }

        /// <summary>
        /// Event handler for journal line changes, so edited amounts update the displayed totals.
        /// </summary>
        public void JournalLinePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CalculateTotals();
        }

        internal void CalculateTotals()
        {
            OnPropertyChanged("TotalDebit");
            OnPropertyChanged("TotalCredit");
        }

        public void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // Unsubscribes first, then cancels the edit session begun in the constructor, which
            // drops changes not committed by EndEdit.
            DataSet.PropertyChanged -= dataSet_PropertyChanged;

            if(DataSet != null)
                DataSet.CancelEdit();
        }

        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            // The dragged item is cast to Journal, so this target expects drags from the journal
            // list only. Journals being edited cannot be moved.
            var sourceItem = (Journal)dropInfo.DragInfo.SourceItem;
            if (sourceItem.IsEditing)
            {
                dropInfo.Effects = DragDropEffects.None;
                return;
            }

            // An insert marker and a move effect are shown, because dropping reorders journals
            // rather than copying them.
            dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            dropInfo.Effects = DragDropEffects.Move;
            return;
        }

        void IDropTarget.Drop(IDropInfo dropInfo)
        {
            var fixedJournals = dropInfo.DragInfo.SourceItems.Cast<Journal>();
            // The repository is given the dragged journals, the target, the insert position and
            // the full list, and reorders them.
            journalRepository.Reorder(fixedJournals, dropInfo.TargetItem as Journal, dropInfo.InsertPosition, journals);
            // Refreshing the view reapplies the SortOrder sort, so the new order becomes visible.
            JournalsViewSource.View.Refresh();

            return;
        }

        public bool ConfirmationMethod(List<Ledger> importLedgers)
        {
            // The proposed ledgers are shown in a modal, topmost window that does not appear in
            // the taskbar.
            var view = new LedgerView(importLedgers, DataSet.Id);
            view.ShowInTaskbar = false;
            view.Topmost = true;
            var result = view.ShowDialog();
            // Only an explicit true dialog result counts as confirmation; false or a null result
            // (for example when the window is closed) declines the import.
            return result.HasValue && result.Value;
        }
    }
}
