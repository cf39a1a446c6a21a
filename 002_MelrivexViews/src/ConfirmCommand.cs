/*
 * Confirms the ledger. It switches back to the imported rows, then closes every open window bound
 * to this view model, and marks a LedgerView's DialogResult as true first. The command is enabled
 * only when the shown balances sum to zero.
 */
using System;
using System.Linq;
using System.Windows;
using Melrivex.Common;

namespace Melrivex.Views
{
    class ConfirmCommand : CommandBase
    {
        private readonly LedgerViewModel _viewModel;
        public ConfirmCommand(LedgerViewModel viewModel)
        {
            _viewModel = viewModel;
        }
        public override void Execute(object parameter)
        {
            try
            {
                // Ensures Ledger holds the imported rows, not difference rows, when the window
                // closes.
                _viewModel.ShowImported();
                foreach (Window window in Application.Current.Windows)
                {
                    if (window.DataContext == _viewModel)
                    {
                        if (window is LedgerView)
                            (window as LedgerView).DialogResult = true;
                        window.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
            }
        }
        public override bool CanExecute(object parameter)
        {
            // A null Ledger disables the command. For example, balances 100 and -100 sum to 0 and
            // enable it. An empty ledger also sums to 0.
            return _viewModel.Ledger == null
                ? false
                : _viewModel.Ledger.Sum(l => l.Balance) == 0m;
        }
    }
}
