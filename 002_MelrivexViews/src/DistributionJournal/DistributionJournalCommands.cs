/*
 * Commands behind the distribution journal screen. Each command holds the view model it was built
 * with and works on that model's JournalLines and DistributionAccount rows. Save writes both sets
 * of rows for the data set and closes the bound window. Preview runs the same rows through
 * DistributionJournalService and shows the result read-only, and Cancel only closes. The line
 * commands change JournalLines in place and leave hooking or unhooking row events to the view
 * model's collection handler. Failures go to AppState.Report and, when the view model has a
 * window, to a message dialog.
 */
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using Melrivex.Common.Services.AutoJournals;
using Melrivex.Views.Journals;
using System;
using System.Linq;
using System.Windows;

namespace Melrivex.Views.DistributionJournal
{
    class SaveCommand : CommandBase
    {
        private readonly DistributionJournalViewModel _viewModel;

        public SaveCommand(DistributionJournalViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // The distribution account rows go to the repository together with the journal
                // lines, in one call for the data set.
                var allLines = _viewModel.JournalLines.Concat(_viewModel.DistributionAccount);

                var repo = new DistributionRowRepository();
                repo.UpdateForDataSet(_viewModel.DataSetId, allLines);

                // A window is closed only if its DataContext is this very view model, so other
                // screens stay open. Closing runs OnWindowClosing, which unhooks the row events.
                foreach (var win in Application.Current.Windows)
                {
                    if (((Window)win).DataContext == _viewModel)
                    {
                        ((Window)win).Close();
                    }
                }
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                // The dialog task is not awaited, so Execute returns before the message is
                // dismissed. With no window, the error is only reported.
                if (_viewModel.Window != null)
                    _viewModel.Window.ShowMessageAsync("Error", ex.Message);
            }
        }

        /// <summary>
        /// Only JournalLines are checked: Save stays disabled while any line fails IsValid, and an
        /// empty collection passes.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            return _viewModel.JournalLines.All(l => l.IsValid());
        }
    }

    class PreviewCommand : CommandBase
    {
        private readonly DistributionJournalViewModel _viewModel;

        public PreviewCommand(DistributionJournalViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        /// <summary>
        /// The override is async void so that the no-journal message can be awaited; that await
        /// sits inside the try, so its exceptions reach the same catch.
        /// </summary>
        public override async void Execute(object parameter)
        {
            try
            {
                // The data set is read again by id because the view model keeps only DataSetId.
                var dataset = new DataSetsRepository().FindById(_viewModel.DataSetId, false);

                var autoJournals = new DistributionJournalService(dataset);

                var data = autoJournals.Preview(_viewModel.JournalLines.Concat(_viewModel.DistributionAccount));

                // A null preview means the current rows yield no journal, so the user is told and
                // no window opens.
                if (data == null)
                {
                    if (_viewModel.Window != null)
                        await _viewModel.Window.ShowMessageAsync("No Journal", "No journal will be produced based on the current setup.");
                    return;
                }

                // ShowDialog blocks until the preview closes; it is owned by the main window and
                // kept off the taskbar.
                var drilldown = new JournalScreenReadOnly(data);
                drilldown.ShowInTaskbar = false;
                drilldown.Owner = Application.Current.MainWindow;
                drilldown.ShowDialog();
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (_viewModel.Window != null)
                    _viewModel.Window.ShowMessageAsync("Error", ex.Message);
            }
        }

        public override bool CanExecute(object parameter)
        {
            return _viewModel.JournalLines.All(l => l.IsValid());
        }
    }

    class CancelCommand : CommandBase
    {
        private readonly DistributionJournalViewModel ViewModel;

        public CancelCommand(DistributionJournalViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                foreach (Window win in Application.Current.Windows)
                {
                    if (win.DataContext == ViewModel)
                        win.Close();
                }
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (ViewModel.Window != null)
                    ViewModel.Window.ShowMessageAsync("Error", "Failed to perform action: " + ex.Message);
            }
        }
    }

    class DeleteLineCommand : CommandBase
    {
        private readonly DistributionJournalViewModel ViewModel;

        public DeleteLineCommand(DistributionJournalViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // CanExecute admits only DistributionRow parameters. The row's edit is ended
                // before Remove, and Remove raises CollectionChanged, whose handler unhooks the
                // row's PropertyChanged.
                var line = parameter as DistributionRow;
                line.EndEdit();
                ViewModel.JournalLines.Remove(line);

                // Totals are re-raised only on Balance or Percent changes, so removing a line
                // needs this call to refresh TotalBalance and TotalPercent.
                ViewModel.CalculateTotals();
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (ViewModel.Window != null)
                    ViewModel.Window.ShowMessageAsync("Error", "Failed to perform action: " + ex.Message);
            }
        }

        public override bool CanExecute(object parameter)
        {
            return parameter != null && parameter is DistributionRow;
        }
    }

    class AddLineCommand : CommandBase
    {
        private readonly DistributionJournalViewModel _viewModel;

        public AddLineCommand(DistributionJournalViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // Each run adds five blank rows for the data set, and every Add is hooked through
                // JournalLinesChanged.
                for (var i = 1; i <= 5; i++)
                {
                    _viewModel.JournalLines.Add(new DistributionRow(_viewModel.DataSetId));
                }
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (_viewModel.Window != null)
                    _viewModel.Window.ShowMessageAsync("Error", "Failed to perform action: " + ex.Message);
            }
        }
    }

    class RemoveAllLinesCommand : CommandBase
    {
        private readonly DistributionJournalViewModel _viewModel;

        public RemoveAllLinesCommand(DistributionJournalViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // ObservableCollection.Clear raises a Reset with no OldItems, so
                // JournalLinesChanged unhooks nothing here.
                _viewModel.JournalLines.Clear();
                // The first distribution account row is unhooked before the setup below replaces
                // it.
                _viewModel.DistributionAccount.First().PropertyChanged -= _viewModel.JournalLinePropertyChanged;

                // With an empty list, setup builds one fresh blank distribution account row and
                // refills the same JournalLines collection with five blank rows, so all previous
                // rows are dropped.
                var lines = new System.Collections.Generic.List<DistributionRow>();
                _viewModel.SetupDistributionAccount(lines);
                _viewModel.SetupJournalLines(lines);
                // As in DeleteLineCommand, the totals are not recalculated by the collection
                // change, so the removed lines' totals are cleared here.
                _viewModel.CalculateTotals();
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (_viewModel.Window != null)
                    _viewModel.Window.ShowMessageAsync("Error", "Failed to perform action: " + ex.Message);
            }
        }
    }

    class JournalLineSelectAccountCommand : CommandBase
    {
        private readonly DistributionJournalViewModel _viewModel;

        public JournalLineSelectAccountCommand(DistributionJournalViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        /// <summary>
        /// The parameter is the row whose account was picked: its name and classification are
        /// taken from the account its number names, as when the number is typed in.
        /// </summary>
        public override void Execute(object parameter)
        {
            // The handler ignores any parameter that is not a DistributionRow.
            _viewModel.JournalLinePropertyChanged(parameter, new System.ComponentModel.PropertyChangedEventArgs("DisplayAccountNo"));
        }

    }
}
