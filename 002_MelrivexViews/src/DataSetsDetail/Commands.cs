/*
 * Command classes for a dataset detail screen. Each one keeps the DataSetsDetailViewModel passed
 * to its constructor and acts on it when Execute runs. Together they export balances to a
 * spreadsheet, link and unlink child datasets, open dataset and journal editors, post journals to
 * the client source, and run or copy automatic journals. The commands that create or process
 * journals first await SaveBeforeProceedingWithJournals and stop if it returns false. Each command
 * catches exceptions from its main work, reports them through AppState.Report and, when the view
 * model has a Window, shows an error dialog.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using Melrivex.Common.Services.AutoJournals;
using Melrivex.Views.Journals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;

namespace Melrivex.Views.DataSetsDetail
{
    /// <summary>
    /// Builds a six-column table from whichever balance list matches ViewModel.ViewType and hands
    /// it to ExcelInteractions to produce the export.
    /// </summary>
    class ExportBalancesCommand : CommandBase
    {
        readonly DataSetsDetailViewModel ViewModel;

        public ExportBalancesCommand(DataSetsDetailViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                var exportInfo = new ExportInfo();
                // With this flag set, the first cell of the header row and of every data row is a
                // style tag ("GroupHeader", "Content" or "GroupTotal") rather than data.
                exportInfo.FirstColumnContainsRowFormatting = true;
                exportInfo.Headers = new string[,] { { "GroupHeader", "Class", "Account No", "Account Name", "Debit", "Credit" } };
                // Formats and widths are positional. They must line up with the six headers and
                // with the six selectors in each To2DArray call, so adding a column means
                // extending all of them together.
                exportInfo.ColumnNumberFormats = new List<string> { ExportConstants.String, ExportConstants.String, ExportConstants.String, ExportConstants.String, ExportConstants.NumberFormat2, ExportConstants.NumberFormat2 };
                exportInfo.ColumnWidths = new List<double> { 10, 10, 15, 40, 13, 13 };

                if (ViewModel.ViewType == BalanceType.Ledger)
                {
                    var ledgers = ViewModel.Ledgers.ToList();
                    // The appended new Ledger() has Id 0, so the selectors below turn it into the
                    // total row. It is tagged GroupTotal and given ViewModel.TotalDebit and
                    // TotalCredit instead of its own amounts. Any ledger already in the list with
                    // Id 0 would be treated the same way.
                    ledgers.Add(new Ledger());//A blank row to divide the total line from the rest
                    // The leading apostrophe makes the spreadsheet keep the account number as
                    // text, so a value such as 0100 keeps its leading zero.
                    exportInfo.Content = ledgers.To2DArray(l => l.Id == 0 ? "GroupTotal" : "Content",
                                                            l => l.ClassificationId,
                                                            l => "'" + l.DisplayAccountNo,
                                                            l => l.AccountName,
                                                            l => l.Id == 0 ? ViewModel.TotalDebit : l.Debit,
                                                            l => l.Id == 0 ? ViewModel.TotalCredit : l.Credit);
                }
                else if (ViewModel.ViewType == BalanceType.TrialBalance)
                {
                    var accounts = ViewModel.Accounts.ToList();
                    accounts.Add(new Accounts());//A blank row to divide the total line from the rest

                    // This classification column reads a.Classification.Name, so the Id 0 check
                    // returns null for the appended total row instead of reading its
                    // classification.
                    exportInfo.Content = accounts.To2DArray(a => a.Id == 0 ? "GroupTotal" : "Content",
                                                            a => a.Id == 0 ? null : a.Classification.Name,
                                                            a => "'" + a.DisplayAccountNo,
                                                            a => a.AccountName,
                                                            a => a.Id == 0 ? ViewModel.TotalDebit : a.Debit,
                                                            a => a.Id == 0 ? ViewModel.TotalCredit : a.Credit);
                }
                else if (ViewModel.ViewType == BalanceType.Consolidated)
                {
                    var consolidatedBalances = ViewModel.ConsolidatedBalances.ToList();
                    // This branch uses the same total-row pattern with AccountBalance, but the
                    // account number comes from AccountNo rather than DisplayAccountNo. For a
                    // ViewType that matches no branch, Content is left unset.
                    consolidatedBalances.Add(new Common.DTOs.AccountBalance());//A blank row to divide the total line from the rest

                    exportInfo.Content = consolidatedBalances.To2DArray(a => a.Id == 0 ? "GroupTotal" : "Content",
                                                            a => a.Id == 0 ? null : a.ClassificationId,
                                                            a => "'" + a.AccountNo,
                                                            a => a.AccountName,
                                                            a => a.Id == 0 ? ViewModel.TotalDebit : a.Debit,
                                                            a => a.Id == 0 ? ViewModel.TotalCredit : a.Credit);
                }

                // The workbook is written on a thread-pool thread, so Execute returns without
                // waiting for the export to finish.
                Task.Run(() =>
                {
                    var excelInteractions = new ExcelInteractions();
                    excelInteractions.CreateExport(exportInfo);
                });
            }
            catch (Exception exc)
            {
                AppState.Report(exc);
                if (ViewModel.Window != null)
                    DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to perform action: " + exc.Message);
            }
        }
    }

    /// <summary>
    /// Lets the user pick a dataset from a filtered list and attaches it as a child of the current
    /// dataset.
    /// </summary>
    class AddDataSetCommand : CommandBase
    {
        readonly DataSetsDetailViewModel ViewModel;

        public AddDataSetCommand(DataSetsDetailViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                var ds = ViewModel.DataSet;
                IEnumerable<DataSet> filteredDataSets = null;

                // A consolidated group may take child datasets from any entity; any other entity
                // only from its own. Both cases keep to the exact same period start and end dates.
                if (ds.Entity.IsConsolidatedGroup)
                {
                    // The period match is exact on both dates. A candidate whose end date differs
                    // by a single day from the current dataset's is not offered.
                    filteredDataSets = new DataSetsRepository().ReadAll(false).Where(d => d.PeriodStartDate == ds.PeriodStartDate
                                                                                                     && d.PeriodEndDate == ds.PeriodEndDate);
                }
                else
                {
                    filteredDataSets = new DataSetsRepository().Find(new { EntityId = ds.Entity.Id }, false).Where(d => d.PeriodStartDate == ds.PeriodStartDate
                                                                                                     && d.PeriodEndDate == ds.PeriodEndDate);
                }

                // Datasets already linked through ChildDataSetGroups are removed so the same child
                // cannot be picked twice. The query is deferred and only runs when it is
                // enumerated.
                filteredDataSets = filteredDataSets.Where(d => !ViewModel.ChildDataSetGroups.Select(da => da.ChildDataSetId).Contains(d.Id));

                var newWindow = new SelectDataset(filteredDataSets);
                newWindow.ShowInTaskbar = false;
                if (ViewModel.Window != null)
                    newWindow.Owner = ViewModel.Window;

                DataSet outputDataSet = null;
                // ShowDialog returns true only when the user confirms. Cancelling or closing the
                // dialog leaves outputDataSet null, so nothing is added.
                if (newWindow.ShowDialog() == true)
                    outputDataSet = newWindow.SelectedDataSet;

                if (outputDataSet != null)
                    ViewModel.ChildDataSetGroups.Add(new DataSetGroup { DataSetId = ds.Id, ChildDataSet = outputDataSet, ChildDataSetId = outputDataSet.Id });
            }
            catch (Exception exc)
            {
                AppState.Report(exc);
                if (ViewModel.Window != null)
                    DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to add dataset: " + exc.Message);
            }
        }
    }

    /// <summary>
    /// Unlinks the child dataset group passed as the parameter from the view model's collection.
    /// </summary>
    class RemoveDataSetsCommand : CommandBase
    {
        readonly DataSetsDetailViewModel ViewModel;

        public RemoveDataSetsCommand(DataSetsDetailViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // A parameter that is not a DataSetGroup reaches Remove as null.
                ViewModel.ChildDataSetGroups.Remove(parameter as DataSetGroup);
            }
            catch (Exception exc)
            {
                AppState.Report(exc);
                if (ViewModel.Window != null)
                    DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to perform action: " + exc.Message);
            }
        }
    }

    /// <summary>
    /// Opens an editor for the child dataset held by the parameter, without blocking. Group
    /// datasets get DataSetsGroupScreen and the rest get DataSetsScreen.
    /// </summary>
    class EditDataSetsCommand : CommandBase
    {
        readonly DataSetsDetailViewModel ViewModel;

        public EditDataSetsCommand(DataSetsDetailViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // The direct cast throws when the parameter is not a DataSetGroup, and the catch
                // below reports that. A group with no ChildDataSet simply does nothing.
                var ds = ((DataSetGroup)parameter).ChildDataSet;
                if (ds == null)
                    return;

                MetroWindow newWindow = null;
                if (ds.IsGroupDataSet)
                {
                    newWindow = new DataSetsGroupScreen(ds);
                }
                else
                {
                    newWindow = new DataSetsScreen(ds);
                }
                newWindow.ShowInTaskbar = false;
                // The owner is the main application window, not the detail window. When the detail
                // window is known, the new window is placed 20 units down and right of it so the
                // two are visibly stacked.
                newWindow.Owner = AppState.MainWindow;

                if (ViewModel.Window != null)
                {
                    newWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                    newWindow.Top = ViewModel.Window.Top + 20;
                    newWindow.Left = ViewModel.Window.Left + 20;
                }

                newWindow.Show();
            }
            catch (Exception exc)
            {
                AppState.Report(exc);
                if (ViewModel.Window != null)
                    DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to perform action: " + exc.Message);
            }
        }

    }

    /// <summary>
    /// Records a journal export and, where the import source supports it, uploads the journal. It
    /// then marks the dataset's unexported journals as exported under that record and offers a
    /// reimport.
    /// </summary>
    class UpdatePostJournalCommand : CommandBase
    {
        readonly DataSetsDetailViewModel ViewModel;

        public UpdatePostJournalCommand(DataSetsDetailViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override async void Execute(object parameter)
        {
            try
            {
                // This is the same condition CanExecute uses, checked again here because Execute
                // can be called directly.
                if (ViewModel.Accounts.IsEmpty())
                    return;

                var window = ViewModel.GetWindow();

                // The export record is created first so the same object is passed to PostJournal
                // and referenced by JournalExportId on each journal. If the user declines after a
                // failed upload, the record is deleted again.
                var export = new JournalExport(ViewModel.DataSet);
                new JournalExportRepository().Create(export);

                bool hasErrorPosting = false;
                string errorMessage = null;
                var exportRepo = Import.GetImportRepository(ViewModel.DataSet);
                // Sources that cannot post skip the upload and go straight to marking the journals
                // as posted.
                if (exportRepo.CanPostJournal())
                {
                    var controller = await DialogManager.ShowProgressAsync(window, "Please wait...", "Connecting to " + exportRepo.SourceTypeName + " and uploading journal");
                    // Posting exceptions are captured instead of propagated, so the progress
                    // dialog closes before the user is asked how to proceed.
                    try
                    {
                        await (exportRepo.PostJournal(ViewModel.DataSet, ViewModel.Accounts.ToList(), export));
                    }
                    catch (Exception exc)
                    {
                        hasErrorPosting = true;
                        errorMessage = exc.Message;
                    }
                    finally
                    {
                        controller.CloseAsync();
                    }

                    if (window != null && hasErrorPosting)
                    {
                        // Answering No deletes the export record and leaves the journals unmarked.
                        // Answering Yes falls through and marks them as posted even though the
                        // upload failed.
                        var result = await DialogManager.ShowMessageAsync(window, "Failure", "Unable to post journal. " + errorMessage + " Would you like to mark these journals as posted anyway?",
                                                          MessageDialogStyle.AffirmativeAndNegative,
                                                          new MetroDialogSettings { AffirmativeButtonText = "Yes", NegativeButtonText = "No" });

                        if (result != MessageDialogResult.Affirmative)
                        {
                            new JournalExportRepository().Delete(export);
                            return;
                        }
                    }
                }

                var journalRepo = new JournalRepository();
                // Only exportable journals not yet exported are stamped. For example, with three
                // exportable journals of which one was exported earlier, two are updated, and the
                // earlier one keeps its old JournalExportId.
                var journals = journalRepo.GetJournalsForDataset(ViewModel.DataSet).Where(j => j.IsExportable && !j.IsExported).ToList();
                journals.ForEach(j =>
                {
                    j.IsExported = true;
                    j.JournalExportId = export.Id;
                });
                journalRepo.BulkUpdate(journals);

                // Re-applying the current filter and reloading the journals makes the screen show
                // the new exported flags.
                ViewModel.ChangeFilter(ViewModel.BalanceDisplay);
                ViewModel.RefreshJournals();

                // A reimport is offered only after a successful upload. The other paths (a source
                // that cannot post, or a failure marked as posted anyway) end with the message
                // asking the user to reimport by hand.
                if (exportRepo.CanPostJournal() && !hasErrorPosting)
                {
                    var result = await DialogManager.ShowMessageAsync(ViewModel.Window, "Posted", $"Successfully posted journal to {exportRepo.SourceTypeName}. Would you like to reimport the trial balance now (recommended)?",
                                                          MessageDialogStyle.AffirmativeAndNegative,
                                                          new MetroDialogSettings { AffirmativeButtonText = "Yes", NegativeButtonText = "No" });

                    if (result == MessageDialogResult.Affirmative)
                    {
                        var confirm = new ConfirmImportMethod(ViewModel.ConfirmationMethod);
                        // Pending edits to the dataset are committed and saved before the reimport
                        // runs, and the edit is reopened so Cancel can still roll back later edits.
                        ViewModel.DataSet.EndEdit();
                        ViewModel.dataSetsRepository.Save(ViewModel.DataSet);
                        ViewModel.DataSet.BeginEdit();

                        var importSucess = await Import.ImportAPIMetroUI(ViewModel.DataSet, ViewModel.Window, confirm);
                        // UpdateAfterReimport runs only when the import reports success; a
                        // declined or failed import leaves the screen as it is.
                        if (importSucess)
                            ViewModel.UpdateAfterReimport();
                    } 
                }
                else
                    await ViewModel.ShowMessage("Posted", $"Succesfully recorded as posted. Now that these are marked as posted, you should reimport the data from the client source so that Melrivex reflects the correct balances.");
            }
            catch (Exception exc)
            {
                AppState.Report(exc);
                if (ViewModel.Window != null)
                    DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to perform action: " + exc.Message);
            }
        }

        /// <summary>
        /// Keeps the command disabled while the view model has no accounts to post.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            return !ViewModel.Accounts.IsEmpty();
        }
    }

    /// <summary>
    /// Saves pending dataset changes, then opens a modal editor for a new exportable journal
    /// numbered after the highest existing journal number.
    /// </summary>
    class AddJournalCommand : CommandBase
    {
        readonly DataSetsDetailViewModel ViewModel;

        public AddJournalCommand(DataSetsDetailViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override async void Execute(object parameter)
        {
            try
            {
                var commands = new CommonDataSetsDetailCommands(ViewModel);

                var result = await commands.SaveBeforeProceedingWithJournals();
                if (!result)
                {
                    return;
                }

                // The number is one above the largest digit run found in the existing JournalNo
                // values, and names without digits count as 0. For example, JN3, JN7 and Adj give
                // 3, 7 and 0, so the maximum of 4, 8 and 1 is 8 and the result is "JN8". With no
                // journals the result is "JN1".
                var journalNo = "JN" + (ViewModel.journals != null && ViewModel.journals.Count > 0 ? ViewModel.journals.Max(j => GetInteger(j.JournalNo) + 1) : 1);
                var journal = new Common.Journal(ViewModel.DataSet) { JournalNo = journalNo, IsExportable = true };
                var newWindow = new JournalScreen(journal);
                newWindow.ShowInTaskbar = false;
                newWindow.Owner = Application.Current.MainWindow;
                newWindow.ShowDialog();
                // A non-zero Id after the dialog closes is taken to mean the journal was saved.
                // Otherwise the draft is discarded and the lists stay unchanged.
                if (journal.Id != 0)
                {
                    ViewModel.journals.Add(journal);
                    ViewModel.SelectedJournal = journal;
                    ViewModel.RefreshLedgersAndAccounts();
                }
            }
            catch (Exception exc)
            {
                Common.AppState.Report(exc);
                if (ViewModel.Window != null)
                    DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to perform action: " + exc.Message);
            }
        }

        /// <summary>
        /// Returns the first run of digits in the journal number, so "JN12-4" gives 12. Null, empty
        /// or digit-free values give 0.
        /// </summary>
        int GetInteger(string journalNo)
        {
            if (!string.IsNullOrEmpty(journalNo))
            {
                var regEx = new Regex(@"\d+");
                var match = regEx.Match(journalNo);
                if (!string.IsNullOrEmpty(match.Value))
                    return int.Parse(match.Value);
            }

            return 0;
        }
    }

    /// <summary>
    /// Opens the modal journal editor on an existing journal, then reselects it and recalculates
    /// balances whether or not the user saved.
    /// </summary>
    class EditJournalCommand : CommandBase
    {
        readonly DataSetsDetailViewModel ViewModel;

        public EditJournalCommand(DataSetsDetailViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // CanExecute already requires a Journal, so this cast relies on that check.
                var journal = (Common.Journal)parameter;
                var newWindow = new JournalScreen(journal);
                newWindow.ShowInTaskbar = false;
                newWindow.Owner = Application.Current.MainWindow;
                newWindow.ShowDialog();

                ViewModel.SelectedJournal = journal;
                ViewModel.RefreshLedgersAndAccounts();
            }
            catch (Exception exc)
            {
                AppState.Report(exc);
                if (ViewModel.Window != null)
                    DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to perform action: " + exc.Message);
            }
        }

        public override bool CanExecute(object parameter)
        {
            return parameter is Common.Journal;
        }
    }

    /// <summary>
    /// Asks for confirmation, then deletes the journal from the repository and from the view model
    /// and recalculates balances.
    /// </summary>
    class DeleteJournalCommand : CommandBase
    {
        readonly DataSetsDetailViewModel ViewModel;

        public DeleteJournalCommand(DataSetsDetailViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override async void Execute(object parameter)
        {
            // Confirmation is only requested when the view model has a Window. Without one, the
            // journal is deleted with no prompt. This dialog runs outside the try block.
            if (ViewModel.Window != null)
            {
                var settings = new MetroDialogSettings { AffirmativeButtonText = "Yes", NegativeButtonText = "Cancel" };
                var result = await DialogManager.ShowMessageAsync(ViewModel.Window, "Confirm", "Are you sure you want to delete this journal entry?", MessageDialogStyle.AffirmativeAndNegative, settings);

                if (result != MessageDialogResult.Affirmative)
                    return;
            }

            Common.Journal journal = parameter as Common.Journal;

            try
            {
                // The repository delete runs first, so if it throws the journal stays in the local
                // list. Afterwards the selection moves to the first remaining journal, or to null
                // when none are left.
                new JournalRepository().Delete(journal);
                ViewModel.journals.Remove(journal);
                ViewModel.RefreshLedgersAndAccounts();
                ViewModel.SelectedJournal = ViewModel.journals.FirstOrDefault();
            }
            catch (Exception exc)
            {
                AppState.Report(exc);
                if (ViewModel.Window != null)
                    DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to delete journal: " + exc.Message);
            }
        }

        public override bool CanExecute(object parameter)
        {
            return parameter is Common.Journal;
        }
    }

    /// <summary>
    /// Runs AutoJournalService.Execute for the current dataset on the thread pool behind a
    /// cancelable progress dialog, then reloads journals and balances.
    /// </summary>
    class ProcessAutoJournalsCommand : CommandBase
    {
        readonly DataSetsDetailViewModel _viewModel;

        public ProcessAutoJournalsCommand(DataSetsDetailViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override async void Execute(object parameter)
        {
            try
            {
                var commands = new CommonDataSetsDetailCommands(_viewModel);

                // Stops without processing if the save step is declined or fails.
                if (!(await commands.SaveBeforeProceedingWithJournals()))
                    return;

                ProgressDialogController controller = null;

                if (_viewModel.Window != null)
                {
                    controller = await _viewModel.Window.ShowProgressAsync("Please wait...", "Calculating and Processing Automatic Journals");
                    controller.SetCancelable(true);
                    controller.SetIndeterminate();
                }

                // The Progress<double> is created here on the UI thread, so reports from the
                // worker are posted back to that thread. When there is no window the controller is
                // null and the ?. drops each report.
                var progress = new Progress<double>(p => controller?.SetProgress(p));
                try
                {
                    await Task.Run(() => new AutoJournalService(_viewModel.DataSet).Execute(progress));
                    // Runs after the await on the UI context, once the service has finished. The
                    // balances are refreshed too, so they include the new journals.
                    _viewModel.RefreshJournals();
                    _viewModel.RefreshLedgersAndAccounts();
                }
                finally
                {
                    // The finally block closes the progress dialog on success, error and
                    // cancellation alike, before any message dialog appears.
                    if (controller != null)
                        await controller.CloseAsync();
                }

                // This point is reached only when the service completes. An
                // OperationCanceledException skips it and is swallowed by the catch below, with no
                // report and no message.
                if (_viewModel.Window != null)
                    await DialogManager.ShowMessageAsync(_viewModel.Window, "Success", "Successfully processed automatic journals");

            }
            catch (OperationCanceledException) { }
            catch (Exception exc)
            {
                Common.AppState.Report(exc);
                if (_viewModel.Window != null)
                    DialogManager.ShowMessageAsync(_viewModel.Window, "Error", exc.Message);
            }
        }
    }

    /// <summary>
    /// Copies the automatic journal configuration from another dataset the user selects into the
    /// current one, behind a cancelable progress dialog.
    /// </summary>
    class CopyAutoJournalsCommand : CommandBase
    {
        readonly DataSetsDetailViewModel _viewModel;

        public CopyAutoJournalsCommand(DataSetsDetailViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override async void Execute(object parameter)
        {
            try
            {
                var commands = new CommonDataSetsDetailCommands(_viewModel);

                if (!(await commands.SaveBeforeProceedingWithJournals()))
                    return;

                DataSet copyDataSet = null;

                // Unlike AddDataSetCommand, this list is every dataset from ReadAll with no entity
                // or period filter.
                var dataSets = new Common.DataSetsRepository().ReadAll();
                var newWindow = new SelectDataset(dataSets);
                newWindow.ShowInTaskbar = false;
                if (_viewModel.Window != null)
                    newWindow.Owner = _viewModel.Window;

                if (newWindow.ShowDialog() == true)
                    copyDataSet = newWindow.SelectedDataSet;

                if (copyDataSet == null)
                    return;

                ProgressDialogController controller = null;

                if (_viewModel.Window != null)
                {
                    controller = await _viewModel.Window.ShowProgressAsync("Please wait...", "Copying Automatic Journals from Dataset");
                    controller.SetCancelable(true);
                    controller.SetIndeterminate();
                }

                var progress = new Progress<double>(p => controller?.SetProgress(p));
                try
                {
                    // Only the journal list is reloaded afterwards; unlike
                    // ProcessAutoJournalsCommand, balances are not recalculated here.
                    await Task.Run(() => new AutoJournalService(_viewModel.DataSet).CopyConfiguration(copyDataSet, progress));
                    _viewModel.RefreshJournals();
                }
                finally
                {
                    if (controller != null)
                        await controller.CloseAsync();
                }

                if (_viewModel.Window != null)
                    await DialogManager.ShowMessageAsync(_viewModel.Window, "Success", "Successfully copied automatic journals from selected dataset");

            }
            catch (OperationCanceledException) { }
            catch (Exception exc)
            {
                Common.AppState.Report(exc);
                if (_viewModel.Window != null)
                    DialogManager.ShowMessageAsync(_viewModel.Window, "Error", exc.Message);
            }
        }
    }
}
