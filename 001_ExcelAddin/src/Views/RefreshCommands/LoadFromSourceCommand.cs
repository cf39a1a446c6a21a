/*
 * Refreshes a dataset from its API source. It offers to save the workbook, makes sure the
 * licensing service is logged in, then imports through Import.ImportAPIMetroUI. If the import
 * returns true, it reloads the workbook and closes the window. A false result leaves the window
 * open with no reload. Connection errors get their own message; anything else is reported and
 * shown.
 */
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using static Melrivex.Common.Cloud.Licensing;
using System;

namespace ExcelAddin.Views.RefreshCommands
{
    class LoadFromSourceCommand : CommandBase
    {
        private readonly RefreshViewModel viewModel;
        public LoadFromSourceCommand(RefreshViewModel _viewModel)
        {
            this.viewModel = _viewModel;
        }

        public override async void Execute(object parameter)
        {
            try
            {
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
                            // A failed save stops the refresh before any login or import is
                            // attempted.
                            this.viewModel.window.ShowMessageAsync("Failure", "Failed to save workbook, aborting refresh");
                            return;
                        }
                    }

                }

                // AttemptLoginAsync runs first, and LoginAsync runs only if the service is still
                // unlicensed after it. An already licensed service skips both.
                if (!Service.IsLicensed)
                {
                    await Service.AttemptLoginAsync();

                    if (!Service.IsLicensed)
                    {
                        await Service.LoginAsync();
                    }
                }

                // The import receives the window as well as the dataset; its boolean result
                // decides whether the workbook is reloaded.
                var r = await Import.ImportAPIMetroUI(this.viewModel.Dataset, this.viewModel.window);
                

                if (r)
                {
                    // ExcelAddin.Common.Utils is written out in full because this file has no
                    // using for that namespace.
                    ExcelAddin.Common.Utils.ReloadData(this.viewModel.Workbook);
                    this.viewModel.window.Close();
                }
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
                ExcelAddin.Common.Utils.ReportError(x, null);

                this.viewModel.window.ShowMessageAsync("Connection Error", "Unable to refresh data: " + x.Message);
                return;
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Enabled only when Import.ValidAPISource accepts the view model's dataset.
            return Import.ValidAPISource(this.viewModel.Dataset);
        }
    }
}
