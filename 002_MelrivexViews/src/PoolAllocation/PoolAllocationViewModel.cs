/*
 * A view model that lists the assets of one entity for a chosen depreciation year, to be allocated
 * to a pool. Two flags select whether the taxation filter, the accounting filter or both are
 * applied. Changing either flag after construction reruns the query. The constructor sets both
 * flags before Initialised is true, so their setters do not refresh, and then loads the assets
 * once itself. RefreshAssets runs the query on a pool task but blocks until it finishes, so
 * IsLoading is true only for the length of that call.
 */
using Melrivex.Common;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Melrivex.Views.PoolAllocation;

/// <summary>
/// Pool Allocation View Model
/// </summary>
public class PoolAllocationViewModel : ViewModelBase
{
    private bool _IsLoading;
    private bool _AllocateTaxation = false;
    private bool _AllocateAccounting = false;

    /// <summary>
    /// These repositories are created once per view model and reused by every refresh.
    /// </summary>
    public readonly AssetRepository assetRepository = new AssetRepository();
    public readonly AssetGroupRepository assetGroupRepository = new AssetGroupRepository();

    public MahApps.Metro.Controls.MetroWindow Window { get; set; }
    public DepreciationYear Year { get; set; }
    public IEnumerable<DepreciationYear> Years { get; set; }
    /// <summary>
    /// This stays false until the first explicit RefreshAssets in the constructor has run, which
    /// stops the flag setters from querying during setup.
    /// </summary>
    private bool Initialised { get; set; } = false;
    public bool IsLoading
    {
        get { return _IsLoading; }
        set { _IsLoading = value; OnPropertyChanged("IsLoading"); }
    }
    public bool AllocateTaxation
    {
        get { return _AllocateTaxation; }
        set { 
                _AllocateTaxation = value; OnPropertyChanged("AllocateTaxation");
                // A refresh runs after each flag change once the view model is initialised, so the
                // list always matches the current flags.
                if(Initialised)
                {
                    RefreshAssets();                  
                }
            }
    }
    public bool AllocateAccounting
    {
        get { return _AllocateAccounting; }
        set
        {
            _AllocateAccounting = value; OnPropertyChanged("AllocateAccounting");
            if (Initialised)
            {
                RefreshAssets();
            }
        }
    }

    public bool IsAllocated { get; set; } = false;
    public DepreciationPool Pool { get; set; }
    public string YearDescription { get; set; }
    private ObservableCollection<Asset> _Assets;
    /// <summary>
    /// Each refresh replaces the whole collection instead of editing it, and the setter raises a
    /// change notification for the binding.
    /// </summary>
    public ObservableCollection<Asset> Assets
    {
        get { return _Assets; }
        set { _Assets = value; OnPropertyChanged("Assets"); }
    }

    public ICommand OKCommand { get; set; }
    public ICommand AllocateCommand { get; set; }
    public ICommand SelectAllCommand { get; set; }
    public ICommand UnselectAllCommand { get; set; }
        
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="window"></param>
    /// <param name="year"></param>
    public PoolAllocationViewModel(MahApps.Metro.Controls.MetroWindow window, DepreciationYear year)
    {
        Window = window;
        Year = year;
        // Years holds every depreciation year of the year's entity, not only the one being
        // allocated.
        Years = new DepreciationYearRepository().ReadAll(year.EntityId, false);
        YearDescription = year.Year.ToString() + " Financial Year";

        // Both filters default to on. These assignments run before Initialised is set, so they do
        // not start a refresh.
        AllocateTaxation = true;
        AllocateAccounting = true;

        RefreshAssets();
        Initialised = true;
        
        // The commands are created only after the first asset load has completed.
        OKCommand = new OKCommand(this);
        AllocateCommand = new AllocateCommand(this);
        SelectAllCommand = new SelectAllCommand(this);
        UnselectAllCommand = new UnselectAllCommand(this);
    }

    public void RefreshAssets()
    {
        IsLoading = true;

        // Wait blocks the caller until the query ends, so IsLoading is reset only after Assets has
        // been replaced. An exception in the task surfaces from Wait wrapped in an
        // AggregateException, which skips the reset.
        Task.Run(() =>
        {
            RefreshAssetsMethod();

        }).Wait();

        IsLoading = false;
    }

    /// <summary>
    /// Refreshes the assets
    /// </summary>
    private void RefreshAssetsMethod()
    {
        // Setup a list of group ids
        IEnumerable<AssetGroup> groups = assetGroupRepository.Find(new { Year.EntityId }, false);
        
        // Retrieve the list of assets and add filter
        IEnumerable<Asset> list = assetRepository.Find(new { AssetGroupId = groups.Select(g => g.Id).ToArray() }, false).ToList();
        list.AddYearFilter(Year);

        // Filter the list
        if (AllocateTaxation == true)
        {
            // Unpooled assets always qualify, as in AssignPool.
            // Pooled assets qualify by the year they entered the pool. Assets pooled from the start
            // (the Pool method) use CommenceCalculationYear instead. Both hold year Ids: with Year.Id
            // 3, a Pool method asset with CommenceCalculationYear 3 passes whatever its
            // YearEnteredPool is.
            list = list.Where(a => a.Taxation.DepreciationPool == DepreciationPool.NotSelected
                                    || (
                                            (a.Taxation.DepreciationMethod != DepreciationMethod.PrimeCostImmediateWrite && a.Taxation.YearEnteredPool == Year.Id)
                                            ||
                                            (a.Taxation.DepreciationMethod == DepreciationMethod.PrimeCostImmediateWrite && a.Taxation.CommenceCalculationYear == Year.Id)
                                        )
                       )
                       .Where(a => a.Taxation.FirstYear.Year <= Year.Year)
                       .Where(a => a.Taxation.IsDisposed == false || a.Taxation.DisposalDate_DateTime >= Year.StartDate_DateTime);
        }
        // The accounting filter runs on the result of the taxation filter, so with both flags on
        // an asset must pass both. With both off, every asset from the entity's groups is listed.
        if (AllocateAccounting == true)
        {
            // Assets disposed before the year starts are dropped, while those disposed on or after
            // the start date stay listed.
            list = list.Where(a => a.Accounting.DepreciationPool == DepreciationPool.NotSelected
                                    || (
                                            (a.Accounting.DepreciationMethod != DepreciationMethod.PrimeCostImmediateWrite && a.Accounting.YearEnteredPool == Year.Id)
                                            ||
                                            (a.Accounting.DepreciationMethod == DepreciationMethod.PrimeCostImmediateWrite && a.Accounting.CommenceCalculationYear == Year.Id)
                                        )
                       )
                       .Where(a => a.Accounting.FirstYear.Year <= Year.Year)
                       .Where(a => a.Accounting.IsDisposed == false || a.Accounting.DisposalDate_DateTime >= Year.StartDate_DateTime);
        }
        
        // ToList evaluates the deferred Where chain once here, rather than each time the grid
        // enumerates the list.
        Assets = new ObservableCollection<Asset>(list.ToList());
    }
}
