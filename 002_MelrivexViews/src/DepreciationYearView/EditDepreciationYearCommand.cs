/*
 * Opens an existing depreciation year in the modal YearDetail form, owned by the main window, with
 * the new-entity flag set to false.
 */
using Melrivex.Common;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Windows;

namespace Melrivex.Views.DepreciationYearView
{
    class EditDepreciationYearCommand:CommandBase
    {
        private readonly DepreciationYearViewModel ViewModel;
        public EditDepreciationYearCommand(DepreciationYearViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                DepreciationYear depreciationYear = parameter as DepreciationYear;
                YearDetail yearForm = new YearDetail(depreciationYear, false);
                yearForm.ShowInTaskbar = false; ;
                yearForm.Owner = Application.Current.MainWindow;
                // The list is not changed here, because the form is given the same object that the
                // list holds.
                yearForm.ShowDialog();
            }
            catch(Exception ex)
            {
                AppState.Report(ex);
                if(ViewModel.Window != null)
                {
                    ViewModel.Window.ShowMessageAsync("Error", "Failed to perform action: " + ex.Message);
                }
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Any depreciation year can be edited, unlike deletion, which is limited to the last
            // year.
            return parameter is DepreciationYear;
        }
    }
}
