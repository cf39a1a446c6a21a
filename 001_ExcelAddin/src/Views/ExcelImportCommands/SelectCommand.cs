/*
 * Lets the user pick one .rep file and hands its path to the Excel import view model, which then
 * tries to connect to it. Cancelling the file dialog changes nothing.
 */
using Excel = Microsoft.Office.Interop.Excel;
using MahApps.Metro.Controls.Dialogs;
using ExcelAddin.Common;
using Serilog;
using System;
using System.Windows;
using Microsoft.Win32;
using MahApps.Metro.Controls;
using Melrivex.Common;

namespace ExcelAddin.Views.ExcelImportCommands
{
    class SelectCommand : CommandBase
    {
        private readonly ExcelImportViewModel ViewModel;
        public SelectCommand(ExcelImportViewModel _viewModel)
        {
            this.ViewModel = _viewModel;
        }

        public override async void Execute(object parameter)
        {
            try
            {
                OpenFileDialog dialog = new OpenFileDialog()
                {
                    DefaultExt = ".rep",
                    Filter = "Melrivex files (*.rep)|*.rep",
                    Multiselect = false
                };

                // ShowDialog returns a nullable bool, so only an explicit true counts as a chosen
                // file; false and null both skip the connection.
                if (dialog.ShowDialog() == true)
                {
                    this.ViewModel.connectionString = dialog.FileName;
                    // AttemptConnection is awaited, so its exceptions land in the catch below and
                    // get reported.
                    await this.ViewModel.AttemptConnection();
                }
            }
            catch (Exception x)
            {
                Utils.ReportError(x, null);

                if (ViewModel.window != null)
                {
                    DialogManager.ShowMessageAsync(ViewModel.window, "Failure", "Failed to import assets: " + x.Message);
                }
            }


        }
    }
}
