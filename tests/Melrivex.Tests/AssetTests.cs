/*
 * Runs the Assets tab end to end against a real client database. Each test opens a ClientFile in a
 * using block, then builds an entity, its depreciation years, asset groups and assets through the
 * static helpers. The helpers repeat the screens' steps in the screens' order: a year is saved and
 * every group of the entity is recalculated, an asset is set up alike for taxation and accounting,
 * recalculated in memory and only then saved. A year added after an asset depends on that
 * recalculation to give the asset a record for it. Records and Record always read a fresh copy by
 * Id, so assertions see what was stored and not the objects the test edited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Melrivex.Common;
using Melrivex.Views.PoolAllocation;
using Melrivex.Views.PoolManagement;
using Xunit;

namespace Melrivex.Tests
{
    /// <summary>
    /// The Assets tab jobs, through the 003 calls its view models and commands make. Expected figures are worked by
    /// hand: prime cost = adjusted cost x rate x days held / days in year; diminishing value = (opening value +
    /// additions) x rate x days held / days in year; general pool = opening x 30% + additions x 15%, no day count.
    /// An addition restarts the prime cost base at the opening value plus the addition.
    /// </summary>
    public class AssetTests
    {
        /// <summary>
        /// Every helper-made asset is acquired and starts depreciating on this date, and the
        /// day-counted methods prorate their first year by it: 10000 x 20% x 273 / 365 = 1495.9.
        /// The expected 1496 shows the stored figure is rounded, because the (int) casts in the
        /// assertions truncate.
        /// </summary>
        static readonly DateTime Acquired = new DateTime(2021, 10, 1); // 273 of the 365 days of FY2022

        /// <summary>
        /// Keeps every value passed to Report, in order, so a test can check the last progress
        /// value reported.
        /// </summary>
        sealed class Reports : IProgress<double>
        {
            public readonly List<double> Values = new List<double>();
            public void Report(double value) => Values.Add(value);
        }

        // CreateFirstYearCommand / AddDepreciationYearCommand -> YearDetail.Update_Executed.
        static DepreciationYear AddYear(Entity entity, int fy)
        {
            // 1 January of fy is used as a date inside year fy, and FYDates supplies the start and
            // end of the financial year that holds it. The 273-day count above only works if that
            // year runs from 1 July to 30 June.
            var dates = new FYDates(new DateTime(fy, 1, 1));
            var year = new DepreciationYear(entity) { Year = fy, TaxYear = fy, StartDate_DateTime = dates.currentFYStart, EndDate_DateTime = dates.currentFYEnd, UseSmallBusinessDepreciation = true };
            // Save reports success as a bool. Asserting it stops the test here instead of at a
            // later figure that would explain less.
            Assert.True(new DepreciationYearRepository().Save(year));
            var repo = new AssetGroupRepository();
            // Recalculates every asset group of the entity, with no progress reporter, so assets
            // saved before this year gain a record for it. The addition test adds 2023 after its
            // asset and relies on this.
            repo.RecalculateAssetGroup(repo.Find(new { EntityId = year.EntityId }), null);
            return year;
        }

        // AddAssetGroupCommand -> AssetGroupDetail.Update_Executed.
        static AssetGroup AddGroup(Entity entity, string name)
        {
            var group = new AssetGroup(entity) { Name = name };
            // Save is called between BeginEdit and EndEdit, the same edit cycle AddAsset and the
            // rename in the first test use.
            group.BeginEdit();
            Assert.True(new AssetGroupRepository().Save(group));
            group.EndEdit();
            return group;
        }

        // AddAssetCommand -> AssetsDetailViewModel (accounting follows taxation) -> AddAdditionCommand -> OKCommand.
        static Asset AddAsset(AssetGroup group, string name, DepreciationMethod method, decimal rate, DepreciationPool pool = DepreciationPool.None,
            decimal cost = 10000, Addition addition = null)
        {
            var asset = new Asset(group);
            asset.BeginEdit();
            asset.Name = name;
            asset.AcquisitionDate_DateTime = Acquired;
            // Taxation and accounting get identical settings, so any test may assert the same
            // figures on either side. Cost defaults to 10000 and the pool to None.
            foreach (var g in new[] { asset.Taxation, asset.Accounting })
            {
                g.Cost = cost;
                g.CommenceDepreciationDate_DateTime = Acquired;
                g.DepreciationMethod = method;
                g.Rate = rate;
                g.DepreciationPool = pool;
            }
            // The optional single addition gets its Asset back-reference before it is attached. It
            // then joins the following year's base, for example 8504 + 2000 = 10504 at prime cost.
            if (addition != null)
            {
                addition.Asset = asset;
                asset.Additions = new List<Addition> { addition };
            }
            // Records are worked out in memory before EndEdit and Save, so they are stored
            // together with the asset.
            Recalculate(asset);
            asset.EndEdit();
            new AssetRepository().Save(asset);
            return asset;
        }

        // AssetsDetailViewModel.UpdateCalculations.
        static void Recalculate(Asset asset)
        {
            // The repository is built over a list holding only this asset. Accounting and taxation
            // are recalculated as separate calls, accounting first.
            var repo = new DepreciationGroupRepository(new List<Asset> { asset });
            repo.RecalculateDepreciationRecords(asset.Accounting);
            repo.RecalculateDepreciationRecords(asset.Taxation);
        }

        // EditAssetCommand reads the asset back as the screens show it.
        static IEnumerable<DepreciationRecord> Records(Asset asset, DepreciationType type)
        {
            // Reads the asset again by Id, so the records include changes made by later year
            // additions, year deletions and RecalculateEntity, not the copy the test holds.
            var saved = new AssetRepository().FindById(asset.Id);
            // Ordering by year makes index 0 the earliest year in every caller's list.
            return (type == DepreciationType.Taxation ? saved.Taxation : saved.Accounting).DepreciationRecords.OrderBy(r => r.Year.Year);
        }

        /// <summary>
        /// Single throws when the asset has no record for fy, or more than one, so every lookup
        /// also checks that the year exists exactly once.
        /// </summary>
        static DepreciationRecord Record(Asset asset, DepreciationType type, int fy) => Records(asset, type).Single(r => r.Year.Year == fy);

        /// <summary>
        /// Counts the rows of a whole table. After a delete, a zero shows that the dependent rows
        /// went with it.
        /// </summary>
        static int Count(string table) => Database.ExecuteScalar("SELECT COUNT(*) FROM " + table);

        [Fact]
        public void AssetGroupsAreAddedEditedReorderedAndDeletedWithTheirAssets()
        {
            // The zero counts at the end assume the desk is the only asset this ClientFile ever
            // holds.
            using (new ClientFile())
            {
                var entity = ClientDataTests.AddEntity("Assets Pty Ltd");
                AddYear(entity, 2022);
                var plant = AddGroup(entity, "Plant");
                var office = AddGroup(entity, "Office");
                // Only Office gets an asset and Plant stays empty. So the zero counts after Office
                // is deleted show that the desk's rows went with its group.
                AddAsset(office, "Desk", DepreciationMethod.PrimeCost, 0.1m);
                var repo = new AssetGroupRepository();
                // AssetsViewModel lists the selected group's assets.
                var listed = new AssetRepository().FindPOCO(new { AssetGroupId = office.Id }, false).AttachPOCO().Single();
                // The listed asset reaches its group's name and its taxation side, which is how
                // the asset list reads them.
                Assert.Equal(new[] { "Desk", "Office" }, new[] { listed.Name, listed.AssetGroup.Name });
                Assert.Equal(DepreciationMethod.PrimeCost, listed.Taxation.DepreciationMethod);
                // Groups and records are made in memory and saved with their asset, never created empty.
                Assert.Throws<NotImplementedException>(() => new DepreciationGroupRepository().Create());
                Assert.Throws<NotImplementedException>(() => new DepreciationRecordRepository().Create());

                // The rename goes through the same edit cycle as AddGroup, and Save must return
                // true.
                plant.BeginEdit();
                plant.Name = "Plant and Equipment";
                Assert.True(repo.Save(plant));
                plant.EndEdit();

                // Reorder is given an ObservableCollection of the entity's groups, the form a
                // drag-and-drop list holds.
                var groups = new System.Collections.ObjectModel.ObservableCollection<AssetGroup>(repo.Find(new { EntityId = entity.Id }));
                // Office is dropped on the centre of the renamed Plant group and takes the place
                // ahead of it, as the read-back order shows.
                repo.Reorder(groups.Where(g => g.Id == office.Id), groups.First(g => g.Id == plant.Id), GongSolutions.Wpf.DragDrop.RelativeInsertPosition.TargetItemCenter, groups);
                Assert.Equal(new[] { "Office", "Plant and Equipment" }, repo.Find(new { EntityId = entity.Id }).Select(g => g.Name));

                // Deleting Office renumbers the remaining group to SortOrder 1 and removes the
                // desk together with its depreciation groups and records.
                Assert.True(repo.Delete(repo.FindById(office.Id)));
                Assert.Equal(new[] { 1 }, repo.Find(new { EntityId = entity.Id }).Select(g => g.SortOrder));
                Assert.Equal(new[] { 0, 0, 0 }, new[] { Count("Assets"), Count("DepreciationGroups"), Count("DepreciationRecords") });
            }
        }

        /// <summary>
        /// Worked per row, for a cost of 10000 plus a 2000 addition in the 2023 year. Prime cost:
        /// 10000 x 20% x 273 / 365 = 1496, then (8504 + 2000) x 20% = 2101, leaving 8403.
        /// Diminishing value: 10000 x 40% x 273 / 365 = 2992, then (7008 + 2000) x 40% = 3603,
        /// leaving 5405. General pool: 10000 x 15% = 1500, then 8500 x 30% + 2000 x 15% = 2850,
        /// leaving 7650.
        /// </summary>
        [Theory]
        [InlineData(DepreciationMethod.PrimeCost, 0.2, DepreciationPool.None, 1496, 8504, 2101, 8403)]
        [InlineData(DepreciationMethod.DimishingValue, 0.4, DepreciationPool.None, 2992, 7008, 3603, 5405)]
        [InlineData(DepreciationMethod.Pool, 0, DepreciationPool.GeneralPool, 1500, 8500, 2850, 7650)]
        public void AssetWithAnAdditionIsDepreciatedByItsMethodAsYearsAreAddedAndDeleted(DepreciationMethod method, double rate, DepreciationPool pool,
            int depr2022, int closing2022, int depr2023, int closing2023)
        {
            using (new ClientFile())
            {
                var entity = ClientDataTests.AddEntity("Assets Pty Ltd");
                // Only 2022 exists when the asset is saved. The 2023 records therefore come from
                // AddYear's group recalculation.
                AddYear(entity, 2022);
                // InlineData passes the rate as a double, because attribute arguments can't be
                // decimal, so it is converted here.
                var asset = AddAsset(AddGroup(entity, "Plant"), "Lathe", method, (decimal)rate, pool,
                    addition: new Addition { Date_DateTime = new DateTime(2023, 1, 1), Cost = 2000 });
                var year2023 = AddYear(entity, 2023);

                foreach (var type in new[] { DepreciationType.Taxation, DepreciationType.Accounting })
                {
                    // Each record gives its depreciation, then its closing amount, in year order.
                    // Both sides must match because AddAsset gives them the same settings.
                    Assert.Equal(new[] { depr2022, closing2022, depr2023, closing2023 }, Records(asset, type)
                        .SelectMany(r => new[] { r.Depreciation, r.ClosingCarryingAmount }).Select(d => (int)d));
                }
                // The 2023 record carries the addition's full 2000 in Additions.
                Assert.Equal(2000, Record(asset, DepreciationType.Taxation, 2023).Additions);

                // Deleting a year removes the asset's record for that year, leaving only 2022.
                Assert.True(new DepreciationYearRepository().Delete(year2023));
                Assert.Equal(new[] { 2022 }, Records(asset, DepreciationType.Taxation).Select(r => r.Year.Year));

                // Deleting the asset removes its addition, both depreciation groups and every
                // record.
                Assert.True(new AssetRepository().Delete(asset));
                Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { Count("Assets"), Count("Additions"), Count("DepreciationGroups"), Count("DepreciationRecords") });
            }
        }

        [Fact]
        public void EditedAssetIsDepreciatedToItsDisposalDateAndTheRestBalanced()
        {
            using (new ClientFile())
            {
                var entity = ClientDataTests.AddEntity("Assets Pty Ltd");
                AddYear(entity, 2022);
                AddYear(entity, 2023);
                AddYear(entity, 2024);
                // Three years exist before the asset is added, yet once it is disposed of in 2023
                // only 2022 and 2023 keep records.
                var asset = AddAsset(AddGroup(entity, "Plant"), "Lathe", DepreciationMethod.PrimeCost, 0.2m);

                // The edit is made on a copy read back by Id. It is recalculated before EndEdit
                // and saved, the same order AddAsset follows.
                var edited = new AssetRepository().FindById(asset.Id);
                edited.BeginEdit();
                foreach (var g in new[] { edited.Taxation, edited.Accounting })
                {
                    // 31 December 2022 falls in the 2023 year, 184 days after its 1 July start
                    // when both days are counted.
                    g.DisposalDate_DateTime = new DateTime(2022, 12, 31);
                    g.DisposalValue = 5000;
                }
                Recalculate(edited);
                edited.EndEdit();
                new AssetRepository().Save(edited);

                // 184 of 365 days: 10000 x 20% x 184 / 365 = 1008; 5000 received for the 8504 - 1008 left: 2496 deductible.
                var records = Records(asset, DepreciationType.Taxation).ToList();
                Assert.Equal(new[] { 2022, 2023 }, records.Select(r => r.Year.Year));
                // records[1] is the 2023 record. BalancingAdjustment is the proceeds less the
                // amount left, 5000 - 7496 = -2496, and the closing amount drops to zero.
                Assert.Equal(new decimal[] { 1008, 5000, -2496, 0 }, new[] { records[1].Depreciation, records[1].DisposalValue, records[1].BalancingAdjustment, records[1].ClosingCarryingAmount });
            }
        }

        [Fact]
        public void RecalculatingAnEntityRewritesOnlyItsOwnAssets()
        {
            using (new ClientFile())
            {
                // Two entities, each with one 1000 lathe at 20% prime cost in 2022. Before the
                // rate change, both 2022 records hold 150.
                var assets = new[] { "First Pty Ltd", "Second Pty Ltd" }.Select(name =>
                {
                    var entity = ClientDataTests.AddEntity(name);
                    AddYear(entity, 2022);
                    return AddAsset(AddGroup(entity, "Plant"), "Lathe", DepreciationMethod.PrimeCost, 0.2m, cost: 1000);
                }).ToList();
                // Raises the stored rate of every depreciation group of both entities directly in
                // the database, without touching any record. Only a recalculation can change the
                // figures after this.
                Database.ExecuteQuery("UPDATE DepreciationGroups SET Rate = 0.5");

                var progress = new Reports();
                // Only the first entity is recalculated, with its progress sent to the collector.
                new AssetGroupRepository().RecalculateEntity(assets[0].AssetGroup.EntityId, progress);

                // 1000 x 50% x 273 / 365 = 374 for the entity recalculated; the other keeps 1000 x 20% x 273 / 365 = 150.
                Assert.Equal(new decimal[] { 374, 150 }, assets.Select(a => Record(a, DepreciationType.Taxation, 2022).Depreciation));
                // A finished RecalculateEntity reports 1 as its last progress value.
                Assert.Equal(1, progress.Values.Last());
            }
        }

        [Fact]
        public void PoolIsWrittenOffAndReset()
        {
            using (new ClientFile())
            {
                var entity = ClientDataTests.AddEntity("Assets Pty Ltd");
                var year2022 = AddYear(entity, 2022);
                AddYear(entity, 2023);
                // The pooled asset closes 2022 at 10000 - 1500 = 8500. That is the general pool
                // balance the first Change expects to see before its write-off.
                var asset = AddAsset(AddGroup(entity, "Plant"), "Lathe", DepreciationMethod.Pool, 0, DepreciationPool.GeneralPool,
                    addition: new Addition { Date_DateTime = new DateTime(2023, 1, 1), Cost = 2000 });
                var groups = new AssetGroupRepository();

                // ManagePoolBalancesCommand -> PoolDetailViewModel -> Write Off / Reset (taxation, accounting following) -> OK -> RecalculateEntity.
                void Change(Func<PoolDetailViewModel, ICommand> command, decimal generalPoolBalance)
                {
                    // A new view model for 2022 on each call, so GPTaxBal reflects what the
                    // previous change stored.
                    var viewModel = new PoolDetailViewModel(null, year2022);
                    Assert.Equal(generalPoolBalance, viewModel.GPTaxBal);
                    // The command parameter names the pool to act on.
                    command(viewModel).Execute("GeneralPool");
                    // Both record sets are written back, and RecalculateEntity then carries the
                    // change into the later year.
                    new DepreciationRecordRepository().BulkUpdate(viewModel.TaxationRecords, false);
                    new DepreciationRecordRepository().BulkUpdate(viewModel.AccountingRecords, false);
                    groups.RecalculateEntity(entity.Id, null);
                }

                Change(vm => vm.WriteOffTaxationCommand, 8500);
                // The write-off is done on the taxation side but checked on accounting records.
                // Accounting follows taxation while GeneralPoolDiffers is clear.
                var records = Records(asset, DepreciationType.Accounting).ToList();
                Assert.Equal(new decimal[] { -8500, -8500, 0 }, new[] { records[0].BalancingAdjustment, records[0].PoolWriteOffs, records[0].ClosingCarryingAmount });
                // Only the year's addition is left to depreciate: 2000 x 15% = 300.
                Assert.Equal(new decimal[] { 0, 300, 1700 }, new[] { records[1].OpeningCarryingAmount, records[1].Depreciation, records[1].ClosingCarryingAmount });

                // The write-off emptied the pool, so GPTaxBal reads 0. The reset undoes it, and
                // 2023 again opens at 8500: 8500 x 30% + 2000 x 15% = 2850, leaving 7650.
                Change(vm => vm.ResetTaxationCommand, 0);
                records = Records(asset, DepreciationType.Taxation).ToList();
                Assert.Equal(new decimal[] { 0, 8500, 2850, 7650 }, new[] { records[0].BalancingAdjustment, records[1].OpeningCarryingAmount, records[1].Depreciation, records[1].ClosingCarryingAmount });

                // The low-value pool's accounting side follows only while its own Differs flag is clear.
                var drill = AddAsset(AddGroup(entity, "Tools"), "Drill", DepreciationMethod.Pool, 0, DepreciationPool.LowValuePool, cost: 800);
                // LowValuePoolDiffers is set by hand on a new view model, while GeneralPoolDiffers
                // still reads false.
                var pools = new PoolDetailViewModel(null, year2022) { LowValuePoolDiffers = true };
                Assert.False(pools.GeneralPoolDiffers);
                // The low-value accounting balance must be non-zero, so that whether it stays or
                // goes can be seen.
                var balance = pools.LVPAccBal;
                Assert.NotEqual(0, balance);
                // With Differs set, a taxation write-off empties only the taxation balance.
                pools.WriteOffTaxationCommand.Execute("LowValuePool");
                Assert.Equal(new[] { 0, balance }, new[] { pools.LVPTaxBal, pools.LVPAccBal });
                // Writing off accounting and then resetting taxation swaps the pair: taxation
                // returns to the balance and accounting reads zero.
                pools.WriteOffAccountingCommand.Execute("LowValuePool");
                pools.ResetTaxationCommand.Execute("LowValuePool");
                Assert.Equal(new[] { balance, 0 }, new[] { pools.LVPTaxBal, pools.LVPAccBal });

                // Balances that differ keep the sides apart before either has a write-off.
                drill.Accounting.Cost = 600;
                // Only the accounting cost changed, 600 against taxation's 800. Once recalculated
                // and saved, a new view model reports LowValuePoolDiffers with no flag set by
                // hand.
                Recalculate(drill);
                new AssetRepository().Save(drill);
                Assert.True(new PoolDetailViewModel(null, year2022).LowValuePoolDiffers);
            }
        }

        [Theory]
        [InlineData(2022, DepreciationMethod.Pool, 1500, 2550)] // pooled from the start: 15% then 8500 x 30%
        [InlineData(2023, DepreciationMethod.PrimeCost, 1496, 2551)] // prime cost, then the pool's 30% on 8504
        public void AssetsAreAllocatedToAPoolFromTheYearChosen(int allocatedIn, DepreciationMethod method2022, int depr2022, int depr2023)
        {
            using (new ClientFile())
            {
                var entity = ClientDataTests.AddEntity("Assets Pty Ltd");
                // Both years exist before the asset is added, so either one can be the allocation
                // year.
                var years = new[] { AddYear(entity, 2022), AddYear(entity, 2023) };
                var year = years.Single(y => y.Year == allocatedIn);
                var asset = AddAsset(AddGroup(entity, "Plant"), "Lathe", DepreciationMethod.PrimeCost, 0.2m);

                // PoolAllocationViewModel.RefreshAssets lists the unpooled asset, then AllocateCommand's AssignPool for each side and BulkUpdate.
                var assets = new PoolAllocationViewModel(null, year).Assets.ToList();
                Assert.Equal("Lathe", assets.Single().Name);
                // Taxation and accounting are allocated alike.
                foreach (var group in assets.SelectMany(a => new[] { a.Taxation, a.Accounting }))
                {
                    group.DepreciationPool = DepreciationPool.GeneralPool;
                    // If the allocation year is the side's first year, the method becomes
                    // WrittenOffImmediately. Otherwise YearEnteredPool records the later year, and
                    // earlier years keep prime cost.
                    if (group.FirstYear.Id == year.Id)
                        group.DepreciationMethod = DepreciationMethod.WrittenOffImmediately;
                    else
                        group.YearEnteredPool = year.NullableId;
                    // Each side's records are recalculated before all the assets are saved in one
                    // BulkUpdate.
                    new DepreciationGroupRepository().RecalculateDepreciationRecords(group);
                }
                new AssetRepository().BulkUpdate(assets);

                var records = Records(asset, DepreciationType.Taxation).ToList();
                // The 2023 record is pooled in both cases. The 2022 record reads Pool only when
                // allocation began in 2022, although that side was set to WrittenOffImmediately.
                Assert.Equal(new[] { method2022, DepreciationMethod.Pool }, records.Select(r => r.DepreciationMethod).ToArray());
                Assert.Equal(DepreciationPool.GeneralPool, records[1].DepreciationPool);
                Assert.Equal(new decimal[] { depr2022, depr2023 }, records.Select(r => r.Depreciation));
            }
        }

        /// <summary>
        /// Lathe's 1496 plus the desk's 4000 x 15% = 600 gives the 2096 grand total of the three
        /// depreciation reports. The pooling reports hold only the desk's 600.
        /// </summary>
        [Theory]
        [InlineData(DepreciationReportType.FullSummary, "Depreciation Report - Full Summary", 17, 14, 2096, "Plant|Lathe|Total Plant||Office|Desk|Total Office||Grand Total")]
        [InlineData(DepreciationReportType.Taxation, "Depreciation Report - Taxation", 14, 10, 2096, "Plant|Lathe|Total Plant||Office|Desk|Total Office||Grand Total")]
        [InlineData(DepreciationReportType.Accounting, "Depreciation Report - Accounting", 14, 10, 2096, "Plant|Lathe|Total Plant||Office|Desk|Total Office||Grand Total")]
        [InlineData(DepreciationReportType.PoolingTaxation, "Pooling Report - Taxation", 8, 5, 600, "General Pool|Desk|Total General Pool||Grand Total")]
        [InlineData(DepreciationReportType.PoolingAccounting, "Pooling Report - Accounting", 8, 5, 600, "General Pool|Desk|Total General Pool||Grand Total")]
        public void DepreciationReportIsExportedWithItsRows(DepreciationReportType type, string title, int columns, int deprColumn, int totalDepr, string names)
        {
            using (new ClientFile())
            {
                var entity = ClientDataTests.AddEntity("Assets Pty Ltd");
                var year = AddYear(entity, 2022);
                var plant = AddGroup(entity, "Plant");
                AddAsset(plant, "Lathe", DepreciationMethod.PrimeCost, 0.2m);
                AddAsset(AddGroup(entity, "Office"), "Desk", DepreciationMethod.Pool, 0, DepreciationPool.GeneralPool, cost: 4000);

                // AssetsViewModel -> Wrapper(new DepreciationReport(entity, year)) -> report type chosen -> ExportExcelCommand.
                var report = new DepreciationReport(entity.Id, year) { ReportType = type };
                // With a report type chosen, CanExport must be true.
                Assert.True(report.CanExport);
                var info = new DepreciationReportRepository().GetExportInfo(report);

                // Column 1 carries text: the entity name in the first header row, the title in the
                // second, and the row names in the content.
                Assert.Equal(new[] { "Assets Pty Ltd", title }, new[] { info.Headers[0, 1], info.Headers[1, 1] });
                // Header and content grids must be equally wide for each report type.
                Assert.Equal(new[] { columns, columns }, new[] { info.Headers.GetLength(1), info.Content.GetLength(1) });
                var rows = Enumerable.Range(0, info.Content.GetLength(0)).ToList();
                // Group blocks are separated by a row with an empty name cell, which gives the
                // empty entries between a group's total and the next group.
                Assert.Equal(names, string.Join("|", rows.Select(r => info.Content[r, 1])));
                // The last row is the grand total, and deprColumn is where that report type keeps
                // depreciation.
                Assert.Equal((decimal)totalDepr, info.Content[rows.Last(), deprColumn]);

                // Plant, holding only the prime-cost Lathe, picked as the asset group: a pooling report still lists only pooled assets.
                report.AssetGroupFilter = plant;
                // With the filter applied, the depreciation reports keep only Plant's block. A
                // pooling report, with no pooled asset in Plant, keeps only the grand total row.
                info = new DepreciationReportRepository().GetExportInfo(report);
                rows = Enumerable.Range(0, info.Content.GetLength(0)).ToList();
                Assert.Equal(names.StartsWith("General Pool") ? "Grand Total" : "Plant|Lathe|Total Plant||Grand Total", string.Join("|", rows.Select(r => info.Content[r, 1])));
            }
        }

        [Fact]
        public void AssetsAreImportedFromTheTemplateRows()
        {
            using (new ClientFile())
            {
                var entity = ClientDataTests.AddEntity("Assets Pty Ltd");
                AddYear(entity, 2022);
                AddYear(entity, 2023);
                // Furniture exists before the import and Vehicles does not, so the import must
                // both reuse and create groups.
                AddGroup(entity, "Furniture");
                // Van is acquired at the start of the 2023 year and goes in at cost. Desk was
                // acquired years earlier and brings TaxOWDV 3000. Chair has neither an acquisition
                // date nor a rate.
                var records = new[]
                {
                    new AssetImportRecord { AssetGroup = "Vehicles", AssetName = "Van", AcquisitionDate = new DateTime(2022, 7, 1), TaxCost = 30000, TaxRate = 0.25m, TaxMethod = "PC" },
                    new AssetImportRecord { AssetGroup = "Furniture", AssetName = "Desk", AcquisitionDate = new DateTime(2019, 1, 1), TaxCost = 5000, TaxOWDV = 3000, TaxRate = 0.5m, TaxMethod = "DV" },
                    new AssetImportRecord { AssetGroup = "Furniture", AssetName = "Chair", TaxCost = 100, TaxMethod = "PC" },
                };

                // AssetImportViewModel: the rows, then the entity and year picked -> ImportCommand.
                var import = new AssetImport { AssetImportRecords = records, IdenticalTaxAndAccounting = true };
                // Each row points back to its import before ImportAssets runs. The import goes
                // into 2023 even though 2022 also exists.
                foreach (var record in records)
                    record.Import = import;
                import.Entity = entity;
                import.Year = new DepreciationYearRepository().ReadAll(entity.Id).Single(y => y.Year == 2023);
                var progress = new Reports();
                // ImportAssets returns a text log and reports progress, ending at 1.
                var log = new AssetImportRepository().ImportAssets(import, progress);

                // Two rows succeed and Chair is the only failure. The log wording is matched
                // exactly as produced.
                Assert.StartsWith("Successfully imported 2 asset/s", log);
                Assert.Contains("Failed to imported 1 asset/s" + Environment.NewLine + "Failed to import Chair", log);
                Assert.Equal(1, progress.Values.Last());
                // The import created Vehicles alongside the existing Furniture group.
                Assert.Equal(new[] { "Furniture", "Vehicles" }, new AssetGroupRepository().Find(new { EntityId = entity.Id }).Select(g => g.Name));
                // The van from cost: 30000 x 25% for the full year; the desk from its opening value: 3000 x 50%.
                var assets = new AssetRepository().Find(new { AssetGroupId = new AssetGroupRepository().Find(new { EntityId = entity.Id }).Select(g => g.Id).ToArray() }).ToList();
                // The rows give only tax figures, so the accounting records match them only
                // through IdenticalTaxAndAccounting. Each asset holds a single 2023 record: 30000
                // - 7500 = 22500 and 3000 - 1500 = 1500.
                Assert.Equal(new[] { "Van 2023 7500 22500", "Desk 2023 1500 1500" }, new[] { "Van", "Desk" }.Select(name => assets.Single(a => a.Name == name))
                    .Select(a => a.Accounting.DepreciationRecords.Single()).Select(r => $"{r.DepreciationGroup.Asset.Name} {r.Year.Year} {r.Depreciation} {r.ClosingCarryingAmount}"));
            }
        }
    }
}
