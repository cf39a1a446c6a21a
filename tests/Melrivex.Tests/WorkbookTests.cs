using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ExcelAddin.Common;
using ExcelAddin.Views;
using Melrivex.Common;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using Import = Melrivex.Common.Import;
using Reports = ExcelAddin.Common.Reports;

namespace Melrivex.Tests
{
    /// <summary>
    /// The add-in's refresh, settings, ledger, journal and asset import jobs against workbooks of the Excel stand-in.
    /// Every step that reads a sheet's header row (Utils.GetColumnInfo) or writes a named cell (Utils.UpdateRange)
    /// ends in Marshal.ReleaseComObject, which Mono refuses for objects that are not COM objects; the tests stop
    /// before those steps and go on through the view models the add-in opens next, with no window.
    /// </summary>
    public class WorkbookTests
    {
        // A workbook marked by the template's document property, each name on a cell of its first sheet holding the value.
        static Excel.Workbook Workbook(string type, params (string name, object value)[] names)
        {
            var workbook = new Excel.ApplicationClass().Workbooks.Add();
            object properties = workbook.CustomDocumentProperties;
            ((Microsoft.Office.Core.DocumentProperties)properties).Add(type, false, null, true);
            for (var i = 0; i < names.Length; i++)
            {
                var cell = workbook.ActiveSheet.Range["B" + (i + 1)];
                workbook.Names.Add(names[i].name, cell);
                cell.Value2 = names[i].value;
            }
            return workbook;
        }

        // An entity's dataset with an Excel source and a trial balance matched to the chart, as the import and Accounts tab leave it.
        static DataSet TrialBalance(Entity entity, string end, decimal wages)
        {
            if (entity.Id == 0) new EntityRepository().Save(entity);
            var source = new Source { Name = "TB " + end, TypeId = 1 };
            new SourceRepository().Save(source);
            var dataset = new DataSet(entity) { Name = "FY" + end.Substring(0, 4), PeriodStartDate = (int.Parse(end.Substring(0, 4)) - 1) + "-07-01", PeriodEndDate = end, Source = source };
            new DataSetsRepository().Save(dataset);
            Import.ImportLedgerIntoDatabase(new List<Ledger>
            {
                new Ledger { DataSetsId = dataset.Id, ClassificationId = "X", AccountName = "Wages", Balance = wages },
                new Ledger { DataSetsId = dataset.Id, ClassificationId = "A", AccountName = "Cash at Bank", Balance = -wages },
            });
            new MatchingRuleRepository().ApplyMatching();
            return new DataSetsRepository().FindById(dataset.Id);
        }

        // Workpapers.LoadDataBase: the settings, the entity type, then the workpaper lines of the data column.
        static ReportLine WagesLine(Excel.Workbook workbook)
        {
            var settings = new WorkpaperSettingsRepository(workbook).Read();
            var columns = new List<ReportColumn> { new ReportColumn { DataSetId = settings.DataSetId, Type = "Data", SortOrder = 1 } };
            return new WorkpaperData(columns, Workpapers.GetEntityType(workbook), true).ReportLines.Single(l => l.Type == LineType.Line && l.AccountName == "Wages");
        }

        [Theory]
        [InlineData(true, 6)]
        [InlineData(true, 1)]
        [InlineData(false, 6)]
        public void EntityTypeIsFoundByTheNameTheWorkbookHolds(bool workpaper, int entityTypeId)
        {
            using (new ClientFile())
            {
                // Workpapers.UpdateEntity writes the type's WorkpaperName into Cl_EntityType; a report holds its Name.
                var type = new EntityTypeRepository().FindById(entityTypeId);
                var found = workpaper
                    ? Workpapers.GetEntityType(Workbook("Rep_Workpaper", ("Cl_EntityType", type.WorkpaperName)))
                    : Reports.GetEntityType(Workbook("Rep_Report", ("EntityType", type.Name)));
                Assert.Equal(entityTypeId, found.Id);
            }
        }

