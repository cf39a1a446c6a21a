/*
 * Hosts the asset detail window and the commands its view model exposes. The window builds an
 * AssetsDetailViewModel around the given asset, makes it the DataContext and hands the Closing
 * event to it. Each command holds that view model and works on its Asset and Additions. OK
 * recalculates, ends the edit and saves, while Cancel cancels the edit; both then close the
 * window. The addition commands open an AdditionDetail dialog or ask for delete confirmation, then
 * recalculate, and Recalculate just reruns the calculations. Failures are reported through
 * AppState and, when the view model has a window, shown in a message dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;

namespace Melrivex.Views.AssetsDetail
{
    public partial class AssetsScreen : MetroWindow
    {
		/// <summary>
		/// Created once in the constructor and also used as the DataContext, so the bindings and
		/// the commands share one instance.
		/// </summary>
		private AssetsDetailViewModel ViewModel;

        public AssetsScreen(Asset asset)
        {
            InitializeComponent();
            // Passing this window lets the commands show MahApps dialogs over it.
            ViewModel = new AssetsDetailViewModel(asset, this);
            DataContext = ViewModel;
            // The view model's handler runs however the window is closed: through OK, through
            // Cancel or from the title bar.
            Closing += ViewModel.OnWindowClosing;
            // The handler removes itself after its first run, so focus is moved only when the
            // window first loads.
            Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Moves keyboard focus to the next focusable element after the window itself, so the
            // first input can take typing at once.
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
            this.MoveFocus(tRequest);
            Loaded -= MainWindow_Loaded;
        }

        /// <summary>
        /// Gives focus and/or toggles the checkbox when the DataGrid cell is navigated.
        /// </summary>
        private void DataGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            //if the originalSource is a DataGridCell, then focus the first DataGridCell control (if any), or a checkbox (usually from TemplateColumn)
            if (e.OriginalSource.GetType() == typeof(DataGridCell))
            {
                // If no Control is found inside the cell, the event is left alone.
                Control control = ((DataGridCell)e.OriginalSource).GetFirstChildByType<Control>();
                if (control != null)
                {
                    control.Focus();
                    //if the control is checkbox, then we just Toggle the IsChecked
                    if (control is CheckBox controlCheckBox)
                        controlCheckBox.IsChecked = !(controlCheckBox).IsChecked;
                }
            }
        }
    }

    /// <summary>
    /// Commits the dialog. Recalculation comes before EndEdit and Save, so the saved asset carries
    /// records computed from its current values.
    /// </summary>
    class OKCommand : CommandBase
    {
        private readonly AssetsDetailViewModel ViewModel;

        public OKCommand(AssetsDetailViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        /// <summary>
        /// Declared async void because ICommand.Execute returns void. Errors from recalculation,
        /// EndEdit or Save are caught below rather than thrown to the dispatcher.
        /// </summary>
        public async override void Execute(object parameter)
        {
            try
            {
                Asset asset = ViewModel.Asset;
                await ViewModel.UpdateCalculationsAsync();
                asset.EndEdit();
                new AssetRepository().Save(asset);
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (ViewModel.Window != null)
                {
                    DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to perform action: " + ex.Message);
                }
                // Returning here skips the close loop, so the window stays open and the user can
                // correct the data or cancel.
                return;
            }

            // Every open window whose DataContext is this view model is closed; no direct window
            // reference is used.
            foreach (Window window in Application.Current.Windows)
            {
                if (window.DataContext == ViewModel)
                {
                    window.Close();
                }
            }

        }

        /// <summary>
        /// OK is enabled only while the asset, which the view model set as validationItem, reports
        /// itself valid.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            return ViewModel.validationItem.IsValid();
        }

    }

    /// <summary>
    /// Discards the changes made since the view model called BeginEdit, then closes the window
    /// without saving.
    /// </summary>
    class CancelCommand : CommandBase
    {
        private readonly AssetsDetailViewModel ViewModel;

        public CancelCommand(AssetsDetailViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {

            ViewModel.Asset.CancelEdit();

            foreach (Window window in Application.Current.Windows)
            {
                if (window.DataContext == ViewModel)
                {
                    window.Close();
                }
            }
        }

    }

    class AddAdditionCommand : CommandBase
    {
        private readonly AssetsDetailViewModel ViewModel;

        public AddAdditionCommand(AssetsDetailViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // The command stops without any message if RequireLogin returns false.
                if (!AppState.RequireLogin()) return;

                // The new Addition is handed the asset, but it joins Additions only if the dialog
                // returns true; on cancel it is dropped.
                Addition addition = new Addition(ViewModel.Asset);
                AdditionDetail window = new AdditionDetail(addition);
                window.ShowInTaskbar = false;
                window.Owner = Application.Current.MainWindow;
                bool? result = window.ShowDialog();
                // ShowDialog can return null, and null is treated the same as false.
                if (result ?? false)
                {
                    // Adding to Additions fires the view model's CollectionChanged handler, which
                    // writes the collection back to Asset.Additions before the recalculation.
                    ViewModel.Additions.Add(addition);
                    ViewModel.UpdateCalculationsAsync();
                }
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (ViewModel.Window != null)
                {
                    DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to perform action: " + ex.Message);
                }
                return;
            }
        }
    }

    class EditAdditionCommand : CommandBase
    {
        private readonly AssetsDetailViewModel ViewModel;

        public EditAdditionCommand(AssetsDetailViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // CanExecute has already checked that parameter is an Addition. No collection
                // change follows here; a true result only triggers a recalculation.
                Addition addition = parameter as Addition;
                AdditionDetail window = new AdditionDetail(addition);
                window.ShowInTaskbar = false;
                window.Owner = Application.Current.MainWindow;
                bool? result = window.ShowDialog();
                if (result == true)
                {
                    ViewModel.UpdateCalculationsAsync();
                }
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (ViewModel.Window != null)
                {
                    DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to perform action: " + ex.Message);
                }
                return;
            }
        }

        /// <summary>
        /// The command is enabled only when the bound parameter is an Addition.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            return parameter is Addition;
        }
    }

    class DeleteAdditionCommand : CommandBase
    {
        private readonly AssetsDetailViewModel ViewModel;

        public DeleteAdditionCommand(AssetsDetailViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public async override void Execute(object parameter)
        {
            try
            {
                // Waits for the user's answer; any result other than Affirmative leaves the list
                // unchanged.
                MessageDialogResult result = await DialogManager.ShowMessageAsync(ViewModel.Window, "Confirm Delete", "Are you sure you want to delete this Addition record?", MessageDialogStyle.AffirmativeAndNegative);
                if (result == MessageDialogResult.Affirmative)
                {

                    Addition addition = parameter as Addition;
                    // Removing the addition also triggers the CollectionChanged handler that keeps
                    // Asset.Additions in step.
                    ViewModel.Additions.Remove(addition);
                    ViewModel.UpdateCalculationsAsync();

                }
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (ViewModel.Window != null)
                {
                    DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to perform action: " + ex.Message);
                }
                return;
            }
        }

        /// <summary>
        /// The command is enabled only when the bound parameter is an Addition, which matches what
        /// Execute removes.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            return parameter is Addition;
        }
    }

    class RecalculateCommand : CommandBase
    {
        private readonly AssetsDetailViewModel ViewModel;

        public RecalculateCommand(AssetsDetailViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public async override void Execute(object parameter)
        {
            try
            {
                // The parameterless overload recalculates both the Taxation and the Accounting
                // groups.
                await ViewModel.UpdateCalculationsAsync();
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (ViewModel.Window != null)
                {
                    DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to perform action: " + ex.Message);
                }
                return;
            }
        }
    }

}
