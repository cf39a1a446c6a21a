/*
 * Closes every open application window whose DataContext is this journal view model, without
 * saving the journal lines. Failures are reported and shown in the view model's window.
 */
using System;
using System.Windows;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;

namespace Melrivex.Views.DepreciationJournal {
    class CancelCommand : CommandBase {

        private readonly DepreciationJournalViewModel ViewModel;

        public CancelCommand(DepreciationJournalViewModel viewModel) {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter) {
            try {
                foreach (Window window in System.Windows.Application.Current.Windows) {
                    // DataContext is typed as object, so this compares references, and only
                    // windows bound to this exact view model instance close.
                    if (window.DataContext == ViewModel) {
                        window.Close();
                    }
                }

            } catch (Exception e) {
                AppState.Report(e);
                if (ViewModel.Window != null) {
                    DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to perform action: " + e.Message);
                }
            }
        }

    }
}
