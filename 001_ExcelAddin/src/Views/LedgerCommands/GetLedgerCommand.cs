/*
 * Expands one summary ledger row into its detailed ledgers fetched from the API, replacing that
 * row in the view model's list.
 */
using ExcelAddin.Common;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExcelAddin.Views.LedgerCommands
{
    class GetLedgerCommand : CommandBase
    {
        private readonly LedgerViewModel _viewModel;
        public GetLedgerCommand(LedgerViewModel viewModel)
        {
            this._viewModel = viewModel;
        }

        public override async void Execute(object parameter)
        {

            try
            {
                this._viewModel.IsLoading = true;

                var ledger = (Ledger)parameter;

                // A copy of the current list is edited and then assigned back, so Ledgers receives
                // a new list object.
                var ledgers = this._viewModel.Ledgers.ToList();
                // Downloaded ledgers go to the front of the list, ahead of the rows already shown;
                // the original summary row is removed afterwards.
                ledgers.InsertRange(0, await new AccountsRepository().GetAPILedgers(this._viewModel.Dataset, ledger.Account, ledger.Balance));

                ledgers.Remove(ledger);
                this._viewModel.Ledgers = ledgers;
            }
            catch (Exception x)
            {
                Utils.ReportError(x, null);
                if (this._viewModel.window != null)
                {
                    DialogManager.ShowMessageAsync(this._viewModel.window, "Error", "Failed to download ledgers. " + x.Message);
                }
            }
            finally
            {
                this._viewModel.IsLoading = false;
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Only rows flagged IsOriginalImportValue can be expanded.
            return parameter is Ledger && ((Ledger)parameter).IsOriginalImportValue;
        }
    }
}
