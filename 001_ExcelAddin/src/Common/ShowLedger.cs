/*
 * Opens the general ledger drill-down for the active cell on the Index sheet of a workbook of the
 * workpaper type. The selection must be one cell in the Balance or Comparatives column. The same
 * row's SortId cell supplies the integer id passed to LedgerView, along with whether the
 * comparatives column was picked. Every COM object obtained here is released in finally blocks. A
 * path that neither opens the view nor throws ends with a prompt to select a valid range;
 * exceptions are reported and shown instead.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using Excel = Microsoft.Office.Interop.Excel;
using ExcelAddin.Views;

namespace ExcelAddin.Common
{
    public static class ShowLedger
    {
        public static void ShowLedgerView()
        {
            Excel.Range formulaCell = null;
            Excel.Worksheet currentWorksheet = null;
            Excel.Workbook workbook = null;
            try
            {
                formulaCell = AddinModule.CurrentInstance.ExcelApp.ActiveCell;
                currentWorksheet = formulaCell.Parent as Excel.Worksheet;

                // Returning here skips the closing prompt, so a non-worksheet parent ends
                // silently, while the finally block still releases the cell.
                if (currentWorksheet == null)
                {
                    /* User must select a valid, non-empty worksheet */
                    return;
                }

                workbook = currentWorksheet.Parent as Excel.Workbook;
                if (workbook != null &&
                    Utils.GetWorkbookType(workbook) == WorkbookType.MelrivexWorkpaper &&
                    currentWorksheet.Name == "Index" &&
                    formulaCell.Count == 1)
                {
                    var columns = Utils.GetColumnInfo(currentWorksheet);
                    var balanceColumn = Utils.GetColumnInt(columns, "Balance");
                    var comparativesColumn = Utils.GetColumnInt(columns, "Comparatives");
                    var sortIdColumn = Utils.GetColumnInt(columns, "SortId");

                    // The column lookups are nullable, so a sheet missing either header leaves
                    // that flag false instead of matching a column.
                    var isBalanceSelected = balanceColumn != null && formulaCell.Column == balanceColumn;
                    var isComparativeSelected = comparativesColumn != null && formulaCell.Column == comparativesColumn;

                    if (sortIdColumn != null && (isBalanceSelected || isComparativeSelected))
                    {
                        Excel.Range sortIdRange = null;
                        try
                        {
                            sortIdRange = currentWorksheet.Cells[formulaCell.Row, sortIdColumn.Value] as Excel.Range;
                            // A blank or non-numeric SortId fails TryParse and falls through to
                            // the invalid-range prompt; for example, a numeric 42 becomes "42" and
                            // parses, but 42.5 does not.
                            if (sortIdRange != null && (object)sortIdRange.Value2 != null &&
                                int.TryParse(((object)sortIdRange.Value2).ToString(), out var sortId))
                            {
                                // Returning inside the try still runs both finally blocks, which
                                // release the range, cell, sheet and workbook, and it skips the
                                // closing prompt.
                                UIHelpers.OpenWindow(new LedgerView(workbook, sortId, isComparativeSelected));
                                return;
                            }
                        }
                        finally
                        {
                            if (sortIdRange != null)
                            {
                                Marshal.ReleaseComObject(sortIdRange);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.ReportError(ex, new List<string>() { "General Ledger Drilldown" });
                MessageBox.Show(ex.GetBestMessage());
                // Returning after showing the error keeps the generic selection prompt from also
                // appearing.
                return;
            }
            finally
            {
                if (workbook != null)
                {
                    Marshal.ReleaseComObject(workbook);
                }
                if (currentWorksheet != null)
                {
                    Marshal.ReleaseComObject(currentWorksheet);
                }
                if (formulaCell != null)
                {
                    Marshal.ReleaseComObject(formulaCell);
                }
            }

            MessageBox.Show("Please select a valid range to show the General Ledger details for");
        }
    }
}
