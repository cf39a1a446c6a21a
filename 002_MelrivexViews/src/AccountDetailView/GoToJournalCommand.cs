/*
 * Opens the journal behind a ledger row in a non-modal window owned by the application main
 * window. The command is enabled only for ledger rows that have a journal. Errors while opening
 * are reported and shown over the account detail window.
 */
using Melrivex.Common;
using System;
using Melrivex.Views.Journals;
using System.Windows;
using MahApps.Metro.Controls.Dialogs;

namespace Melrivex.Views.AccountDetailView
{
    internal class GoToJournalCommand : CommandBase
    {
        private readonly AccountDetailViewModel ViewModel;
        public GoToJournalCommand(AccountDetailViewModel viewModel) { ViewModel = viewModel; }

        public override void Execute(object parameter)
        {
            var ledger = parameter as Ledger;
            try
            {
                var journalscreen = new JournalScreen(ledger.Journal) { ShowInTaskbar = false, Owner = Application.Current.MainWindow };
                // Show rather than ShowDialog keeps the account detail window usable while the
                // journal is open.
                journalscreen.Show();
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if(ViewModel.Window != null)
                {
                    var _ = DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to open Journal window, " + ex.Message);
                }
            }
        }

        public override bool CanExecute(object parameter)
        {
            return parameter is Ledger && parameter != null && ((Ledger)parameter).Journal != null;
        }
    }    
}
