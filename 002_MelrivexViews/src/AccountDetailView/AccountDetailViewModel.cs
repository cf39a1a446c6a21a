/*
 * Supplies the account detail window with the account's ledger rows in journal sort order, debit
 * and credit totals, the linked line and a chart-of-accounts trail. The constructor loads all of
 * this once. After that, Ledgers is the list the shown commands replace. Each assignment raises
 * change notices for Ledgers and for all four total properties, so bound totals are recomputed.
 * The four commands get this instance and read or replace its state.
 */
using Melrivex.Common;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System;
using System.Windows.Threading;
using MahApps.Metro.Controls;
using System.Text;
using Melrivex.Views.Journals;

namespace Melrivex.Views.AccountDetailView
{
    internal class AccountDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// Commands use this as the owner of their error message dialogs.
        /// </summary>
        public readonly MetroWindow Window;
        private readonly Dispatcher _currentDispatcher;

        public DataSet DataSet { get; set; }
        public Accounts Account { get; set; }
        /// <summary>
        /// Set once in the constructor from the import repository for the dataset.
        /// </summary>
        public bool CanImportAccountLedger { get; private set; }

        #region Properties

        private IEnumerable<Ledger> _ledgers;
        public IEnumerable<Ledger> Ledgers
        {
            get
            {
                return _ledgers;
            }
            set
            {
                _ledgers = value;
                OnPropertyChanged(nameof(Ledgers));
                // The totals are computed on read and have no backing fields, so they must be
                // re-announced after every replacement of the list.
                RecalculateTotals();
            }
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public string DisplayAccountNo
        {
            get
            {
                return Account.DisplayAccountNo;
            }
        }

        public string AccountName
        {
            get
            {
                return Account.AccountName;
            }
        }

        private Line _Line;
        public Line Line
        {
            get
            {
                return _Line;
            }
            set
            {
                _Line = value;
                OnPropertyChanged(nameof(Line));
                // LineName is derived from Line, so both notices are raised together.
                OnPropertyChanged(nameof(LineName));
            }
        }

        public string LineName
        {
            get
            {
                // Example: AccountName "Sales" with DisplayAccountNo "4000" gives "Sales (4000)".
                // A null or empty number gives "Sales", and no line gives null.
                if (Line != null)
                {
                    if (String.IsNullOrEmpty(Line.DisplayAccountNo))
                    {
                        return   Line.AccountName;
                    }
                    else
                    {
                        return Line.AccountName + " (" + Line.DisplayAccountNo + ")";
                    }
                }
                return null;
            }
        }

        public string Location { get; set; }
        public decimal TotalDebit
        {
            get
            {
                return Ledgers.Sum(l => l.Debit);
            }
        }

        public decimal TotalCredit
        {
            get
            {
                return Ledgers.Sum(l => l.Credit);
            }
        }

        public decimal TotalBalance
        {
            get
            {
                // Example: debit 150 and credit 200 give a balance of 50. TotalBalanceDrCr then
                // reports "Cr".
                return Math.Abs(TotalDebit - TotalCredit);
            }
        }

        public string TotalBalanceDrCr
        {
            get {
                // Equal totals fall to "Cr".
                return TotalDebit > TotalCredit ? "Dr" : "Cr";
            }
        }

        #endregion

        #region Commands

        public ICommand ExportToExcelCommand { get; set; }
        public ICommand EditLineCommand { get; set; }
        public ICommand GoToJournalCommand { get; set; }
        public ICommand GetLedgerCommand { get; set; }

        #endregion

        public AccountDetailViewModel(DataSet dataset, Accounts account, AccountDetail window)
        {
            // Both checks run before any state is assigned.
            if (dataset == null)
            {
                throw new ArgumentException("Account Detail Window requires a dataset");
            }
            if (account == null)
            {
                throw new ArgumentException("Account Detail Window requires an entity");
            }

            DataSet = dataset;
            Account = account;
            Window = window;
            CanImportAccountLedger = Import.GetImportRepository(dataset).CanImportAccountLedger();
            // Ledgers without a journal sort with key 0. Assigning through the property also
            // raises the totals notices.
            Ledgers = Account.OwnedLedgers.OrderBy(l => l.Journal == null ? 0 : l.Journal.SortOrder);
            // The line is loaded only for a present, nonzero id. Otherwise Line stays null, which
            // leaves EditLineCommand disabled.
            if (Account.LineId.IsNullOrZero() == false)
            {
                Line = new LineRepository().FindById(Account.LineId.Value);
            }
            Location = GetTrail(Account);

            _currentDispatcher = Dispatcher.CurrentDispatcher;

            ExportToExcelCommand = new ExportToExcelCommand(this);
            EditLineCommand = new EditLineCommand(this);
            GoToJournalCommand = new GoToJournalCommand(this);
            GetLedgerCommand = new GetLedgerCommand(this);
        }

        /// <summary>
        /// Returns a fixed message when the account has no linked line. Otherwise it reads every
        /// COA record, finds the one for the line and builds the trail from it. If no COA matches,
        /// the result is an empty string.
        /// </summary>
        public string GetTrail(Accounts account)
        {
            if(account == null || account.LineId.IsNullOrZero() == true)
            {
                return "Not linked to an Account";
            }

            var line = new LineRepository().FindById(account.LineId.Value);
            var allcoa = new COARepository().ReadAll();
            var builder = new StringBuilder();

            var coa = allcoa.FirstOrDefault(c => c.Id == line.COAId);
            if (coa != null)
            {
                BuildTrail(builder, coa, allcoa);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Each name is inserted at the front, so the topmost header ends up first. Recursion stops
        /// at level 1, at HeaderId 0, or when the header is not in the list. Example: level-2
        /// "Sales" under level-1 "Income" gives "Income - Sales - ", with the trailing separator
        /// kept.
        /// </summary>
        private void BuildTrail(StringBuilder sb, COA coa, IEnumerable<COA> coas)
        {
            sb.Insert(0, coa.AccountName + " - ");
            if (coa.HeaderId != 0 && coa.Level > 1)
            {
                var c = coas.FirstOrDefault(h => h.Id == coa.HeaderId);
                if (c != null)
                {
                    BuildTrail(sb, c, coas);
                }
            }
        }

        /// <summary>
        /// Called from the Ledgers setter so bindings re-read the sums of the new list.
        /// </summary>
        private void RecalculateTotals()
        {
            OnPropertyChanged(nameof(TotalDebit));
            OnPropertyChanged(nameof(TotalCredit));
            OnPropertyChanged(nameof(TotalBalance));
            OnPropertyChanged(nameof(TotalBalanceDrCr));
        }
    }
}
