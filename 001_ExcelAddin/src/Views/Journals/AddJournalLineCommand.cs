/*
 * Appends a batch of blank EditableLedger rows to the journal being edited. Any error is reported
 * and shown in the journal window.
 */
using System;
using System.Windows;
using ExcelAddin.Common;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;

namespace ExcelAddin.Views.Journals
{
    class AddJournalLineCommand : CommandBase
    {
        private readonly JournalViewModel ViewModel;
        public AddJournalLineCommand(JournalViewModel viewModel)
        {
            this.ViewModel = viewModel;
        }
    
        public override void Execute(object parameter)
        {
            try
            {
                // Five empty lines are added per execution; three executions add fifteen rows
                // after whatever the list already holds.
                for(var x=1; x<=5; x++)
                {
                    ViewModel.journalLines.Add(new EditableLedger());
                }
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
    }
}
