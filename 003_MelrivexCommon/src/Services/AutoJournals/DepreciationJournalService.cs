/*
 * Builds the system depreciation journal for one data set from its configured depreciation journal
 * rows. For each asset group named in the rows, it sums the accounting depreciation records for
 * the depreciation year whose end date matches the data set's end date. It posts that total to the
 * account on the group's Depreciation row and the negated total to the account on each other row
 * type. Ledgers that share a display account number and name are merged. Preview returns an
 * unsaved journal for rows supplied by the caller, while Execute loads the stored rows and
 * creates, replaces or deletes the data set's one depreciation journal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melrivex.Common.Model.Reports;

namespace Melrivex.Common.Services.AutoJournals
{
    public class DepreciationJournalService : IAutoJournalService
    {
        /// <summary>
        /// Owning data set: its Id scopes the row lookups, the existing-journal lookup and
        /// CopyConfiguration, and its end date becomes the journal date.
        /// </summary>
        private readonly DataSet _dataset;
        private readonly JournalRepository _journalRepository;
        private readonly DepreciationJournalRowRepository _depreciationJournalRowRepository;

        public DepreciationJournalService(DataSet dataset)
        {
            _dataset = dataset;

            _journalRepository = new JournalRepository();
            _depreciationJournalRowRepository = new DepreciationJournalRowRepository();
        }

        /// <summary>
        /// Nothing is saved here; the result is null when CalculateLedgers yields no ledgers.
        /// </summary>
        public Journal Preview(IEnumerable<DepreciationJournalRow> depreciationJournalRows)
        {
            var ledgers = CalculateLedgers(depreciationJournalRows);
            if (ledgers.IsEmpty())
            {
                return null;
            }

            return ConstructDepreciationJournal(ledgers);
        }

        public void Execute()
        {
            var depreciationJournalRows = _depreciationJournalRowRepository.FindForDataSet(_dataset.Id).ToList();
            var ledgers = CalculateLedgers(depreciationJournalRows);

            // Runs even when no ledgers result, because saving an empty set deletes any stale
            // depreciation journal.
            SaveDepreciationJournal(ledgers);
        }

        public void CopyConfiguration(DataSet copyFromDataSet)
        {
            var copyRows = _depreciationJournalRowRepository.FindForDataSet(copyFromDataSet.Id).ToList();
            foreach (var copyRow in copyRows)
            {
                // Clearing Id and re-pointing DataSetId make the source data set's rows belong to
                // this data set before they are written under its Id.
                copyRow.Id = 0;
                copyRow.DataSetId = _dataset.Id;
            }

            _depreciationJournalRowRepository.UpdateForDataSet(_dataset.Id, copyRows);
        }

        private IEnumerable<EditableLedger> CalculateLedgers(IEnumerable<DepreciationJournalRow> depreciationJournalRows)
        {
            try
            {
                // Empty input yields null rather than an empty list; callers test the result with
                // IsEmpty.
                if (depreciationJournalRows.IsEmpty()) return null;

                // The data set is loaded from the first row's DataSetId, not from _dataset, so the
                // year and asset lookups follow the rows passed in.
                var dataset = new DataSetsRepository().FindById(depreciationJournalRows.First().DataSetId, true);

                // Blank rows are dropped before validation and before matching rows to asset
                // groups.
                var depreciationJournalRowList = depreciationJournalRows.Where(r => !r.IsEmpty()).ToList();
                _depreciationJournalRowRepository.ValidateRows(dataset.Id, depreciationJournalRowList);

                // The depreciation year must end exactly on the data set's end date; otherwise a
                // HandledException is thrown, and the catch below rewraps it.
                var depreciationYear = new DepreciationYearRepository().Find(new { dataset.EntityId }, true)
                    .FirstOrDefault(y => y.EndDate_DateTime == dataset.DateTimeEndDate);
                if (depreciationYear == null)
                {
                    throw new HandledException("No depreciation records exist for the year ending " +
                                               dataset.DateTimeEndDate.ToShortDateString());
                }

                var depreciationRecords = new AssetGroupRepository()
                    .GetDepreciationRecords(dataset.EntityId, DepreciationType.Accounting, depreciationYear).ToList();

                var assetGroupIds =
                    depreciationJournalRowList.Select(r => r.AssetGroupId).Distinct();
                var depreciationRowTypes = Enum.GetValues(typeof(DepreciationRowType))
                    .Cast<DepreciationRowType>();

                var editableLedgers = new List<EditableLedger>();
                // Example: if group 7 has depreciation records of 1,200 and 300, groupTotal is
                // 1,500. Its Depreciation row then gets +1,500 and each other row type gets
                // -1,500.
                foreach (var groupId in assetGroupIds)
                {
                    var groupTotal = depreciationRecords
                        .Where(r => r.DepreciationGroup.Asset.AssetGroupId == groupId)
                        .Sum(r => r.Depreciation);

                    foreach (var type in depreciationRowTypes)
                    {
                        var row = depreciationJournalRowList.FirstOrDefault(l => l.AssetGroupId == groupId && l.Type == type);

                        // Every asset group used must have a row for every DepreciationRowType
                        // value, or the whole calculation fails.
                        if (row == null)
                        {
                            throw new Exception("Rows incorrectly setup");
                        }

                        var balance = row.Type == DepreciationRowType.Depreciation ? groupTotal : -groupTotal;
                        // Merging on DisplayAccountNo plus AccountName combines groups that share
                        // an account, e.g. expense of 1,500 and 500 becomes one ledger of 2,000.
                        var existingLedger = editableLedgers.FirstOrDefault(l =>
                            l.DisplayAccountNo == row.DisplayAccountNo && l.AccountName == row.AccountName);

                        if (existingLedger != null)
                        {
                            existingLedger.Balance += balance;
                        }
                        else
                        {
                            editableLedgers.Add(CreateLedgerFromRow(row, balance));
                        }
                    }
                }

                // Zero-balance ledgers are dropped, so an all-zero result is an empty list, which
                // Execute treats as a delete.
                return editableLedgers.Where(l => l.Balance != 0).ToList();
            }
            catch (Exception ex)
            {
                // Any failure, including the HandledException above, is rethrown as a plain
                // Exception carrying only the prefixed message, with no inner exception attached.
                throw new Exception($"Error creating depreciation journal. {ex.Message}");
            }
        }

        private decimal CalculateCurrentYearEarnings(IEnumerable<ReportLine> reportLines)
        {
            if (reportLines == null) throw new ArgumentException("Require a list of report lines to calculate current year earnings");

            reportLines.Where(sa => sa.AccountAttributes.location == Location.ProfitAndLoss && sa.Type == LineType.Line)
                .Select(l => $"{l.AccountNo}, {l.AccountName}, {l.Balances[0]}");
            return reportLines.Where(sa => sa.AccountAttributes.location == Location.ProfitAndLoss && sa.Type == LineType.Line).Sum(sa => sa.Balances[0]);
        }

        /// <summary>
        /// Takes the first depreciation-type journal stored for this data set and attaches the
        /// in-memory data set to it.
        /// </summary>
        private Journal GetExistingDepreciationJournal()
        {
            var journal = _journalRepository.Find(new { DataSetsId = _dataset.Id, JournalType = JournalType.Depreciation}).FirstOrDefault();
            if (journal != null)
                journal.DataSet = _dataset;
            return journal;
        }

        /// <summary>
        /// Empty ledgers delete the journal; otherwise the existing journal is updated or a new one
        /// is built, so a data set holds at most one such journal from this path.
        /// </summary>
        private void SaveDepreciationJournal(IEnumerable<EditableLedger> ledgers)
        {
            if (ledgers.IsEmpty())
            {
                DeleteExistingDepreciationJournal();
                return;
            }

            var existingJournal = GetExistingDepreciationJournal();
            if (existingJournal == null)
            {
                var depreciationJournal = ConstructDepreciationJournal(ledgers);
                _journalRepository.Save(depreciationJournal);
            }
            else
            {
                // The existing journal keeps its identity, and its ledgers are replaced wholesale
                // rather than merged.
                existingJournal.OwnedLedgers = new System.Collections.ObjectModel.ObservableCollection<EditableLedger>(ledgers);
                _journalRepository.Save(existingJournal);
            }
        }

        private Journal ConstructDepreciationJournal(IEnumerable<EditableLedger> ledgers)
        {
            // Fixed journal number and memo identify the system journal; it is dated at the data
            // set's end date.
            return new Journal(_dataset)
            {
                JournalNo = "SYS-JRNL",
                JournalType = JournalType.Depreciation,
                Date = _dataset.DateTimeEndDate,
                Memo = "System Depreciation Journal",
                OwnedLedgers = new System.Collections.ObjectModel.ObservableCollection<EditableLedger>(ledgers)
            };
        }

        private void DeleteExistingDepreciationJournal()
        {
            var existingJournal = GetExistingDepreciationJournal();
            if (existingJournal == null) return;

            _journalRepository.Delete(existingJournal);
        }

        /// <summary>
        /// Account identity is copied from the configuration row, and the balance is the computed
        /// amount.
        /// </summary>
        private EditableLedger CreateLedgerFromRow(DepreciationJournalRow row, decimal balance)
        {
            return new EditableLedger()
            {
                DataSetsId = _dataset.Id,
                ClassificationId = row.ClassificationId, 
                DisplayAccountNo = row.DisplayAccountNo,
                AccountNo = row.AccountNo,
                AccountName = row.AccountName,
                Balance = balance,
            };
        }
    }
}
