/*
 * Opens the selected dataset for editing in a modeless window. DataSetsGroupScreen is chosen when
 * the dataset's IsGroupDataSet flag is set, and DataSetsScreen otherwise. Both are MetroWindows,
 * so one variable of that type holds either one.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using Melrivex.Views.DataSetsDetail;
using System;
using System.Windows;

namespace Melrivex.Views.ClientData
{
    class EditDataSetsCommand : CommandBase
    {
        private readonly ClientDataViewModel _viewModel;
        public EditDataSetsCommand(ClientDataViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                var dataset = _viewModel.selectedDataSet;

                MetroWindow window = null;

                if (dataset.IsGroupDataSet)
                {
                    // The group screen's constructor forces IsGroupDataSet and IsAutoCalculate to
                    // true and IsSplitIntoAnnexures to false on this dataset.
                    window = new DataSetsGroupScreen(dataset);
                }
                else
                {
                    window = new DataSetsScreen(dataset);
                }

                window.ShowInTaskbar = false;
                window.Owner = Application.Current.MainWindow;
                // Show returns at once, so nothing here runs after editing ends and DataSets is
                // left as it is.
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
