/*
 * Lets the user pick a single .rep file from a file-open dialog and, when the dialog is confirmed,
 * asks the workpaper settings view model to try connecting to that file.
 */
using ExcelAddin.Common;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Windows.Controls;

namespace ExcelAddin.Views.ExcelSettingsCommands
{
    class SelectCommand : CommandBase
    {
        private readonly WorkpaperSettingsViewModel viewModel;

        public SelectCommand(WorkpaperSettingsViewModel _viewModel)
        {
            viewModel = _viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                var dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.DefaultExt = ".rep";
                dlg.Filter = "Melrivex files (*.rep)|*.rep";
                dlg.Multiselect = false;

                bool? result = dlg.ShowDialog();

                // ShowDialog returns a nullable bool; null or false (cancelled) leaves the current
                // connection untouched.
                if (result == true)
                    viewModel.AttemptConnection(dlg.FileName);
            }
            catch (Exception ex)
            {
                Utils.ReportError(ex);
                // Errors are always reported, but shown only when a window can host the dialog.
                if (viewModel.window != null)
                {
                    DialogManager.ShowMessageAsync(viewModel.window, "Error", "Unable to perform action, " + ex.Message);
                }
            }
        }
    }
}
