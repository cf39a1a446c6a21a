/*
 * Writes all journal lines for the data set through the repository, then closes every window bound
 * to this view model.
 */
using System;
using System.Linq;
using System.Windows;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;

namespace Melrivex.Views.DepreciationJournal {
    class SaveCommand : CommandBase {

        private readonly DepreciationJournalViewModel _viewModel;

        public SaveCommand(DepreciationJournalViewModel viewModel) {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter) {
            try {
                var journalRepository = new DepreciationJournalRowRepository();
                journalRepository.UpdateForDataSet(_viewModel.DataSetId, _viewModel.JournalLines);
                
                // Windows close only after the write returns. If it throws, the catch shows the
                // error and the window stays open with its edits.
                foreach (Window window in System.Windows.Application.Current.Windows) {
                    if (window.DataContext == _viewModel) {
                        window.Close();
                    }
                }

            } catch (Exception e) {
                AppState.Report(e);
                if (_viewModel.Window != null) {
                    DialogManager.ShowMessageAsync(_viewModel.Window, "Error", e.Message);
                }
            }
        }

        public override bool CanExecute(object parameter) {
            // Uses the same rule as preview: every line must pass IsValid, and an empty list
            // passes.
            return _viewModel.JournalLines.All(l => l.IsValid());
        }
    }
}
