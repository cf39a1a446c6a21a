/*
 * Four commands for DataSetsDetailViewModel. Two open modal journal editors for its data set, one
 * opens an account detail window for an Accounts parameter, and one turns its journals into rows
 * and hands them to an Excel export. Each command keeps the view model given to its constructor
 * and reads DataSet, Window or journals from it when executed. A failure is passed to
 * AppState.Report and, when the view model has a Window, shown in an error dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MahApps.Metro.Controls.Dialogs;

using Melrivex.Common;
using Melrivex.Views.AccountDetailView;
using Melrivex.Views.DepreciationJournal;
using Melrivex.Views.DistributionJournal;
using Serilog;

namespace Melrivex.Views.DataSetsDetail
{
    /// <summary>
    /// Opens the distribution journal editor for the view model's current data set.
    /// </summary>
    internal class EditDistributionJournalCommand : CommandBase
    {
        readonly DataSetsDetailViewModel _viewModel;

        public EditDistributionJournalCommand(DataSetsDetailViewModel viewModel)
        {
            _viewModel = viewModel;
        }
        public override void Execute(object parameter)
        {
            try
            {
                var distributionJournalScreen = new DistributionJournalScreen(_viewModel.DataSet)
                {
                    ShowInTaskbar = false,
                    Owner = Application.Current.MainWindow
                };
                // ShowDialog blocks until the editor closes, and setting Owner keeps it above the
                // main window.
                distributionJournalScreen.ShowDialog();
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                // Without a window there is nowhere to attach the dialog, so the error is only
                // reported. ShowMessageAsync is not awaited, so Execute returns while the message
                // is still open.
                if (_viewModel.Window != null)
                    DialogManager.ShowMessageAsync(_viewModel.Window, "Error", "Failed to perform action: " + ex.Message);
            }

        }
    }
    /// <summary>
    /// Same flow as the distribution journal command, but opens the depreciation journal editor.
    /// </summary>
    internal class EditDepreciationJournalCommand : CommandBase
    {
        readonly DataSetsDetailViewModel _viewModel;
        
        public EditDepreciationJournalCommand(DataSetsDetailViewModel viewModel)
        {
            _viewModel = viewModel;
        }
        public override void Execute(object parameter)
        {
            try
            {
                var depreciationJournalScreen = new DepreciationJournalScreen(_viewModel.DataSet)
                {
                    ShowInTaskbar = false,
                    Owner = Application.Current.MainWindow
                };
                depreciationJournalScreen.ShowDialog();
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (_viewModel.Window != null)
                    DialogManager.ShowMessageAsync(_viewModel.Window, "Error", "Failed to perform action: " + ex.Message);
            }
        }
    }

    internal class BalanceDetailCommand : CommandBase
    {
        private readonly DataSetsDetailViewModel ViewModel;

        public BalanceDetailCommand(DataSetsDetailViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            // Any parameter that is not an Accounts, including null, makes this a no-op.
            // CanExecute applies the same test, so bound controls stay disabled in that case.
            Accounts account = parameter as Accounts;
            if (account == null) return;

            try
            {
                
                var accountDetailView = new AccountDetail(ViewModel.DataSet,account)
                {
                    ShowInTaskbar = false,
                    Owner = Application.Current.MainWindow
                };

                // Show is used rather than ShowDialog, so the call returns at once and several
                // account windows can be open together.
                accountDetailView.Show();
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (ViewModel.Window != null)
                    DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to open Account Detail window, " + ex.Message);
            }
        }

        public override bool CanExecute(object parameter)
        {
            return parameter is Accounts;
        }
    }
    internal class ExportJournalsCommand : CommandBase
    {
        readonly DataSetsDetailViewModel _viewModel;

        public ExportJournalsCommand(DataSetsDetailViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // Each list describes the six columns in the header's order. Two decimal formats
                // go on the Debit and Credit columns, and every other column is text.
                var info = new ExportInfo
                {
                    FirstColumnContainsRowFormatting = true,
                    Headers = new[,] { { "GroupHeader", "Class", "Account No", "Account Name", "Debit", "Credit" } },
                    ColumnNumberFormats = new List<string>
                    {
                        ExportConstants.String,
                        ExportConstants.String,
                        ExportConstants.String,
                        ExportConstants.String,
                        ExportConstants.NumberFormat2,
                        ExportConstants.NumberFormat2
                    },
                    ColumnWidths = new List<double> { 10, 10, 15, 40, 13, 13 }
                };

                var journals = _viewModel.journals;
                var exportedJournals = new List<ExcelReportLine>();
                foreach (var journal in journals)
                {
                    // Ledgers are attached only when they are not already current, so OwnedLedgers
                    // is filled before it is read below.
                    if (!journal.HasCurrentLedgers) journal.AttachOwnedLedgers();
                    // Each journal becomes a block: two spacer rows (journal number, then memo),
                    // its content rows, a total and a blank spacer. A journal with three ledgers,
                    // one of them at zero balance, gives 2 + 2 + 1 + 1 = 6 rows.
                    exportedJournals.Add(new ExcelReportLine { Format = "Spacer", Class = "Journal " + journal.JournalNo });
                    exportedJournals.Add(new ExcelReportLine { Format = "Spacer", Class = journal.Memo });
                    // Ledgers with a zero balance are left out. The leading apostrophe makes Excel
                    // keep the account number as text, so leading zeros survive.
                    exportedJournals.AddRange(journal.OwnedLedgers.Where(l => l.Balance != 0).Select(l => new ExcelReportLine { Format = "Content", Class = l.ClassificationId, AccountNo = "'" + l.DisplayAccountNo, AccountName = l.AccountName, Debit = l.Debit, Credit = l.Credit }));
                    // The totals sum every owned ledger, including the zero-balance ones left out
                    // above.
                    exportedJournals.Add(new ExcelReportLine { Format = "GroupTotal", Debit = journal.OwnedLedgers.Sum(j => j.Debit), Credit = journal.OwnedLedgers.Sum(j => j.Credit) });
                    exportedJournals.Add(new ExcelReportLine { Format = "Spacer" });
                }

                info.Content = exportedJournals.To2DArray();

                // The export runs on a thread pool thread. The task is not awaited, so an
                // exception inside CreateExport does not reach the catch below.
                Task.Run(() => new ExcelInteractions().CreateExport(info));
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (_viewModel.Window != null)
                    DialogManager.ShowMessageAsync(_viewModel.Window, "Error", "Failed to perform export. " + ex.Message);
            }
        }

        /// <summary>
        /// One exported row. Format names the row kind, and Debit and Credit are nullable so that
        /// spacer rows can leave them empty.
        /// </summary>
        public class ExcelReportLine
        {
            public string Format { get; set; }
            public string Class { get; set; }
            public string AccountNo { get; set; }
            public string AccountName { get; set; }
            public decimal? Debit { get; set; }
            public decimal? Credit { get; set; }
        }
    }

}
