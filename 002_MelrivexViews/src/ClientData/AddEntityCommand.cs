/*
 * Creates a new entity through a modal EntityDetail dialog after a login check. When the entity
 * comes back with a non-zero Id, it is added to Entities, made the selection, and the main window
 * is asked to re-check its entities. Multi-entity mode is then re-read from Central whether or not
 * an entity was added.
 */
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using Melrivex.Views.EntityDetail;
using System;
using System.Windows;

namespace Melrivex.Views.ClientData
{
    class AddEntityCommand : CommandBase
    {
        private readonly ClientDataViewModel _viewModel;

        public AddEntityCommand(ClientDataViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            // The login check sits outside the try, so a false result returns before any entity or
            // window is made.
            if (!AppState.RequireLogin())
            {
                return;
            }

            try
            {
                var entity = new Entity(autoAssign: true);
                
                var window = new EntityDetail.EntityDetail(entity);
                window.ShowInTaskbar = false;
                window.Owner = Application.Current.MainWindow;
                window.ShowDialog();

                // The entity object passed to the dialog is the one tested here, so its Id after
                // ShowDialog decides whether it is kept.
                if (entity.Id != 0)
                {
                    _viewModel.Entities.Add(entity);
                    _viewModel.selectedEntity = entity;
                    AppState.MainWindow.CheckForEntities();
                }

                // This runs whether or not the dialog added an entity, unless an exception skipped
                // it.
                _viewModel.IsMultiEntityMode = Central.IsMultiEntityMode();
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                
                if (AppState.MainWindow != null)
                {
                    DialogManager.ShowMessageAsync(AppState.MainWindow, "Error", "Failed to create entity: " + ex.Message);
                }
            }

        }
    }
}
