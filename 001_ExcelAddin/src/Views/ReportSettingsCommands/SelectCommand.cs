/*
 * Lets the user choose a single .rep file and passes its path to the report settings view model's
 * AttemptConnection. Cancelling the dialog does nothing.
 */
using Excel = Microsoft.Office.Interop.Excel;
using MahApps.Metro.Controls.Dialogs;
using ExcelAddin.Common;
using Serilog;
using System;
using System.Windows;
using Microsoft.Win32;

namespace ExcelAddin.Views.ReportSettingsCommands
{
    class SelectCommand : CommandBase
    {
        private readonly ReportSettingsViewModel viewModel;
        public SelectCommand(ReportSettingsViewModel _viewModel)
        {
            this.viewModel = _viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                OpenFileDialog dialog = new OpenFileDialog()
                {
                    DefaultExt = ".rep",
                    Filter = "Melrivex files (*.rep)|*.rep",
                    Multiselect = false
                };

                if (dialog.ShowDialog() == true)
                {
                    // Only exceptions thrown while this call runs reach the catch below, where
                    // they are reported and, if there is a window, shown.
                    this.viewModel.AttemptConnection(dialog.FileName);
                }
            }
            catch (Exception x)
            {
                Utils.ReportError(x, null);

                // The error dialog appears only when a window is attached; ReportError runs either
                // way.
                if (viewModel.window != null)
                {
                    viewModel.window.ShowMessageAsync("Error", "Unable to perform action, " + x.Message);
                }
            }

        }


    }
}
