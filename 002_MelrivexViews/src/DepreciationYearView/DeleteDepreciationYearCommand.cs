/*
 * Deletes a depreciation year after the user confirms in a message dialog. The year is removed
 * from the view model's list only when the repository reports success, and CanExecute limits
 * deletion to the last year in the list.
 */
using Melrivex.Common;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Linq;
using System.Windows;

namespace Melrivex.Views.DepreciationYearView
{
    class DeleteDepreciationYearCommand: CommandBase
    {
        private readonly DepreciationYearViewModel ViewModel;
        public DeleteDepreciationYearCommand(DepreciationYearViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        /// <summary>
        /// Execute is async void, so control returns to the caller at the await while the
        /// confirmation dialog is open.
        /// </summary>
        public override async void Execute(object parameter)
        {
            MessageDialogResult result = await ViewModel.Window.ShowMessageAsync("Confirm Delete", "Are you sure you want to delete this Year and all associated depreciation records and calculations?", MessageDialogStyle.AffirmativeAndNegative);
            if(result == MessageDialogResult.Affirmative)
            {
                DepreciationYear depreciationYear = parameter as DepreciationYear;
                try
                {
                    bool result2 = new DepreciationYearRepository().Delete(depreciationYear);
                    if (result2)
                    {
                        ViewModel.DepreciationYears.Remove(depreciationYear);
                    }
                }
                catch(Exception ex)
                {
                    AppState.Report(ex);
                    if(ViewModel.Window != null)
                    {
                        ViewModel.Window.ShowMessageAsync("Error", "Failed to delete depreciation year: " + ex.Message);
                    }
                }
            }
        }

        public override bool CanExecute(object parameter)
        {
            // The comparison is by reference against the last item in collection order. Only that
            // exact object can be deleted, and an empty list allows no deletion.
            return parameter is DepreciationYear && (object)(DepreciationYear)parameter == (object)ViewModel.DepreciationYears.LastOrDefault();
        }
    }
}
