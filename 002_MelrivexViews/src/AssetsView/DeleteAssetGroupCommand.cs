/*
 * Deletes an asset group, taken from the command parameter, after a Yes/No confirmation. The
 * repository delete runs first, and the group leaves the view model's list only when the delete
 * reports success. Execute is async void so it can await the confirmation dialog without blocking
 * the UI thread.
 */
using System;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using Serilog;

namespace Melrivex.Views.AssetsView {
    class DeleteAssetGroupCommand : CommandBase {

        private readonly AssetsViewModel ViewModel;

        public DeleteAssetGroupCommand(AssetsViewModel viewModel) {
            ViewModel = viewModel;
        }

        public override async void Execute(object parameter) {
            if (!AppState.RequireLogin()) {
                return;
            }

            // Both the confirmation and the delete sit inside this check, so with no main window
            // the command does nothing.
            if (AppState.MainWindow != null) {

                var settings = new MetroDialogSettings() {
                    AffirmativeButtonText = "Yes",
                    NegativeButtonText = "No",
                };
                MessageDialogResult res = await DialogManager.ShowMessageAsync(AppState.MainWindow, "Confirm", "Are you sure you want to delete this Asset Group along with all associated assets?",
                    MessageDialogStyle.AffirmativeAndNegative, settings);
                // Any answer other than Yes, including dismissing the dialog, stops before
                // anything is deleted.
                if (res != MessageDialogResult.Affirmative) {
                    return;
                }

                var group = parameter as AssetGroup;
            

                try {
                    var didDelete = new AssetGroupRepository().Delete(group);
                    // A false result leaves the list as it was.
                    if (didDelete) {
                        ViewModel.AssetGroups.Remove(group);
                    }
                }
                catch (Exception e) {
                    AppState.Report(e);
                    if (AppState.MainWindow != null) {
                        DialogManager.ShowMessageAsync(AppState.MainWindow, "Error", "Failed to perform action: " + e.Message);
                    }
                }
            }
        }
    }
}
