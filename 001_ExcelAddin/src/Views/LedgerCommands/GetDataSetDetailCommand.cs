/*
 * Reloads the ledger view for the dataset of the ledger passed as the parameter, showing a loading
 * state while it runs.
 */
using ExcelAddin.Common;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using System;

namespace ExcelAddin.Views.LedgerCommands
{

    class GetDataSetDetailCommand : CommandBase
    {
        private readonly LedgerViewModel _viewModel;
        public GetDataSetDetailCommand(LedgerViewModel viewModel)
        {
            this._viewModel = viewModel;
        }

        public override async void Execute(object parameter)
        {

            try
            {
                // IsLoading is set before the cast and load. The finally block clears it on
                // success or failure, so the view never stays in the loading state.
                this._viewModel.IsLoading = true;
                var ledger = (Ledger)parameter;

                await this._viewModel.Load(ledger.DataSetsId);

            }
            catch (Exception x)
            {
                Utils.ReportError(x, null);
                if (this._viewModel.window != null)
                {
                    DialogManager.ShowMessageAsync(this._viewModel.window, "Error", "Failed to get ledgers for dataset. " + x.Message);
                }
            }
            finally
            {
                this._viewModel.IsLoading = false;
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Always enabled; a null or non-Ledger parameter throws inside the try and is
            // reported.
            return true;
        }
    }
}
