/*
 * Builds a spreadsheet layout of the account's ledger lines and hands it to an Excel export on a
 * background task. Execute assembles an ExportInfo from three title rows, a blank row and a column
 * header row, then one row per ledger and a totals row, with matching formats and widths for five
 * columns. Any error raised while building the layout is reported and shown in the view model's
 * window.
 */
using Melrivex.Common;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Melrivex.Views.AccountDetailView
{
    class ExportToExcelCommand : CommandBase
    {
        private readonly AccountDetailViewModel ViewModel;

        public ExportToExcelCommand(AccountDetailViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                ExportInfo info = new ExportInfo();

                string period = null;
                // The period line is built from the first ledger's data set, so it needs at least
                // one ledger. A failed lookup leaves period null and the third header row blank.
                if (ViewModel.Ledgers != null && ViewModel.Ledgers.Any())
                {
                    try
                    {
                        DataSet dataSet = new DataSetsRepository().FindById(ViewModel.Ledgers.First().DataSetsId);
                        period = "For the period " + dataSet.DisplayStartDate + " to " + dataSet.DisplayEndDate;
                    }
                    catch { }
                }

                // Every row has five cells. The first cell is a row style tag, because
                // FirstColumnContainsRowFormatting is set below, so only four columns hold data.
                string[,] headers = new string[,]
                {
                    { "BigHeader", "Client Accounting System Account Detail", null, null, null },
                    { "BigHeader", $"{ViewModel.AccountName} ({ViewModel.DisplayAccountNo})", null, null, null },
                    { "BigHeader", period, null, null, null },
                    { null, null, null, null, null },
                    { "GroupHeader", "Journal No", "Description", "Debit", "Credit" }
                };

                var numberFormats = new System.Collections.Generic.List<string>()
                {
                    { ExportConstants.String },
                    { ExportConstants.String },
                    { ExportConstants.String },
                    { ExportConstants.NumberFormat2 },
                    { ExportConstants.NumberFormat2 }
                };

                var widths = new System.Collections.Generic.List<double> { 10, 12, 40, 13, 13 };

                // An empty Ledger is appended as the totals row. The selectors below treat any
                // ledger with Id 0 as that row: it gets the GroupTotal style, no description, and
                // the view model's total debit and credit in place of its own amounts.
                var list = ViewModel.Ledgers.ToList();
                list.Add(new Ledger());

                info.Headers = headers;
                info.ColumnNumberFormats = numberFormats;

                info.Content = list.To2DArray(
                    l => l.Id == 0 ? "GroupTotal" : "Content",
                    l => l.Journal?.JournalNo,
                    l => l.Id != 0 ? l.Description : null,
                    l => l.Id == 0 ? ViewModel.TotalDebit : l.Debit,
                    l => l.Id == 0 ? ViewModel.TotalCredit : l.Credit
                    );

                info.FirstColumnContainsRowFormatting = true;
                info.ColumnWidths = widths;

                // A column or row count mismatch is raised as an exception so that it is reported
                // through the catch below.
                if (!info.IsValid())
                {
                    throw new System.Exception("ExportInfo object is not valid, inconsistent column and row numbers");
                }

                // The export runs on a thread-pool task that is not awaited. Execute returns at
                // once, and the catch below covers only the building of the layout.
                Task.Run(() => new ExcelInteractions().CreateExport(info));
            }
            catch (System.Exception ex)
            {
                AppState.Report(ex);
                if (ViewModel.Window != null)
                {
                    ViewModel.Window.ShowMessageAsync("Error", ex.Message);
                }
            }
        }
    }
}
