/*
 * Opens the journal screen for the journal that the selected ledger belongs to. Any failure is
 * reported and shown in the ledger window.
 */
using ExcelAddin.Common;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using System;

namespace ExcelAddin.Views.LedgerCommands
{
    class GoToJournalCommand : CommandBase
    {
        private readonly LedgerViewModel ViewModel;
        public GoToJournalCommand(LedgerViewModel viewModel)
        {
            this.ViewModel = viewModel;
        }

        public override async void Execute(object parameter)
        {
            try
            {
                UIHelpers.OpenWindow(new JournalScreen((parameter as Ledger).Journal));
            }
            catch (Exception x)
            {
                Utils.ReportError(x, null);


                if (ViewModel.window != null)
                {
                    DialogManager.ShowMessageAsync(ViewModel.window, "Failure", "Failed to go to journal, " + x.Message);
                }
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Enabled only for a Ledger that has a journal while the view model is connected. This
            // keeps Execute's as cast and Journal access from getting null through the UI.
            return parameter is Ledger && ((Ledger)parameter).Journal != null && ViewModel.IsConnected;
        }
    }
}
