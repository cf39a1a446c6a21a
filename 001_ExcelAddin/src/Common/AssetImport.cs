/*
 * Reads asset rows from the first worksheet of an asset-import workbook into AssetImportRecord
 * objects and shows them in an AssetImportView. AssetImportRun checks the workbook type, then
 * calls ReadAssets. It opens the window even when reading failed, in which case the view receives
 * null. ReadAssets maps each editable record property to the sheet column with the same name,
 * reading data from row 4 downward.
 */
using ExcelAddin.Views;
using Melrivex.Common;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelAddin.Common
{
    public static class AssetImport
    {
        public static void AssetImportRun(Excel.Workbook workbook)
        {
            // Any other workbook type stops here with a message, and no window is opened.
            if (Utils.GetWorkbookType(workbook) != WorkbookType.MelrivexAssetImport)
            {
                MessageBox.Show("This is not a valid workbook type, please use the Asset Import template");
                return;
            }
            IEnumerable<AssetImportRecord> assetsToImport = null;
            try
            {
                assetsToImport = ReadAssets(workbook);
            }
            catch (Exception ex)
            {
                // An exception thrown while reading leaves assetsToImport null, and the view is
                // still opened with that null.
                Utils.ReportError(ex);
            }
            UIHelpers.OpenWindow(new AssetImportView(assetsToImport));
        }

        private static IEnumerable<AssetImportRecord> ReadAssets(Excel.Workbook workbook)
        {
            var output = new List<AssetImportRecord>();

            var recordType = typeof(AssetImportRecord);
            Excel.Worksheet ws = null;
            try
            {
                ws = (Excel.Worksheet)workbook.Worksheets[1];
            }
            catch
            {
                if (ws != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(ws);
                // A worksheet that cannot be fetched gives an empty list, not null.
                return new List<AssetImportRecord>();
            }

            var columns = Utils.GetColumnInfo(ws);

            var nameCol = Utils.GetColumnInt(columns, "AssetName");
            // Without an AssetName column the method returns null rather than an empty list.
            if (nameCol == null) return null;
            Excel.Range usedRange = ws.UsedRange;
            // The last used row is the first row plus the row count minus one. E.g. a used range
            // starting at row 2 with 10 rows ends at row 11, so rows 4 to 11 are read.
            var lastRow = usedRange.Row + usedRange.Rows.Count - 1;
            Utils.ReleaseRange(ref usedRange);

            if (lastRow >= 4)
            {
                for (var row = 4; row <= lastRow; row++)
                {
                    Excel.Range nameCell = (Excel.Range)ws.Cells[row, nameCol];
                    // Rows with a blank name are skipped; any other row produces a record even if
                    // every other cell is empty.
                    if (nameCell.Value2 == null || string.IsNullOrEmpty(nameCell.Value2.ToString()))
                    {
                        Utils.ReleaseRange(ref nameCell);
                        continue;
                    }
                    Utils.ReleaseRange(ref nameCell);

                    var asset = new AssetImportRecord();
                    output.Add(asset);

                    foreach (var property in recordType.GetProperties())
                    {
                        if (Utils.IsEditable(property))
                        {
                            var col = Utils.GetColumnInt(columns, property.Name);
                            if (col == null)
                            {
                                // An editable property with no matching column is set to null
                                // rather than left at its default.
                                property.SetValue(asset, null, null);
                            }
                            else
                            {
                                Excel.Range cell = null;
                                try
                                {
                                    cell = (Excel.Range)ws.Cells[row, col];
                                    // Value2 is the raw cell value; Utils.ConvertValue turns it
                                    // into the property's type before it is assigned.
                                    var val = Utils.ConvertValue(cell.Value2, property.PropertyType);
                                    property.SetValue(asset, val, null);
                                }
                                finally
                                {
                                    if (cell != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(cell);
                                }
                            }
                        }
                    }

                }
            }
            if (ws != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(ws);
            return output;
        }
    }
}
