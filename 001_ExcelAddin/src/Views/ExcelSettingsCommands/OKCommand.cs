/*
 * Saves the workpaper settings and closes the dialog without loading data. If the chosen dataset
 * differs from the one recorded in the workbook's Setting_DataSetId range, the workbook is moved
 * to it before saving.
 */
using ExcelAddin.Common;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Windows;

namespace ExcelAddin.Views.ExcelSettingsCommands
{
    class OKCommand : CommandBase
    {
        private readonly WorkpaperSettingsViewModel ViewModel;

        public OKCommand(WorkpaperSettingsViewModel _viewModel)
        {
            ViewModel = _viewModel;
        }

        public async override void Execute(object parameter)
        {
            try
            {
                // Both sides are strings, so an id of 5 stored as "5" matches and the dataset
                // update is skipped.
                if (Utils.GetNamedRangeValue<string>("Setting_DataSetId", ViewModel.Workbook, true) != ViewModel.settings.DataSetId.ToString())                
                    new Workpapers().UpdateDataSet(ViewModel.settings.DataSetId, ViewModel.Workbook);                                

                new WorkpaperSettingsRepository(ViewModel.Workbook).Save(ViewModel.settings);

                ((Window)ViewModel.window).Close();
            }
            catch (Exception ex)
            {
                Utils.ReportError(ex);

                // The error message is shown only when a window exists to host the MahApps dialog.
                if (ViewModel.window != null)
                {
                    DialogManager.ShowMessageAsync(ViewModel.window, "Error", "Unable to update workpaper settings. " + ex.Message);
                }
            }
        }

        public override bool CanExecute(object parameter)
        {
            return ViewModel.IsConnected == Visibility.Visible;
        }
    }
}
