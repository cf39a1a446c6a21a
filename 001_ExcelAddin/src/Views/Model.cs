/*
 * Two view models for ledger windows backed by a Melrivex database file. LedgerViewModel shows the
 * ledger rows behind one sorting line. After construction, Load must be called: it connects
 * through the workbook's saved connection string, resolves the line and dataset, then
 * RefreshLedgers queries and filters the rows, and the totals are recomputed from them on every
 * read. ExcelImportViewModel holds a trial balance being prepared for import. Its constructor
 * starts a connection attempt that loads classifications, entities and datasets, and choosing an
 * entity narrows the dataset list. Validation runs through IDataErrorInfo for bound fields and
 * through IsValid for the whole form.
 */
using Excel = Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Melrivex.Common;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using ExcelAddin.Common;
using System.Windows.Input;
using System.Threading.Tasks;
using Import = Melrivex.Common.Import;

namespace ExcelAddin.Views
{
	public class LedgerViewModel : ViewModelBase
	{		
		/// <summary>
		/// Owner window for error dialogs; AttemptConnection shows its dialogs only when this is
		/// not null.
		/// </summary>
		public MetroWindow window { get; set; }
		public Excel.Workbook Workbook { get; set; }

		public int SortingId { get; set; }
		public int DatasetId { get; set; }

		public bool IsGroupDataSet { get; set; }

		private DataSet _dataset;
		public DataSet Dataset
		{
			get => _dataset;
			set
			{
				_dataset = value;
				// A null dataset gives false. Only IsGroupDataSet raises a change notice here, not
				// Dataset itself.
				IsGroupDataSet = value != null && value.IsGroupDataSet;
				OnPropertyChanged("IsGroupDataSet");
			}
		}
		
		public Line Line { get; set; }

		public bool IsConnected { get; set; }
		
		public bool ForComparative { get; set; }

		private bool _canImportAccountLedger;

		public bool CanImportAccountLedger 
		{ 
			get => _canImportAccountLedger; 
			private set
			{
				_canImportAccountLedger = value;
				OnPropertyChanged("CanImportAccountLedger");
			}
		}

		private bool _IsLoading;
		public bool IsLoading 
		{ 
			get => _IsLoading; 
			set
			{
				_IsLoading = value;
				OnPropertyChanged("IsLoading");
			} 
		}

		private IEnumerable<Ledger> _Ledgers;
		public IEnumerable<Ledger> Ledgers 
		{ 
			get => _Ledgers; 
			set
			{
				_Ledgers = value;
				OnPropertyChanged("Ledgers");
				// The totals hold no stored value, so announcing them is enough for the view to
				// read fresh sums from the new Ledgers.
				CalculateTotals();
			} 
		}

		public decimal TotalDebit
		{
			get
			{
				if (Ledgers == null)
					return 0;
				// The sum runs over Ledgers on every read; when Ledgers is the filtered query
				// built in RefreshLedgers, that query is re-evaluated each time.
				return Ledgers.Sum(l => l.Debit);
			}
		}

		public decimal TotalCredit
		{
			get
			{
				if (Ledgers == null)
					return 0;
				return Ledgers.Sum(l => l.Credit);
			}
		}

		public string TotalBalance
		{
			get
			{
				// Equal totals fall into the debit branch, so a balanced set reads "0.00 Dr";
				// debit 150 and credit 100 give "50.00 Dr", and debit 100 with credit 150 gives
				// "50.00 Cr".
				if (TotalDebit >= TotalCredit)
					return $"{TotalDebit - TotalCredit:N2} Dr";
				return $"{TotalCredit - TotalDebit:N2} Cr";
			}
		}
  
		public ICommand OKCommand { get; set; }
		public ICommand CopyLedgerCommand { get; set; }
		public ICommand GoToJournalCommand { get; set; }
		public ICommand AddJournalCommand { get; set; }
		public ICommand GetLedgerCommand { get; set; }
		public ICommand GetDataSetDetailCommand { get; set; }

