/*
 * Lists the entities from the repository through a view source sorted by SortOrder, and shows the
 * datasets owned by the selected entity. Choosing an entity replaces DataSets and sets the label
 * for adding a group or consolidated dataset. The entity and dataset commands receive this view
 * model. It is also a drag-and-drop target, so dropping entities reorders them through the
 * repository and then refreshes the sorted view. Any change in the current DataSets collection
 * re-notifies IsFirstDataset.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

using Melrivex.Common;
using Melrivex.Views.ClientData;

using GongSolutions.Wpf.DragDrop;
using System.ComponentModel;
using System.Collections.Specialized;

namespace Melrivex.Views
{
    class ClientDataViewModel : ViewModelBase, IDropTarget
    {
        private Dispatcher _currentDispatcher;
        private EntityRepository entityRepository;       
        private DataSetsRepository datasetsRepository;

        private Entity _selectedEntity;
        public Entity selectedEntity
        {
            get { return _selectedEntity; }
            set
            {
                _selectedEntity = value;
                // The group label is the default. It is also kept when the selection is null or
                // not a consolidated group.
                var addLabel = "Add Group Dataset";
                if (_selectedEntity != null)
                {
                    // Each selection builds a new collection. A null selection leaves DataSets as
                    // it was and only resets the label.
                    DataSets = new ObservableCollection<DataSet>(_selectedEntity.OwnedDataSets.Value);
                    if (_selectedEntity.IsConsolidatedGroup)
                        addLabel = "Add Consolidated Dataset";
                }
                AddConsolidatedDataSetsLabel = addLabel;
                OnPropertyChanged("selectedEntity");
            }
        }
        public DataSet selectedDataSet { get; set; }

        private ObservableCollection<Entity> _Entities;
        public ObservableCollection<Entity> Entities
        {
            get { return _Entities; }
            set { _Entities = value; OnPropertyChanged("Entities"); }
        }
        public CollectionViewSource EntityViewSource { get; set; }

        private ObservableCollection<DataSet> _DataSets;
        public ObservableCollection<DataSet> DataSets
        {
            get { return _DataSets; }
            set
            {
                // Only the current collection keeps the handler, and assigning the same reference
                // does nothing.
                if(_DataSets != value)
                {
                    if (_DataSets != null)
                        _DataSets.CollectionChanged -= DataSets_CollectionChanged;
                    _DataSets = value;
                    OnPropertyChanged("DataSets");
                    if (_DataSets != null)
                        _DataSets.CollectionChanged += DataSets_CollectionChanged;
                }
            }
        }
        private string _AddConsolidatedDataSetsLabel;
        public string AddConsolidatedDataSetsLabel
        {
            get { return _AddConsolidatedDataSetsLabel; }
            set { _AddConsolidatedDataSetsLabel = value; OnPropertyChanged("AddConsolidatedDataSetsLabel"); }
        }

        private bool _IsMultiEntityMode;

        public bool IsMultiEntityMode
        {
            get { return _IsMultiEntityMode; }
            set { _IsMultiEntityMode = value; OnPropertyChanged("IsMultiEntityMode"); }
        }

        /// <summary>
        /// Asked of Central on every read. DataSets_CollectionChanged makes bindings read it again.
        /// </summary>
        public bool IsFirstDataset => Central.IsFirstDataset();
        public ICommand AddEntityCommand { get; set; }
        public ICommand EditEntityCommand { get; set; }
        public ICommand DeleteEntityCommand { get; set; }
        public ICommand AddDataSetsCommand { get; set; }
        public ICommand EditDataSetsCommand { get; set; }
        public ICommand DeleteDataSetsCommand { get; set; }
        public ICommand AddConsolidatedDataSetsCommand { get; set; }
        public ICommand EditDivisionsCommand { get; set; }

        public ClientDataViewModel()
        {
            _currentDispatcher = Dispatcher.CurrentDispatcher;
            entityRepository = new EntityRepository();
            datasetsRepository = new DataSetsRepository();
            IsMultiEntityMode = Central.IsMultiEntityMode();
            Entities = new ObservableCollection<Entity>(entityRepository.ReadAll());

            // The view is sorted, not Entities, so the order the user sees can differ from the
            // underlying collection.
            EntityViewSource = new CollectionViewSource { Source = Entities };
            EntityViewSource.SortDescriptions.Add(new SortDescription(nameof(Entity.SortOrder),
                ListSortDirection.Ascending));

            AddEntityCommand = new AddEntityCommand(this);
            DeleteEntityCommand = new DeleteEntityCommand(this);
            EditEntityCommand = new EditEntityCommand(this);

            AddDataSetsCommand = new AddDataSetsCommand(this);
            DeleteDataSetsCommand = new DeleteDataSetsCommand(this);
            EditDataSetsCommand = new EditDataSetsCommand(this);

            AddConsolidatedDataSetsCommand = new AddConsolidatedDataSetsCommand(this);
            EditDivisionsCommand = new EditDivisionsCommand(this);

            // Selects the first item of Entities in repository order, which is not necessarily the
            // first item in the sorted view.
            if (Entities.Count() >= 1)
                selectedEntity = Entities[0];
        }

        private void DataSets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("IsFirstDataset");
        }
        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            // Shows an insert marker and a move effect, but refuses the drop when there is no item
            // under the pointer.
            dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            dropInfo.Effects = DragDropEffects.Move;
            if (dropInfo.TargetItem == null)
                dropInfo.Effects = DragDropEffects.None; ;
        }
        void IDropTarget.Drop(IDropInfo dropInfo)
        {
            // Dragged items are cast to Entity, and the repository reorders them around the target
            // using the insert position.
            var reorderedItems = dropInfo.DragInfo.SourceItems.Cast<Entity>();
            entityRepository.Reorder(reorderedItems, dropInfo.TargetItem as Entity, dropInfo.InsertPosition, Entities);
            // Re-sorts the view by SortOrder after the repository has changed it.
            EntityViewSource.View.Refresh();
        }
    }

}
