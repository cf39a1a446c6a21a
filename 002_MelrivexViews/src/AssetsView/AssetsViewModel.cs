/*
 * Drives the assets screen. Choosing an entity loads its asset groups and depreciation years.
 * Choosing a year rebuilds the pooling and report controls, and choosing a group loads its assets.
 * The property setters cascade: selectedEntity clears the group and assets, reloads groups, then
 * calls RefreshData, which reloads Years; the Years setter picks SelectedYear, which calls
 * RefreshData(false). The last entity and year are stored in the settings repository and restored
 * whenever those lists are set. Exactly one of the three Show flags is true at any time, and
 * RefreshScreen re-announces all of them together.
 */
namespace Melrivex.Views.AssetsView
{
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Data;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Threading;

	using Common;
	using Common.DTOs;
	using Common.Utilities;
	using GongSolutions.Wpf.DragDrop;
	using MahApps.Metro.Controls.Dialogs;
	using Views.DepreciationReports;

	internal class AssetsViewModel : ViewModelBase, IDropTarget
	{
		private readonly Dispatcher _currentDispatcher;

		private readonly EntityRepository entityRepository;
		private readonly AssetGroupRepository assetGroupRepository;
		private readonly AssetRepository assetRepository;
		private readonly DepreciationRecordRepository depreciationRecordRepository;
		private readonly SettingsRepository settingsRepository;

		private IEnumerable<Entity> _Entities;

		private Entity _selectedEntity;
		private ObservableCollection<DepreciationYear> _Years;
		private DepreciationYear _SelectedYear;
		private DepreciationType _SelectedDepreciationType;
		private bool _ExpandPreviouslyDisposed;
		private UserControl _ReportContent;
		private UserControl _PoolingContent;
		private ObservableCollection<AssetGroup> _AssetGroups;
		private AssetGroup _selectedAssetGroup;

		private ObservableCollection<Asset> _Assets;

		/// <summary>
		/// True until an entity is chosen. When it is true, ShowCreateYear and ShowMainScreen are
		/// both false.
		/// </summary>
		public bool ShowSelectEntity
		{
			get { return this.selectedEntity == null; }
		}

		public bool ShowCreateYear
		{
			get
			{
				return !this.ShowSelectEntity && (this.Years == null || this.Years.Count == 0);
			}
		}

		public bool ShowMainScreen
		{
			get { return !this.ShowCreateYear && !this.ShowSelectEntity; }
		}

		public bool IsMultiEntityMode => Central.IsMultiEntityMode();

		public void RefreshScreen()
		{
			this.OnPropertyChanged("ShowSelectEntity");
			this.OnPropertyChanged("ShowCreateYear");
			this.OnPropertyChanged("ShowMainScreen");
		}

		public IEnumerable<Entity> Entities
		{
			get
			{
				return this._Entities;
			}
			set
			{
				this._Entities = value;
				// Restores the stored entity id. If the setting is missing, unparsable (TryParse
				// leaves 0) or names no listed entity, the first entity is used instead; for
				// example, a stored "7" with no entity 7 selects the first one. Assigning
				// selectedEntity starts the full load. An empty list gives null, which changes
				// nothing if no entity was selected.
				if (this.Entities != null)
				{
					// set last used entity
					int entityId = 0;
					int.TryParse(this.settingsRepository.GetSetting("AssetEntitySelected"), out entityId);
					this.selectedEntity = Entities.FirstOrDefault(e => e.Id == entityId) ?? Entities.FirstOrDefault();
				}

				this.OnPropertyChanged("Entities");
			}
		}

		public Entity selectedEntity
		{
			get
			{
				return this._selectedEntity;
			}
			set
			{
				// Reference comparison: assigning the entity that is already selected reloads
				// nothing.
				if (this._selectedEntity != value)
				{
					this._selectedEntity = value;
					// Clearing the group first lets the AssetGroups setter below auto-select the
					// new entity's first group, because it only does so when no group is selected.
					this.selectedAssetGroup = null;
					this.Assets = null;

					if (this._selectedEntity != null)
					{
						// Stored so the next construction of this view model restores this entity
						// through the Entities setter.
						this.settingsRepository.SetSetting("AssetEntitySelected", value.Id.ToString());
						this.AssetGroups = new ObservableCollection<AssetGroup>(this.assetGroupRepository.Find(new { EntityId = value.Id }, false));
					}
					else
					{
						// An empty string fails TryParse on restore, so the id becomes 0 and the
						// first entity is chosen.
						this.settingsRepository.SetSetting("AssetEntitySelected", string.Empty);
						this.AssetGroups = null;
						this.Years = null;
					}

					this.OnPropertyChanged("selectedEntity");
					this.RefreshScreen();
					this.RefreshData();
				}
			}
		}