		public LedgerViewModel(Excel.Workbook workbook, int sortingId, bool forComparative = false, MetroWindow _window = null)
		{
			// A zero id fails here, before any state is set, so no view model exists without a
			// sorting line.
			if (sortingId.IsNullOrZero())
				throw new HandledException("Not a valid Account Id, cannot provide calculations");
			Workbook = workbook;

			// Display an empty table till it gets loaded
			Ledgers = new List<Ledger>
			{
				new Ledger()
			};

			// Passed window for Errors and Progress if left null keep things like they are for the main workbook app
			window = _window;
			
			// Each command gets this view model, so they act on its current Dataset, Line and
			// Ledgers.
			OKCommand = new LedgerCommands.OKCommand(this);
			CopyLedgerCommand = new LedgerCommands.CopyLedgerCommand(this);
			GoToJournalCommand = new LedgerCommands.GoToJournalCommand(this);
			AddJournalCommand = new LedgerCommands.AddJournalCommand(this);
			GetLedgerCommand = new LedgerCommands.GetLedgerCommand(this);
			GetDataSetDetailCommand = new LedgerCommands.GetDataSetDetailCommand(this);

			SortingId = sortingId;
			ForComparative = forComparative;
			// IsLoading stays true until a later Load or AttemptConnection clears it in a finally
			// block.
			IsLoading = true;
		}

		/// <summary>
		/// An explicit dataSetId overrides the dataset stored in the workbook settings.
		/// </summary>
		public async Task Load(int? dataSetId = null)
		{

			// Attempt to connect with the given connection string and get all the data
			try
			{
				var settings = new WorkpaperSettingsRepository(Workbook).Read();
				var conString = settings.FileConnectionString;
				// AttemptConnection also clears IsLoading in its own finally block, and returns
				// false after any failure; in that case Load leaves the placeholder row in place.
				IsConnected = await AttemptConnection(conString);
				if (IsConnected)
				{
					// Reload our current information before attempting to load the details
					var selectedLine = new SortingRepository().FindById(SortingId, keepCon: false);
					// If the sorting row is missing or has no LineId, Line keeps whatever value it
					// already held.
					if (selectedLine?.LineId != null)
						Line = new LineRepository().FindById(selectedLine.LineId.Value, keepCon: false);
					
					// A line with no owned accounts would give an empty account filter in
					// RefreshLedgers, so it is rejected here.
					if (Line == null || Line.OwnedAccounts.IsEmpty())
						throw new HandledException("Not a valid account to provide balances for");

					// Get the id of the dataset to get the ledgers for
					DatasetId = dataSetId ?? (ForComparative ? settings.CompareDataSetId : settings.DataSetId);

					Dataset = new DataSetsRepository().FindById(DatasetId, keepCon: false);

					if (Dataset == null)
						throw new HandledException("Cannot find Dataset to which balances relate");

					// The import repository chosen for the dataset decides whether the account
					// ledger import is offered.
					CanImportAccountLedger = Import.GetImportRepository(Dataset).CanImportAccountLedger();

					// Runs only after both Line and Dataset have been checked above, which
					// RefreshLedgers depends on.
					RefreshLedgers();
				}
			}
			catch (Exception e)
			{
				// Every failure, including the HandledExceptions thrown above, ends in this error
				// dialog rather than reaching the caller.
				DialogManager.ShowMessageAsync(window, "Error", e.GetBestMessage());
			}
			finally
			{
				IsLoading = false;
			}
		}

