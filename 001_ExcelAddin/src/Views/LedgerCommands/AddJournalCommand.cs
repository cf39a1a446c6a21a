/*
 * Opens a journal screen for a new journal in the current dataset, then reloads the ledger list if
 * that journal has an id afterwards.
 */
using ExcelAddin.Common;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using System;

namespace ExcelAddin.Views.LedgerCommands
{
    class AddJournalCommand : CommandBase
    {
        private readonly LedgerViewModel ViewModel;
        public AddJournalCommand(LedgerViewModel viewModel)
        {
            this.ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                var j = new Journal(ViewModel.Dataset, true);
                UIHelpers.OpenWindow(new JournalScreen(j));

                // A positive Id once OpenWindow returns triggers RefreshLedgers; an Id of zero or
                // less leaves the ledger list as it was.
                if (j.Id > 0)
                {
                    ViewModel.RefreshLedgers();
                }
            }
            catch (Exception x)
            {
                Utils.ReportError(x, null);
                if (ViewModel.window != null)
                {
                    DialogManager.ShowMessageAsync(ViewModel.window, "Failure", "Failed to create journal. " + x.Message);
                }
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Creating a journal needs a connected view model.
            return ViewModel.IsConnected;

        }
    }
}
