/*
 * Saves the report settings to the workbook and closes the settings window; any failure is
 * reported and, when a window exists, shown in a MahApps message dialog.
 */
using System;
using System.Windows;
using ExcelAddin.Common;
using MahApps.Metro.Controls.Dialogs;

namespace ExcelAddin.Views.ReportSettingsCommands
{
    class OKCommand : CommandBase
    {
        private readonly ReportSettingsViewModel viewModel;

        public OKCommand(ReportSettingsViewModel _viewModel)
        {
            viewModel = _viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // The save happens before the close, so a failed save leaves the window open.
                new ReportSettingsRepository(viewModel.Workbook).Save(viewModel.settings);

                ((Window)viewModel.window).Close();
            }
            catch (Exception ex)
            {
                Utils.ReportError(ex);
                if (viewModel.window != null)
                {
                    DialogManager.ShowMessageAsync(viewModel.window, "Error", "Unable to perform action, " + ex.Message);
                }
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Enabled only once the connection attempt has made IsConnected Visible.
            return viewModel.IsConnected == Visibility.Visible;
        }
    }
}
