/*
 * Writes an export's headers and content into the first worksheet of a Melrivex report or export
 * workbook, then lays it out for printing and styles it row by row and column by column.
 * PasteExportInfo checks the workbook type, turns Excel off through Utils.DisableExcel and opens
 * the Melrivex database connection. It then pastes the arrays and applies page setup, a uniform
 * row height, per-column number formats and widths, and per-row styles. The row styles are read
 * from tags in the first array column, which is then hidden. The finally block always restores
 * Excel, closes the connection and releases the COM objects it took.
 */
using AddinExpress.MSO;
using Excel = Microsoft.Office.Interop.Excel;
using Melrivex.Common;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace ExcelAddin.Common
{
    public static class Export
    {
        /// <summary>
        /// Accepts only the two Melrivex workbook types; every other type returned by
        /// Utils.GetWorkbookType is rejected.
        /// </summary>
        private static bool IsUsable(Excel.Workbook workbook)
        {
            WorkbookType workbookType = Utils.GetWorkbookType(workbook);

            return workbookType == WorkbookType.MelrivexReport || workbookType == WorkbookType.MelrivexExport;
        }

        public static void PasteExportInfo(Excel.Workbook workbook, ExportInfo info, int startRow = 1)
        {
            // Hands the work to UIHelpers.RunLoader as a delegate, so the validation exception
            // thrown below surfaces through that call.
            UIHelpers.RunLoader(() => PasteExportInfoMethod(workbook, info, startRow));
        }

        private static void PasteExportInfoMethod(Excel.Workbook workbook, ExportInfo info, int startRow = 1)
        {
            // Unlike the worksheet overload, which shows a message box and returns, this path
            // throws for a workbook of the wrong type.
            if (!IsUsable(workbook))
            {
                throw new System.Exception("Sorry, not a valid melrivex Excel export file");
            }

            Excel.Worksheet sheet = null;

            try
            {
                // Excel worksheet collections are 1-based, so index 1 is the first sheet.
                sheet = workbook.Worksheets[1] as Excel.Worksheet;

                Export.PasteExportInfo(info, sheet, startRow);
            }
            finally
            {
                if (sheet != null)
                {
                    // The sheet is a COM object taken here, so it is released here once the paste
                    // has finished or failed.
                    Marshal.ReleaseComObject(sheet);
                }
            }
        }

        public static void PasteExportInfo(ExportInfo info, Excel.Worksheet sheet, int startRow = 1, bool activateAtEnd = true)
        {
            // A null info or sheet returns quietly, before Excel is disabled and before the try
            // block, so no cleanup runs.
            if (info == null)
            {
                return;
            }

            if (sheet == null)
            {
                return;
            }

            Excel.Workbook workbook = null;

            try
            {
                // Parent is a COM reference that the finally block releases. The finally also runs
                // when the type check below returns early.
                workbook = sheet.Parent as Excel.Workbook;

                if (!IsUsable(workbook))
                {
                    // This return still runs the finally block, so EnableExcel and
                    // CloseOpenConnection are called even though DisableExcel was never reached.
                    System.Windows.MessageBox.Show("System error, not a valid melrivex excel file");
                    return;
                }

                Utils.DisableExcel();
                Utils.SetMelrivexConnection(workbook);

                if (!Database.IsActive)
                {
                    throw new HandledException("Can't connect to database");
                }

                // Headers fill the rows from startRow on, and content starts right after them. For
                // example, startRow 1 and 3 headers give headerRow 4, and 10 content rows give
                // endRow 13.
                int headerRow = info.HeadersCount + startRow;
                // Math.Max keeps endRow at headerRow when Content has zero rows, instead of
                // headerRow - 1.
                int endRow = Math.Max(headerRow + ((object[,])info.Content).GetLength(0) - 1, headerRow);
                int endColumn = ((object[,])info.Content).GetLength(1);

                //paste headers
                if (info.HeadersCount > 0)
                {
                    // Headers are pasted at startRow, the same offset that GetTitleRows and
                    // MergeHeaderRow add to array row indexes later.
                    Utils.PasteArrayIntoRange(sheet, "A" + startRow, info.Headers);
                }

                //paste content
                Utils.PasteArrayIntoRange(sheet, "A" + headerRow, (object[,])info.Content);

                //set print settings
                if (info.Portrait)
                {
                    sheet.PageSetup.Orientation = Excel.XlPageOrientation.xlPortrait;
                }
                else
                {
                    sheet.PageSetup.Orientation = Excel.XlPageOrientation.xlLandscape;
                }

                // Zoom must be false for FitToPagesWide to take effect. FitToPagesTall = false
                // lets the page count grow downward while the width fits one page.
                sheet.PageSetup.Zoom = false;
                sheet.PageSetup.FitToPagesWide = 1;
                sheet.PageSetup.FitToPagesTall = false;
                sheet.PageSetup.HeaderMargin = 5;
                sheet.PageSetup.TopMargin = 50;
                sheet.PageSetup.LeftMargin = 30;
                sheet.PageSetup.RightMargin = 30;
                sheet.PageSetup.BottomMargin = 50;

                //fitting rows
                Excel.Range range = sheet.UsedRange as Excel.Range;
                Excel.Range rows = range.Rows;

                try
                {
                    // A uniform height of 21 is set first so that RowFormat, which runs later, can
                    // override it for the rows it styles.
                    rows.EntireRow.RowHeight = 21;
                    rows.EntireRow.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;
                }
                finally
                {
                    Utils.ReleaseRange(ref range);
                    Utils.ReleaseRange(ref rows);
                }

                //format columns
                if (info.ColumnNumberFormats != null)
                {
                    int columnIndex = 1;
                    // When the first column holds style tags and will be hidden, the shaded column
                    // moves to the second column, the first one the reader sees.
                    int columnStart = info.FirstColumnContainsRowFormatting ? 2 : 1;
                    // When widths are given, ColumnWidths is expected to have at least one entry
                    // per number format, because it is read by position.
                    bool hasColumnWidths = !info.ColumnWidths.IsEmpty();

                    foreach (string numberFormat in info.ColumnNumberFormats)
                    {
                        double columnWidth = hasColumnWidths ? info.ColumnWidths.ElementAt(columnIndex - 1) : 0;

                        // Each column is formatted from headerRow to endRow, so the header rows
                        // above keep their own formatting. Only the column at columnStart is
                        // shaded.
                        ColumnFormat(sheet, columnIndex, headerRow, endRow, numberFormat, columnWidth, shade: (columnIndex == columnStart));
                        columnIndex++;
                    }
                }

                if (info.FirstColumnContainsRowFormatting)
                {
                    //row styles
                    for (int i = 0; i < info.Headers.GetLength(0); i++)
                    {
                        // Header rows and content rows are styled from the tag in their first
                        // cell, across columns 1 to endColumn.
                        RowFormat(sheet, startRow + i, 1, endColumn, info.Headers[i, 0] as string);
                    }

                    for (int i = 0; i < ((object[,])info.Content).GetLength(0); i++)
                    {
                        RowFormat(sheet, headerRow + i, 1, endColumn, (((object[,])info.Content)[i, 0]).ToStringOrNull());
                    }

                    //hide style column
                    Excel.Range firstColumn = sheet.Columns[1] as Excel.Range;

                    try
                    {
                        // Any failure to hide the column is ignored, so formatting still goes on
                        // to print titles and merging.
                        firstColumn.EntireColumn.Hidden = true;
                    }
                    catch
                    {
                    }
                    finally
                    {
                        Utils.ReleaseRange(ref firstColumn);
                    }

                    //print title rows
                    string printTitleRows = info.Headers.GetTitleRows("Header", startRow);

                    // if there is no header row, don't set anything
                    if (printTitleRows.Substring(1, 1) != "0")
                    {
                        // Sets the rows that repeat at the top of every printed page, for example
                        // "$3:$4".
                        sheet.PageSetup.PrintTitleRows = info.Headers.GetTitleRows("Header", startRow);
                    }

                    //merging the headers
                    info.Headers.MergeHeaderRow(sheet, "HeaderMerge", startRow);
                }

                if (activateAtEnd)
                {
                    sheet.Activate();
                }

                // After Activate this is the export sheet's window. With activateAtEnd false it is
                // whatever window is active at the time.
                AddinModule.CurrentInstance.ExcelApp.ActiveWindow.DisplayGridlines = false;
            }
            finally
            {
                if (workbook != null)
                {
                    Marshal.ReleaseComObject(workbook);
                }

                Utils.EnableExcel();
                Database.CloseOpenConnection();
            }
        }

        private static void ColumnFormat(Excel.Worksheet sheet, int columnIndex, int startRow, int endRow, string numberFormat, double columnWidth = 0, bool shade = false)
        {
            // Plain string columns are skipped unless shaded, so they keep their width and format
            // untouched.
            if (numberFormat == ExportConstants.String && !shade)
            {
                return;
            }

            Excel.Range firstCell = null;
            Excel.Range columns = null;

            try
            {
                firstCell = sheet.Cells[startRow, columnIndex] as Excel.Range;
                // Resize builds a one-column block of endRow - startRow + 1 cells. For example,
                // rows 4 to 13 give 10 cells.
                columns = firstCell.Resize[endRow - startRow + 1, 1];

                columns.NumberFormat = numberFormat;

                if (shade)
                {
                    columns.Borders.Color = System.Drawing.Color.White;
                    columns.Interior.Color = Utils.lightAccent;
                }

                // A positive width is applied as given. Zero, the default when no widths exist,
                // falls back to AutoFit over the whole column.
                if (columnWidth > 0)
                {
                    columns.EntireColumn.ColumnWidth = columnWidth;
                }
                else
                {
                    columns.EntireColumn.AutoFit();
                }
            }
            finally
            {
                Utils.ReleaseRange(ref firstCell);
                Utils.ReleaseRange(ref columns);
            }
        }

        private static void RowFormat(Excel.Worksheet sheet, int rowIndex, int startColumn, int endColumn, string Format)
        {
            // "Content" rows keep the default look. An unknown tag still builds and releases the
            // range but changes nothing.
            if (Format == "Content")
            {
                return;
            }

            Excel.Range firstCell = null;
            Excel.Range rows = null;

            try
            {
                firstCell = sheet.Cells[rowIndex, startColumn] as Excel.Range;
                // The range is one row spanning startColumn to endColumn. With startColumn 1 this
                // includes the hidden tag column.
                rows = firstCell.Resize[1, endColumn - startColumn + 1];

                if (Format == "BigHeader")
                {
                    rows.Font.Bold = true;
                    rows.Font.Size = 18;
                    rows.Font.Color = Utils.mainColor;
                    rows.EntireRow.RowHeight = 30.75F; //p X 96/72 = piksel
                }

                if (Format == "SmallHeader")
                {
                    rows.Font.Size = 11;
                    rows.EntireRow.RowHeight = 12;
                }

                if (Format == "SmallHeaderGray")
                {
                    rows.Font.Size = 11;
                    rows.Font.Color = Utils.mediumGrayColor;
                    rows.EntireRow.RowHeight = 15;
                }

                if (Format == "Header" || Format == "HeaderMerge")
                {
                    rows.Font.Bold = true;
                    rows.Font.Size = 11;
                    rows.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
                    rows.EntireRow.WrapText = true;
                    // Header rows wrap and AutoFit their height, which overrides the uniform
                    // height of 21 set earlier.
                    rows.EntireRow.AutoFit();
                }

                if (Format == "GroupHeader")
                {
                    rows.Font.Color = System.Drawing.Color.White;
                    rows.Font.Bold = true;
                    rows.Font.Size = 12;
                    rows.Interior.Color = Utils.deepAccent;
                    rows.Borders.Color = Utils.deepAccent;
                    rows.EntireRow.WrapText = true;
                    rows.EntireRow.AutoFit();
                }

                if (Format == "GroupTotal")
                {
                    rows.Font.Bold = true;
                    // ColorIndex 0 is assigned to the interior here, and the borders are turned
                    // white so that no gridline-like lines show.
                    rows.Interior.ColorIndex = 0;
                    rows.Borders.LineStyle = Excel.XlLineStyle.xlLineStyleNone;
                    rows.Borders.Color = System.Drawing.Color.White;
                }

                if (Format == "GrandTotal")
                {
                    rows.Font.Bold = true;
                    rows.Interior.ColorIndex = 0;
                    rows.Borders.Color = System.Drawing.Color.White;
                }

                if (Format == "Spacer")
                {
                    rows.Interior.ColorIndex = 0;
                    rows.Borders.Color = System.Drawing.Color.White;
                }
            }
            finally
            {
                Utils.ReleaseRange(ref firstCell);
                Utils.ReleaseRange(ref rows);
            }
        }

        //returns the range of the title rows string to set printing for the sheet
        private static string GetTitleRows(this object[,] array, string format, int startRow = 1)
        {
            // The first tagged row sets the start, and each later match moves the end, so gaps
            // between tagged rows are included. A zero start means "not found yet", which relies
            // on startRow being at least 1.
            int titleStartRow = 0;
            int titleEndRow = 0;

            for (int i = 0; i < array.GetLength(0); i++)
            {
                if (ToStringOrNull(array[i, 0]) == format)
                {
                    if (titleStartRow == 0)
                    {
                        titleStartRow = (i + startRow);
                    }
                    else
                    {
                        titleEndRow = (i + startRow);
                    }
                }
            }

            // With a single match the end stays 0, so it is set to the start. For example, one
            // "Header" at index 2 with startRow 1 gives "$3:$3".
            if (titleEndRow < titleStartRow)
            {
                titleEndRow = titleStartRow;
            }

            return string.Format("${0}:${1}", titleStartRow, titleEndRow);
        }

        //merges array cells for an entire row
        private static void MergeHeaderRow(this object[,] array, Excel.Worksheet sheet, string format, int startRow = 1)
        {
            // start holds the array column where a run of duplicates is first detected. count
            // includes the earlier neighbour, so it starts at 1.
            int start = 0;
            int count = 1;

            for (int row = 0; row < array.GetLength(0); row++)
            {
                if (ToStringOrNull(array[row, 0]) == format)
                {
                    for (int column = 1; column < array.GetLength(1); column++)
                    {
                        var current = ToStringOrNull(array[row, column]);
                        var previous = ToStringOrNull(array[row, column - 1]);

                        // Empty or null labels never form a run, so blank header cells are not
                        // merged.
                        if (current == previous && !string.IsNullOrEmpty(current))
                        {
                            if (start == 0)
                            {
                                start = column;
                            }

                            count++;
                        }

                        if (count > 1)
                        {
                            // A run is closed when a different value appears or the last column is
                            // reached.
                            if ((current != previous) || (column == (array.GetLength(1) - 1)))
                            {
                                Excel.Range firstCell = null;
                                Excel.Range cells = null;

                                try
                                {
                                    // Array column start corresponds to sheet column start + 1, so
                                    // using start as a 1-based sheet column begins at the earlier
                                    // neighbour. For example, [HeaderMerge, A, A, B] merges sheet
                                    // columns 2 and 3, which hold both "A" labels.
                                    firstCell = sheet.Cells[row + startRow, start] as Excel.Range;
                                    cells = firstCell.Resize[1, count];

                                    cells.Merge();
                                    cells.Borders.Color = System.Drawing.Color.White;
                                    cells.Interior.Color = Utils.lightAccent;
                                }
                                finally
                                {
                                    Utils.ReleaseRange(ref firstCell);
                                    Utils.ReleaseRange(ref cells);
                                }

                                // Resetting here lets a later run in the same row, or in another
                                // tagged row, be found afresh.
                                start = 0;
                                count = 1;
                            }
                        }
                    }
                }
            }
        }

        private static string ToStringOrNull(this object obj)
        {
            // Returns string.Empty rather than null, so comparisons and the IsNullOrEmpty check
            // treat null and empty cells alike.
            if (obj == null)
            {
                return string.Empty;
            }

            return obj.ToString();
        }
    }
}
