/*
 * Keeps a dataset's imported ledger rows and shows either those rows or their differences from the
 * dataset's stored rows that have no journal. ShowImported and ShowDifference both end in
 * AssignLedger. AssignLedger swaps the bound collection, moves the Balance change handler onto the
 * new rows and raises notifications for the totals. The commands built in the constructor call
 * back into these methods.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace Melrivex.Views
{
    class LedgerViewModel : ViewModelBase
    {
        private ObservableCollection<Ledger> _ledger;
        private bool _showingImported;

        public MahApps.Metro.Controls.MetroWindow Window { get; set; }
        private int DataSetId { get; set; }
        /// <summary>
        /// The imported set. It is replaced by the shown rows whenever the view leaves the imported
        /// state.
        /// </summary>
        private List<Ledger> ImportedLedgers { get; set; }
        public ObservableCollection<Ledger> Ledger
        {
            get { return _ledger; }
            set
            {
                _ledger = value;
                OnPropertyChanged("Ledger");
            }
        }
        public bool ShowingImported
        {
            get { return _showingImported; }
            set
            {
                _showingImported = value;
                OnPropertyChanged("ShowingImported");
            }
        }
        public ICommand ConfirmCommand { get; set; }
        public ICommand CloseCommand { get; set; }
        public ICommand ToggleViewCommand { get; set; }
        public ICommand ExportLedgerCommand { get; set; }
        public Action CloseWindow { get; set; }
        /// <summary>
        /// The totals are computed from the shown rows on every read, and CalculateTotals only
        /// raises notifications so bindings read them again. For example, debit 500 and credit 450
        /// give OutofBalance 50.
        /// </summary>
        public decimal DebitTotal => Ledger.Sum(l => l.Debit);
        public decimal CreditTotal => Ledger.Sum(l => l.Credit);
        public decimal OutofBalance => DebitTotal - CreditTotal;

        public LedgerViewModel(List<Ledger> ledgerList, int datasetId, MahApps.Metro.Controls.MetroWindow window)
        {
            // Rows without an AccountNo take the DisplayAccountNo, or the AccountName if that is
            // empty. This gives ShowDifference a key to match on.
            foreach (var ledger in ledgerList)
            {
                if (string.IsNullOrEmpty(ledger.AccountNo))
                    ledger.AccountNo = string.IsNullOrEmpty(ledger.DisplayAccountNo) ? ledger.AccountName : ledger.DisplayAccountNo;
            }
            ImportedLedgers = ledgerList;
            DataSetId = datasetId;
            this.Window = window;
            // Must run before the commands are created, so Ledger is set and its rows already
            // carry the handler.
            ShowImported();
            ConfirmCommand = new ConfirmCommand(this);
            CloseCommand = new CloseCommand(this);
            ToggleViewCommand = new ToggleViewCommand(this);
            ExportLedgerCommand = new ExportLedgerCommand(this);
        }

        public void ShowImported()
        {
            AssignLedger(ImportedLedgers);
            ShowingImported = true;
        }

        public void ShowDifference()
        {
            // While the imported rows are shown, takes them, including any edits, as the imported
            // set before Ledger is replaced. Difference rows on screen are never taken as imports.
            if (ShowingImported)
                ImportedLedgers = Ledger.ToList();

            var repository = new LedgerRepository();
            List<Ledger> combined = new List<Ledger>();
            // Stored rows for this dataset whose JournalId is null or zero. These are what the
            // imports are compared against.
            var matchledger = new ObservableCollection<Ledger>(repository.Find(new { DataSetsId = DataSetId }).Where(l => l.JournalId.IsNullOrZero()).ToList());
            foreach(var importedLedger in ImportedLedgers)
            {
                // Accounts are matched on AccountNo, and only the first stored row with that
                // number is used.
                var match = matchledger.FirstOrDefault(o => o.AccountNo == importedLedger.AccountNo);
                if (match != null)
                {
                    // Equal balances produce no row. For example, an import of 1000 against a
                    // stored 700 gives a difference row of 300 on a copy.
                    if (importedLedger.Balance != match.Balance)
                    {
                        Ledger difference = importedLedger.ShallowCopy(); //Need to create copy to avoid changing import values.
                        difference.Balance -= match.Balance;
                        combined.Add(difference);
                    }
                }
                else
                {
                    // An account with no stored row appears with its full imported balance.
                    combined.Add(importedLedger.ShallowCopy());
                }
            }

            foreach(var leftOver in matchledger)
            {
                // A stored account missing from the imports is offset. For example, a stored 250
                // becomes a row of -250.
                if(ImportedLedgers.All(l => l.AccountNo != leftOver.AccountNo)) //Additional Accounts that need zeroing.
                {
                    Ledger difference = leftOver.ShallowCopy();
                    difference.Balance = -difference.Balance;
                    combined.Add(difference);
                }
            }

            // Zero balances are dropped, and rows are ordered by AccountNo as text.
            AssignLedger(combined.Where(l => l.Balance != 0m).OrderBy(l => l.AccountNo).ToList());
            ShowingImported = false;
        }

        private void AssignLedger(List<Ledger> ledgerList)
        {
            // Removes the handler from the old rows first. Otherwise they would keep recalculating
            // totals, and rows shown again, such as the imported set, would be subscribed twice.
            if (Ledger != null)
                AttachDetachLedgerEvent(false);

            Ledger = new ObservableCollection<Ledger>(ledgerList);
            AttachDetachLedgerEvent(true);
            CalculateTotals();
        }
        /// <summary>
        /// Adds or removes the handler on every row of the current Ledger, so it must be called
        /// with false before Ledger is replaced.
        /// </summary>
        public void AttachDetachLedgerEvent(bool attach)
        {
            #region Ledger OnPropertyChanged Event Handler
            foreach (var ledger in Ledger)
            {
                if (attach)
                {
                    ledger.PropertyChanged += LedgerPropertyChanged;
                }
                else
                {
                    ledger.PropertyChanged -= LedgerPropertyChanged;
                }
            }
            #endregion
        }
        private void LedgerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a Balance change refreshes the totals.
            if (e.PropertyName == nameof(Melrivex.Common.Ledger.Balance))
            {
                CalculateTotals();
            }
        }
        private void CalculateTotals()
        {
            OnPropertyChanged("DebitTotal");
            OnPropertyChanged("CreditTotal");
            OnPropertyChanged("OutofBalance");
        }
    }
}
