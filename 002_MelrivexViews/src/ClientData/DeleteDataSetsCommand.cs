/*
 * Deletes the view model's selected dataset after a Yes/No confirmation. The dataset is removed
 * from DataSets and then deleted through DataSetsRepository. Execute is async void so it can await
 * the MahApps confirmation dialog.
 */
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using System;

namespace Melrivex.Views.ClientData
{
    class DeleteDataSetsCommand : CommandBase
    {
        private readonly ClientDataViewModel _viewModel;

        public DeleteDataSetsCommand(ClientDataViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public async override void Execute(object parameter)
        {
            // When there is no main window, no confirmation is asked and the delete goes ahead
            // directly.
            if (AppState.MainWindow != null)
            {
                var confirmationResult = await DialogManager.ShowMessageAsync(AppState.MainWindow, "Confirm", "Are you sure you want to delete this Dataset along with all associated data?", MessageDialogStyle.AffirmativeAndNegative, new MetroDialogSettings { AffirmativeButtonText = "Yes", NegativeButtonText = "No" });

                // Any result other than Affirmative, including the No button, returns without
                // touching the dataset.
                if (confirmationResult != MessageDialogResult.Affirmative)
                {
                    return;
                }
            }

            var dataset = _viewModel.selectedDataSet;

            try
            {
                // The dataset leaves the DataSets list before the repository Delete call runs.
                _viewModel.DataSets.Remove(dataset);
                new DataSetsRepository().Delete(dataset);
            }
            catch (Exception ex)
            {
                AppState.Report(ex);

                if (AppState.MainWindow != null)
                {
                    DialogManager.ShowMessageAsync(AppState.MainWindow, "Error", "Failed to delete dataset: " + ex.Message);
                }
            }
        }
    }
}
