/*
 * Commands of the dataset screen, each holding the DataSetsDetailViewModel and acting on its
 * DataSet. OK and Load Data first run the shared Save, then read DataSet.IsEditing to learn
 * whether the save went ahead. Failures are passed to AppState.Report and, when a window is
 * present, shown in a dialog. The CanExecute overrides gate the buttons on validation, the balance
 * view in use, and whether the dataset is saved or has an opening dataset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;

namespace Melrivex.Views.DataSetsDetail
{
    /// <summary>
    /// Saves the dataset and closes the screen. A declined source change leaves the screen open.
    /// </summary>
    class OKCommand : CommandBase
    {
        readonly DataSetsDetailViewModel ViewModel;

        public OKCommand(DataSetsDetailViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        /// <summary>
        /// As an async void handler, only exceptions thrown inside the try reach the catch and the
        /// error dialog.
        /// </summary>
        public override async void Execute(object parameter)
        {
            try
            {
                await new CommonDataSetsDetailCommands(ViewModel).Save();
                // Save ends the edit only when it went ahead.
                if (!ViewModel.DataSet.IsEditing)
                    ViewModel.Window?.Close();
            }
            catch (Exception exc)
            {
                AppState.Report(exc);
                if (ViewModel.Window != null)
                    DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to save dataset: " + exc.Message);
            }
        }

        public override bool CanExecute(object parameter)
        {
            // OK stays disabled while the dataset's validation fails.
            return ViewModel.validationItem.IsValid();
        }
    }

    /// <summary>
    /// Closes the screen; closing cancels the dataset's pending edits.
    /// </summary>
    class CancelCommand : CommandBase
    {
        readonly DataSetsDetailViewModel ViewModel;

        public CancelCommand(DataSetsDetailViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            ViewModel.Window?.Close();
        }
    }

    /// <summary>
    /// Saves the dataset, then imports its trial balance from the dataset's API source.
    /// </summary>
    class LoadDataCommand : CommandBase
    {
        readonly DataSetsDetailViewModel ViewModel;

        public LoadDataCommand(DataSetsDetailViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override async void Execute(object parameter)
        {
            try
            {
                await new CommonDataSetsDetailCommands(ViewModel).Save();
                // The dataset is still in edit mode when the save did not go ahead, so nothing is
                // imported.
                if (ViewModel.DataSet.IsEditing)
                    return;
                // The save ended the edit; edit mode is restarted so the dataset is under edit
                // again while the import runs.
                ViewModel.DataSet.BeginEdit();

                // Lets the import ask the user for confirmation through the view model.
                var confirm = new ConfirmImportMethod(ViewModel.ConfirmationMethod);
                // The lists are refreshed only when the import reports success.
                if (await Import.ImportAPIMetroUI(ViewModel.DataSet, ViewModel.Window, confirm))
                    ViewModel.UpdateAfterReimport();
            }
            catch (Exception exc)
            {
                AppState.Report(exc);
                if (ViewModel.Window != null)
                    DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to load data: " + exc.Message);
            }
        }

        public override bool CanExecute(object parameter)
        {
            // The button needs both the load option to be shown and a valid dataset.
            return ViewModel.ShowLoadButton && ViewModel.validationItem.IsValid();
        }
    }

    /// <summary>
    /// Rolls the opening dataset's closing balances into this dataset.
    /// </summary>
    class RollOverBalancesCommand : CommandBase
    {
        readonly DataSetsDetailViewModel ViewModel;

        public RollOverBalancesCommand(DataSetsDetailViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            ViewModel.CalculateOpeningBalances();
        }

        public override bool CanExecute(object parameter)
        {
            // Rolling over needs an opening dataset to take balances from.
            return ViewModel.CanUseOpeningBalances && ViewModel.OpeningDataSet != null;
        }
    }

    /// <summary>
    /// Deletes the data imported into the dataset; its journals are kept.
    /// </summary>
    class DeleteDataCommand : CommandBase
    {
        readonly DataSetsDetailViewModel ViewModel;

        public DeleteDataCommand(DataSetsDetailViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override async void Execute(object parameter)
        {
            try
            {
                // Without a window no confirmation is asked and the delete goes ahead at once.
                if (ViewModel.Window != null)
                {
                    var settings = new MetroDialogSettings { AffirmativeButtonText = "Yes", NegativeButtonText = "Cancel" };
                    var result = await DialogManager.ShowMessageAsync(ViewModel.Window, "Confirm", "Are you sure you want to delete the data imported into this dataset?", MessageDialogStyle.AffirmativeAndNegative, settings);
                    if (result != MessageDialogResult.Affirmative)
                        return;
                }

                // Removes the ledgers stored against this dataset's Id.
                ViewModel.editableLedgerRepository.DeleteLedgerFromDataSet(ViewModel.DataSet.Id, false);
                new AccountsRepository().BulkCreateAccounts();
                // Clearing the source and last-update fields makes the dataset show as never
                // imported.
                ViewModel.MostRecentImportedSource = null;
                ViewModel.DataSet.LastUpdatedBy = null;
                ViewModel.DataSet.LastUpdatedDate = null;
                ViewModel.RefreshLedgersAndAccounts();
            }
            catch (Exception exc)
            {
                AppState.Report(exc);
                if (ViewModel.Window != null)
                    DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to delete data: " + exc.Message);
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Only a saved dataset can have stored data to delete.
            return ViewModel.IsSaved;
        }
    }

    /// <summary>
    /// Sends the ledger lines behind the listed balances to Excel, one line each, with a total line.
    /// </summary>
    class ExportLedgerCommand : CommandBase
    {
        readonly DataSetsDetailViewModel ViewModel;

        public ExportLedgerCommand(DataSetsDetailViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // In the ledger view the listed ledgers go out as they are; otherwise the lines
                // owned by each account are flattened, and accounts without owned lines add
                // nothing.
                var ledgers = ViewModel.ViewType == BalanceType.Ledger
                    ? ViewModel.Ledgers.ToList()
                    : ViewModel.Accounts.Where(a => a.OwnedLedgers != null).SelectMany(a => a.OwnedLedgers).ToList();
                ledgers.Add(new Ledger());//A blank row to divide the total line from the rest
                // Every row whose ledger Id is 0, such as the blank row just added, becomes a
                // GroupTotal row holding the sums over the whole list. For example, ledgers with
                // Debit 100 and 250 give a last row with Debit 350 if the blank row's own amount
                // is zero. The apostrophe keeps Excel from turning account numbers into numbers.
                var info = new ExportInfo
                {
                    FirstColumnContainsRowFormatting = true,
                    Headers = new string[,] { { "GroupHeader", "Class", "Account No", "Account Name", "Debit", "Credit" } },
                    ColumnNumberFormats = new List<string> { ExportConstants.String, ExportConstants.String, ExportConstants.String, ExportConstants.String, ExportConstants.NumberFormat2, ExportConstants.NumberFormat2 },
                    ColumnWidths = new List<double> { 10, 10, 15, 40, 13, 13 },
                    Content = ledgers.To2DArray(l => l.Id == 0 ? "GroupTotal" : "Content",
                                                l => l.ClassificationId,
                                                l => "'" + l.DisplayAccountNo,
                                                l => l.AccountName,
                                                l => l.Id == 0 ? ledgers.Sum(x => x.Debit) : l.Debit,
                                                l => l.Id == 0 ? ledgers.Sum(x => x.Credit) : l.Credit)
                };

                // The Excel work runs on a pool thread without being awaited; the catch below
                // covers only building the export.
                Task.Run(() => new ExcelInteractions().CreateExport(info));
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
            // The ledger view needs at least one ledger. Any other view needs at least one
            // account, and only in the Accounts (trial balance) view, so Consolidated is never
            // exported.
            if (ViewModel.ViewType == BalanceType.Ledger)
                return ViewModel.Ledgers != null && ViewModel.Ledgers.Any();
            return ViewModel.ViewType == BalanceType.Accounts && ViewModel.Accounts != null && ViewModel.Accounts.Any();
        }
    }
}
