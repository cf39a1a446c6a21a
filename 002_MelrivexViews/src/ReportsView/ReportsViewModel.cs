/*
 * View model for editing a report template. The constructor loads sortings, layout records,
 * entities, entity types, divisions, columns, datasets, sub-reports, policies and depreciation
 * report columns from repositories, wraps several of them in CollectionViewSources for grouping
 * and sorting, and wires up the command objects. The display properties write straight through to
 * ReportTemplate, which is also the validation item. Choosing an entity sets the template's
 * EntityId, rebuilds the header lines and refilters datasets, and the PropertyChanged handler then
 * loads that entity's type; id 0 stands for a "Multiple" placeholder. Cloud templates load
 * asynchronously into a cache shared through AppState, and columns are reordered by drag and drop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Melrivex.Common;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Data;
using GongSolutions.Wpf.DragDrop;
using MahApps.Metro.Controls.Dialogs;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Melrivex.Views.ReportsView
{
    /// <summary>
    /// Validation runs against ReportTemplate, which the constructor assigns as validationItem.
    /// IDropTarget is served by DragOver and Drop, which reorder reportColumns.
    /// </summary>
    public class ReportsViewModel : ValidationViewModelBase<ReportTemplate>, IDropTarget
    {
        public ReportTemplate ReportTemplate { get; set; }
        public ReportsTemplateViewModel ReportsTemplateViewModel { get; set; }

        #region Display properties
        private bool _isLoading;
        /// <summary>
        /// True only while LoadCloudReportTemplates runs; its finally block clears it on success
        /// and on failure alike.
        /// </summary>
        public bool IsLoading { get { return _isLoading; } set { _isLoading = value; OnPropertyChanged("IsLoading"); } }

        /// <summary>
        /// Name, HeaderLine1, HeaderLine2 and UseTradingAccounts hold no state of their own: each
        /// setter writes to ReportTemplate and raises the change so bindings refresh.
        /// </summary>
        public string Name
        {
            get { return ReportTemplate.Name; }
            set { ReportTemplate.Name = value; this.OnPropertyChanged("Name"); }
        }
        public string HeaderLine1
        {
            get { return ReportTemplate.HeaderLine1; }
            set { ReportTemplate.HeaderLine1 = value; this.OnPropertyChanged("HeaderLine1"); }
        }
        public string HeaderLine2
        {
            get { return ReportTemplate.HeaderLine2; }
            set { ReportTemplate.HeaderLine2 = value; this.OnPropertyChanged("HeaderLine2"); }
        }

        public bool UseTradingAccounts
        {
            get { return ReportTemplate.UseTradingAccounts; }
            set { ReportTemplate.UseTradingAccounts = value; this.OnPropertyChanged("UseTradingAccounts"); }
        }

        private IEnumerable<Common.DTOs.SmartWorkpapers.Melrivex.ReportTemplate> _cloudReportTemplates;
        /// <summary>
        /// Filled by LoadCloudReportTemplates, which always appends a last entry with Guid.Empty
        /// named "Select from file...".
        /// </summary>
        public IEnumerable<Common.DTOs.SmartWorkpapers.Melrivex.ReportTemplate> CloudReportTemplates
        {
            get
            {
                return _cloudReportTemplates;
            }
            set
            {
                _cloudReportTemplates = value;
                OnPropertyChanged("CloudReportTemplates");
            }
        }

        private Common.DTOs.SmartWorkpapers.Melrivex.ReportTemplate _cloudReportTemplate;
        /// <summary>
        /// The selected cloud template, defaulted by LoadCloudReportTemplates from AppState's
        /// default id or the first template with no FirmId.
        /// </summary>
        public Common.DTOs.SmartWorkpapers.Melrivex.ReportTemplate CloudReportTemplate
        {
            get
            {
                return _cloudReportTemplate;
            }
            set
            {
                _cloudReportTemplate = value;
                OnPropertyChanged("CloudReportTemplate");
            }
        }
        #endregion

        /// <summary>
        /// A null or 0 EntityId maps to the "Multiple" placeholder at index 0 of entities; any
        /// other id returns the matching entity, or null if there is none. For example, EntityId 7
        /// returns the entity whose Id is 7.
        /// </summary>
        public Entity entity
        {
            get
            {
                if ((ReportTemplate.EntityId == null) || (ReportTemplate.EntityId == 0))
                {
                    return entities.Where(e => (e.Id == 0)).FirstOrDefault();
                }
                else
                {
                    return entities.Where(e => e.Id == ReportTemplate.EntityId).FirstOrDefault();
                }
            }
            set
            {
                if (ReportTemplate == null || value == null) return;
                // The placeholder clears EntityId to null, not 0. Header lines and the change
                // notice fire only when the stored id actually changes: setting entity 5 while
                // EntityId is already 5 skips both.
                if (value.Id == 0)
                {
                    if (ReportTemplate.EntityId != null)
                    {
                        ReportTemplate.EntityId = null;
                        // UpdateHeaderLines reads the entity getter, so EntityId must already hold
                        // the new value before this call.
                        UpdateHeaderLines();
                        // Raising "entity" runs PropertyChangedHandler once it is attached, which
                        // loads the matching entityType.
                        this.OnPropertyChanged("entity");
                    }
                }
                else
                {
                    if (ReportTemplate.EntityId != value.Id)
                    {
                        ReportTemplate.EntityId = value.Id;
                        UpdateHeaderLines();
                        this.OnPropertyChanged("entity");
                    }
                }

                // Datasets are refiltered on every non-null assignment, even when the id did not
                // change.
                RefreshDatasets();
            }
        }
        /// <summary>
        /// Mirrors entity: a null or 0 EntityTypeId returns the "Multiple" placeholder, and
        /// choosing id 0 stores null.
        /// </summary>
        public EntityType entityType
        {
            get
            {
                if ((ReportTemplate.EntityTypeId == null) || (ReportTemplate.EntityTypeId == 0))
                {
                    return entityTypes.Where(e => (e.Id == 0)).FirstOrDefault();
                }
                else
                {
                    return entityTypes.Where(e => e.Id == ReportTemplate.EntityTypeId).FirstOrDefault();
                }
            }
            set
            {
                if (value.Id == 0)
                {
                    ReportTemplate.EntityTypeId = null;
                }
                else
                {
                    ReportTemplate.EntityTypeId = value.Id;
                }
                // Raised on every assignment, whether or not the id changed.
                this.OnPropertyChanged("entityType");
            }
        }

        public bool IsMultiEntityMode
        {
            get
            {
                // True when the application runs in multi-entity mode or this template has no
                // specific entity (EntityId null or 0).
                return Central.IsMultiEntityMode() || ReportTemplate.EntityId.IsNullOrZero();
            }
        }

        /// <summary>
        /// entities and entityTypes each start with a "Multiple" placeholder of Id 0, inserted by
        /// the constructor.
        /// </summary>
        public ObservableCollection<Entity> entities { get; set; }
        public ObservableCollection<EntityType> entityTypes { get; set; }
        public ObservableCollection<ReportColumn> reportColumns { get; set; }
        /// <summary>
        /// RefreshDatasets replaces this collection wholesale rather than editing it in place.
        /// </summary>
        public ObservableCollection<DataSet> datasets
        {
            get
            {
                return _datasets;
            }
            set
            {
                _datasets = value;
                this.OnPropertyChanged("datasets");
            }
        }
        private ObservableCollection<DataSet> _datasets;

        /// <summary>
        /// Groups datasets by entity name and sorts them by period end date, newest first.
        /// </summary>
        public CollectionViewSource DataSetsViewSource
        {
            get
            {
                return _DataSetsViewSource;
            }
            set
            {
                _DataSetsViewSource = value;
                OnPropertyChanged("DataSetsViewSource");
            }
        }
        private CollectionViewSource _DataSetsViewSource;


        /// <summary>
        /// The first entry, inserted by the constructor, has a null id, code and name.
        /// </summary>
        public ObservableCollection<Division> divisions
        {
            get
            {
                return _divisions;
            }
            set
            {
                _divisions = value;
                this.OnPropertyChanged("divisions");
            }
        }
        private ObservableCollection<Division> _divisions;

        /// <summary>
        /// Every sorting row; Accounts holds only the top layer built from these.
        /// </summary>
        public ObservableCollection<Sorting> sorting;
        public IEnumerable<LayoutRecord> layoutRecords;
        public ObservableCollection<Sorting> Accounts
        {
            get
            {
                return _Accounts;
            }
            set
            {
                _Accounts = value;
                this.OnPropertyChanged("Accounts");
            }
        }

        private ObservableCollection<Sorting> _Accounts;

        /// <summary>
        /// Sorted ascending by Sorting.SortOrder.
        /// </summary>
        public CollectionViewSource AccountsViewSource { get; set; }

        public ObservableCollection<ReportSubReport> subReports { get; set; }
        /// <summary>
        /// Grouped by SubReport.Type.
        /// </summary>
        public CollectionViewSource SubReportsViewSource { get; set; }
        public IEnumerable<ReportPolicy> ReportPolicies { get; set; }

        public ObservableCollection<DepreciationReport> DepreciationReportColumns { get; set; }

        public ICommand SaveTemplateCommand { get; set; }
        public ICommand SaveTemplateAsCommand { get; set; }
        public ICommand AddColumnCommand { get; set; }
        public ICommand AddCalculationColumnCommand { get; set; }
        public ICommand DeleteColumnCommand { get; set; }
        public ICommand CreateReportCommand { get; set; }

        public ICommand AddDepreciationReportCommand { get; set; }
        public ICommand EditDepreciationReportCommand { get; set; }
        public ICommand DeleteDepreciationReportCommand { get; set; }

        public ICommand DefaultLayoutCommand { get; set; }

        /// <summary>
        /// Dispatcher of the thread that constructed this view model.
        /// </summary>
        public readonly Dispatcher _currentDispatcher;

        #region Repositories
        SortingRepository sortingRepository;
        LayoutRecordsRepository layoutRecordsRepository;
        ReportTemplatesRepository reportTemplatesRepository;
        ReportSubReportRepository reportSubReportRepository;
        EntityRepository entityRepository;
        EntityTypeRepository entityTypeRepository;
        ReportColumnRepository reportColumnRepository;
        DivisionRepository divisionRepository;
        DataSetsRepository datasetsRepository;
        ReportPoliciesRepository reportNoteRepository;

        #endregion

        /// <summary>
        /// Order matters here. Sortings and layout records must load before COAs get their layout
        /// records. Entities must exist before the entity getter is used, and reportColumns before
        /// RefreshDatasets. DataSetsViewSource is created after the first RefreshDatasets, so that
        /// call does not rebind it.
        /// </summary>
        public ReportsViewModel(ReportTemplate reportTemplate, ReportsTemplateViewModel reportsTemplateViewModel)
        {
            this.ReportTemplate = reportTemplate;
            this.ReportsTemplateViewModel = reportsTemplateViewModel;
            // Validation inspects the template itself, the same object the display properties
            // write to.
            validationItem = this.ReportTemplate;

            this._currentDispatcher = Dispatcher.CurrentDispatcher;
            sortingRepository = new SortingRepository();
            layoutRecordsRepository = new LayoutRecordsRepository();
            reportTemplatesRepository = new ReportTemplatesRepository();
            reportSubReportRepository = new ReportSubReportRepository();
            entityRepository = new EntityRepository();
            entityTypeRepository = new EntityTypeRepository();
            reportColumnRepository = new ReportColumnRepository();
            divisionRepository = new DivisionRepository();
            datasetsRepository = new DataSetsRepository();
            reportNoteRepository = new ReportPoliciesRepository();

            sorting = new ObservableCollection<Sorting>(sortingRepository.ReadAll(true));
            layoutRecords = layoutRecordsRepository.Find(new { ReportTemplateId = ReportTemplate.Id }, true);
            // Attaches this template's layout records to each sorting's COA; sortings without a
            // COA are left out.
            new COARepository().AttachLayoutRecord(sorting.Where(s => s.COA != null).Select(s => s.COA), layoutRecords, ReportTemplate.Id);
            Accounts = sortingRepository.ReadTopLayer(sorting, true);
            AccountsViewSource = new CollectionViewSource();
            AccountsViewSource.Source = Accounts;
            AccountsViewSource.SortDescriptions.Add(new System.ComponentModel.SortDescription("Sorting.SortOrder", System.ComponentModel.ListSortDirection.Ascending));


            entities = new ObservableCollection<Entity>(entityRepository.ReadAll(true));
            // This placeholder is what the entity getter returns for a null or 0 EntityId.
            entities.Insert(0, new Entity { Id = 0, EntityTypeId = 0, Name = "Multiple" });
            entityTypes = new ObservableCollection<EntityType>(entityTypeRepository.ReadAll(true));
            entityTypes.Insert(0, new EntityType { Id = 0, Name = "Multiple" });
            divisions = new ObservableCollection<Division>(divisionRepository.ReadAll(false));
            divisions.Insert(0, new Division { NullableId = null, Code = null, Name = null });

            // Divisions, including the blank first entry, are passed so columns can resolve their
            // division.
            reportColumns = new ObservableCollection<ReportColumn>(reportColumnRepository.ReadTemplateColumns(reportTemplate.Id, this.divisions, true));

            // A template with no columns gets one right away. This runs before the command
            // properties are assigned, so it uses a fresh command instance.
            if (reportColumns.Count() == 0)
            {
                new AddColumnCommand(this).Execute(null);
            }

            // DataSetsViewSource is still null here, so this call only builds datasets and links
            // each column to its dataset.
            RefreshDatasets();
            DataSetsViewSource = new CollectionViewSource();
            DataSetsViewSource.Source = datasets;
            DataSetsViewSource.View.GroupDescriptions.Add(new PropertyGroupDescription("Entity.Name"));
            DataSetsViewSource.View.SortDescriptions.Add(new System.ComponentModel.SortDescription("PeriodEndDate", System.ComponentModel.ListSortDirection.Descending));

            subReports = new ObservableCollection<ReportSubReport>(reportSubReportRepository.Find(new { ReportTemplateId = ReportTemplate.Id }, false));
            SubReportsViewSource = new CollectionViewSource();
            SubReportsViewSource.Source = subReports;
            SubReportsViewSource.View.GroupDescriptions.Add(new PropertyGroupDescription("SubReport.Type"));

            ReportPolicies = reportNoteRepository.Find(new { ReportTemplateId = ReportTemplate.Id }, false).OrderBy(n => n.Policy.SortOrder);

            DepreciationReportColumns = new ObservableCollection<DepreciationReport>(new DepreciationReportRepository().Find(new { ReportTemplateId = reportTemplate.Id }, false));

            SaveTemplateCommand = new SaveTemplateCommand(this);
            SaveTemplateAsCommand = new SaveTemplateAsCommand(this);
            AddColumnCommand = new AddColumnCommand(this);
            AddCalculationColumnCommand = new AddCalculationColumnCommand(this);
            DeleteColumnCommand = new DeleteColumnCommand(this);
            CreateReportCommand = new CreateReportCommand(this);
            AddDepreciationReportCommand = new AddDepreciationReportCommand(this);
            EditDepreciationReportCommand = new EditDepreciationReportCommand(this);
            DeleteDepreciationReportCommand = new DeleteDepreciationReportCommand(this);
            DefaultLayoutCommand = new DefaultLayoutCommand(this);

            // In single-entity mode the first stored entity is assigned through the setter, which
            // sets EntityId, header lines and datasets. If there is no entity, the null value is
            // ignored. The entity type is set directly because the PropertyChanged handler is
            // attached only at the end of the constructor.
            if (!Central.IsMultiEntityMode())
            {
                entity = new EntityRepository().ReadAll(false).FirstOrDefault();
                if (entity != null && entity.Id != 0)
                {
                    entityType = new EntityTypeRepository().FindById(entity.EntityTypeId, false);
                }
            }

            // From here on, every entity change loads the matching entity type through the
            // handler.
            PropertyChanged += PropertyChangedHandler;
        }

        /// <summary>
        /// Fetches from the cloud repository only when the AppState cache is empty, so later calls
        /// reuse the cached list.
        /// </summary>
        public async Task LoadCloudReportTemplates()
        {
            try
            {
                IsLoading = true;

                if (AppState.CloudReportTemplates.IsEmpty())
                {
                    AppState.CloudReportTemplates = await new Common.Cloud.Repositories.ReportTemplatesCloudRepository().GetReportTemplates();
                }

                // ToList makes a new list, so appending the file option leaves the shared cache
                // unchanged.
                var reportTemplates = AppState.CloudReportTemplates.ToList();
                reportTemplates.Add(new Common.DTOs.SmartWorkpapers.Melrivex.ReportTemplate()
                {
                    Id = Guid.Empty,
                    Name = "Select from file..."
                });
                this.CloudReportTemplates = reportTemplates;

                // With no default id, the first template with a null FirmId is selected; otherwise
                // the template with the default id. Either lookup yields null when nothing
                // matches.
                if (!AppState.DefaultCloudReportTemplateId.HasValue)
                {
                    CloudReportTemplate = CloudReportTemplates.FirstOrDefault(t => t.FirmId == null);
                }
                else
                {
                    CloudReportTemplate = CloudReportTemplates.FirstOrDefault(t => t.Id == AppState.DefaultCloudReportTemplateId.Value);
                }
            }
            catch (Exception ex)
            {
                // In debug mode the failure is swallowed and the list holds only the "Select from
                // file..." entry.
                if (AppState.Debug)
                {
                    var reportTemplates = new List<Common.DTOs.SmartWorkpapers.Melrivex.ReportTemplate>();

                    reportTemplates.Add(new Common.DTOs.SmartWorkpapers.Melrivex.ReportTemplate()
                    {
                        Id = Guid.Empty,
                        Name = "Select from file..."
                    });

                    this.CloudReportTemplates = reportTemplates;
                    CloudReportTemplate = CloudReportTemplates.FirstOrDefault(t => t.FirmId == null);
                }
                else
                {
                    // Outside debug mode the error is shown on the main window and reported; the
                    // list keeps its previous value.
                    MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(AppState.MainWindow, "Error", ex.Message);
                    AppState.Report(ex);
                }
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Reacts only to "entity". The placeholder (id 0) leaves entityType unchanged.
        /// </summary>
        private void PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "entity")
            {
                if (entity.Id != 0)
                {
                    entityType = new EntityTypeRepository().FindById(entity.EntityTypeId, false);
                }
            }
        }

        /// <summary>
        /// HeaderLine1 gets the entity name, which is "Multiple" for the placeholder. HeaderLine2
        /// combines trading name and ABN: TradingName "Northside" with ABN "12 345" gives "T/A
        /// Northside ABN 12 345", ABN alone gives "ABN 12 345", and neither gives an empty string.
        /// </summary>
        private void UpdateHeaderLines()
        {
            if (this.entity == null) return;

            HeaderLine1 = entity.Name;
            var l2 = string.Empty;
            if (!string.IsNullOrEmpty(entity.TradingName))
            {
                l2 = "T/A " + entity.TradingName;
            }
            if (!string.IsNullOrEmpty(entity.ABN))
            {
                if (l2 == string.Empty)
                {
                    l2 = "ABN " + entity.ABN;
                }
                else
                {
                    l2 = l2 + " ABN " + entity.ABN;
                }
            }
            HeaderLine2 = l2;
        }

        /// <summary>
        /// The placeholder (id 0) shows all datasets. A real entity shows its own datasets plus any
        /// dataset a column already uses, so a column pointing at another entity's dataset keeps
        /// its link.
        /// </summary>
        public void RefreshDatasets()
        {
            if (entity.Id == 0)
            {
                datasets = new ObservableCollection<DataSet>(datasetsRepository.ReadAll(false));
            }
            else
            {
                datasets = new ObservableCollection<DataSet>(datasetsRepository.ReadAll(false).Where(d => d.EntityId == entity.Id || reportColumns.Any(rc => d.Id == rc.DataSetId)));
            }
            // Each column's DataSet object is looked up again by DataSetId in the new list, and
            // becomes null if it is absent.
            reportColumns.ForEach(rc => rc.DataSet = datasets.FirstOrDefault(d => d.Id == rc.DataSetId));

            // Null during the constructor's first call, before the view source exists.
            if (this.DataSetsViewSource != null)
            {
                this.DataSetsViewSource.Source = datasets;
                this.DataSetsViewSource.View.GroupDescriptions.Add(new PropertyGroupDescription("Entity.Name"));
                this.DataSetsViewSource.View.SortDescriptions.Add(new System.ComponentModel.SortDescription("PeriodEndDate", System.ComponentModel.ListSortDirection.Descending));
            };
            // Tells each column's bindings that its DataSet object was replaced.
            reportColumns.ForEach(rc => rc.OnPropertyChanged("DataSet"));
        }

        /// <summary>
        /// Allows a move with an insert marker only when a ReportColumn is dragged onto another
        /// ReportColumn. Any exception refuses the drop.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            try
            {
                if ((dropInfo.TargetItem is ReportColumn) && (dropInfo.DragInfo.SourceItem is ReportColumn))
                {
                    dropInfo.Effects = System.Windows.DragDropEffects.Move;
                    dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                }
                else
                {
                    dropInfo.Effects = DragDropEffects.None;
                }
            }
            catch
            {
                dropInfo.Effects = DragDropEffects.None;
            }
        }

        public void Drop(IDropInfo dropInfo)
        {
            try
            {
                ReportColumn sourceItem = (ReportColumn)dropInfo.DragInfo.SourceItem;
                ReportColumn targetItem = (ReportColumn)dropInfo.TargetItem;
                // Dropping a column on itself changes nothing.
                if (sourceItem == targetItem) return;
                reportColumns.Remove(sourceItem);
                // The target index is read after removing the source, so it stays correct when the
                // source sat before the target. Example: with A, B, C, dropping A after C removes
                // A to leave B, C; IndexOf(C) is 1, so A goes in at 2, giving B, C, A.
                if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.AfterTargetItem))
                {
                    reportColumns.Insert(reportColumns.IndexOf(targetItem) + 1, sourceItem);
                }
                else
                {
                    reportColumns.Insert(reportColumns.IndexOf(targetItem), sourceItem);
                }
            }
            catch
            {
                // A failed cast or insert shows a message instead of throwing out of the drag
                // handler.
                System.Windows.MessageBox.Show("Unable to move column here.");
            }
        }
    }
}
