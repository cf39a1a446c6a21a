/*
 * Abandons the journal being edited and closes its window. An error is reported and shown rather
 * than escaping the command.
 */
using ExcelAddin.Common;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using System;

namespace ExcelAddin.Views.Journals
{
    class CancelJournalCommand : CommandBase
    {
        private readonly JournalViewModel ViewModel;
        public CancelJournalCommand(JournalViewModel viewModel)
        {
            this.ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // CancelEdit runs before Close; if it throws, Close is skipped and the window
                // stays open showing the error.
                this.ViewModel.journal.CancelEdit();   
                this.ViewModel.Window.Close();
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
            // Disabled while no journal is loaded, since CancelEdit would run on null.
            return this.ViewModel.journal != null;

        }
    }
}
