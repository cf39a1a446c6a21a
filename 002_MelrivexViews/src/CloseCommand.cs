/*
 * Three commands that act on a LedgerViewModel. Closing runs the view model's CloseWindow action.
 * Toggling picks between imported rows and difference rows using the command parameter. Exporting
 * turns the shown rows, plus a totals row, into a spreadsheet layout. Each command keeps the view
 * model it was given when it was built and does all its work in Execute.
 */
using Melrivex.Common;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Melrivex.Views
{
    class CloseCommand : CommandBase
    {
        private readonly LedgerViewModel _viewModel;
        public CloseCommand(LedgerViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            _viewModel.CloseWindow();
        }
    }

    class ToggleViewCommand : CommandBase
    {
        private readonly LedgerViewModel _viewModel;
        public ToggleViewCommand(LedgerViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            // Only the exact text "Imported" selects the imported rows. A null parameter, or any
            // other text, shows the difference view.
            if (parameter != null && parameter.ToString() == "Imported")
                _viewModel.ShowImported();
            else
                _viewModel.ShowDifference();
        }
    }

    class ExportLedgerCommand : CommandBase
    {
        private readonly LedgerViewModel _viewModel;
        public ExportLedgerCommand(LedgerViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                ExportInfo info = new ExportInfo();
                info.FirstColumnContainsRowFormatting = true;
                info.Headers = new string[,] {
                        {"GroupHeader", "Class" , "Account No", "Account Name", "Debit", "Credit" }
                };

                info.ColumnNumberFormats = new System.Collections.Generic.List<string>()
                {
                    ExportConstants.String, ExportConstants.String, ExportConstants.String , ExportConstants.String, ExportConstants.NumberFormat2, ExportConstants.NumberFormat2
                };

                info.ColumnWidths = new System.Collections.Generic.List<double>()
                {
                    10d,10d,15d,40d, 13, 13
                };
                // Works on a copy so the extra row added next never appears in the bound
                // collection.
                var list = _viewModel.Ledger.ToList();
                list.Add(new Ledger());
                // The first column tags each row for formatting, because
                // FirstColumnContainsRowFormatting is set. Rows with Id 0 are tagged GroupTotal.
                // Rows with an empty AccountNo export the view model's DebitTotal and CreditTotal
                // in place of their own amounts. The appended new Ledger reaches those branches
                // when its defaults are zero and empty. The leading apostrophe keeps account
                // numbers as text in the spreadsheet.
                info.Content = list.To2DArray(l => l.Id == 0 ? "GroupTotal" : "Content", l => l.ClassificationId,
                    l => "'" + l.DisplayAccountNo, l => l.AccountName,
                    l => string.IsNullOrEmpty(l.AccountNo) ? _viewModel.DebitTotal : l.Debit,
                    l => string.IsNullOrEmpty(l.AccountNo) ? _viewModel.CreditTotal : l.Credit);

                // The export runs on the thread pool and is not awaited, so an exception thrown
                // there does not reach the catch below.
                Task.Run(() => new ExcelInteractions().CreateExport(info));
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (_viewModel.Window != null)
                    MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(_viewModel.Window, "Error", "Failed to perform action: " + ex.Message);
            }
        }
    }
}