		/// <summary>
		/// Requires Dataset and Line to be set, as Load ensures; the result replaces Ledgers and
		/// refreshes the totals.
		/// </summary>
		public void RefreshLedgers()
		{
			var repo = new LedgerRepository();
			// If this is a group data set we need to pull back the consolidated view of the group aka migrated balance in the child
			if (Dataset.IsGroupDataSet)
			{
				// Group datasets use the consolidated summary for the line instead of a direct
				// account query.
				Ledgers = repo.GetConsolidatedSummary(Dataset, Line);
			}
			else // This is a normal dataset lets just pull back the ledgers of the line provided
			{
				// Rows are matched by dataset id and the line's account numbers. Rows with no
				// journal are kept, as are rows whose journal is not exported. Ordering uses the
				// journal's SortOrder, falling back to JournalId when there is no journal or no
				// sort order.
				Ledgers = repo.Find(new { DataSetsId = Dataset.Id, AccountNo = Line.OwnedAccounts.Select(a => a.AccountNo).ToArray() }, keepCon: false)
					.Where(l => l.Journal == null || l.Journal.IsExported == false)
					.OrderBy(l => l.Journal?.SortOrder ?? l.JournalId);
			}
	  

			// This runs before the last filter, which reads each ledger's Account.
			repo.AttachAllRelatedObjects(Ledgers);

			// We still need to filter these ledgers though as a line might map only half of an account so we 
			// always calculate and save the full account in the line after mapping it, however we only want to report
			// information on the account for the part of the account that is mapped to this line
			Ledgers = Ledgers.Where(l => l.Account?.LineId == Line.Id);
		}

		/// <summary>
		/// Setup runs on a worker thread so the window stays responsive while the file is opened.
		/// </summary>
		internal async Task<bool> AttemptConnection(string conString)
		{
			try
			{
				// Attempt to activate the database with the given information
				await Task.Run(() => Database.Setup(conString));

				if (Database.IsActive)
				{
					// Only the test connection is closed here; the repository calls in Load pass
					// keepCon: false.
					Database.CloseOpenConnection();
					return true;
				}
				else
				{
					// Both failure paths show the same message, and only when a window was
					// supplied.
					if (window != null)
						await DialogManager.ShowMessageAsync(window, "Error", $"Failed to connect to the file at {conString}. Check the settings and confirm you have access to the file and it is a genuine Melrivex file.");
				}
			}
			catch
			{
				if (window != null)
					DialogManager.ShowMessageAsync(window, "Error", $"Failed to connect to the file at {conString}. Check the settings and confirm you have access to the file and it is a genuine Melrivex file.");
			}
			finally
			{
				IsLoading = false;
			}
			// Reached after an inactive database or an exception; true is returned only from the
			// active branch.
			return false;
		}

		// Totals are bound objects so we just update them and notify the view
		internal void CalculateTotals()
		{
			// Only notifications are sent; each total is recalculated when the view reads it.
			OnPropertyChanged("TotalDebit");
			OnPropertyChanged("TotalCredit");
			OnPropertyChanged("TotalBalance");
		}
	}
  
	/// <summary>
	/// Holds the editable trial balance and the target chosen for it. The bound totals and
	/// validation messages follow every ledger edit.
	/// </summary>
	public class ExcelImportViewModel : ViewModelBase, IDataErrorInfo
	{
		private readonly System.Windows.Threading.Dispatcher _currentDispatcher;
		public MetroWindow window { get; set; }
		public Excel.Workbook Workbook { get; set; }
		private string _connectionString;
		public string connectionString
		{
			get => _connectionString;
			set
			{
				// Changes only when the value differs; the file name, validity and ledger bindings
				// are refreshed with it.
				if (_connectionString != value)
				{
					_connectionString = value;
					OnPropertyChanged(nameof(connectionString));
					OnPropertyChanged("fileName");
					OnPropertyChanged("IsValid");
					OnPropertyChanged("ledgers");
				}
			}
		}

		public string fileName
		{
			get
			{
				try
				{
					if (connectionString == null)
						return null;

					// The last backslash-separated part is the file name, so "folder\sub\name.ext"
					// gives "name.ext". A string with no backslash is returned whole.
					var parts = connectionString.Split('\\');
					return parts[parts.Count() - 1];
				}
				catch { return null; }
			}
		}

		private bool _IsActiveConnection;
		public bool IsActiveConnection
		{
			get => _IsActiveConnection;
			set
			{
				_IsActiveConnection = value;
				OnPropertyChanged("IsActiveConnection");
			}
		}

