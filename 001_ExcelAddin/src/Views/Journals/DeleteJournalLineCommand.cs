/*
 * Removes the journal line passed as the command parameter from the view model's line list, then
 * recalculates the journal totals. Any error is shown in the journal window.
 */
using System;
using Melrivex.Common;
using System.Windows;
using ExcelAddin.Common;
using MahApps.Metro.Controls.Dialogs;

namespace ExcelAddin.Views.Journals
{
   
    class DeleteJournalLineCommand : CommandBase
    {
        private readonly JournalViewModel ViewModel;
        public DeleteJournalLineCommand(JournalViewModel viewModel)
        {
            this.ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // The as cast yields null for anything other than an EditableLedger; CanExecute
                // keeps such parameters away through the UI.
                var l = parameter as EditableLedger;
                l.EndEdit(); //stops any weirdness with the datagrid CommitEdit behaving randomly with our dirty hack to check if anything edited
                ViewModel.journalLines.Remove(l);

                // Totals are recomputed after removal so the displayed sums exclude the deleted
                // line.
                ViewModel.CalculateTotals();
            }
            catch (Exception x)
            {
                Utils.ReportError(x, null);

                if (this.ViewModel.Window != null)
                {
                    DialogManager.ShowMessageAsync(this.ViewModel.Window, "Error", "Failed to perform action: " + x.Message);
                }
            }
        }

        public override bool CanExecute(object parameter)
        {
            return parameter is EditableLedger;
        }
    }
}