        [Fact]
        public void WorkpaperRefreshBuildsTheTrialBalanceOfTheDatasetItsSettingsName()
        {
            using (var file = new ClientFile())
            {
                var dataset = TrialBalance(new Entity(true) { Name = "Acme Super Fund", EntityTypeId = 6 }, "2024-06-30", 600m);
                var workbook = Workbook("Rep_Workpaper", ("Setting_FileConnectionString", file.Path), ("Setting_DataSetId", dataset.Id), ("Cl_EntityType", "SMSF"));
                var index = workbook.Worksheets.Add();
                index.Name = "Index";
                workbook.Names.Add("TrialBalance", "=Index!$A$5:$L$10");

                // The block goes one row below the area's header, two rows shorter than the named range.
                Assert.Equal("$A$6:$L$9", Workpapers.GetTrialBalance(workbook).get_Address());
                Assert.Equal(600m, WagesLine(workbook).Balances[0]);
            }
        }

        [Fact]
        public void ConnectionSettingsAreReadFromTheWorkbooksNamesForItsOwnType()
        {
            var workpaper = Workbook("Rep_Workpaper", ("Setting_FileConnectionString", "C:\\Clients\\Acme.rep"), ("Setting_EntityId", 3),
                ("Setting_DataSetId", 7), ("Setting_CompareDataSetId", 5), ("Setting_ShowVariance", true));
            var settings = new WorkpaperSettingsRepository(workpaper).Read();
            Assert.Equal(("C:\\Clients\\Acme.rep", 3, 7, 5, true), (settings.FileConnectionString, settings.EntityId, settings.DataSetId, settings.CompareDataSetId, settings.ShowVariance));

            var report = new ReportSettingsRepository(Workbook("Rep_Report", ("Setting_UseTradingAccounts", true), ("Setting_Version", "1.2"))).Read();
            Assert.Equal((true, new Version(1, 2)), (report.UseTradingAccounts, report.Version));

            // EditExcelSettings opens the settings window of the workbook's own type only.
            Assert.Throws<Exception>(() => new ReportSettingsRepository(workpaper).Read());
        }

        [Theory]
        [InlineData(false, 600)]
        [InlineData(true, 450)]
        public async Task LedgerIsShownForABalanceOrComparativeCell(bool comparative, int balance)
        {
            using (var file = new ClientFile())
            {
                var entity = new Entity(true) { Name = "Acme Pty Ltd", EntityTypeId = 1 };
                var prior = TrialBalance(entity, "2023-06-30", 450m);
                var current = TrialBalance(entity, "2024-06-30", 600m);
                var workbook = Workbook("Rep_Workpaper", ("Setting_FileConnectionString", file.Path), ("Setting_DataSetId", current.Id),
                    ("Setting_CompareDataSetId", prior.Id), ("Cl_EntityType", "Company"));
                // ShowLedger reads the SortId of the cell's row, which the refresh wrote as the line's reference.
                var ledger = new LedgerViewModel(workbook, int.Parse(WagesLine(workbook).ExcelReference), comparative);
                await ledger.Load();

                Assert.True(ledger.IsConnected);
                var shown = ledger.Ledgers.Single();
                Assert.Equal(("Wages", (decimal)balance), (shown.AccountName, shown.Debit));
            }
        }