		private bool _IsLoading;
		public bool IsLoading
		{
			get => _IsLoading;
			set
			{
				_IsLoading = value;
				OnPropertyChanged("IsLoading");
			}
		}

		public bool IsMultiEntityMode
		{
			get
			{
				// True only when there are two or more entities.
				return !entities.IsEmpty() && entities.Count() > 1;
			}
		}

		public bool NoDatasets => datasets.IsEmpty();
		public bool NoDatasetSelected => selectedDataSet == null;
		public bool ShowMovementJournalComment => selectedDataSet != null && selectedDataSet.UseMovementJournals;
		/// <summary>
		/// False when the dataset has no source type. It is true only for a source type that maps to
		/// an API; GetAPIType gives None for Excel sources.
		/// </summary>
		public bool NotExcelDataSet => selectedDataSet?.Source?.SourceType != null && Import.GetAPIType(selectedDataSet.Source.SourceType) != APIType.None;

		public ObservableCollection<EditableLedger> ledgers { get; set; }
		public ObservableCollection<EditableLedger> modifiedLedgers { get; set; }

		/// <summary>
		/// Recomputed from ledgers on every read; CalculateTotals announces changes after Debit or
		/// Credit edits.
		/// </summary>
		public decimal TotalDebit => ledgers.Sum(l => l.Debit);
		public decimal TotalCredit => ledgers.Sum(l => l.Credit);

		private IEnumerable<Classification> _classifications;
		public IEnumerable<Classification> classifications
		{
			get => _classifications;
			set
			{
				_classifications = value;
				OnPropertyChanged("classifications");
			}
		}

		private IEnumerable<Entity> _entities;
		public IEnumerable<Entity> entities
		{
			get => _entities;
			set
			{
				_entities = value;
				OnPropertyChanged("entities");
				OnPropertyChanged("IsMultiEntityMode");
			}
		}

		private IEnumerable<DataSet> _datasets;
		public IEnumerable<DataSet> datasets
		{
			get => _datasets;
			set
			{
				_datasets = value;
				OnPropertyChanged("datasets");
				OnPropertyChanged("NoDatasets");
			}
		}

		private Entity _selectedEntity;
		public Entity selectedEntity
		{
			get => _selectedEntity;
			set
			{
				// Only a real change raises the notice, and ViewModel_PropertyChanged then reloads
				// the datasets.
				if (_selectedEntity != value)
				{
					_selectedEntity = value;
					OnPropertyChanged(nameof(selectedEntity));
				}
			}
		}

		private DataSet _selectedDataSet;
		public DataSet selectedDataSet
		{
			get => _selectedDataSet;
			set
			{
				if (_selectedDataSet != value)
				{
					_selectedDataSet = value;
					// A null dataset, or one with no Source, leaves accountSystem as it was.
					if (_selectedDataSet != null && _selectedDataSet.Source != null)
						accountSystem = _selectedDataSet.Source.AccountSystem;
					OnPropertyChanged(nameof(selectedDataSet));
					OnPropertyChanged("NoDatasetSelected");
					OnPropertyChanged("IsValid");
					OnPropertyChanged("ShowMovementJournalComment");
					OnPropertyChanged("NotExcelDataSet");
				}
			}
		}

		private AccountSystem _accountSystem;
		public AccountSystem accountSystem
		{
			get => _accountSystem;
			set
			{
				if (_accountSystem != value)
				{
					_accountSystem = value;
					OnPropertyChanged("accountSystem");
				}
			}
		}

		public bool BlanksOnly { get; set; }

		private EditableLedgerRepository ledgerRepository { get; set; }
		private ClassificationRepository classificationRepository { get; set; }
		private EntityRepository entityRepository { get; set; }
		private DataSetsRepository datasetsRepository { get; set; }