		public ObservableCollection<DepreciationYear> Years
		{
			get
			{
				return this._Years;
			}
			set
			{
				this._Years = value;
				if (this._Years != null)
				{
					// set last used year
					int year = 0;
					string s = this.settingsRepository.GetSetting("AssetYearSelected");
					int.TryParse(s, out year);
					// Falls back to the last year. RefreshData loads years sorted ascending, so
					// this is the latest year. For example, a stored 2019 that is not in the list
					// picks the highest year.
					this.SelectedYear = this.Years.FirstOrDefault(y => y.Year == year) ?? this.Years.LastOrDefault();
				}

				this.OnPropertyChanged("Years");
			}
		}

		public DepreciationYear SelectedYear
		{
			get
			{
				return this._SelectedYear;
			}
			set
			{
				// A null value is ignored, so SelectedYear keeps its previous year even when an
				// empty year list yields null.
				if (value != null)
				{
					this._SelectedYear = value;
					this.settingsRepository.SetSetting("AssetYearSelected", value.Year.ToString());
					this.OnPropertyChanged("SelectedYear");
					this.RefreshScreen();
					// Passes false so years are not reloaded. Reloading would re-enter the Years
					// setter, set SelectedYear again and loop.
					this.RefreshData(false);
				}
			}
		}

		public DepreciationType SelectedDepreciationType
		{
			get
			{
				return this._SelectedDepreciationType;
			}
			set
			{
				this._SelectedDepreciationType = value;
				this.OnPropertyChanged("SelectedDepreciationType");
				this.RefreshData();
			}
		}


		public bool ExpandPreviouslyDisposed
		{
			get
			{
				return this._ExpandPreviouslyDisposed;
			}
			set
			{
				this._ExpandPreviouslyDisposed = value;
				this.OnPropertyChanged("ExpandPreviouslyDisposed");

				this.RefreshData();
			}
		}

		public UserControl ReportContent
		{
			get
			{
				return this._ReportContent;
			}
			set
			{
				this._ReportContent = value;
				this.OnPropertyChanged("ReportContent");
			}
		}

		public UserControl PoolingContent
		{
			get
			{
				return this._PoolingContent;
			}
			set
			{
				this._PoolingContent = value;
				this.OnPropertyChanged("PoolingContent");
			}
		}

		public ObservableCollection<AssetGroup> AssetGroups
		{
			get
			{
				return this._AssetGroups;
			}
			set
			{
				this._AssetGroups = value;

				// Only fills an empty selection, so an existing group choice survives a list
				// replacement such as the one after a drag-and-drop reorder.
				if (this.AssetGroups != null && this.selectedAssetGroup == null)
				{
					this.selectedAssetGroup = value.FirstOrDefault();
				}

				this.OnPropertyChanged("AssetGroups");
			}
		}

		public AssetGroup selectedAssetGroup
		{
			get
			{
				return this._selectedAssetGroup;
			}
			set
			{
				// No equality check: assigning the same group reloads its assets. RefreshData
				// relies on this to refresh the asset list.
				this._selectedAssetGroup = value;
				if (this._selectedAssetGroup != null)
				{
					// assets
					this.Assets = new ObservableCollection<Asset>(this.assetRepository.FindPOCO(new { AssetGroupId = this._selectedAssetGroup.Id }, false).AttachPOCO());
				}
				else
				{
					this.Assets = null;
				}

				this.OnPropertyChanged("selectedAssetGroup");
			}
		}


		public ObservableCollection<Asset> Assets
		{
			get
			{
				return this._Assets;
			}
			set
			{
				this._Assets = value;
				this.OnPropertyChanged("Assets");
			}
		}

		public ICommand AddAssetGroupCommand { get; set; }

		public ICommand EditAssetGroupCommand { get; set; }

		public ICommand DeleteAssetGroupCommand { get; set; }

		public ICommand AddAssetCommand { get; set; }

		public ICommand EditAssetCommand { get; set; }

		public ICommand DeleteAssetCommand { get; set; }

		public ICommand CreateFirstYearCommand { get; set; }

		public ICommand EditYearsCommand { get; set; }

		public ICommand RecalculateCommand { get; set; }

		public ICommand ManagePoolBalancesCommand { get; set; }

		public ICommand AllocateAssetsToPoolCommand { get; set; }

		public ICommand AssetImportCommand { get; set; }

