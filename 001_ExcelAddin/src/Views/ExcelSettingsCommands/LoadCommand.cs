/*
 * Saves the workpaper settings, closes the dialog and then loads data into the workbook; any
 * failure is reported and shown as a message on the settings window.
 */
using ExcelAddin.Common;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using System;
using System.Windows;

namespace ExcelAddin.Views.ExcelSettingsCommands
{
    class LoadCommand : CommandBase
    {
        private readonly WorkpaperSettingsViewModel ViewModel;

        public LoadCommand(WorkpaperSettingsViewModel _viewModel)
        {
            ViewModel = _viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // The stored id is compared as text with the chosen id, so the workbook moves to
                // another dataset only when the selection has changed.
                if (Utils.GetNamedRangeValue<string>("Setting_DataSetId", ViewModel.Workbook, true) != ViewModel.settings.DataSetId.ToString())
                {
                    new Workpapers().UpdateDataSet(ViewModel.settings.DataSetId, ViewModel.Workbook);                    
                }

                new WorkpaperSettingsRepository(ViewModel.Workbook).Save(ViewModel.settings);

                ((Window)ViewModel.window).Close();

                new Workpapers().LoadData(ViewModel.Workbook);
            }
            catch (Exception ex)
            {
                Utils.ReportError(ex);
                DialogManager.ShowMessageAsync(ViewModel.window, "Error", "Unable to update for workpaper for the specified dataset. " + ex.Message);
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Needs a successful connection and a chosen dataset; id 0 is the blank first entry in
            // the dataset lists.
            return ViewModel.IsConnected == Visibility.Visible && ViewModel.DataSetId != 0;
        }
    }
}
