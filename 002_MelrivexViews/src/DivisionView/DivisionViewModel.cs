/*
 * Backs the division list screen. It loads every division from DivisionRepository into an
 * observable collection and exposes it through a CollectionViewSource sorted by SortOrder. It
 * offers add, edit and delete commands plus drag-and-drop reordering through GongSolutions'
 * IDropTarget. All commands work on the shared divisions collection or selectedDivision, and add,
 * delete and drop call View.Refresh so the sorted view is rebuilt. Add and edit both use a modal
 * DivisionDetail dialog.
 */
using Melrivex.Common;
using System;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using GongSolutions.Wpf.DragDrop;

namespace Melrivex.Views.DivisionView
{
    class DivisionViewModel : ViewModelBase, IDropTarget
    {
        private readonly Dispatcher _currentDispatcher;

        /// <summary>
        /// Holds divisions in the order they were loaded or added; sorting happens in
        /// divisionViewSource, not in this collection.
        /// </summary>
        public ObservableCollection<Division> divisions { get; set; }
        public CollectionViewSource divisionViewSource { get; set; }

        Division _selectedDivision;
        /// <summary>
        /// The setter raises change notification so bound controls and the commands see the same
        /// current division.
        /// </summary>
        public Division selectedDivision
        {
            get { return _selectedDivision; }
            set { _selectedDivision = value; OnPropertyChanged("selectedDivision"); }
        }

        public ICommand AddDivisionCommand { get; set; }
        public ICommand EditDivisionCommand { get; set; }
        public ICommand DeleteDivisionCommand { get; set; }
        public DivisionScreen thisScreen { get; set; }

        public DivisionViewModel(DivisionScreen window)
        {
            thisScreen = window;

            // Create the current dispatcher
            _currentDispatcher = Dispatcher.CurrentDispatcher;

            divisions = new ObservableCollection<Division>(new DivisionRepository().ReadAll());

            divisionViewSource = new CollectionViewSource();
            divisionViewSource.Source = divisions;
            // With ascending SortOrder, a division with SortOrder 1 shows above one with 2,
            // whatever their positions in divisions.
            divisionViewSource.SortDescriptions.Add(new SortDescription("SortOrder", ListSortDirection.Ascending));

            AddDivisionCommand = new AddDivisionCommand(this);
            EditDivisionCommand = new EditDivisionCommand(this);
            DeleteDivisionCommand = new DeleteDivisionCommand(this);

        }

        public void DragOver(IDropInfo dropInfo)
        {
            // On each drag over the target, an insert line is shown and a move is allowed.
            dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            dropInfo.Effects = DragDropEffects.Move;
        }

        public void Drop(IDropInfo dropInfo)
        {
            // Cast throws if any dragged item is not a Division.
            IEnumerable<Division> sourceItems = dropInfo.DragInfo.SourceItems.Cast<Division>();

            // The repository receives the dragged divisions, the division at the drop point (null
            // if it is not a Division), the insert position and the live collection.
            new DivisionRepository().Reorder(sourceItems, dropInfo.TargetItem as Division, dropInfo.InsertPosition, divisions, false);

            // Refresh re-applies the SortOrder sort after the reorder.
            divisionViewSource.View.Refresh();
        }
    }

    /// <summary>
    /// Adds a division through the modal detail dialog, after a login check.
    /// </summary>
    class AddDivisionCommand : CommandBase
    {
        private readonly DivisionViewModel _viewModel;

        public AddDivisionCommand(DivisionViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            if (!AppState.RequireLogin())
            {
                return;
            }

            var division = new Division();

            var window = new DivisionDetail(division);
            window.ShowInTaskbar = false;
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();

            // The division is kept only when its Id is non-zero after the dialog closes; otherwise
            // the collection stays unchanged.
            if (division.Id != 0)
            {
                _viewModel.divisions.Add(division);

                // Refresh places the new division according to its SortOrder.
                _viewModel.divisionViewSource.View.Refresh();
            }
        }
    }
    /// <summary>
    /// Deletes the selected division after a Yes/No MessageBox.
    /// </summary>
    class DeleteDivisionCommand : CommandBase
    {
        private readonly DivisionViewModel _viewModel;

        public DeleteDivisionCommand(DivisionViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            if (MessageBox.Show("Are you sure you want to delete this division?", "Confirm Delete", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                Division division = _viewModel.selectedDivision;

                try
                {
                    // The repository delete runs first, and the division leaves the collection
                    // only if Delete does not throw.
                    new DivisionRepository().Delete(division);

                    _viewModel.divisions.Remove(division);

                    _viewModel.divisionViewSource.View.Refresh();
                }
                catch (Exception)
                {
                }
            }
        }
    }
    /// <summary>
    /// Edits the selected division in the modal detail dialog.
    /// </summary>
    class EditDivisionCommand : CommandBase
    {
        private readonly DivisionViewModel _viewModel;

        public EditDivisionCommand(DivisionViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            Division division = _viewModel.selectedDivision;

            // The selected division object itself is passed to the dialog, with no login check.
            var window = new DivisionDetail(division);
            window.ShowInTaskbar = false;
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();

        }
    }
}
