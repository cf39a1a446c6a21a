/*
 * Tests journal handling end to end, each test inside a ClientFile scope it opens and disposes.
 * Manual journals are saved, rejected when invalid, read back into account balances, cancelled,
 * marked posted and deleted. Depreciation, distribution and automatic journals are built from row
 * set-ups stored per dataset. Each test starts from NewDataSet, then adds a trial balance
 * (ImportProfit) or a depreciated asset (DepreciatedAssetGroup) where it needs figures. Most
 * assertions go through a repository read rather than the objects just saved.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Melrivex.Common;
using Xunit;

namespace Melrivex.Tests
{
    public class JournalTests
    {
        // An entity with an Excel source and a dataset for the year to 30 June 2023.
        internal static DataSet NewDataSet()
        {
            // The entity is saved before the dataset is built, because the dataset is constructed
            // from it.
            var entity = new Entity(true) { Name = "Acme Pty Ltd" };
            new EntityRepository().Save(entity);
            // The source is saved first so that its Id is set before the dataset takes it as
            // SourceId.
            var source = new Source(1) { Name = "Acme TB" };
            new SourceRepository().Save(source);
            var dataset = new DataSet(entity) { Name = "FY2023", PeriodStartDate = "2022-07-01", PeriodEndDate = "2023-06-30", SourceId = source.Id };
            new DataSetsRepository().Save(dataset);
            // The dataset handed back is the one read by Id from the repository, not the instance
            // that was just saved.
            return new DataSetsRepository().FindById(dataset.Id);
        }

        /// <summary>
        /// Builds one unsaved ledger line for a journal or trial balance; the balance is signed,
        /// with debits positive and credits negative.
        /// </summary>
        static EditableLedger Line(DataSet dataset, string no, string name, string classification, decimal balance)
        {
            return new EditableLedger { DataSetsId = dataset.Id, AccountName = name, DisplayAccountNo = no, ClassificationId = classification, Balance = balance };
        }

        [Fact]
        public void ManualJournalWithBalancedLinesIsSavedAndReadBackIntoTheLedger()
        {
            using (new ClientFile())
            {
                var dataset = NewDataSet();
                // AddJournalCommand, then the journal screen's lines and SaveJournalCommand.
                var journal = new Journal(dataset) { JournalNo = "JN1", IsExportable = true, Memo = "Accrued wages" };
                journal.OwnedLedgers = new ObservableCollection<EditableLedger>
                {
                    Line(dataset, "6-1000", "Wages", "X", 150m),
                    Line(dataset, "2-1000", "Accrued wages", "L", -150m),
                };
                // The lines net to zero (150 debit, -150 credit), so the test expects Save to
                // succeed and return true.
                Assert.True(new JournalRepository().Save(journal));

                // RefreshJournals, then the Complete view of ChangeFilter.
                var stored = new JournalRepository().Find(new { DataSetsId = dataset.Id }).Single();
                // AttachOwnedLedgers loads the stored lines onto the journal read back; both lines
                // are expected to have been stored.
                Assert.Equal(2, stored.AttachOwnedLedgers().Count);
                var accounts = new AccountsRepository().ReadAll().ToList();
                // The filter keeps lines with no journal, or whose journal is not exported; the
                // journal saved above has not been exported, so its lines count towards the
                // balances.
                new AccountsRepository().GetOwnedLedgers(accounts, dataset.Id, l => l.Journal == null || !l.Journal.IsExported);
                Assert.Equal(150m, accounts.Single(a => a.AccountNo == "6-1000").Balance);
                Assert.Equal(-150m, accounts.Single(a => a.AccountNo == "2-1000").Balance);

                // EditJournalCommand, a line deleted and the other changed, then CancelJournalCommand: the stored lines come back.
                var screen = new Melrivex.Views.Journals.JournalViewModel(stored, null);
                // The second line is deleted through the screen's command, and then the first is
                // edited directly, before the edit is cancelled.
                screen.DeleteJournalLineCommand.Execute(stored.OwnedLedgers[1]);
                stored.OwnedLedgers[0].Balance = 90m;
                screen.CancelJournalCommand.Execute(null);
                // After the cancel, both lines are back with their stored balances, so neither the
                // deletion nor the change to 90 survives.
                Assert.Equal(new[] { 150m, -150m }, stored.OwnedLedgers.Select(l => l.Balance));

                // DeleteJournalCommand: the journals left are renumbered.
                var second = new Journal(dataset) { JournalNo = "JN2", Memo = "Reversal", OwnedLedgers = new ObservableCollection<EditableLedger>() };
                // JN2 is saved with an empty line collection, which still balances at zero.
                new JournalRepository().Save(second);
                // A journal saved before any line is added has no lines to store.
                Assert.True(new JournalRepository().Save(new Journal(dataset) { JournalNo = "JN3", Memo = "Accrual to follow" }));
                // Deleting JN1 leaves JN2 and JN3, and the journals left are renumbered from 1.
                new JournalRepository().Delete(stored);
                Assert.Equal(1, new JournalRepository().Find(new { DataSetsId = dataset.Id }).Single(j => j.JournalNo == "JN2").SortOrder);
            }
        }

        /// <summary>
        /// Each case breaks one rule. A -100 credit against a 150 debit leaves 50 unbalanced. A
        /// date of 2023-07-01 falls one day after the period ends on 2023-06-30.
        /// </summary>
        [Theory]
        [InlineData(-100, "2023-06-30", "out of balance")]
        [InlineData(-150, "2023-07-01", "after the end date")]
        public void JournalOutOfBalanceOrOutsideThePeriodIsNotSaved(int credit, string date, string error)
        {
            using (new ClientFile())
            {
                var dataset = NewDataSet();
                var journal = new Journal(dataset) { JournalNo = "JN1", Memo = "Accrued wages", Date = System.DateTime.Parse(date) };
                journal.OwnedLedgers = new ObservableCollection<EditableLedger> { Line(dataset, "6-1000", "Wages", "X", 150m), Line(dataset, "2-1000", "Accrued wages", "L", credit) };

                // The exception message must contain the expected phrase for the case.
                Assert.Contains(error, Assert.Throws<System.ArgumentException>(() => new JournalRepository().Save(journal)).Message);
                // Nothing may be stored when Save throws.
                Assert.Empty(new JournalRepository().ReadAll());
            }
        }

        [Fact]
        public void MarkingJournalsPostedRecordsAJournalExport()
        {
            using (new ClientFile())
            {
                var dataset = NewDataSet();
                var journal = new Journal(dataset) { JournalNo = "JN1", IsExportable = true, Memo = "Accrued wages" };
                journal.OwnedLedgers = new ObservableCollection<EditableLedger> { Line(dataset, "6-1000", "Wages", "X", 150m), Line(dataset, "2-1000", "Accrued wages", "L", -150m) };
                new JournalRepository().Save(journal);

                // UpdatePostJournalCommand with a source that cannot post (Excel): the journals are marked posted.
                var export = new JournalExport(dataset);
                // The export record is created first, so that its Id exists before the journals
                // point to it.
                new JournalExportRepository().Create(export);
                // The Excel source cannot post journals, so this test takes the path where the
                // journals are only marked as posted.
                Assert.False(Import.GetImportRepository(dataset).CanPostJournal());
                var journalRepo = new JournalRepository();
                // Only journals that are exportable and not yet exported are picked. This journal
                // was saved with IsExportable set.
                var journals = journalRepo.GetJournalsForDataset(dataset).Where(j => j.IsExportable && !j.IsExported).ToList();
                journals.ForEach(j => { j.IsExported = true; j.JournalExportId = export.Id; });
                // The changed flags and export Id are stored in one bulk update.
                journalRepo.BulkUpdate(journals);

                var stored = journalRepo.Find(new { DataSetsId = dataset.Id }).Single();
                Assert.True(stored.IsExported);
                // The stored journal's export Id leads to the export record, and that record
                // belongs to the same dataset.
                Assert.Equal(dataset.Id, new JournalExportRepository().FindById(stored.JournalExportId.Value).DataSetId);
                // Marking the journal posted keeps both of its lines.
                Assert.Equal(2, stored.AttachOwnedLedgers().Count);
            }
        }

        // An asset group with one asset costing 1,200 written off at 25% prime cost, depreciated for the dataset's year.
        static AssetGroup DepreciatedAssetGroup(DataSet dataset)
        {
            // The asset group belongs to the dataset's entity.
            var group = new AssetGroup(dataset.Entity) { Name = "Plant" };
            new AssetGroupRepository().Save(group);
            // The depreciation year covers the dataset's dates, a full year from 2022-07-01 to
            // 2023-06-30.
            var year = new DepreciationYear(dataset.Entity) { Year = 2023, TaxYear = 2023, StartDate_DateTime = dataset.DateTimeStartDate, EndDate_DateTime = dataset.DateTimeEndDate };
            new DepreciationYearRepository().Save(year);
            var asset = new Asset(group) { Name = "Lathe", Identifier = "P1", AcquisitionDate = dataset.PeriodStartDate };
            // Accounting and tax are set the same, so either one gives the same depreciation
            // figure.
            foreach (var g in new[] { asset.Accounting, asset.Taxation })
            {
                g.Cost = 1200m;
                g.CommenceDepreciationDate = dataset.PeriodStartDate;
                g.DepreciationMethod = DepreciationMethod.PrimeCost;
                g.Rate = 0.25m;
            }
            new AssetRepository().Save(asset);
            // RecalculateEntity works out the year's depreciation for the entity. At a prime cost
            // rate of 25% on 1,200 over a full year, that is 300.
            new AssetGroupRepository().RecalculateEntity(dataset.EntityId);
            return group;
        }

        /// <summary>
        /// One depreciation row and one accumulated depreciation row. Together they name the
        /// expense and contra-asset accounts for the group.
        /// </summary>
        static DepreciationJournalRow[] DepreciationRows(DataSet dataset, AssetGroup group)
        {
            return new[]
            {
                new DepreciationJournalRow(dataset.Id, group.Id, DepreciationRowType.Depreciation) { AccountName = "Depreciation", ClassificationId = "X", DisplayAccountNo = "6-2000" },
                new DepreciationJournalRow(dataset.Id, group.Id, DepreciationRowType.AccumulatedDepreciation) { AccountName = "Accumulated depreciation", ClassificationId = "A", DisplayAccountNo = "1-2100" },
            };
        }

        [Fact]
        public void DepreciationJournalIsBuiltFromTheYearsDepreciation()
        {
            using (new ClientFile())
            {
                var dataset = NewDataSet();
                var group = DepreciatedAssetGroup(dataset);
                // DepreciationJournalViewModel's rows, then SaveCommand and PreviewCommand.
                new DepreciationJournalRowRepository().UpdateForDataSet(dataset.Id, DepreciationRows(dataset, group));
                // Both rows are expected to be stored for the dataset.
                var saved = new DepreciationJournalRowRepository().FindForDataSet(dataset.Id).ToList();
                Assert.Equal(2, saved.Count);
                var bothAccumulated = DepreciationRows(dataset, group);
                // Setting both rows to the accumulated type must be rejected: UpdateForDataSet is
                // expected to throw ArgumentException.
                bothAccumulated[0].Type = DepreciationRowType.AccumulatedDepreciation;
                Assert.Throws<System.ArgumentException>(() => new DepreciationJournalRowRepository().UpdateForDataSet(dataset.Id, bothAccumulated));

                // Preview builds the journal from the saved rows without storing it.
                var journal = new Common.Services.AutoJournals.DepreciationJournalService(dataset).Preview(saved);

                // The 300 of depreciation is a debit on 6-2000 and a credit of 300 on 1-2100, in
                // the order the rows were given.
                Assert.Equal(new[] { 300m, -300m }, journal.OwnedLedgers.Select(l => l.Balance));
                Assert.Equal(JournalType.Depreciation, journal.JournalType);
            }
        }

        // A trial balance with a profit of 6,000, loaded as the Excel import does and matched to the chart by rules.
        static void ImportProfit(DataSet dataset)
        {
            // The lines net to zero. Sales of 10,000 less wages of 4,000 gives a profit of 6,000,
            // with Bank holding the 6,000.
            var tb = new[] { Line(dataset, "1-1000", "Bank", "A", 6000m), Line(dataset, "4-1000", "Sales", "R", -10000m), Line(dataset, "6-1000", "Wages", "X", 4000m) }.ToList();
            Assert.True(new EditableLedgerRepository().ReplaceLedger(tb));
            // Accounts are created from the imported ledger before the matching rules are applied
            // to them.
            new AccountsRepository().BulkCreateAccounts();
            var rules = new MatchingRuleRepository();
            // A "*" rule matched anywhere sends every account classed R to chart item 40000. The
            // next rule does the same for X to 60000. Bank (A) has no rule.
            rules.Save(new MatchingRule { ClassificationId = "R", CompareString = "*", MatchMode = "Anywhere", COAId = 40000, IsUserCreated = true });
            rules.Save(new MatchingRule { ClassificationId = "X", CompareString = "*", MatchMode = "Anywhere", COAId = 60000, IsUserCreated = true });
            rules.ApplyMatching();
        }

        /// <summary>
        /// One distribution account row, two beneficiaries sharing 60% and 40%, and one blank row,
        /// as the screen holds them.
        /// </summary>
        static DistributionRow[] DistributionRows(DataSet dataset)
        {
            return new[]
            {
                new DistributionRow(dataset.Id) { IsDistributionAccount = true, AccountName = "Distributions", ClassificationId = "E", DisplayAccountNo = "3-9000" },
                new DistributionRow(dataset.Id) { AccountName = "Beneficiary A", ClassificationId = "E", DisplayAccountNo = "3-1000", Percent = 60m },
                new DistributionRow(dataset.Id) { AccountName = "Beneficiary B", ClassificationId = "E", DisplayAccountNo = "3-2000", Percent = 40m },
                new DistributionRow(dataset.Id),
            };
        }

        [Fact]
        public void DistributionJournalSharesTheProfitByItsRows()
        {
            using (new ClientFile())
            {
                var dataset = NewDataSet();
                ImportProfit(dataset);
                // DistributionJournalViewModel's rows (a blank one included), then SaveCommand and PreviewCommand.
                new DistributionRowRepository().UpdateForDataSet(dataset.Id, DistributionRows(dataset));
                var saved = new DistributionRowRepository().FindForDataSet(dataset.Id).ToList();
                // Of the four rows, three are stored; the blank row is not.
                Assert.Equal(3, saved.Count);

                var journal = new Common.Services.AutoJournals.DistributionJournalService(dataset).Preview(saved);

                // The 6,000 profit is shared 60% to Beneficiary A (-3,600) and 40% to Beneficiary
                // B (-2,400). The distribution account takes the offsetting 6,000 debit.
                Assert.Equal(new[] { -3600m, -2400m, 6000m }, journal.OwnedLedgers.Select(l => l.Balance));
                // The distribution account line comes last in the journal.
                Assert.Equal("3-9000", journal.OwnedLedgers.Last().DisplayAccountNo);
            }
        }

        [Fact]
        public void DistributionScreenLeftBlankGivesNoJournalAndLinesWithoutTheDistributionAccountAnError()
        {
            using (new ClientFile())
            {
                var dataset = NewDataSet();
                ImportProfit(dataset);
                var service = new Common.Services.AutoJournals.DistributionJournalService(dataset);
                // As DistributionJournalViewModel first sets it up: an unset distribution account row and blank lines.
                var blankAccount = new DistributionRow(dataset.Id) { IsDistributionAccount = true };

                // When the account row is unset and every other row is blank, there is nothing to
                // distribute, and Preview returns null rather than throwing.
                Assert.Null(service.Preview(new[] { blankAccount, new DistributionRow(dataset.Id) }));
                // The two beneficiary rows, with the unset account row in place of the named one.
                var rows = DistributionRows(dataset).Skip(1).Concat(new[] { blankAccount });
                // With shares given but no distribution account, Preview throws, and the message
                // names the missing account.
                Assert.Contains("You must specify a distribution account", Assert.Throws<System.Exception>(() => service.Preview(rows)).Message);
            }
        }

        [Fact]
        public void AutomaticJournalsAreProcessedOnceEachAndTheirSetUpCopiedToAnotherDataset()
        {
            using (new ClientFile())
            {
                var dataset = NewDataSet();
                ImportProfit(dataset);
                var group = DepreciatedAssetGroup(dataset);
                new DistributionRowRepository().UpdateForDataSet(dataset.Id, DistributionRows(dataset));
                new DepreciationJournalRowRepository().UpdateForDataSet(dataset.Id, DepreciationRows(dataset, group));

                // ProcessAutoJournalsCommand, run twice: the second run replaces the system journals.
                new Common.Services.AutoJournals.AutoJournalService(dataset).Execute();
                // The second Execute must replace the system journals from the first run, not add
                // to them.
                new Common.Services.AutoJournals.AutoJournalService(dataset).Execute();

                var journals = new JournalRepository().Find(new { DataSetsId = dataset.Id }).ToList();
                // There is one depreciation journal and one distribution journal, both numbered
                // SYS-JRNL.
                Assert.Equal(2, journals.Count);
                Assert.All(journals, j => Assert.Equal("SYS-JRNL", j.JournalNo));
                Assert.Equal(new[] { 300m, -300m }, journals.Single(j => j.JournalType == JournalType.Depreciation).AttachOwnedLedgers().Select(l => l.Balance));
                // Three lines: two beneficiaries and the distribution account.
                Assert.Equal(3, journals.Single(j => j.JournalType == JournalType.Distribution).AttachOwnedLedgers().Count);

                // The accounts the journals opened are matched and the depreciation journal deleted: the next run posts the 300
                // again first, so the 6,000 of profit is shared net of it.
                new MatchingRuleRepository().ApplyMatching();
                // Only the depreciation journal is deleted; the distribution journal stays until
                // the next run replaces it.
                new JournalRepository().Delete(journals.Single(j => j.JournalType == JournalType.Depreciation));
                new Common.Services.AutoJournals.AutoJournalService(dataset).Execute();
                // The depreciation is posted before the distribution, so the profit shared is
                // 6,000 - 300 = 5,700. At 60% and 40% that is -3,420 and -2,280, offset by 5,700
                // on the distribution account.
                Assert.Equal(new[] { -3420m, -2280m, 5700m }, new JournalRepository().Find(new { DataSetsId = dataset.Id, JournalType = JournalType.Distribution }).Single().AttachOwnedLedgers().Select(l => l.Balance));

                // CopyAutoJournalsCommand into the next year's dataset.
                var next = new DataSet(dataset.Entity) { Name = "FY2024", PeriodStartDate = "2023-07-01", PeriodEndDate = "2024-06-30", SourceId = dataset.SourceId };
                // The next dataset shares the entity and source and starts the day after the first
                // one ends.
                new DataSetsRepository().Save(next);
                // CopyConfiguration copies the row set-up from the dataset given into this one.
                new Common.Services.AutoJournals.AutoJournalService(next).CopyConfiguration(dataset);

                // The next dataset gets the three stored distribution rows and the two
                // depreciation rows.
                Assert.Equal(3, new DistributionRowRepository().FindForDataSet(next.Id).Count());
                Assert.Equal(2, new DepreciationJournalRowRepository().FindForDataSet(next.Id).Count());
                // The source dataset keeps its own rows after the copy.
                Assert.Equal(3, new DistributionRowRepository().FindForDataSet(dataset.Id).Count());
            }
        }
    }
}
