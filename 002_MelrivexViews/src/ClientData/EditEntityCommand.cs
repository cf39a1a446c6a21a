/*
 * Opens the view model's selected entity in a modeless EntityDetail window owned by the main
 * window, and reports and shows any error.
 */
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Windows;
using Melrivex.Common;

namespace Melrivex.Views.ClientData
{
    class EditEntityCommand : CommandBase
    {
        private readonly ClientDataViewModel _viewModel;
        public EditEntityCommand(ClientDataViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // The selected entity is passed as is, and this path does no login check, unlike
                // AddEntityCommand.
                var entity = _viewModel.selectedEntity;

                var window = new EntityDetail.EntityDetail(entity);
                window.ShowInTaskbar = false;
                window.Owner = Application.Current.MainWindow;
                // Show returns at once, so unlike the add path nothing checks the Id or touches
                // Entities afterwards.
                window.Show();
            }
            catch (Exception ex)
            {
                AppState.Report(ex);

                if (AppState.MainWindow != null)
                {
                    DialogManager.ShowMessageAsync(AppState.MainWindow, "Error", "Failed to perform action: " + ex.Message);
                }
            }
        }
    }
}
