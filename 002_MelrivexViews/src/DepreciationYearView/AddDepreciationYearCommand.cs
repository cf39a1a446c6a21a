/*
 * Creates the next depreciation year for the view model's entity and lets the user fill it in
 * through the modal YearDetail form. The new year is added to the view model's list once it has an
 * Id. An entity's first year is the prior financial year; each later year follows on from the
 * existing year with the highest TaxYear.
 */
using Melrivex.Common;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Linq;
using System.Windows;

namespace Melrivex.Views.DepreciationYearView
{
    class AddDepreciationYearCommand: CommandBase
    {
        private readonly DepreciationYearViewModel ViewModel;
        public AddDepreciationYearCommand(DepreciationYearViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                DepreciationYear lastDepreciationYear = ViewModel.DepreciationYears.OrderByDescending(y => y.TaxYear).FirstOrDefault();
                DepreciationYear depreciationYear = new DepreciationYear(ViewModel.Entity);

                bool newEntity = false;
                // With no existing years, the prior financial year as of today is used, and the
                // form is told this is a new entity.
                if (lastDepreciationYear == null)
                {
                    FYDates fy = new FYDates(DateTime.Today);
                    depreciationYear.Year = fy.priorFY;
                    depreciationYear.TaxYear = fy.priorFY;
                    depreciationYear.StartDate_DateTime = fy.priorFYStart;
                    depreciationYear.EndDate_DateTime = fy.priorFYEnd;
                    newEntity = true;
                }
                else
                {
                    depreciationYear.Year = lastDepreciationYear.Year + 1;
                    depreciationYear.TaxYear = depreciationYear.Year;
                    // The new year starts the day after the last one ends and runs twelve months.
                    // If the last year ends on the final day of a month, the new one runs from the
                    // first of the next month to the final day of that same month a year later.
                    depreciationYear.StartDate_DateTime = lastDepreciationYear.EndDate_DateTime.AddDays(1);
                    depreciationYear.EndDate_DateTime = lastDepreciationYear.EndDate_DateTime.AddDays(1).AddMonths(12).AddDays(-1);
                    depreciationYear.UseSmallBusinessDepreciation = lastDepreciationYear.UseSmallBusinessDepreciation;
                }

                YearDetail yearForm = new YearDetail(depreciationYear, newEntity);
                yearForm.ShowInTaskbar = false; ;
                yearForm.Owner = Application.Current.MainWindow;
                yearForm.ShowDialog();

                // A year whose Id is still 0 after the form closes is not added to the list.
                if (depreciationYear.Id != 0)
                {
                    ViewModel.DepreciationYears.Add(depreciationYear);
                }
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
    }
}
