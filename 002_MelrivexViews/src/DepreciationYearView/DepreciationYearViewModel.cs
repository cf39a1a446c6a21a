/*
 * Holds the depreciation years of one entity for the YearScreen window and creates the add, edit
 * and delete commands. Each command gets this view model so it can change DepreciationYears and
 * show dialogs over Window.
 */
using Melrivex.Common;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Threading;

namespace Melrivex.Views.DepreciationYearView
{
    class DepreciationYearViewModel: ViewModelBase 
    {
        private readonly Dispatcher _currentDispatcher;
        public readonly MahApps.Metro.Controls.MetroWindow Window;

        public ObservableCollection<DepreciationYear> DepreciationYears { get; set; }
        public Entity Entity { get; set; }

        public ICommand AddDepreciationYearCommand { get; set; }
        public ICommand EditDepreciationYearCommand { get; set; }
        public ICommand DeleteDepreciationYearCommand { get; set; }

        public DepreciationYearViewModel(Entity entity, YearScreen window)
        {
            // A null entity is rejected because the loaded years and any new year are both tied to
            // the entity.
            if (entity == null)
            {
                throw new System.ArgumentException("Depreciation Year Window requires an entity");
            }
            Entity = entity;

            Window = window;
            _currentDispatcher = Dispatcher.CurrentDispatcher;

            // Years are loaded once, filtered by the entity's Id; after that, the commands keep
            // the collection up to date.
            DepreciationYears = new ObservableCollection<DepreciationYear>(new DepreciationYearRepository().Find(new { EntityId = entity.Id }));

            AddDepreciationYearCommand = new AddDepreciationYearCommand(this);
            EditDepreciationYearCommand = new EditDepreciationYearCommand(this);
            DeleteDepreciationYearCommand = new DeleteDepreciationYearCommand(this);
        }
    }
}
