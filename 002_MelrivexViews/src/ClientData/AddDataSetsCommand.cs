/*
 * Creates an ordinary dataset for the selected entity. After an entity check and a login check, it
 * builds a DataSet from that entity, edits it in a modal DataSetsScreen owned by the main window,
 * and adds it to the view model's DataSets when its Id is non-zero afterwards. CanExecute is true
 * exactly when an entity is selected.
 */
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using Melrivex.Views.DataSetsDetail;
using System;
using System.Windows;

namespace Melrivex.Views.ClientData
{
    class AddDataSetsCommand : CommandBase
    {
        private readonly ClientDataViewModel _viewModel;

        public AddDataSetsCommand(ClientDataViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            if (_viewModel.selectedEntity != null)
            {
                try
                {
                    bool loggedIn = AppState.RequireLogin();

                    if (loggedIn)
                    {
                        // This uses the one-argument DataSet constructor, while the group command
                        // passes true as a second argument.
                        var dataset = new DataSet(_viewModel.selectedEntity);

                        var dSet = new DataSetsScreen(dataset);
                        dSet.ShowInTaskbar = false;
                        dSet.Owner = Application.Current.MainWindow;
                        // ShowDialog does not return until the screen closes, so the Id read below
                        // comes after editing.
                        dSet.ShowDialog();
                        
                        // Only a non-zero Id adds the dataset to the list; with zero the list
                        // stays as it was.
                        if (dataset.Id != 0)
                        {
                            _viewModel.DataSets.Add(dataset);
                        }
                    }
                    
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
            else
            {
                // This branch uses a plain WPF MessageBox, not the MahApps dialog used for errors.
                MessageBox.Show("You must create or select an Entity before creating a DataSet.");
            }
        }

        public override bool CanExecute(object parameter)
        {
            if (_viewModel.selectedEntity != null)
            {
                return true;
            }
            return false;
        }
    }
}
