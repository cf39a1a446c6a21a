/*
 * Reloads the workbook's data through Utils.ReloadData and closes the refresh window. When a
 * window is present, it first offers to save the workbook. Declining the save still reloads, but a
 * failed save aborts the reload with a message. A DataException is shown as a connection error;
 * any other exception is reported and shown.
 */
using ExcelAddin.Common;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using static Melrivex.Common.Cloud.Licensing;
using System;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelAddin.Views.RefreshCommands
{
    class LoadCommand : CommandBase
    {
        private readonly RefreshViewModel viewModel;
        public LoadCommand(RefreshViewModel _viewModel)
        {
            this.viewModel = _viewModel;
        }

        public override async void Execute(object parameter)
        {
            try
            {
                // Without a window the save prompt is skipped and the reload goes ahead directly.
                if (this.viewModel.window != null)
                {
                    var dialogSettings = new MetroDialogSettings()
                    {
                        AffirmativeButtonText = "Yes",
                        NegativeButtonText = "No"
                    };

                    if (await this.viewModel.window.ShowMessageAsync("Save", "We recommend saving the workbook prior to conducting an import. Would you like to save now?", MessageDialogStyle.AffirmativeAndNegative, dialogSettings) == MessageDialogResult.Affirmative)
                    {
                        try
                        {
                            this.viewModel.Workbook.Save();
                        }
                        catch
                        {
                            this.viewModel.window.ShowMessageAsync("Failure", "Failed to save workbook, aborting refresh");
                            return;
                        }
                    }

                }


                Utils.ReloadData(this.viewModel.Workbook);

                // The window is closed only after ReloadData returns without throwing, so a failed
                // reload leaves it open with the error message.
                this.viewModel.window.Close();
            }
            catch (System.Data.DataException)
            {
                if (this.viewModel.window != null)
                {
                    this.viewModel.window.ShowMessageAsync("Connection Error", "Unable to connect to database, please try checking your connection settings.");
                }
                return;
            }
            catch (Exception x)
            {
                Utils.ReportError(x, null);

                this.viewModel.window.ShowMessageAsync("Connection Error", "Unable to refresh data: " + x.Message);
                return;
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Refreshing needs a connected view model.
            return this.viewModel.IsConnected;
        }
    }
}
