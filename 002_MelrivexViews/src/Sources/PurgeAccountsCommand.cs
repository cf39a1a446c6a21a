/*
 * Purges the edited source's unused accounts through AccountsRepository and confirms with a
 * dialog. On failure the message dialog is shown before the exception is reported. Both dialogs
 * are skipped when the view model has no window.
 */
using System;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;

namespace Melrivex.Views.Sources
{
    public class PurgeAccountsCommand : CommandBase
    {
        private readonly SourceViewModel ViewModel;
        
        public PurgeAccountsCommand(SourceViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // DeleteSourceCommand runs the same purge before it deletes a source.
                var repo = new AccountsRepository();
                repo.PurgeUnusedAccounts(ViewModel.Source);

                if (ViewModel.Window != null)
                {
                    DialogManager.ShowMessageAsync(ViewModel.Window, "Success", "Unused accounts from this source have been deleted from Melrivex.");
                }
            }
            catch (Exception ex)
            {
                if (ViewModel.Window != null)
                {
                    DialogManager.ShowMessageAsync(ViewModel.Window, "Failure", "Failed to purge accounts. " + ex.Message);
                }
                AppState.Report(ex);
            }
        }
    }
}
