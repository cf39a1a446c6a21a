/*
 * Creates a workpaper from the view model's selected Starter and entity. Execute needs a Starter
 * first and then a login. It runs ExcelInteractions.CreateWorkpaper on a thread-pool thread while
 * IsLoading and the status text show progress. CanExecute needs a selected entity.
 */
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using Melrivex.Common.DTOs.SmartWorkpapers;
using Serilog;
using System;
using System.Threading.Tasks;

namespace Melrivex.Views.WorkpapersView
{
    class CreateWorkpaperCommand : CommandBase
    {
        private readonly WorkpapersViewModel viewModel;
        public CreateWorkpaperCommand(WorkpapersViewModel _viewModel)
        {
            this.viewModel = _viewModel;
        }

        public async override void Execute(object parameter)
        {
            // The Starter check comes before the login check, so without a year no login is asked
            // for.
            if (viewModel.Starter == null)
            {
                await DialogManager.ShowMessageAsync(AppState.MainWindow, "Select a year", "Please select a year first");
                return;
            }

            // Get activation state
            try
            {
                // A false login result skips everything below without any message.
                bool loggedIn = AppState.RequireLogin();
                if (loggedIn)
                {
                    Log.Information("Confirmed logged in");

                    viewModel.IsLoading = true;
                    AppState.UpdateStatus("Downloading Workpaper");

                    // Task.Run keeps the Excel work off the UI thread, and the await resumes on
                    // the UI thread for the status and IsLoading updates below.
                    await Task.Run(() => new ExcelInteractions().CreateWorkpaper(viewModel.Starter, viewModel.entity));

                    AppState.UpdateStatus("Ready");
                    viewModel.IsLoading = false;

                }
            }
            catch (Exception e)
            {
                // Both are reset here too, so a failure does not leave the view loading or the
                // status stuck.
                viewModel.IsLoading = false;
                AppState.UpdateStatus("Ready");

                AppState.Report(e);
                DialogManager.ShowMessageAsync(AppState.MainWindow, "Error", "Error creating workpaper. " + e.Message);
            }
        }

        public override bool CanExecute(object parameter)
        {
            // The view model sets entity automatically only when exactly one entity exists.
            return viewModel.entity != null;
        }
    }
}