		/// <summary>
		/// Setting Entities here already restores an entity and loads its groups, years and report
		/// content before any command exists. Each command except AssetImportCommand receives this
		/// view model.
		/// </summary>
		public AssetsViewModel()
		{
			this._currentDispatcher = Dispatcher.CurrentDispatcher;

			this.entityRepository = new EntityRepository();
			this.assetGroupRepository = new AssetGroupRepository();
			this.assetRepository = new AssetRepository();
			this.depreciationRecordRepository = new DepreciationRecordRepository();
			this.settingsRepository = new SettingsRepository();

			this.Entities = this.entityRepository.ReadAll();

			this.AddAssetGroupCommand = new AddAssetGroupCommand(this);
			this.EditAssetGroupCommand = new EditAssetGroupCommand(this);
			this.DeleteAssetGroupCommand = new DeleteAssetGroupCommand(this);

			this.AddAssetCommand = new AddAssetCommand(this);
			this.EditAssetCommand = new EditAssetCommand(this);
			this.DeleteAssetCommand = new DeleteAssetCommand(this);

			this.CreateFirstYearCommand = new CreateFirstYearCommand(this);
			this.EditYearsCommand = new EditYearsCommand(this);
			this.RecalculateCommand = new RecalculateCommand(this);
			this.ManagePoolBalancesCommand = new ManagePoolBalancesCommand(this);
			this.AllocateAssetsToPoolCommand = new AllocateAssetsToPoolCommand(this);

			this.AssetImportCommand = new AssetImportCommand();
		}

		/// <summary>
		/// With updateYears true and an entity chosen, years are reloaded in ascending Year order.
		/// Pooling content needs both an entity and a year. Accounting selects the accounting
		/// pooling report, and any other type selects taxation. The report year is read back from
		/// the stored setting rather than from SelectedYear. Finally, the selected group is
		/// re-assigned to itself to reload its assets.
		/// </summary>
		public void RefreshData(bool updateYears = true)
		{
			if (this.selectedEntity != null & updateYears)
			{
				// Years
				this.Years = new ObservableCollection<DepreciationYear>((new DepreciationYearRepository()).Find(new { EntityId = this.selectedEntity.Id }, false).OrderBy(y => y.Year));
			}

			// Pooling
			if (this.selectedEntity != null && this.SelectedYear != null)
			{
				var model = new DepreciationReport(this.selectedEntity.Id, this.SelectedYear)
				{
					Year = this.SelectedYear,
					ReportType = this.SelectedDepreciationType == DepreciationType.Accounting ? DepreciationReportType.PoolingAccounting : DepreciationReportType.PoolingTaxation
				};

				var pooling = new Pooling(model);
				// The pooling control's own view model is refreshed with the disposed-asset
				// expansion flag before it is shown.
				pooling.ViewModel.RefreshData(this.ExpandPreviouslyDisposed);

				this.PoolingContent = pooling;
			}
			else
			{
				this.PoolingContent = null;
			}


			// report
			if (this.selectedEntity != null && !this.Years.IsEmpty())
			{
				// set last used year
				int year = 0;
				int.TryParse(this.settingsRepository.GetSetting("AssetYearSelected"), out year);
				var selectedYear = this.Years.FirstOrDefault(y => y.Year == year) ?? this.Years.LastOrDefault();
				this.ReportContent = new Wrapper(new DepreciationReport(this.selectedEntity.Id, selectedYear));
			}
			else
			{
				this.ReportContent = null;
			}

			// assets/groups
			this.selectedAssetGroup = this.selectedAssetGroup;
		}

		/// <summary>
		/// Offers an insert-style move while the pointer is over an item. Over empty space the
		/// effect is None, so no drop happens there.
		/// </summary>
		void IDropTarget.DragOver(IDropInfo dropInfo)
		{
			dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
			dropInfo.Effects = DragDropEffects.Move;

			if (dropInfo.TargetItem == null)
			{
				dropInfo.Effects = DragDropEffects.None;
			}
		}

		/// <summary>
		/// The dragged items are cast to AssetGroup and reordered relative to the target at the
		/// insert position. The groups are then rebuilt sorted by SortOrder so the list shows the
		/// new order. If the cast or reorder throws, the exception goes no further and the list is
		/// not rebuilt.
		/// </summary>
		void IDropTarget.Drop(IDropInfo dropInfo)
		{
			try
			{
				var reorder = dropInfo.DragInfo.SourceItems.Cast<AssetGroup>();
				this.assetGroupRepository.Reorder(reorder, dropInfo.TargetItem as AssetGroup, dropInfo.InsertPosition, this.AssetGroups);
				this.AssetGroups =
					new ObservableCollection<AssetGroup>(this.AssetGroups.OrderBy(a => a.SortOrder));
			}
			catch { }
		}


	}
}
