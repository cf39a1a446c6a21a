/*
 * Shows a read-only preview of the journal the current lines would produce, without saving them.
 * It reloads the data set by Id, hands the in-memory lines to DepreciationJournalService.Preview,
 * and opens the result in a modal window.
 */
using System;
using System.Linq;
using System.Windows;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using Melrivex.Common.Services.AutoJournals;
using Melrivex.Views.Journals;
using Serilog;

namespace Melrivex.Views.DepreciationJournal {
    class PreviewCommand : CommandBase {

        private readonly DepreciationJournalViewModel _viewModel;

        public PreviewCommand(DepreciationJournalViewModel viewModel) {
            _viewModel = viewModel;
        }

        /// <summary>
        /// Execute is async void so it can await the message dialog; exceptions are caught inside
        /// and not propagated.
        /// </summary>
        public override async void Execute(object parameter) {
            try {
                var dataSetRepository = new DataSetsRepository();
                var dataSet = dataSetRepository.FindById(_viewModel.DataSetId);
                var service = new DepreciationJournalService(dataSet);
                var journal = service.Preview(_viewModel.JournalLines);

                // A null result is reported with a message instead of opening an empty window.
                if (journal == null) {
                    if (_viewModel.Window != null) {
                        await DialogManager.ShowMessageAsync(_viewModel.Window, "No Journal", "No journal will be produced based on the current setup.");
                    }
                    return;
                }

                var window = new JournalScreenReadOnly(journal) {
                    ShowInTaskbar = false,
                    Owner = System.Windows.Application.Current.MainWindow,
                };
                window.ShowDialog();
            } catch (Exception e) {
                AppState.Report(e);
                if (_viewModel.Window != null) {
                    DialogManager.ShowMessageAsync(_viewModel.Window, "Error", e.Message);
                }
            }
        }

        public override bool CanExecute(object parameter) {
            // The command is enabled only while every line passes IsValid; with no lines at all,
            // All returns true and the command is enabled.
            return _viewModel.JournalLines.All(l => l.IsValid());
        }
    }
}