		public ICommand OKCommand { get; set; }
		public ICommand ConvertToJournalCommand { get; set; }
		public ICommand CancelCommand { get; set; }
		public ICommand SelectCommand { get; set; }
		public ICommand ClassifyCommand { get; set; }
		public ICommand OpenMelrivexCommand { get; set; }

		public ExcelImportViewModel(Excel.Workbook workbook, List<EditableLedger> trialBalance, MetroWindow _window)
		{
			// Initialize Objects
			Workbook = workbook;
			_currentDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
			window = _window;
			
			ledgerRepository = new EditableLedgerRepository();
			classificationRepository = new ClassificationRepository();
			entityRepository = new EntityRepository();
			datasetsRepository = new DataSetsRepository();

			// Setup Trial Balance
			ledgers = new ObservableCollection<EditableLedger>(trialBalance);
			// Rows added later get the same property handler as the initial rows subscribed below.
			ledgers.CollectionChanged += LedgersChanged;
			// Setup PropertyChange even on all of the loaded ledgers
			foreach (EditableLedger ledger in ledgers)
				ledger.PropertyChanged += LedgerPropertyChanged;

			BlanksOnly = true;

			// While importing to a workbook, the connection string shouldn't change
			connectionString = ExcelAddin.Common.Utils.filePath;
			// This is not awaited, so construction goes on while the connection runs. IsLoading is
			// already true before the first await.
			AttemptConnection();
			// Setup Commands
			OKCommand = new ExcelImportCommands.OKCommand(this);
			ConvertToJournalCommand = new ExcelImportCommands.ConvertToJournalCommand(this);
			CancelCommand = new ExcelImportCommands.CancelCommand(this);
			SelectCommand = new ExcelImportCommands.SelectCommand(this);
			ClassifyCommand = new ExcelImportCommands.ClassifyCommand(this);
			OpenMelrivexCommand = new ExcelImportCommands.OpenMelrivexCommand(this);

			// If the Entity changed make sure to only show it's data sets for processing
			PropertyChanged += ViewModel_PropertyChanged;
		}

		private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only the entity selection triggers a reload; other property changes are ignored
			// here.
			if (e.PropertyName == "selectedEntity")
			{
				ReloadDataSets();
			}
		}

		/// <summary>
		/// Old rows are detached first so a removed ledger no longer drives totals or validity.
		/// </summary>
		public void LedgersChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Clean up old items
			if (e.OldItems != null)
				foreach (EditableLedger ledger in e.OldItems)
					ledger.PropertyChanged -= LedgerPropertyChanged;