        [Fact]
        public async Task AssetRowsAreImportedIntoTheEntityAndYearPickedInTheImportWindow()
        {
            using (new ClientFile())
            {
                var entity = new Entity(true) { Name = "Acme Pty Ltd" };
                new EntityRepository().Save(entity);
                var dates = new FYDates(new DateTime(2024, 1, 1));
                Assert.True(new DepreciationYearRepository().Save(new DepreciationYear(entity) { Year = 2024, TaxYear = 2024, StartDate_DateTime = dates.currentFYStart, EndDate_DateTime = dates.currentFYEnd }));
                var records = new List<AssetImportRecord>
                {
                    new AssetImportRecord { AssetGroup = "Plant", AssetName = "Forklift", AcquisitionDate = new DateTime(2023, 7, 1), TaxCost = 20000m, TaxRate = 0.2m, TaxMethod = "PC" },
                    new AssetImportRecord { AssetGroup = "Plant", AssetName = "Compressor", AcquisitionDate = new DateTime(2020, 7, 1), TaxCost = 5000m, TaxOWDV = 2000m, TaxRate = 0.25m, TaxMethod = "DV" },
                    new AssetImportRecord { AssetGroup = "Plant", AssetName = "Ladder", TaxCost = 100m, TaxMethod = "PC" },
                };

                // AssetImport.AssetImportRun opens the window on the rows; it connects to the file last opened.
                var view = new AssetImportViewModel(records, null);
                Assert.True(SpinWait.SpinUntil(() => view.IsConnected, 10000));
                view.AssetImport.Entity = view.Entities.Single();
                view.AssetImport.Year = view.Years.Single();
                view.AssetImport.IdenticalTaxAndAccounting = true;
                var logged = new TaskCompletionSource<bool>();
                view.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(view.Log)) logged.TrySetResult(true); };
                Assert.True(view.ImportCommand.CanExecute(null));
                view.ImportCommand.Execute(null);
                await Task.WhenAny(logged.Task, Task.Delay(10000));

                Assert.StartsWith("Successfully imported 2 asset/s", view.Log);
                Assert.Contains("Failed to import Ladder", view.Log);
                // The forklift from cost: 20000 x 20% for the full year; the compressor from its opening value: 2000 x 25%.
                var group = new AssetGroupRepository().Find(new { EntityId = entity.Id }).Single();
                Assert.Equal("Plant", group.Name);
                Assert.Equal(new[] { "Compressor 500 1500", "Forklift 4000 16000" }, new AssetRepository().Find(new { AssetGroupId = group.Id }).OrderBy(a => a.Name)
                    .Select(a => a.Accounting.DepreciationRecords.Single()).Select(r => $"{r.DepreciationGroup.Asset.Name} {r.Depreciation} {r.ClosingCarryingAmount}"));
            }
        }

        [Fact]
        public void JournalFromAnImportIsNumberedNextAndSavedWithoutItsEmptyLines()
        {
            using (new ClientFile())
            {
                var dataset = TrialBalance(new Entity(true) { Name = "Acme Pty Ltd" }, "2024-06-30", 600m);
                new JournalRepository().Save(new Journal(dataset) { JournalNo = "JN2", Memo = "Earlier", OwnedLedgers = new ObservableCollection<EditableLedger>() });

                // ConvertToJournalCommand: the import's ledgers on the selected dataset, opened in the journal screen.
                var lines = new ObservableCollection<EditableLedger>
                {
                    new EditableLedger { AccountName = "Wages", DisplayAccountNo = "6-1000", ClassificationId = "X", Balance = 200m },
                    new EditableLedger { AccountName = "Super", DisplayAccountNo = "6-1100", ClassificationId = "X", Balance = 0m },
                    new EditableLedger { AccountName = "Accrued wages", DisplayAccountNo = "2-1000", ClassificationId = "L", Balance = -200m },
                };
                var journal = new Journal(dataset, true) { OwnedLedgers = lines };
                journal.OwnedLedgers.ForEach(l => l.DataSetsId = dataset.Id);
                var screen = new JournalViewModel(journal, null);
                journal.Memo = "Imported adjustments";
                // Save, EndEdit, then Close of the window: with none here that last step fails and is only reported.
                Assert.True(screen.SaveJournalCommand.CanExecute(null));
                screen.SaveJournalCommand.Execute(null);

                var saved = new JournalRepository().Find(new { DataSetsId = dataset.Id }).Single(j => j.Id == journal.Id);
                Assert.Equal(("JN3", "Imported adjustments"), (saved.JournalNo, saved.Memo));
                Assert.Equal(new[] { "6-1000", "2-1000" }, new EditableLedgerRepository().Find(new { JournalId = journal.Id }).Select(l => l.DisplayAccountNo));
            }
        }
    }
}
