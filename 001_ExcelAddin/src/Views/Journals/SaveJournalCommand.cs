/*
 * Saves the journal through the view model's repository. On success it commits the edit and closes
 * the journal window. A false result from Save is turned into an exception, so both failure paths
 * are reported and shown the same way.
 */
using ExcelAddin.Common;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using System;
namespace ExcelAddin.Views.Journals
{
    class SaveJournalCommand : CommandBase
    {
        private readonly JournalViewModel ViewModel;
        public SaveJournalCommand(JournalViewModel viewModel)
        {
            this.ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                if (this.ViewModel.journalRepository.Save(this.ViewModel.journal))
                {
                    this.ViewModel.journal.EndEdit();  //if we don't do this it puts back the changed values!                
                    this.ViewModel.Window.Close();
                }
                else
                {
                    // This message appears after "Failed to save journal:" in the dialog below.
                    throw new Exception("unable to save");
                }
            }
            catch (Exception x)
            {
                Utils.ReportError(x, null);

                if (this.ViewModel.Window != null)
                {
                    DialogManager.ShowMessageAsync(this.ViewModel.Window, "Error", "Failed to save journal: " + x.Message);
                }
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Saving is enabled only for a loaded journal that passes IsValid(true).
            return this.ViewModel.journal != null && this.ViewModel.journal.IsValid(true);
            
        }
    }
}
