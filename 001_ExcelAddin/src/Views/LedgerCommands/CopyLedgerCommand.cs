/*
 * Copies every ledger in the view model to the clipboard as tab-separated text with a header row,
 * then confirms in the window. Ledgers are ordered by account id, and an account name line is
 * written whenever the account changes between consecutive rows.
 */
using ExcelAddin.Common;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace ExcelAddin.Views.LedgerCommands
{
    class CopyLedgerCommand : CommandBase
    {
        private readonly LedgerViewModel ViewModel;
        public CopyLedgerCommand(LedgerViewModel viewModel)
        {
            this.ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {

                var s = new StringBuilder();

                s.Append("Date\tRef\tDescription\tDebit\tCredit\r\n");
                Accounts curAccount = null;
                // OrderBy is stable, so ledgers of the same account keep their list order beneath
                // the account heading.
                foreach (var l in ViewModel.Ledgers.OrderBy(l=>l.Account.Id))
                {
                    // Accounts are compared by reference, so two distinct Accounts objects with
                    // the same id each get their own heading line.
                    if (l.Account != curAccount)
                    {
                        s.Append(l.Account.DisplayName + "\r\n");
                        curAccount = l.Account;
                    }


                    // A missing date or journal leaves an empty cell, so every row still has five
                    // tab-separated columns matching the header.
                    s.Append(
                            (l.Date.HasValue ? l.Date.Value.ToString("d MMM yyyy") : string.Empty) + "\t" +
                            (l.Journal != null ? l.Journal.JournalNo : string.Empty) + "\t" +
                            l.Description + "\t" +
                            l.Debit + "\t" +
                            l.Credit + "\r\n"
                        );
                }

                System.Windows.Forms.Clipboard.SetDataObject(s.ToString());

                if (ViewModel.window != null)
                {
                    DialogManager.ShowMessageAsync(ViewModel.window, "Copied", "Ledgers have been copied to the clipboard");
                }
            }
            catch (Exception x)
            {
                Utils.ReportError(x, null);

                if (ViewModel.window != null)
                {
                    DialogManager.ShowMessageAsync(ViewModel.window, "Failure", "Failed to copy data, " + x.Message);
                }
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Copying requires at least one ledger and a connection.
            return !this.ViewModel.Ledgers.IsEmpty() && ViewModel.IsConnected;
        }
    }
}
