/*
 * Closes the report settings window held by its ReportSettingsViewModel.
 */
using Excel = Microsoft.Office.Interop.Excel;
using MahApps.Metro.Controls.Dialogs;
using ExcelAddin.Common;
using Serilog;
using System.Windows;
using MahApps.Metro.Controls;
using System.Windows.Controls;
using Melrivex.Common;

namespace ExcelAddin.Views.ReportSettingsCommands
{
    class CancelCommand : CommandBase
    {
        private readonly ReportSettingsViewModel viewModel;
        public CancelCommand(ReportSettingsViewModel _viewModel)
        {
            this.viewModel = _viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // Any exception from Close, including one from a missing window, is swallowed by
                // the empty catch, so this command never reports an error.
                this.viewModel.window.Close();
            }
            catch
            {
            }
        }
    }
}