			// Setup new items
			if (e.NewItems != null)
				foreach (EditableLedger ledger in e.NewItems)
					ledger.PropertyChanged += LedgerPropertyChanged;
		}

		/// <summary>
		/// Debit and Credit edits refresh the totals, and any ledger edit re-announces IsValid,
		/// since account names and classifications also affect it.
		/// </summary>
		public void LedgerPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// If our item is a ledger then we need to update properties on the parent class when items on the ledger change
			if (sender is EditableLedger)
			{
				// Update Totals if the amounts have changed
				if (e.PropertyName == "Debit" || e.PropertyName == "Credit")
				{
					CalculateTotals();
				}

				// Update Errors
				OnPropertyChanged("IsValid");
			}
		}

		internal void ReloadDataSets()
		{
			// All normal datasets are read first, then narrowed to the chosen entity's. With no
			// entity chosen, the full list stays.
			datasets = datasetsRepository.ReadAllNormal(keepCon: false);

			// If an entity has been chosen then only show the data sets for that entity
			if (selectedEntity != null)
				datasets = datasets.Where(d => d.EntityId == selectedEntity.Id);
		}

		/// <summary>
		/// The database work runs on a worker thread. An empty connection string just marks the
		/// connection inactive, with no dialog. A failed setup or exception sets loadingError, and
		/// the dialog is shown after loading ends.
		/// </summary>
		internal async System.Threading.Tasks.Task AttemptConnection()
		{
			IsLoading = true;
			bool loadingError = false;
			try
			{
			await Task.Run(() =>
			{
				if (string.IsNullOrEmpty(connectionString))
				{
					IsActiveConnection = false;
					return;
				}
				Database.Setup(connectionString);
				if (Database.HasActiveConnection)
				{
					IsActiveConnection = true;

					// Runs while the connection is still open; the connection is closed only after
					// the data is loaded.
					ReloadData();

					// Close database conneciton more code to run after
					Database.CloseOpenConnection();
				}
				else
				{
					loadingError = true;
					// Clearing the string makes ValidateConnection fail, so the form cannot pass
					// IsValid after a failed connection.
					connectionString = null;
					IsActiveConnection = false;
				}
			});
			}
			catch
			{
				loadingError = true;
				IsActiveConnection = false;
			}
			// Cleared before the error dialog, so the busy state does not stay on behind the
			// message.
			IsLoading = false;

			if (loadingError && window != null)
			{
				await DialogManager.ShowMessageAsync(window, "Unable to open", $"Failed to access database. {Database.ConnectionErrorString}");
			}
		}

		internal void ReloadData()
		{

			// Classifications are read only when none are held yet; entities and datasets are
			// re-read on every call.
			if (classifications.IsEmpty())
				classifications = classificationRepository.ReadAll(keepCon: false);

			entities = entityRepository.ReadAll(keepCon: false);
			ReloadDataSets();
		}

		internal void CalculateTotals()
		{
			OnPropertyChanged("TotalDebit");
			OnPropertyChanged("TotalCredit");
		}

		#region Validation
		/// <summary>
		/// The empty name reaches the default branch of the indexer, so the object-level error is
		/// always empty.
		/// </summary>
		public virtual string Error => this[string.Empty];

		/// <summary>
		/// Checks run in this order and stop at the first failure; the field-level messages come
		/// from the indexer.
		/// </summary>
		public bool IsValid()
		{
			if (ValidateBalance() != string.Empty)
				return false;
			if (ValidateDataSet() != string.Empty)
				return false;
			if (ValidateConnection() != string.Empty)
				return false;
			if (ValidateAccountNames() != string.Empty)
				return false;
			if (ValidateClassifications() != string.Empty)
				return false;
			return true;
		}

		/// <summary>
		/// Only four bound names have rules; every other name returns an empty message.
		/// </summary>
		public string this[string columnName]
		{
			get
			{
				string message = null;

				switch (columnName)
				{
					case "TotalDebit":
						message = ValidateBalance();
						break;
					case "TotalCredit":
						message = ValidateBalance();
						break;
					case "selectedDataSet":
						message = ValidateDataSet();
						break;
					case "connectionString":
						message = ValidateConnection();
						break;
					default:
						message = String.Empty;
						break;
				}
				return message;
			}
		}

		private string ValidateBalance()
		{
			// Exact decimal equality is needed, so debit 100.00 against credit 99.99 fails.
			if (TotalDebit != TotalCredit)
				return "Imported data must be in balance";
			else
				return string.Empty;
		}

		private string ValidateDataSet()
		{
			if (selectedDataSet == null)
				return "Must select a dataset to import to";
			else
				return string.Empty;
		}

		private string ValidateConnection()
		{
			if (string.IsNullOrEmpty(connectionString))
				return "Must be connected to a melrivex file";
			else
				return string.Empty;
		}

		private string ValidateAccountNames()
		{
			// A single row with a null or empty account name fails the check.
			if (ledgers.Where(l => string.IsNullOrEmpty(l.AccountName)).Count() >= 1)
				return "All trial balance lines must have an account name";
			else
				return string.Empty;
		}

		private string ValidateClassifications()
		{
			// One row with a null or empty ClassificationId fails the check.
			if (ledgers.Where(l => string.IsNullOrEmpty(l.ClassificationId)).ToList().Count >= 1)
				return "All trial balance lines must have a classification";
			else
				return string.Empty;
		}
		#endregion
	}
}
