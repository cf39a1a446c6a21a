/*
 * Opens the division list screen as a modeless window owned by the main window, and reports and
 * shows any error from building it.
 */
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using Melrivex.Views.DivisionView;
using System;
using System.Windows;

namespace Melrivex.Views.ClientData
{
    class EditDivisionsCommand : CommandBase
    {
        private readonly ClientDataViewModel _viewModel;
        public EditDivisionsCommand(ClientDataViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                var window = new DivisionScreen();
                window.ShowInTaskbar = false;
                window.Owner = Application.Current.MainWindow;
                // Show does not block, so Execute returns while the screen stays open; the screen
                // loads its divisions through its own view model.
                window.Show();
            }
            catch (Exception ex)
            {
                AppState.Report(ex);

                if (AppState.MainWindow != null)
                {
                    DialogManager.ShowMessageAsync(AppState.MainWindow, "Error", "Failed to perform action: " + ex.Message);
                }
            }
        }
    }
}
