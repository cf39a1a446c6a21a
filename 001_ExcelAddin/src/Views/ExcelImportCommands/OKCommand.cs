/*
 * Sends the import screen's ledgers to the selected dataset through Import.ImportExcel and tells
 * the user the result. An exception from the import is reported and shown, and ends the command. A
 * false result shows a generic failure and keeps the window open. A true result shows a completion
 * message, waits for it to be dismissed, then closes the window.
 */
using ExcelAddin.Common;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using System;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;
using Import = Melrivex.Common.Import;

namespace ExcelAddin.Views.ExcelImportCommands
{
    //Excel Import Screen
    class OKCommand : CommandBase
    {
        private readonly ExcelImportViewModel viewModel;
        public OKCommand(ExcelImportViewModel _viewModel)
        {
            this.viewModel = _viewModel;
        }

        public override async void Execute(object parameter)
        {
            Boolean success = false;

            try
            {
                // ToList hands the import a new list built from the ledger collection.
                success = await Import.ImportExcel(this.viewModel.selectedDataSet, this.viewModel.ledgers.ToList());
            }
            catch (Exception ex)
            {
                Utils.ReportError(ex, null);
                DialogManager.ShowMessageAsync(this.viewModel.window, "Failure", "Failed to import trial balance into the " + this.viewModel.selectedDataSet.Name + " dataset, " + ex.Message);
                return;
            }

            try
            {
                // Errors from the message dialogs or from Close are swallowed by the empty catch
                // below and are not reported.
                if (success)
                {
                    if (this.viewModel.window != null)
                    {
                        await this.viewModel.window.ShowMessageAsync("Completed", "Data has been imported from the selected source");
                    }

                    this.viewModel.window.Close();
                }
                else
                {
                    if (this.viewModel.window != null)
                    {
                        await this.viewModel.window.ShowMessageAsync("Failure", "There was an unexpected error importing that data, check your source and try again");
                    }
                }
            }
            catch { }
        }

        public override bool CanExecute(object parameter)
        {
            // Also blocked when the view model flags the dataset as not an Excel dataset.
            return this.viewModel.IsValid() && viewModel.IsActiveConnection && !viewModel.NotExcelDataSet;
        }
    }
}
