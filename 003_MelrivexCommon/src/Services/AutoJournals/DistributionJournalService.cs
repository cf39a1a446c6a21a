/*
 * Builds the system distribution journal, which shares the data set's current-year profit among
 * configured account rows by percentage. The row flagged as the distribution account takes the
 * balancing entry. Profit is the negated first-column sum of profit and loss line items from the
 * data set's report data. Each row's allocation is netted against balances the rows already hold,
 * and any rounding difference is pushed onto the first ledger. Preview, Execute and
 * CopyConfiguration follow the same pattern as the depreciation service: preview returns an
 * unsaved journal, and execute creates, replaces or deletes the data set's single distribution
 * journal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melrivex.Common.Model.Reports;

namespace Melrivex.Common.Services.AutoJournals
{
    public class DistributionJournalService : IAutoJournalService
    {
        private readonly DataSet _dataset;
        private readonly JournalRepository _journalRepository;
        private readonly DistributionRowRepository _distributionRowRepository;

        public DistributionJournalService(DataSet dataset)
        {
            _dataset = dataset;

            _journalRepository = new JournalRepository();
            _distributionRowRepository = new DistributionRowRepository();
        }

        /// <summary>
        /// Returns null when no ledgers result, and nothing is persisted.
        /// </summary>
        public Journal Preview(IEnumerable<DistributionRow> distributionRows)
        {
            var ledgers = CalculateLedgers(distributionRows);
            if (ledgers.IsEmpty())
            {
                return null;
            }

            return ConstructDistributionJournal(ledgers);
        }

        public void Execute()
        {
            var distributionRows = new DistributionRowRepository().FindForDataSet(_dataset.Id).ToList();
            var ledgers = CalculateLedgers(distributionRows);

            // An empty or null ledger result deletes any existing distribution journal.
            SaveDistributionJournal(ledgers);
        }

        public void CopyConfiguration(DataSet copyFromDataSet)
        {
            var copyRows = _distributionRowRepository.FindForDataSet(copyFromDataSet.Id).ToList();
            foreach (var copyRow in copyRows)
            {
                // The copied rows are re-pointed to this data set with cleared Ids before being
                // written under its Id.
                copyRow.Id = 0;
                copyRow.DataSetId = _dataset.Id;
            }

            _distributionRowRepository.UpdateForDataSet(_dataset.Id, copyRows);
        }

        private IEnumerable<EditableLedger> CalculateLedgers(IEnumerable<DistributionRow> distributionRows)
        {
            try
            {
                // The caller's rows are replaced by whatever GetValidRows returns for this data
                // set, and an empty result yields null.
                distributionRows = new DistributionRowRepository().GetValidRows(_dataset.Id, distributionRows).ToList();
                if (distributionRows.IsEmpty()) return null;

                var reportData = new ReportData(_dataset, ConsolidationMode.None, false);
                // A negative profit and loss sum gives a positive profit here.
                var profit = -CalculateCurrentYearEarnings(reportData.RawDataMain);

                // The flagged distribution account row is excluded from allocation and used only
                // for the balancing entry.
                var accountRows = distributionRows.Where(r => !r.IsDistributionAccount).ToList();

                var distributeToAccountRows = accountRows.Where(r => profit >= 0 || !r.ExcludeIfLoss).ToList(); // Only distribute to account rows if there is a profit or if they don't have exclude if loss
                // With a loss and every row excluded, there is nothing to post, and Execute then
                // deletes any existing journal.
                if (distributeToAccountRows.IsEmpty()) return null;

                // Has a negative balance meaning that adding to the account will reduce the reported figure
                var currentDistributions = Math.Round(distributionRows.Sum(r => r.Balance), 2);
                // The amount still to distribute is profit less what the rows already hold, e.g.
                // profit 10,000 with 2,000 already held leaves 8,000.
                var distributionFigure = Math.Round(profit - currentDistributions, 2);
                // The expected total credited to accounts is their summed percentage share of the
                // remaining figure plus the existing balances; the reconciliation below compares
                // against it.
                var increaseAmount = Math.Round((distributionFigure * 
                                                 distributeToAccountRows.Sum(r => r.Percent)) / 100 + currentDistributions, 2);

                var editableLedgers = new List<EditableLedger>();
                foreach (var row in distributeToAccountRows)
                {
                    // A non-positive Percent gives the row no share, so its ledger carries only
                    // its existing Balance.
                    var percentDecimal = row.Percent > 0 ? row.Percent / 100 : decimal.Zero;

                    var balance = Math.Round(row.Balance + percentDecimal * distributionFigure, 2);

                    if (balance != decimal.Zero)
                    {
                        // The sign is flipped, so a positive allocation is posted as a negative
                        // ledger balance.
                        editableLedgers.Add(CreateLedgerFromRow(row, -balance));
                    }
                }

                // Negated back to a positive total to compare with increaseAmount. Example: profit
                // 0.05 split 50/50 rounds each share from 0.025 to 0.02 (round-half-to-even), so
                // the total is 0.04 against an expected 0.05.
                var totalAccountBalance = -editableLedgers.Sum(l => l.Balance);
                // If there is an minor rounding error push onto the first account ledger
                if (totalAccountBalance != increaseAmount)
                {
                    // Continuing the example, the first ledger gains 0.04 - 0.05 = -0.01, becoming
                    // -0.03, and the total then equals 0.05.
                    editableLedgers.First().Balance += totalAccountBalance - increaseAmount;
                    totalAccountBalance = -editableLedgers.Sum(l => l.Balance);
                }

                // The distribution account receives the opposite of the account credits so the
                // journal nets to zero; it is required only when that amount is non-zero.
                if (totalAccountBalance != decimal.Zero)
                {
                    var distributionAccount = distributionRows.FirstOrDefault(r => r.IsDistributionAccount);
                    if (distributionAccount == null)
                    {
                        throw new Exception("You must specify a distribution account");
                    }
                    editableLedgers.Add(CreateLedgerFromRow(distributionAccount, totalAccountBalance));
                }

                return editableLedgers;
            }
            catch (Exception ex)
            {
                // All errors are rewrapped as a plain Exception that keeps only the message.
                throw new Exception($"Error creating distribution journal. {ex.Message}");
            }
        }

        private decimal CalculateCurrentYearEarnings(IEnumerable<ReportLine> reportLines)
        {
            if (reportLines == null) throw new ArgumentException("Require a list of report lines to calculate current year earnings");

            reportLines.Where(sa => sa.AccountAttributes.location == Location.ProfitAndLoss && sa.Type == LineType.Line).Select(l => $"{l.AccountNo}, {l.AccountName}, {l.Balances[0]}");
            return reportLines.Where(sa => sa.AccountAttributes.location == Location.ProfitAndLoss && sa.Type == LineType.Line).Sum(sa => sa.Balances[0]);
        }

        /// <summary>
        /// Takes the first distribution-type journal for this data set and attaches the in-memory
        /// data set to it.
        /// </summary>
        private Journal GetExistingDistributionJournal()
        {
            var journal = _journalRepository.Find(new
            {
                DataSetsId = _dataset.Id,
                JournalType = JournalType.Distribution
            }).FirstOrDefault();

            if (journal != null)
                journal.DataSet = _dataset;
            return journal;
        }

        private void SaveDistributionJournal(IEnumerable<EditableLedger> ledgers)
        {
            if (ledgers.IsEmpty())
            {
                DeleteExistingDistributionJournal();
                return;
            }

            var existingJournal = GetExistingDistributionJournal();
            if (existingJournal == null)
            {
                var distributionJournal = ConstructDistributionJournal(ledgers);
                _journalRepository.Save(distributionJournal);
            }
            else
            {
                // The existing journal is reused, and its ledgers are replaced entirely by the new
                // set.
                existingJournal.OwnedLedgers = new System.Collections.ObjectModel.ObservableCollection<EditableLedger>(ledgers);
                _journalRepository.Save(existingJournal);
            }
        }

        private Journal ConstructDistributionJournal(IEnumerable<EditableLedger> ledgers)
        {
            // A fixed number and memo mark it as the system distribution journal, dated at the
            // data set's end date.
            return new Journal(_dataset)
            {
                JournalNo = "SYS-JRNL",
                JournalType = JournalType.Distribution,
                Date = _dataset.DateTimeEndDate,
                Memo = "System Distribution Journal",
                OwnedLedgers = new System.Collections.ObjectModel.ObservableCollection<EditableLedger>(ledgers)
            };
        }

        private void DeleteExistingDistributionJournal()
        {
            var existingJournal = GetExistingDistributionJournal();
            if (existingJournal == null) return;

            _journalRepository.Delete(existingJournal);
        }

        /// <summary>
        /// Copies the row's account identity onto a new ledger that carries the computed balance.
        /// </summary>
        private EditableLedger CreateLedgerFromRow(DistributionRow row, decimal balance)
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
