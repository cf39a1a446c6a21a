/*
 * Fills in classification ids on the import screen's ledgers. Each ledger's display account number
 * goes through a converter chosen from the view model's account system. With BlanksOnly set,
 * ledgers that already have a classification keep it; otherwise every ledger is overwritten.
 * Errors are reported, and shown if a window exists.
 */
using ExcelAddin.Common;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using Serilog;
using System;

namespace ExcelAddin.Views.ExcelImportCommands
{
    class ClassifyCommand : CommandBase
    {
        private readonly ExcelImportViewModel ViewModel;
        public ClassifyCommand(ExcelImportViewModel _viewModel)
        {
            this.ViewModel = _viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // The converter is fetched once per run and reused for every ledger.
                ImportUtils.AccountConverter c = ImportUtils.GetAccountConverter(this.ViewModel.accountSystem);

                foreach (EditableLedger l in this.ViewModel.ledgers)
                {
                    if (!this.ViewModel.BlanksOnly || string.IsNullOrEmpty(l.ClassificationId))
                    {
                        // A null display account number is passed as an empty string, so the
                        // converter is always called with a non-null value.
                        l.ClassificationId = c.Invoke(l.DisplayAccountNo ?? "").classification;
                    }
                }
            }
            catch (Exception x)
            {
                Utils.ReportError(x, null);

                if (ViewModel.window != null)
                {
                    DialogManager.ShowMessageAsync(ViewModel.window, "Failure", "Failed to import assets: " + x.Message);
                }
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Classification is offered only when the account system is known, since the converter
            // is chosen from it.
            return this.ViewModel.accountSystem != AccountSystem.Unknown;
        }
    }
}
