/*
 * Deletes the selected entity after a Yes/No confirmation, and changes the view model only when
 * EntityRepository.Delete returns true. On success the entity leaves Entities, the first remaining
 * entity becomes the selection, and the main window re-checks its entities. Multi-entity mode is
 * refreshed after the try on every path that gets past the confirmation.
 */
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using System;
using System.Linq;

namespace Melrivex.Views.ClientData
{
    class DeleteEntityCommand : CommandBase
    {
        private readonly ClientDataViewModel _viewModel;

        public DeleteEntityCommand(ClientDataViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public async override void Execute(object parameter)
        {
            // When no main window exists, there is no prompt and deletion proceeds.
            if (AppState.MainWindow != null)
            {
                var confirmationResult = await DialogManager.ShowMessageAsync(AppState.MainWindow, "Confirm", "Are you sure you want to delete this Entity along with all associated data?", MessageDialogStyle.AffirmativeAndNegative, new MetroDialogSettings { AffirmativeButtonText = "Yes", NegativeButtonText = "No" });

                if (confirmationResult != MessageDialogResult.Affirmative)
                {
                    return;
                }
            }

            // The as cast yields null if selectedEntity is not an Entity.
            var entity = _viewModel.selectedEntity as Entity;

            try
            {
                var result = new EntityRepository().Delete(entity);

                // A false result leaves the list and the selection as they were, and shows no
                // message.
                if (result)
                {
                    _viewModel.Entities.Remove(entity);
                    // FirstOrDefault gives null once the last entity is gone, which clears the
                    // selection.
                    _viewModel.selectedEntity = _viewModel.Entities.FirstOrDefault();
                    AppState.MainWindow.CheckForEntities();
                }
            }
            catch (Exception ex)
            {
                AppState.Report(ex);

                if (AppState.MainWindow != null)
                {
                    DialogManager.ShowMessageAsync(AppState.MainWindow, "Error", "Failed to delete entity: " + ex.Message);
                }
            }

            _viewModel.IsMultiEntityMode = Central.IsMultiEntityMode();
        }
    }
}
