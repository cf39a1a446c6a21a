/*
 * Replaces an imported ledger row with ledger rows fetched through the accounts repository,
 * passing that row's balance. The fetched rows go to the front of a copy of the list, the original
 * row is removed, and the copy is assigned back so the totals refresh.
 */
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using System;
using System.Linq;

namespace Melrivex.Views.AccountDetailView
{
    internal class GetLedgerCommand : CommandBase
    {
        private readonly AccountDetailViewModel _viewModel;
        public GetLedgerCommand(AccountDetailViewModel viewModel) { _viewModel = viewModel; }

        public override async void Execute(object parameter)
        {
            try
            {
                // The finally block clears this even when the fetch fails.
                _viewModel.IsLoading = true;

                var ledger = (Ledger)parameter;
                // The view model's list is replaced only at the end, so on failure Ledgers keeps
                // its old rows.
                var ledgers = _viewModel.Ledgers.ToList();
                var ledgerList = await new AccountsRepository().GetAPILedgers(_viewModel.DataSet, _viewModel.Account, ledger.Balance);

                // Example: [A, B] with B as the parameter and fetched [X, Y] becomes [X, Y, A].
                ledgers.InsertRange(0, ledgerList);
                ledgers.Remove(ledger);

                _viewModel.Ledgers = ledgers;
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (_viewModel.Window != null)
                {
                    var _ = DialogManager.ShowMessageAsync(_viewModel.Window, "Error", "Failed to download ledgers. " + ex.Message);
                }
            }
            finally
            {
                _viewModel.IsLoading = false;
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Only rows flagged as original import values can be expanded this way.
            return parameter is Ledger && ((Ledger)parameter).IsOriginalImportValue;
        }
    }
}
