/*
 * Opens the modal detail window on an existing asset group passed as the command parameter, after
 * a login check. Any failure is reported and shown in an error dialog on the main window.
 */
using System;
using System.Windows;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using Serilog;

namespace Melrivex.Views.AssetsView {
    class EditAssetGroupCommand : CommandBase {

        private readonly AssetsViewModel ViewModel;

        public EditAssetGroupCommand(AssetsViewModel viewModel) {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter) {
            if (!AppState.RequireLogin()) {
                return;
            }
            try {
                var assetGroup = parameter as AssetGroup;
                var detailWindow = new AssetGroupDetail(assetGroup) {
                    ShowInTaskbar = false,
                    Owner = Application.Current.MainWindow
                };
                // ShowDialog blocks until the window closes; afterwards nothing is added to or
                // removed from the view model's lists.
                detailWindow.ShowDialog();

            } catch (Exception e) {
                AppState.Report(e);
                if (AppState.MainWindow != null) {
                    DialogManager.ShowMessageAsync(AppState.MainWindow, "Error", "Failed to perform action: " + e.Message);
                }
            }
        }

        public override bool CanExecute(object parameter) {
            // Only AssetGroup parameters enable the command, which matches the cast in Execute.
            return parameter is AssetGroup;
        }
    }
}
