/*
 * Adds a new asset group for the view model's selected entity. After a login check, it opens a
 * modal detail window on a fresh group. Once the window closes, it adds the group to the list and
 * selects it only if the group now has a nonzero Id. Failures are reported and shown in an error
 * dialog on the main window.
 */
using System;
using System.Windows;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using Serilog;

namespace Melrivex.Views.AssetsView {

    class AddAssetGroupCommand : CommandBase {

        private readonly AssetsViewModel ViewModel;

        public AddAssetGroupCommand(AssetsViewModel viewModel) {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter) {
            if (!AppState.RequireLogin()) {
                return;
            }
            try {
                // The group starts out tied to the selected entity; CanExecute keeps the command
                // disabled while no entity is selected.
                var assetGroup = new AssetGroup(ViewModel.selectedEntity);
                var detailWindow = new AssetGroupDetail(assetGroup) {
                    ShowInTaskbar = false,
                    Owner = Application.Current.MainWindow
                };
                detailWindow.ShowDialog();

                // A group whose Id is still 0 when the dialog closes is dropped and never appears
                // in the list.
                if (assetGroup.Id != 0) {
                    ViewModel.AssetGroups.Add(assetGroup);
                    ViewModel.selectedAssetGroup = assetGroup;
                }

            } catch (Exception e) {
                AppState.Report(e);
                if (AppState.MainWindow != null) {
                    DialogManager.ShowMessageAsync(AppState.MainWindow, "Error", "Failed to perform action: " + e.Message);
                }
            }
        }

        public override bool CanExecute(object parameter) {
            return (ViewModel.selectedEntity != null);
        }
    }
}
