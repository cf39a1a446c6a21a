/*
 * Window that builds a LedgerViewModel from the given rows and dataset id, binds it, supplies a
 * close action if none is set, and unhooks the row handlers when it closes.
 */
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using Melrivex.Common;
using System.Collections.Generic;

namespace Melrivex.Views
{
    public partial class LedgerView : MetroWindow
    {
        private LedgerViewModel viewModel;
        public LedgerView(List<Ledger> ledgerList, int dataSetId)
        {
            InitializeComponent();
            viewModel = new LedgerViewModel(ledgerList, dataSetId, this);
            this.DataContext = viewModel;
            if (viewModel.CloseWindow == null)
                viewModel.CloseWindow = new System.Action(() => this.Close());
        }
        private void LedgerView_OnClosed(object sender, System.EventArgs e)
        {
            // Detaches only from the rows in the current Ledger.
            viewModel.AttachDetachLedgerEvent(false);
        }
    }
}
