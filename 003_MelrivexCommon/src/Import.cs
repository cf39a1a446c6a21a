/*
 * Imports trial-balance ledgers into a dataset from accounting APIs, from Excel-supplied rows, or
 * by rolling balances over from an earlier dataset. A dataset's source type name is mapped to an
 * APIType, and from that to the IImport repository that downloads ledgers. The Metro UI path
 * confirms with the user, shows a cancellable progress dialog and calls GetAPILedgers, which saves
 * the dataset before the repository call. It then passes the result through an optional
 * confirmation callback before ImportLedgerIntoDatabase replaces the stored ledger and
 * bulk-creates accounts. The static ProgressController is the only shared state; ImportAPIMetroUI
 * sets it and ReportProgress reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using System.Threading;
using System.Windows.Threading;
using Melrivex.Common;
using Melrivex.Common.Api.XeroApi;
using System.Threading.Tasks;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.Controls;
using System.Windows;
using System.Runtime.ExceptionServices;
using System.Data;
using Melrivex.Common.Cloud;
using System.Collections.ObjectModel;
using Melrivex.Common.Api.ClassApi;
using Melrivex.Common.Api.QBOApi;

namespace Melrivex.Common
{
    public static class Import
    {
        /// <summary>
        /// Set by ImportAPIMetroUI just before the download starts, so that ReportProgress, which
        /// has no access to the local controller, can update the open dialog.
        /// </summary>
        static ProgressDialogController ProgressController;

        private static APIType GetAPIType(DataSet dataset)
        {
            // Any missing link in the dataset, source or source type chain yields None rather than
            // throwing, so callers can treat a partly set-up dataset as having no API source.
            if (dataset == null || dataset.Source == null || dataset.Source.SourceType == null) {
                return APIType.None;
            }

            return GetAPIType(dataset.Source.SourceType);
        }

        public static APIType GetAPIType(SourceTypes sourceType)
        {
            if (sourceType == null) {
                return APIType.None;
            }
            // The match is exact and case-sensitive on the display name, so "xero" or a renamed
            // source type falls to the default and yields None.
            switch(sourceType.Name) {
                case "MYOB AccountRight Live":
                    return APIType.MYOBAccountRightLive;
                case "MYOB Essentials":
                    return APIType.MYOBEssentials;
                case "Xero":
                    return APIType.Xero;
                case "Quickbooks Online":
                    return APIType.QuickbooksOnline;
                case "Class":
                    return APIType.Class;
                default:
                    return APIType.None;
            }
        }

        public static IImport GetImportRepository(DataSet dataset)
        {
            if (dataset == null) {
                throw new ArgumentException("Cannot get import details for a null Dataset");
            }
            // Every type that is not a known API, None included, falls back to ExcelDefault, whose
            // ImportLedger throws NotSupportedException.
            switch (GetAPIType(dataset)) {
                case APIType.MYOBAccountRightLive:
                    return new MYOBAccountRightLive(dataset.Source);
                case APIType.Xero:
                    return new Common.Api.XeroApi.Xero(dataset.Source);
                case APIType.MYOBEssentials:
                    return new MYOBEssentials(dataset.Source);
                case APIType.QuickbooksOnline:
                    return new Common.Api.QBOApi.QuickbooksOnline(dataset.Source);
                case APIType.Class:
                    return new Common.Api.ClassApi.Class(dataset.Source);
                default:
                    return new ExcelDefault(dataset.Source);
            }
        }

        public static bool ValidAPISource(DataSet dataset)
        {
            // GetAPIType is evaluated first and returns None for a null dataset, so the &&
            // short-circuits before IsValid is called on null.
            return GetAPIType(dataset) != APIType.None && dataset.IsValid();
        }

        /// <summary>
        /// Accepts every downloaded ledger list unchanged; it is used when a caller passes no
        /// confirmation callback.
        /// </summary>
        static public bool DefaultConfirmImportMethod(List<Ledger> ledger)
        {
            return true;
        }

        public static async Task<bool> ImportExcel(DataSet dataset, List<EditableLedger> ledgers)
        {
            UsageReporting.Report(new TrialBalanceImportEvent("Excel", APIType.None));
            // Each row is stamped with the target dataset's Id before it is saved, whichever of
            // the two save paths below is taken.
            foreach (var ledger in ledgers) {
                ledger.DataSetsId = dataset.Id;
            }
            bool success = false;
            // With movement journals the rows are stored as the dataset's system Movement journal
            // instead of replacing the ledger table.
            if (dataset.UseMovementJournals) {
                success = ImportLedgerAsJournal(dataset, ledgers, JournalType.Movement);
            } else {
                var repo = new EditableLedgerRepository();
                success = repo.ReplaceLedger(ledgers);
            }
            // Accounts are bulk-created only after a successful save, and that call's result
            // becomes the method's result.
            if (success) {
                var repo = new AccountsRepository();
                return repo.BulkCreateAccounts();
            }
            return success;
        }

        public static async Task<bool> ImportAPIMetroUI(DataSet dataset, MetroWindow window,
                                                        ConfirmImportMethod confirmationMethod = null, bool confirmBeforeStart = true)
        {
            var source = dataset.Source;
            List<Ledger> importLedger = null;
            if (window == null) {
                throw new ArgumentNullException("window");
            }
            // A dataset with no API type or one that fails IsValid stops here, before any
            // confirmation or network work.
            if (!ValidAPISource(dataset)) {
                try {
                    // If the source is null, reading SourceType throws; the empty catch swallows
                    // that, and the generic "Invalid Data" message below is shown instead.
                    if (GetAPIType(source.SourceType) == APIType.None) {
                        await DialogManager.ShowMessageAsync(window, "Excel", "Please use the Excel Add-in to load data from excel", MessageDialogStyle.Affirmative);
                        return false;
                    }
                } catch { }
                await DialogManager.ShowMessageAsync(window, "Invalid Data", "Your dataset is not setup with a valid source for importing.");
                return false;
            }

            if (confirmBeforeStart) {
                var settings = new MetroDialogSettings() { AffirmativeButtonText = "Yes", NegativeButtonText = "Cancel" };
                // Any answer other than Yes, including closing the dialog, aborts with false
                // before anything is saved or downloaded.
                if (MessageDialogResult.Affirmative != await DialogManager.ShowMessageAsync(window, "Confirm", "This action will save the record and import data from " + source.SourceType.Name + ", are you sure you wish to continue?", MessageDialogStyle.AffirmativeAndNegative, settings)) {
                    return false;
                }
            }

            var controller = await DialogManager.ShowProgressAsync(window, "Please wait...", "Connecting to " + source.SourceType.Name + " and downloading data");
            controller.SetCancelable(true);
            // setCancellationTokenSource is the token handed to the import and is cancelled when
            // the user presses Cancel; finishedToken only tells the polling loop that the download
            // has ended.
            var setCancellationTokenSource = new CancellationTokenSource();
            var finishedToken = new CancellationTokenSource();
            ExceptionDispatchInfo capturedException = null;
            ExceptionDispatchInfo cancelledException = null;
            try {
                // Not awaited: the poller runs alongside the download, checking the dialog's
                // cancel state once a second.
                TestForMetroCancelled(controller, finishedToken.Token, setCancellationTokenSource);
                ProgressController = controller;
                // Progress<double> posts each report to the synchronization context captured here,
                // so ReportProgress can touch the dialog from the UI context.
                var progress = new Progress<double>(ReportProgress);
                try {
                    // Exceptions are captured instead of handled in place so the progress dialog
                    // is closed and the poller is stopped in the finally blocks before any message
                    // dialog opens.
                    importLedger = await GetAPILedgers(dataset, progress, setCancellationTokenSource.Token);
                } catch (OperationCanceledException ex) {
                    cancelledException = ExceptionDispatchInfo.Capture(ex);
                } catch (Exception ex) {
                    Central.ReportError(ex);
                    capturedException = ExceptionDispatchInfo.Capture(ex);
                } finally {
                    controller.CloseAsync();
                }
            } finally {
                // Cancelling finishedToken ends the polling loop even when the download succeeded
                // or failed without a user cancel.
                finishedToken.Cancel();
            }
            // A cancellation is checked before other errors, so a user cancel always shows
            // "Cancelled" even when the repository threw OperationCanceledException through a
            // wrapper path.
            if (cancelledException != null) {
                await DialogManager.ShowMessageAsync(window, "Cancelled", "Cancelled Import", MessageDialogStyle.Affirmative);
                return false;
            }
            if (capturedException != null) {
                try {
                    await DialogManager.ShowMessageAsync(window, "Completed", capturedException.SourceException.Message, MessageDialogStyle.Affirmative);
                } catch { }
                return false;
            }
            // A null or empty download skips the confirmation callback and ends at the "No Data"
            // message with false.
            if (importLedger != null && importLedger.Count > 0) {
                if (confirmationMethod == null) {
                    confirmationMethod = DefaultConfirmImportMethod;
                }
                // The callback sees the full downloaded list and can veto the import; returning
                // false leaves the stored ledger untouched.
                if (confirmationMethod(importLedger)) {
                    try {
                        UsageReporting.Report(new TrialBalanceImportEvent("API", GetAPIType(dataset)));
                        ImportLedgerIntoDatabase(importLedger);
                    } catch (Exception ex) {
                        Central.ReportError(ex);
                        DialogManager.ShowMessageAsync(window, "Failure", "Failed to add import data, " + ex.Message, MessageDialogStyle.Affirmative);
                        return false;
                    }

                    await DialogManager.ShowMessageAsync(window, "Completed", "Data has been imported from the selected source", MessageDialogStyle.Affirmative);
                } else {
                    await DialogManager.ShowMessageAsync(window, "Cancelled", "Data import cancelled", MessageDialogStyle.Affirmative);
                    return false;
                }
                return true;
            }
            await DialogManager.ShowMessageAsync(window, "No Data", "There is no data to import, import cancelled", MessageDialogStyle.Affirmative);
            return false;
        }

        private static void ReportProgress(double progress)
        {
            if (ProgressController != null) {
                ProgressController.SetProgress(progress);
            }
        }

        /// <summary>
        /// Polls once a second, so a Cancel click can take up to a second to reach the import
        /// token. The loop ends when either token is cancelled, and any exception is swallowed
        /// because nothing awaits this task.
        /// </summary>
        private static async Task TestForMetroCancelled(ProgressDialogController controller, CancellationToken finishedCancellationToken, CancellationTokenSource setCancellationTokenSource)
        {
            try {
                while (!finishedCancellationToken.IsCancellationRequested && !setCancellationTokenSource.Token.IsCancellationRequested) {
                    await Task.Delay(1000);
                    if (controller.IsCanceled) {
                        setCancellationTokenSource.Cancel();
                    }
                }
                // Reached on both exits; after a normal finish the import has already completed,
                // so cancelling the import token then has no further effect.
                setCancellationTokenSource.Cancel();
            } catch { }
        }

        /// <summary>
        /// Replaces the stored ledger with the given rows, then bulk-creates accounts whether or
        /// not the replace succeeded. Only the replace result is returned; the account creation
        /// result is ignored.
        /// </summary>
        public static bool ImportLedgerIntoDatabase(List<Ledger> importLedger)
        {
            var repo = new LedgerRepository();
            bool success = repo.ReplaceLedger(importLedger);
            var accountRepo = new AccountsRepository();
            accountRepo.BulkCreateAccounts();
            return success;
        }

        public static bool ImportLedgerAsJournal(DataSet dataset, List<EditableLedger> ledgers, JournalType journalType)
        {
            if (dataset == null) {
                throw new Exception("Unable to create movement journal for a NULL dataset");
            }
            // The dataset must already have a saved Id, because the journal lookup and any new
            // journal are keyed by that Id.
            if (dataset.Id.IsNullOrZero() || !dataset.IsValid()) {
                throw new Exception("Dataset is not valid, unable to import movement journal. " + dataset.ValidationErrors());
            }
            var jrnlRepo = new JournalRepository();
            var journals = jrnlRepo.Find(new { DataSetsId = dataset.Id }, false);
            // At most one journal per type is reused: the first match for this dataset, so
            // repeated imports overwrite the same system journal rather than adding new ones.
            var jrnl = journals.FirstOrDefault(j => j.JournalType == journalType);
            if (jrnl == null) {
                jrnl = new Journal(dataset, false)
                {
                    JournalNo = "SYS-JRNL",
                    JournalType = journalType,
                    Memo = "System " + journalType.GetDescription() + " Journal"
                };
            }
            // The journal's rows are replaced wholesale by the new list, not merged with what it
            // held before.
            jrnl.OwnedLedgers = new ObservableCollection<EditableLedger>(ledgers);
            return jrnlRepo.Save(jrnl);
        }

        /// <summary>
        /// Not async, so an invalid source throws ArgumentException at the call itself rather than
        /// from the returned task.
        /// </summary>
        public static Task<List<Ledger>> GetAPILedgers(DataSet dataset, IProgress<double> progress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (!ValidAPISource(dataset)) {
                throw new ArgumentException("Dataset is not linked to a valid API Source");
            }
            try {
                return GetAPILedgersInternal(dataset, progress, cancellationToken);
            } catch {
                throw;
            }
        }

        private static async Task<List<Ledger>> GetAPILedgersInternal(DataSet dataset, IProgress<double> progress, CancellationToken cancellationToken)
        {
            var repo = new DataSetsRepository();
            // The dataset is saved before the download, so its settings are persisted even if the
            // import later fails or is cancelled.
            repo.Update(dataset);
            var importRepository = GetImportRepository(dataset);
            try {
                // The repository receives the same progress sink and token, and cancellation is
                // honoured only as far as its ImportLedger observes the token.
                return await importRepository.ImportLedger(dataset, progress, cancellationToken);
            } catch (Exception) {
                throw;
            }
        }

        /// <summary>
        /// Builds opening balances from the dataset identified by openingDatasetId and, after the
        /// optional confirmation, imports them into the current dataset with the same
        /// replace-and-create-accounts step as the API path.
        /// </summary>
        public static async Task<bool> ImportOpeningBalanceLedgers(DataSet dataset, int openingDatasetId,
                                                                    ConfirmImportMethod confirmationMethod = null, MetroWindow window = null)
        {
            // Argument checks in GetOpeningBalanceLedgers throw straight out of this method; only
            // the database step below is caught and reported.
            var importLedger = GetOpeningBalanceLedgers(dataset, openingDatasetId);
            if (importLedger != null && importLedger.Count > 0) {
                if (confirmationMethod == null) {
                    confirmationMethod = DefaultConfirmImportMethod;
                }
                if (confirmationMethod(importLedger)) {
                    try {
                        UsageReporting.Report(new TrialBalanceImportEvent("Internal", APIType.None));
                        ImportLedgerIntoDatabase(importLedger);
                    } catch (Exception ex) {
                        Central.ReportError(ex);
                        DialogManager.ShowMessageAsync(window, "Failure", "Failed to add import data. " + ex.Message, MessageDialogStyle.Affirmative);
                        return false;
                    }

                    await DialogManager.ShowMessageAsync(window, "Completed", "Opening balance data has been successfully imported into this dataset.", MessageDialogStyle.Affirmative);
                } else {
                    await DialogManager.ShowMessageAsync(window, "Cancelled", "Data import cancelled", MessageDialogStyle.Affirmative);
                    return false;
                }
                return true;
            }
            await DialogManager.ShowMessageAsync(window, "No Data", 
                    @"There is no opening balance data to import. This may because either there are no balances in the previous dataset, 
                                                            or there are no balance sheet items (and closing retained earnings is equal to zero). This frequently happens if all the accounts in the previous dataset are currently unallocated.", MessageDialogStyle.Affirmative);
            return false;
        }

        /// <summary>
        /// Carries balance-sheet lines over unchanged and folds every profit-and-loss and
        /// retained-earnings-movement balance into a single retained earnings figure.
        /// </summary>
        private static List<Ledger> GetOpeningBalanceLedgers(DataSet dataset, int openingDatasetId)
        {
            if (dataset == null) {
                throw new Exception("Cannot apply opening balances to dataset");
            }
            if (openingDatasetId == 0) {
                throw new Exception("Can't roll-over opening balances from a Dataset with a 0 dataset Id");
            }
            // The previous dataset's trial balance; an empty one yields an empty list, and the
            // caller then shows the "No Data" message.
            var lastTb = new ExpandedAccountRepository().ReadTrialBalance(openingDatasetId);
            List<Ledger> _openingBalances = new List<Ledger>();
            bool hasRetainedEarningsLine = false;
            foreach (var ledger in lastTb) {
                // Profit-and-loss lines and retained-earnings movements are not copied as lines of
                // their own; they exist only inside the summed retained earnings figure.
                if (ledger.SystemHeader.Attributes.location != Location.ProfitAndLoss && !ledger.IsRetainedEarningsMovement) {
                    var acc = new Ledger();
                    acc.AccountName = ledger.AccountName;
                    acc.AccountNo = ledger.AccountNo;
                    acc.DisplayAccountNo = ledger.DisplayAccountNo;
                    acc.ClassificationId = ledger.ClassificationId;
                    // The copy keeps the old account details but points at the new dataset, so the
                    // replace step stores it there.
                    acc.DataSet = dataset;
                    acc.DataSetsId = dataset.Id;
                    acc.Balance = ledger.Balance;
                    // Only the first line with header id 33100 absorbs the sum. Example: Bank
                    // 1000, Sales -5000, Wages 3000 and a 33100 line of -200 give Bank 1000 and
                    // that line -200 + (-2000) = -2200. A second 33100 line keeps its own balance.
                    if (ledger.SystemHeader.Id == 33100 && !hasRetainedEarningsLine) {
                        acc.Balance += lastTb.Where(a => a.SystemHeader.Attributes.location == Location.ProfitAndLoss || a.IsRetainedEarningsMovement).Sum(a => a.Balance);
                        hasRetainedEarningsLine = true;
                    }
                    _openingBalances.Add(acc);
                }
            }
            // With no header 33100 line, a synthetic "Retained Earnings" equity line carries the
            // sum instead.
            if (!hasRetainedEarningsLine) {
                var acc = new Ledger();
                acc.AccountName = "Retained Earnings";
                acc.ClassificationId = "E";
                acc.DataSet = dataset;
                acc.DataSetsId = dataset.Id;
                acc.Balance += lastTb.Where(a => a.SystemHeader.Attributes.location == Location.ProfitAndLoss || a.IsRetainedEarningsMovement).Sum(a => a.Balance);
                // The synthetic line is dropped when the sum is zero, so a previous dataset with
                // no profit-and-loss activity adds nothing here.
                if (acc.Balance != 0) {
                    _openingBalances.Add(acc);
                }
            }
            return _openingBalances;
        }
    }
}
