/*
 * Clears the account number, display number, account name and classification on every journal line
 * of the asset group given as the command parameter. A missing or non-AssetGroup parameter does
 * nothing.
 */
using System;
using System.Linq;
using System.Windows;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;

namespace Melrivex.Views.DepreciationJournal {
    class ClearAccountsCommand : CommandBase {

        private readonly DepreciationJournalViewModel _viewModel;

        public ClearAccountsCommand(DepreciationJournalViewModel viewModel) {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter) {
            var group = parameter as AssetGroup;
            if (group == null) {
                return;
            }

            try {

                var lines = _viewModel.JournalLines.Where(l => l.AssetGroupId == group.Id);
                foreach (var line in lines) {
                    // DisplayAccountNo is cleared before the name and classification, so anything
                    // the view model's DisplayAccountNo handler fills in is set back to null
                    // straight after.
                    line.DisplayAccountNo = null;
                    line.AccountNo = null;
                    line.AccountName = null;
                    line.ClassificationId = null;
                }

            } catch (Exception e) {
                AppState.Report(e);
                if (_viewModel.Window != null) {
                    DialogManager.ShowMessageAsync(_viewModel.Window, "Error", "Failed to perform action: " + e.Message);
                }
            }
        }

    }
}
