/*
 * Turns the imported ledgers into a new Journal for the selected dataset, then swaps the import
 * window for a journal screen showing it. Any failure is only reported through Utils.ReportError;
 * no message box is shown.
 */
using ExcelAddin.Common;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using System;

namespace ExcelAddin.Views.ExcelImportCommands
{
    class ConvertToJournalCommand : CommandBase
    {
        private readonly ExcelImportViewModel viewModel;
        public ConvertToJournalCommand(ExcelImportViewModel _viewModel)
        {
            this.viewModel = _viewModel;
        }

        public override async void Execute(object parameter)
        {
            try
            {
                Journal j = new Journal(this.viewModel.selectedDataSet, true)
                {
                    OwnedLedgers = this.viewModel.ledgers
                };

                // Each owned ledger is stamped with the selected dataset's id so the lines carry
                // the same dataset as the journal.
                j.OwnedLedgers.ForEach(l => l.DataSetsId = this.viewModel.selectedDataSet.Id);

                this.viewModel.window.Close();


                UIHelpers.OpenWindow(new JournalScreen(j));
            }
            catch (Exception x)
            {
                Utils.ReportError(x, null);
            } 
        }

        public override bool CanExecute(object parameter)
        {
            // Requires valid view-model input and an active connection.
            return this.viewModel.IsValid() && viewModel.IsActiveConnection;

        }
    }
}
