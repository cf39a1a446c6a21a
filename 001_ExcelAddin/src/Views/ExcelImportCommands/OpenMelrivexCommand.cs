using System.Windows;
using Excel = Microsoft.Office.Interop.Excel;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using Serilog;
using MahApps.Metro.Controls;
using ExcelAddin.Common;

namespace ExcelAddin.Views.ExcelImportCommands
{
    //Excel Import Screen
    class OpenMelrivexCommand : CommandBase
    {
        private readonly ExcelImportViewModel viewModel;
        public OpenMelrivexCommand(ExcelImportViewModel _viewModel)
        {
            this.viewModel = _viewModel;
        }

        /// <summary>
        /// Opens the workbook's connection in Melrivex, then closes the import window; no
        /// exceptions are caught here.
        /// </summary>
        public override async void Execute(object parameter)
        {
            Utils.OpenMelrivex(viewModel.Workbook, viewModel.connectionString);
            this.viewModel.window.Close();
        }
    }
}
