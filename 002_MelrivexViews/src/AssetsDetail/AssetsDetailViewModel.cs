/*
 * Binds an Asset and its Taxation and Accounting depreciation groups to the detail window for
 * editing. The constructor checks the asset and starts an edit on it. It then sets a Differs flag
 * for each shared field by comparing the two groups, loads the selectable years and subscribes to
 * changes in both groups and in Additions. While a field's Differs flag is false, a change to that
 * field in Taxation is copied to Accounting. Most property changes on either group then rerun
 * RecalculateDepreciationRecords through the shared DepreciationGroupRepository and refresh
 * DisplayedRecords for the group chosen by DisplayType. The commands call back into
 * UpdateCalculationsAsync, and closing the window cancels the pending edit.
 */
using MahApps.Metro.Controls;
using Melrivex.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Melrivex.Views.AssetsDetail
{
    public class AssetsDetailViewModel : ValidationViewModelBase<Asset>
    {

        private readonly Dispatcher CurrentDispatcher;

        #region Public properties

        /// <summary>
        /// The commands use this window as the owner of their MahApps message dialogs; it is null
        /// unless one was passed to the constructor.
        /// </summary>
        public MetroWindow Window { get; set; }

        public Asset Asset { get; set; }

        /// <summary>
        /// These pass-through properties write straight into Asset and raise change notification
        /// under their own name.
        /// </summary>
        public string Name { get => Asset.Name; set { Asset.Name = value; OnPropertyChanged(); } }
        public string Identifier { get => Asset.Identifier; set { Asset.Identifier = value; OnPropertyChanged(); } }
        public string Description { get => Asset.Description; set { Asset.Description = value; OnPropertyChanged(); } }
        /// <summary>
        /// A parsable stored value is shown in display format; text that does not parse is stored
        /// and shown exactly as typed.
        /// </summary>
        public string AcquisitionDate
        {
            get => DateTime.TryParse(Asset.AcquisitionDate, out DateTime date) ? DateConv.DateToDisplay(date) : Asset.AcquisitionDate;
            // Each group whose commencement date still equals the old acquisition date moves with
            // it, and the comparison runs before the asset's value is overwritten. Example:
            // acquisition and Taxation commencement both equal the old date while Accounting has
            // its own date; only Taxation follows the new date. Both property names are notified
            // because they share one field.
            set { if (DateTime.TryParse(value, out DateTime date)) { if (Taxation.CommenceDepreciationDate == Asset.AcquisitionDate) Taxation.CommenceDepreciationDate_DateTime = date; if (Accounting.CommenceDepreciationDate == Asset.AcquisitionDate) Accounting.CommenceDepreciationDate_DateTime = date; Asset.AcquisitionDate = DateConv.DateToSQL(date); } else { Asset.AcquisitionDate = value; } OnPropertyChanged(); OnPropertyChanged(nameof(AcquisitionDate_DateTime)); }
        }
        /// <summary>
        /// An unset (default) date is shown as the prior financial year end counted from today, but
        /// nothing is stored until the user picks a date.
        /// </summary>
        public DateTime AcquisitionDate_DateTime { get => Asset.AcquisitionDate_DateTime == default ? new FYDates(DateTime.Today).priorFYEnd : Asset.AcquisitionDate_DateTime; set { Asset.AcquisitionDate_DateTime = value; OnPropertyChanged(nameof(AcquisitionDate)); OnPropertyChanged(nameof(AcquisitionDate_DateTime)); } }

        public bool IsMotorVehicle { get => Asset.IsMotorVehicle; set { Asset.IsMotorVehicle = value; OnPropertyChanged(); } }
        public bool IsIntangible { get => Asset.IsIntangible; set { Asset.IsIntangible = value; OnPropertyChanged(); } }
        public ObservableCollection<Addition> Additions { get; set; }

        public DepreciationGroup Taxation { get => Asset.Taxation; }
        public DepreciationGroup Accounting { get => Asset.Accounting; }

        /// <summary>
        /// Kept in step with Taxation's DepreciationPool setting by the constructor and by
        /// Taxation_PropertyChanged.
        /// </summary>
        public bool IsGeneralPool { get => _IsGeneralPool; set { _IsGeneralPool = value; OnPropertyChanged(); } }

        /// <summary>
        /// Uses the same default-date fallback as AcquisitionDate_DateTime, here for each group's
        /// commencement and disposal dates; the fallback is only displayed, never stored.
        /// </summary>
        public DateTime Taxation_CommenceDepreciationDate_DateTime { get => Asset.Taxation.CommenceDepreciationDate_DateTime == default ? new FYDates(DateTime.Today).priorFYEnd : Asset.Taxation.CommenceDepreciationDate_DateTime; set { Asset.Taxation.CommenceDepreciationDate_DateTime = value; OnPropertyChanged(); } }
        public DateTime Accounting_CommenceDepreciationDate_DateTime { get => Asset.Accounting.CommenceDepreciationDate_DateTime == default ? new FYDates(DateTime.Today).priorFYEnd : Asset.Accounting.CommenceDepreciationDate_DateTime; set { Asset.Accounting.CommenceDepreciationDate_DateTime = value; OnPropertyChanged(); } }

        public DateTime Taxation_DisposalDate_DateTime { get => Asset.Taxation.DisposalDate_DateTime == default ? new FYDates(DateTime.Today).priorFYEnd : Asset.Taxation.DisposalDate_DateTime; set { Asset.Taxation.DisposalDate_DateTime = value; OnPropertyChanged(); } }
        public DateTime Accounting_DisposalDate_DateTime { get => Asset.Accounting.DisposalDate_DateTime == default ? new FYDates(DateTime.Today).priorFYEnd : Asset.Accounting.DisposalDate_DateTime; set { Asset.Accounting.DisposalDate_DateTime = value; OnPropertyChanged(); } }

        /// <summary>
        /// Each Differs flag says whether Accounting may hold its own value for that field.
        /// Clearing a flag copies the Taxation value across at once, and while it stays false
        /// Taxation_PropertyChanged keeps copying later changes. Setting it true copies nothing.
        /// </summary>
        public bool CostDiffers { get => _CostDiffers; set { _CostDiffers = value; if (!value) Accounting.Cost = Taxation.Cost; OnPropertyChanged(); } }
        public bool CommenceDepreciationDateDiffers { get => _CommenceDepreciationDateDiffers; set { _CommenceDepreciationDateDiffers = value; if (!value) Accounting.CommenceDepreciationDate = Taxation.CommenceDepreciationDate; OnPropertyChanged(); } }
        public bool DepreciationMethodDiffers { get => _DepreciationMethodDiffers; set { _DepreciationMethodDiffers = value; if (!value) Accounting.DepreciationMethod = Taxation.DepreciationMethod; OnPropertyChanged(); } }
        public bool RateDiffers { get => _RateDiffers; set { _RateDiffers = value; if (!value) Accounting.Rate = Taxation.Rate; OnPropertyChanged(); } }
        public bool DepreciationPoolDiffers { get => _DepreciationPoolDiffers; set { _DepreciationPoolDiffers = value; if (!value) Accounting.DepreciationPool = Taxation.DepreciationPool; OnPropertyChanged(); } }
        public bool YearEnteredPoolDiffers { get => _YearEnteredPoolDiffers; set { _YearEnteredPoolDiffers = value; if (!value) Accounting.YearEnteredPool = Taxation.YearEnteredPool; OnPropertyChanged(); } }
        public bool OpeningCarryingAmountDiffers { get => _OpeningCarryingAmountDiffers; set { _OpeningCarryingAmountDiffers = value; if (!value) Accounting.OpeningCarryingAmount = Taxation.OpeningCarryingAmount; OnPropertyChanged(); } }
        public bool DisposalValueDiffers { get => _DisposalValueDiffers; set { _DisposalValueDiffers = value; if (!value) Accounting.DisposalValue = Taxation.DisposalValue; OnPropertyChanged(); } }
        public bool DisposalDateDiffers { get => _DisposalDateDiffers; set { _DisposalDateDiffers = value; if (!value) Accounting.DisposalDate = Taxation.DisposalDate; OnPropertyChanged(); } }

        /// <summary>
        /// Filled only when not testing. The first entry has a null Id and Year and sits ahead of
        /// the entity's years, which are in ascending order.
        /// </summary>
        public ObservableCollection<DepreciationYear> Years { get; set; }

        /// <summary>
        /// Holds a new sorted copy of the chosen group's records; the DisplayType setter rebuilds
        /// it.
        /// </summary>
        public ObservableCollection<DepreciationRecord> DisplayedRecords { get => _DisplayedRecords; set { _DisplayedRecords = value; OnPropertyChanged(); } }

        /// <summary>
        /// Setting this property, even to its current value, rebuilds DisplayedRecords from the
        /// Accounting or Taxation group with the newest year first. UpdateCalculations relies on
        /// that self-assignment to refresh the grid.
        /// </summary>
        public DepreciationType DisplayType
        {
            get => _DisplayType;
            set
            {
                _DisplayType = value;
                OnPropertyChanged(nameof(DisplayType));
                if (_DisplayType == DepreciationType.Accounting && Accounting != null)
                        DisplayedRecords = new ObservableCollection<DepreciationRecord>(Accounting.DepreciationRecords.OrderByDescending(r => r.Year.Year));
                else if (Taxation != null)
                        DisplayedRecords = new ObservableCollection<DepreciationRecord>(Taxation.DepreciationRecords.OrderByDescending(r => r.Year.Year));
                else
                        DisplayedRecords = null;
            }
        }

        public bool IsLoading { get => _IsLoading; set {_IsLoading = value; OnPropertyChanged(); } }

        public ICommand OKCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        public ICommand AddAdditionCommand { get; set; }
        public ICommand EditAdditionCommand { get; set; }
        public ICommand DeleteAdditionCommand { get; set; }
        public ICommand RecalculateCommand { get; set; }

        #endregion

        #region Public methods
        /// <summary>
        /// Throws ArgumentException before touching any state if the asset, its AssetGroup or
        /// either depreciation group is null. IsTesting skips the year lookup, so Years stays null.
        /// </summary>
        public AssetsDetailViewModel(Asset _Asset, MetroWindow _window = null, bool IsTesting = false)
        {
            if (_Asset == null)
            {
                throw new ArgumentException("Asset is null, cannot show the Asset Detail window");
            }
            if (_Asset.AssetGroup == null)
            {
                throw new ArgumentException("Asset does not belong to an Asset Group, cannot show the Asset Detail window");
            }
            if (_Asset.Taxation == null)
            {
                throw new ArgumentException("Asset does not have attached Taxation depreciation records, cannot show the Asset Detail window");
            }
            if (_Asset.Accounting == null)
            {
                throw new ArgumentException("Asset does not have attached Accounting depreciation records, cannot show the Asset Detail window");
            }

            CurrentDispatcher = Dispatcher.CurrentDispatcher;

            Window = _window;

            AssetRepository = new AssetRepository();

            // The asset becomes the object that OKCommand.CanExecute validates.
            validationItem = _Asset;

            Asset = _Asset;
            // BeginEdit opens the edit that CancelCommand and window closing cancel and that
            // OKCommand ends before saving.
            Asset.BeginEdit();

            // The change handlers are attached only further down, so the Taxation values these
            // setters copy into Accounting trigger no recalculation. For equal fields the copied
            // value is the same anyway.
            CostDiffers = Taxation.Cost != Accounting.Cost;
            CommenceDepreciationDateDiffers = Taxation.CommenceDepreciationDate != Accounting.CommenceDepreciationDate;
            DepreciationMethodDiffers = Taxation.DepreciationMethod != Accounting.DepreciationMethod;
            RateDiffers = Taxation.Rate != Accounting.Rate;
            DepreciationPoolDiffers = Taxation.DepreciationPool != Accounting.DepreciationPool;
            YearEnteredPoolDiffers = Taxation.YearEnteredPool != Accounting.YearEnteredPool;
            OpeningCarryingAmountDiffers = Taxation.OpeningCarryingAmount != Accounting.OpeningCarryingAmount;
            DisposalValueDiffers = Taxation.DisposalValue != Accounting.DisposalValue;
            DisposalDateDiffers = Taxation.DisposalDate != Accounting.DisposalDate;

            // Additions is a separate collection built from the asset's list; changes reach
            // Asset.Additions through Additions_CollectionChanged.
            Additions = new ObservableCollection<Addition>(Asset.Additions);

            if (!IsTesting)
            {
                // Years come from DepreciationYearRepository filtered by the asset group's
                // EntityId and sorted by Year.
                Years = new ObservableCollection<DepreciationYear>(new DepreciationYearRepository().Find(new { EntityId = Asset.AssetGroup.EntityId }).OrderBy(y => y.Year).ToList());
                Years.Insert(0, new DepreciationYear { NullableId = null, NullableYear = null });
            }

            // Gives DisplayedRecords its first contents from the Taxation group.
            DisplayType = DepreciationType.Taxation;

            OKCommand = new OKCommand(this);
            CancelCommand = new CancelCommand(this);

            AddAdditionCommand = new AddAdditionCommand(this);
            EditAdditionCommand = new EditAdditionCommand(this);
            DeleteAdditionCommand = new DeleteAdditionCommand(this);
            RecalculateCommand = new RecalculateCommand(this);


            Asset.Taxation.PropertyChanged += Taxation_PropertyChanged;
            Asset.Accounting.PropertyChanged += Accounting_PropertyChanged;
            Additions.CollectionChanged += Additions_CollectionChanged;

            IsGeneralPool = Taxation.DepreciationPool == DepreciationPool.Yes;

            // The repository is built around this asset alone, and every recalculation in
            // UpdateCalculations goes through it.
            DepreciationGroupRepository = new DepreciationGroupRepository(new List<Asset> { Asset });
            // Neither async overload contains an await, so this first recalculation of both groups
            // finishes before the constructor returns.
            UpdateCalculationsAsync();

        }

        /// <summary>
        /// Any add, remove or reset assigns the whole view model collection back to
        /// Asset.Additions, so the asset refers to the same list the grid edits.
        /// </summary>
        void Additions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Asset.Additions = Additions;
        }

        /// <summary>
        /// Mirrors Taxation into Accounting. Fields with a Differs flag are copied only while that
        /// flag is false; CommenceCalculationYear and ProvideOpeningBalances are copied every time.
        /// Example: with RateDiffers false, setting Taxation.Rate to 0.2 sets Accounting.Rate to
        /// 0.2, and the handler then ends by recalculating Taxation.
        /// </summary>
        void Taxation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DepreciationGroup.DepreciationPool)) IsGeneralPool = Taxation.DepreciationPool == DepreciationPool.Yes;

            if (e.PropertyName == nameof(DepreciationGroup.Cost) && !CostDiffers) Accounting.Cost = Taxation.Cost;
            if (e.PropertyName == nameof(DepreciationGroup.CommenceDepreciationDate) && !CommenceDepreciationDateDiffers) Accounting.CommenceDepreciationDate = Taxation.CommenceDepreciationDate;
            if (e.PropertyName == nameof(DepreciationGroup.DepreciationMethod) && !DepreciationMethodDiffers) Accounting.DepreciationMethod = Taxation.DepreciationMethod;
            if (e.PropertyName == nameof(DepreciationGroup.Rate) && !RateDiffers) Accounting.Rate = Taxation.Rate;
            if (e.PropertyName == nameof(DepreciationGroup.DepreciationPool) && !DepreciationPoolDiffers) Accounting.DepreciationPool = Taxation.DepreciationPool;
            if (e.PropertyName == nameof(DepreciationGroup.YearEnteredPool) && !YearEnteredPoolDiffers) Accounting.YearEnteredPool = Taxation.YearEnteredPool;
            if (e.PropertyName == nameof(DepreciationGroup.OpeningCarryingAmount) && !OpeningCarryingAmountDiffers) Accounting.OpeningCarryingAmount = Taxation.OpeningCarryingAmount;
            if (e.PropertyName == nameof(DepreciationGroup.DisposalValue) && !DisposalValueDiffers) Accounting.DisposalValue = Taxation.DisposalValue;
            if (e.PropertyName == nameof(DepreciationGroup.DisposalDate) && !DisposalDateDiffers) Accounting.DisposalDate = Taxation.DisposalDate;

            if (e.PropertyName == nameof(DepreciationGroup.CommenceCalculationYear)) Accounting.CommenceCalculationYear = Taxation.CommenceCalculationYear;
            if (e.PropertyName == nameof(DepreciationGroup.ProvideOpeningBalances)) Accounting.ProvideOpeningBalances = Taxation.ProvideOpeningBalances;

            //Special-case properties, but we don't want them to loop, or trigger updates if we use the normal updates below
            if (e.PropertyName == nameof(DepreciationGroup.DepreciationRecords)
                || e.PropertyName == nameof(DepreciationGroup.CommenceDepreciationDate_DateTime)
                || e.PropertyName == nameof(DepreciationGroup.CommenceDepreciationDate_Display)
                || e.PropertyName == nameof(DepreciationGroup.DisposalDate_DateTime)
                || e.PropertyName == nameof(DepreciationGroup.DisposalDate_Display)
                || e.PropertyName == nameof(DepreciationGroup.IsRateRelevant)
                || e.PropertyName == nameof(DepreciationGroup.IsYearEnteredPoolRelevant)) return;

            // Recalculates only the Taxation group and refreshes DisplayedRecords.
            UpdateCalculationsAsync(DepreciationType.Taxation);
        }

        /// <summary>
        /// Nothing is copied back here, so Accounting edits never change Taxation; apart from the
        /// listed properties, any change recalculates only the Accounting group.
        /// </summary>
        void Accounting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //Special-case properties, but we don't want them to loop, or trigger updates if we use the normal updates below
            if (e.PropertyName == nameof(DepreciationGroup.DepreciationRecords)
                || e.PropertyName == nameof(DepreciationGroup.CommenceDepreciationDate_DateTime)
                || e.PropertyName == nameof(DepreciationGroup.CommenceDepreciationDate_Display)
                || e.PropertyName == nameof(DepreciationGroup.DisposalDate_DateTime)
                || e.PropertyName == nameof(DepreciationGroup.DisposalDate_Display)
                || e.PropertyName == nameof(DepreciationGroup.IsRateRelevant)
                || e.PropertyName == nameof(DepreciationGroup.IsYearEnteredPoolRelevant)) return;

            UpdateCalculationsAsync(DepreciationType.Accounting);
        }

        /// <summary>
        /// Despite the async signature, the body runs synchronously, so callers get a task that has
        /// already completed, or faulted if the recalculation threw.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateCalculationsAsync()
        {
            UpdateCalculations(DepreciationType.Accounting, both: true);
        }
        /// <summary>
        /// Recalculates only the group named by method.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateCalculationsAsync(DepreciationType method)
        {
            UpdateCalculations(method, both: false);
        }

        /// <summary>
        /// When both is true, method is ignored, so the parameterless overload that passes
        /// Accounting still recalculates Taxation as well. Example: (Taxation, false) skips the
        /// first call and recalculates Taxation only.
        /// </summary>
        void UpdateCalculations(DepreciationType method, bool both)
        {
            if (both || method == DepreciationType.Accounting) DepreciationGroupRepository.RecalculateDepreciationRecords(Asset.Accounting);
            if (both || method == DepreciationType.Taxation) DepreciationGroupRepository.RecalculateDepreciationRecords(Asset.Taxation);
            DisplayType = DisplayType; //Force an update of DisplayedRecords so that it grabs the latest calculations for the group in view
        }


        /// <summary>
        /// Runs on every close: after OKCommand's EndEdit and Save, after CancelCommand's
        /// CancelEdit, and on a title-bar close. The asset's edit is cancelled in each case.
        /// </summary>
        public void OnWindowClosing(object sender, CancelEventArgs e)
        {
            if (Asset != null) {
                Asset.CancelEdit();
                Asset.Taxation.PropertyChanged -= Taxation_PropertyChanged;
            }
        }

        #endregion

        private bool _IsGeneralPool;
        public readonly AssetRepository AssetRepository;
        public readonly DepreciationGroupRepository DepreciationGroupRepository;

        /// <summary>
        /// Backing fields for the Differs flags; the constructor sets their starting values by
        /// comparing the two groups.
        /// </summary>
        private bool _CostDiffers;
        private bool _CommenceDepreciationDateDiffers;
        private bool _DepreciationMethodDiffers;
        private bool _RateDiffers;
        private bool _DepreciationPoolDiffers;
        private bool _YearEnteredPoolDiffers;
        private bool _OpeningCarryingAmountDiffers;
        private bool _DisposalValueDiffers;
        private bool _DisposalDateDiffers;

        private ObservableCollection<DepreciationRecord> _DisplayedRecords;

        private DepreciationType _DisplayType;
        private bool _IsLoading;
    }
}
