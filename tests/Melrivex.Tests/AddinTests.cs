/*
 * Runs add-in code paths against the in-memory Excel workbook and checks the cells, ledgers and
 * classifications they produce. Sheet builds a fresh workbook, writes a test array from A1 and can
 * tag the workbook with custom properties set to true. ReadRow reaches Import's private static
 * ProcessRow by reflection, so one row is read without going through ProcessRange. The APS test
 * passes ProcessRow results through ImportExcel into the repositories inside a ClientFile scope.
 * The export test runs PasteExportInfo until it throws and then inspects what was already written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ExcelAddin.Common;
using Melrivex.Common;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using Xunit;
using DataSet = Melrivex.Common.DataSet;

namespace Melrivex.Tests
{
    /// <summary>
    /// The add-in's jobs on the in-memory Excel stand-in. Marshal.ReleaseComObject throws on its
    /// objects (they are not COM objects), so each job is followed to the last piece that runs
    /// before a release of a live object.
    /// </summary>
    public class AddinTests
    {
        /// <summary>
        /// Each call makes a new workbook, so tests share no cells; the array's bounds size the
        /// target block, so cells[i, j] lands at row i + 1, column j + 1.
        /// </summary>
        static Worksheet Sheet(object[,] cells, params string[] properties)
        {
            var workbook = new ApplicationClass().Workbooks.Add();
            foreach (var property in properties)
                ((DocumentProperties)(object)workbook.CustomDocumentProperties).Add(property, false, null, true);
            var sheet = workbook.ActiveSheet;
            sheet.Range["A1"].Resize[cells.GetLength(0), cells.GetLength(1)].Value2 = cells;
            return sheet;
        }

        // ProcessRange reads each row of the selection with ProcessRow; ProcessRange itself ends by
        // releasing the sheet.
        static EditableLedger ReadRow(ImportType type, Worksheet sheet, int row, int startColumn) =>
            (EditableLedger)typeof(ExcelAddin.Common.Import).GetMethod("ProcessRow", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { type, sheet, row, startColumn });

        [Theory]
        [InlineData(ImportType.NameOnly, 2, 2, null, "Bank", null, -250)]
        [InlineData(ImportType.NoAndName, 3, 1, "2-1000", "Creditors", null, -1200.5)]
        [InlineData(ImportType.ClassNoAndName, 4, 1, "4-1000", "Sales", "R", -900)]
        [InlineData(ImportType.MAS, 5, 1, "1000", "Sales", null, -300)]
        [InlineData(ImportType.APS, 6, 1, "6-1000", "Cash at bank", null, -75.5)]
        public void TrialBalanceRowIsReadFromTheColumnsOfItsLayout(ImportType type, int row, int startColumn, string no, string name, string classification, double balance)
        {
            // Rows 2 to 6 each hold one layout, and each InlineData reads its own row from its own
            // start column; the expected balances fit the left amount less the right, e.g. row 3
            // gives 10 − 1210.5 = −1200.5 and row 5 gives 0 − 300 = −300, while row 6 keeps P6's
            // −75.5 as it is.
            var cells = new object[6, 16];
            cells[1, 1] = "Bank"; cells[1, 3] = 250;
            cells[2, 0] = "2-1000"; cells[2, 1] = "Creditors"; cells[2, 2] = 10; cells[2, 3] = 1210.5;
            // A4 holds the text Revenue, which the ClassNoAndName case expects back as
            // classification R.
            cells[3, 0] = "Revenue"; cells[3, 1] = "4-1000"; cells[3, 2] = "Sales"; cells[3, 4] = 900;
            cells[4, 3] = "1000"; cells[4, 4] = "Sales"; cells[4, 11] = 0; cells[4, 14] = 300;
            cells[5, 3] = "6-1000"; cells[5, 6] = "Cash at bank"; cells[5, 15] = -75.5;

            var ledger = ReadRow(type, Sheet(cells), row, startColumn);

            // Balance is cast to decimal because a boxed double never equals a boxed decimal; the
            // object array keeps all four checks in one assertion.
            Assert.Equal(new object[] { no, name, classification, (decimal)balance }, new object[] { ledger.DisplayAccountNo, ledger.AccountName, ledger.ClassificationId, ledger.Balance });
        }

        [Fact]
        public async Task ApsTrialBalanceIsClassifiedByItsAccountNumbersAndImportedIntoTheDataSet()
        {
            using (new ClientFile())
            {
                var dataset = JournalTests.NewDataSet();

                var cells = new object[4, 16];
                cells[0, 3] = "Account"; cells[0, 6] = "Name"; cells[0, 15] = "Balance";
                cells[1, 3] = "6-1000"; cells[1, 6] = "Cash at bank"; cells[1, 15] = 500;
                cells[2, 3] = "8-1000"; cells[2, 6] = "Bank loan"; cells[2, 15] = -500;
                // The 1-1000 row has a zero balance, so the filter below drops it and neither the
                // ledger nor the accounts may contain it.
                cells[3, 3] = "1-1000"; cells[3, 6] = "Sales"; cells[3, 15] = 0;
                var sheet = Sheet(cells);

                // ImportAPSTrialBalance: rows with a number, classified by it, zero balances dropped;
                // then the review window's OK command.
                var converter = ImportUtils.GetAccountConverter(AccountSystem.APS);
                // Rows 1 to 4 are read from column 1, and any row that gives no ledger or no
                // account number is dropped.
                var rows = Enumerable.Range(1, 4).Select(r => ReadRow(ImportType.APS, sheet, r, 1)).Where(l => l != null && !string.IsNullOrWhiteSpace(l.DisplayAccountNo)).ToList();
                rows.ForEach(l => l.ClassificationId = converter(l.DisplayAccountNo).classification);
                rows = rows.Where(l => l.Balance != 0).ToList();
                Assert.True(await Melrivex.Common.Import.ImportExcel(new DataSetsRepository().FindById(dataset.Id), rows));

                var ledger = new LedgerRepository().Find(new { DataSetsId = dataset.Id }).OrderBy(l => l.AccountNo).Select(l => (l.AccountNo, l.ClassificationId, l.Balance));
                Assert.Equal(new[] { ("6-1000", "A", 500m), ("8-1000", "L", -500m) }, ledger);
                Assert.Equal(new[] { "6-1000", "8-1000" }, new AccountsRepository().Find(new { SourceId = dataset.SourceId }).Select(a => a.AccountNo).OrderBy(n => n));

                // ClassifyCommand on a Xero trial balance: a one-character number takes its digit's class and the rows after it are classified too.
                var import = (ExcelAddin.Views.ExcelImportViewModel)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(ExcelAddin.Views.ExcelImportViewModel));
                import.ledgers = new System.Collections.ObjectModel.ObservableCollection<EditableLedger>(new[] { "5", "960" }.Select(n => new EditableLedger { DisplayAccountNo = n }));
                import.accountSystem = AccountSystem.Xero;
                ((System.Windows.Input.ICommand)Activator.CreateInstance(typeof(ExcelAddin.Views.ExcelImportViewModel).Assembly.GetType("ExcelAddin.Views.ExcelImportCommands.ClassifyCommand"), import)).Execute(null);
                // Expected: 5 gives O and 960 gives E; GetUninitializedObject ran no constructor,
                // so only ledgers and accountSystem were set before Execute.
                Assert.Equal(new[] { "O", "E" }, import.ledgers.Select(l => l.ClassificationId));
            }
        }

        [Fact]
        public void ExportSentAsJsonIsPastedIntoTheExportSheetUntilTheFirstRelease()
        {
            using (var file = new ClientFile())
            {
                var sheet = Sheet(new object[,] { { null } }, "Rep_Export");
                var workbook = (Workbook)(object)sheet.Parent;
                // A second sheet holds the file path in A1, reached through the workbook-level
                // name Setting_FileConnectionString.
                var settings = (Worksheet)(object)workbook.Worksheets.Add();
                settings.Range["A1"].Value2 = file.Path;
                workbook.Names.Add("Setting_FileConnectionString", settings.Range["A1"]);
                var info = new ExportInfo
                {
                    Headers = new[,] { { "Header", "Account", "Balance" } },
                    Content = new object[,] { { "Content", "Cash", 100.5 }, { "GrandTotal", "Total", 100.5 } },
                    ColumnNumberFormats = new List<string> { ExportConstants.String, ExportConstants.String, ExportConstants.NumberFormat2 },
                    FirstColumnContainsRowFormatting = true
                };

                // AddinModule.CreateExport: the desktop program's JSON, pasted from row 1.
                var sent = JsonConvert.DeserializeObject<ExportInfo>(JsonConvert.SerializeObject(info));
                // Marshal.ReleaseComObject throws ArgumentException for an object that is not a
                // COM object, so this marks where the paste stopped.
                Assert.Throws<ArgumentException>(() => Export.PasteExportInfo(sent, sheet, 1));

                // Cast<object> reads the 2-by-3 block row by row: row 1 holds the headers and row
                // 2 is still empty, so the headers are written before the first release and the
                // content rows after it.
                Assert.Equal(new object[] { "Header", "Account", "Balance", null, null, null }, ((object[,])(object)sheet.Range["A1:C2"].Value2).Cast<object>());
            }
        }
    }
}
