/*
 * Applies named cell styles from a CellFormatLibrary to Excel ranges, driven by a marker text in
 * each row's Formatting column, and moves page breaks next to total rows. FormatReportSheet walks
 * the used rows and parses each marker into a FormatRow, a type plus an optional level capped at
 * six. It applies the '<marker>_Name' style to the AccountName cell and '<marker>_Value' styles to
 * the value columns, then calls SetPageBreaks, which rescans from row 20. FormatWorkpaperSheet
 * styles work papers the same way using the Balance and Comparatives columns. COM objects fetched
 * along the way are handed to release calls after use or in finally blocks.
 */
using Melrivex.Common;
using Serilog;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelAddin.Common
{


    /// <summary>
    /// Holds one format library and a border switch; every style lookup in this class goes through
    /// Library.
    /// </summary>
    public class Formatting
    {
        private readonly bool _bypassBorders;
        /// <summary>
        /// Highest outline level a marker may carry; larger levels such as 'Line_9' are reduced to
        /// this value.
        /// </summary>
        const int DefinedLevels = 6;

        public CellFormatLibrary Library { get; private set; }

        /// <summary>
        /// Marker texts and column names are split on underscores, e.g. 'Column_2_%' gives three
        /// parts.
        /// </summary>
        private readonly string[] _seperator = new string[] { "_" };

        /// <summary>
        /// Builds its own library with the given rounding; disableBorderSet turns off the border
        /// step in ApplyCellFormat for every style.
        /// </summary>
        public Formatting(int rounding = 0, bool disableBorderSet = false)
        {
            _bypassBorders = disableBorderSet;
            Library = new CellFormatLibrary(rounding);
        }

        /// <summary>
        /// Shares a library built elsewhere; a null library throws at once rather than failing on
        /// the first style lookup.
        /// </summary>
        public Formatting(CellFormatLibrary library, bool disableBorderSet = false)
        {
            _bypassBorders = disableBorderSet;
            if (library == null)
            {
                throw new Exception("Internal error, code must supply a library");
            }
            else
            {
                Library = library;
            }
        }


        /// <summary>
        /// Looks up formatType in the library and copies its font, indent, wrap, row fit and number
        /// format onto range; a null result leaves the range untouched. The range is passed to
        /// Utils.ReleaseRange in the finally block whether or not a style was found, so the
        /// caller's reference is given up here.
        /// </summary>
        public void ApplyCellFormat(string formatType, Excel.Range range, string altNumberFormat = null)
        {
            try
            {

                var format = Library.GetCellFormat(formatType);

                if (format != null)
                {

                    if (!string.IsNullOrEmpty(format.FontName)) range.Font.Name = format.FontName;
                    range.Font.Size = format.FontSize;
                    if (format.FontBold != null) range.Font.Bold = (bool)format.FontBold;
                    range.Font.Color = format.FontColor;
                    range.IndentLevel = format.Indent;
                    if (format.WrapText != null) range.WrapText = (bool)format.WrapText;
                    if (format.AutoFit == true) range.Rows.AutoFit();

                    // The style's own number format is used only when no alternative is passed;
                    // otherwise the alternative is assigned as is, even when it is null or blank.
                    // An alternative containing an uppercase F, such as the ' F'/' U' formats,
                    // also switches the font to Utils.positiveColor, replacing the style colour
                    // set above.
                    if (string.IsNullOrWhiteSpace(altNumberFormat) && !string.IsNullOrWhiteSpace(format.TextFormat))
                    {
                        range.NumberFormat = format.TextFormat;
                    }
                    else
                    {
                        range.NumberFormat = altNumberFormat;
                        if (altNumberFormat != null && altNumberFormat.Contains("F")) range.Font.Color = Utils.positiveColor;
                    }


                    // Bordered styles get thin top and bottom edges in the main colour and a thick
                    // white line between columns, which only appears on ranges wider than one
                    // cell.
                    if (format.ApplyBorders && !_bypassBorders)
                    {
                        ApplyBorder(range, Pos.Top, Excel.XlLineStyle.xlContinuous, Utils.mainColor, Excel.XlBorderWeight.xlThin);
                        ApplyBorder(range, Pos.Bottom, Excel.XlLineStyle.xlContinuous, Utils.mainColor, Excel.XlBorderWeight.xlThin);
                        ApplyBorder(range, Pos.VMiddle, Excel.XlLineStyle.xlContinuous, System.Drawing.Color.White, Excel.XlBorderWeight.xlThick);
                    }

                }
            }
            finally
            {
                Utils.ReleaseRange(ref range);
            }
        }

        /// <summary>
        /// Picks the border edge for position, then sets its style, colour and weight. Any
        /// exception, including a position with no case here that leaves b null, is swallowed after
        /// releasing the border, so one failed edge never stops the cell format.
        /// </summary>
        private void ApplyBorder(Excel.Range range, Pos position, Excel.XlLineStyle style, Color color, Excel.XlBorderWeight weight = Excel.XlBorderWeight.xlThin)
        {

            Excel.Border b = null;

            try
            {
                switch (position)
                {

                    case Pos.Left:
                        b = range.Borders[Excel.XlBordersIndex.xlEdgeLeft];
                        break;

                    case Pos.Right:
                        b = range.Borders[Excel.XlBordersIndex.xlEdgeRight];
                        break;

                    case Pos.Top:
                        b = range.Borders[Excel.XlBordersIndex.xlEdgeTop];
                        break;

                    case Pos.Bottom:
                        b = range.Borders[Excel.XlBordersIndex.xlEdgeBottom];
                        break;

                    case Pos.HMiddle:
                        b = range.Borders[Excel.XlBordersIndex.xlInsideHorizontal];
                        break;

                    case Pos.VMiddle:
                        b = range.Borders[Excel.XlBordersIndex.xlInsideVertical];
                        break;
                }
                b.LineStyle = style;
                b.Color = color;
                b.Weight = weight;
            }
            catch
            {
                if (b != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(b);
                b = null;
            }
        }

        /// <summary>
        /// Apply formatting based on the marker in the formatRange Column
        /// </summary>
        /// <param name="rowStart">Excel based indexing, start at one, not 0</param>
        public void FormatReportSheet(Excel.Workbook workbook, string worksheetName, int rowStart, int rowEnd = 0)
        {
            Excel.Worksheet ws = null;
            Excel.Range usedRange = null;
            try
            {
                try
                {

                    // A missing sheet, whether the lookup throws or yields null, ends the method
                    // silently.
                    ws = workbook.Worksheets[worksheetName] as Excel.Worksheet;
                    if (ws == null) return;


                }
                catch
                {
                    return;
                }
                usedRange = ws.UsedRange;
                try
                {
                    // Failing to clear is only a warning; SetPageBreaks at the end clears the
                    // breaks again before placing new ones.
                    ws.ResetAllPageBreaks();
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Unable to clear page breaks for {Sheet}", worksheetName);
                }
                // for excel indexing
                rowStart = Math.Max(rowStart, usedRange.Row);
                // rowEnd 0 means the last used row; any other value is clamped to it. E.g. a used
                // range starting at row 3 with 50 rows ends at 52: rowStart 1 becomes 3, and
                // rowEnd 0 or 100 becomes 52.
                if (rowEnd == 0)
                {
                    rowEnd = usedRange.Row + usedRange.Rows.Count - 1;
                }
                else
                {
                    rowEnd = Math.Min(usedRange.Row + usedRange.Rows.Count - 1, rowEnd);
                }

                var columns = Utils.GetColumnInfo(ws);
                for (var rowNo = rowStart; rowNo <= rowEnd; rowNo++)
                {
                    Excel.Range row = ws.Rows[rowNo] as Excel.Range;

                    try
                    {

                        try
                        {

                            // A failure on one row is logged at debug level and the loop moves on
                            // to the next row.
                            FormatReportRow(row, columns);

                        }
                        catch (Exception ex)
                        {
                            Log.Debug(ex, "ERROR formatting {Sheet} Row {RowNo}", ws.Name, row.Row);
                        }
                    }
                    finally
                    {
                        if (row != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(row);
                    }
                }

                // Breaks are placed after all rows are styled, on the same sheet looked up again
                // by name.
                SetPageBreaks(workbook, worksheetName);
                return;

            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to format data for {Sheet}", worksheetName);
                return;
            }
            finally
            {
                if (usedRange != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(usedRange);
                }
                if (ws != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(ws);
                }
            }
        }


        /// <summary>
        /// Reads the row's marker from the Formatting column and returns on invalid markers. It
        /// then styles the AccountName cell with '&lt;limited&gt;_Name' and the value block with
        /// '&lt;limited&gt;_Value'. Limited is the type plus the capped level, e.g. 'Line_9_x'
        /// becomes 'Line_6'.
        /// </summary>
        private void FormatReportRow(Excel.Range row, List<ColumnInfo> columns, string altNumberFormat = "")
        {
            Excel.Range range = null;
            try
            {


                range = row.Cells[1, Utils.GetColumnInt(columns, "Formatting")] as Excel.Range;
                if (range == null) return;

                var format = new FormatRow(row.Row, range.Value2, DefinedLevels);
                if (!format.IsValid) return;

                // Heights are matched against the whole marker text, so 'Blank_1' does not match
                // 'Blank'.
                if (format.FormatText == "Blank") row.RowHeight = 6;
                if (format.FormatText == "NoteHeader") row.RowHeight = 18.75;
                if (format.FormatText == "PolicyHeader") row.RowHeight = 15;

                var nameCell = row.Cells[1, Utils.GetColumnInt(columns, "AccountName")] as Excel.Range;
                ApplyCellFormat(format.LimitedFormatText + "_Name", nameCell);
                var valueColumn = Utils.GetColumnInt(columns, "Column_1_$");
                Excel.Range range2;
                if (valueColumn != null)
                {
                    // The value block starts at the Column_1_$ column and is columns.Count() -
                    // valueColumn + 1 cells wide. With 10 column entries and the value column at
                    // 4, it covers 7 cells starting at column 4.
                    range2 = ((Excel.Range)row.Cells[1, valueColumn]).get_Resize(1, columns.Count() - valueColumn + 1);
                }
                else
                {
                    range2 = null;
                }
                if (range2 != null) ApplyCellFormat(format.LimitedFormatText + "_Value", range2);
                // Per-column overrides run after the block style. A column whose name has %, $V or
                // %V as its third underscore part is restyled with the same style but a percentage
                // or ' F'/' U' suffixed number format; e.g. 'Column_2_%V' gives '%V'. Names with
                // fewer than three parts keep the block format.
                foreach (var column in columns)
                {
                    var parts = column.Name.Split(_seperator, StringSplitOptions.None);
                    var type = string.Empty;
                    if (parts.Count() >= 3)
                    {
                        type = parts[2];
                    }
                    if (type == "%")
                    {
                        range2 = row.Cells[1, column.Value] as Excel.Range;
                        ApplyCellFormat(format.LimitedFormatText + "_Value", range2, "#,##0.0%; [red] (#,##0.0%)");
                    }
                    else if (type == "$V")
                    {
                        range2 = row.Cells[1, column.Value] as Excel.Range;
                        ApplyCellFormat(format.LimitedFormatText + "_Value", range2, "#,##0\" F\"; [Red] #,##0\" U\"");
                    }
                    else if (type == "%V")
                    {
                        range2 = row.Cells[1, column.Value] as Excel.Range;
                        ApplyCellFormat(format.LimitedFormatText + "_Value", range2, "#,##0.0%\" F\"; [Red] #,##0.0%\" U\"");
                    }
                }
            }
            finally
            {
                if (range != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(range);
            }
        }

        /// <summary>
        /// Set or remove the 'page break' groups for this sheet
        /// </summary>
        public void SetPageBreaks(Excel.Workbook workbook, string worksheetName)
        {
            Excel.Worksheet ws = null;
            Excel.Range usedRange = null;
            try
            {


                try
                {

                    ws = workbook.Worksheets[worksheetName] as Excel.Worksheet;
                    if (ws == null) return;


                }
                catch
                {
                    return;
                }

                // Without a Formatting column the method returns before touching any breaks, so
                // existing breaks stay as they are.
                var formatColumn = Utils.GetColumnInt(Utils.GetColumnInfo(ws), "Formatting");
                var formatRangeColumnNo = 0;
                if (formatColumn == null)
                {
                    return;
                }
                else
                {
                    formatRangeColumnNo = (int)formatColumn;
                }

                usedRange = ws.UsedRange;
                try
                {
                    ws.ResetAllPageBreaks();
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Unable to clear page breaks for {Sheet}", worksheetName);
                }

                var formatRows = new List<FormatRow>();

                // Ignore headers
                var start = 20;

                // The last used row is first row plus count minus one.
                var lastRow = usedRange.Row + usedRange.Rows.Count - 1;
                for (var rowNo = start; rowNo <= lastRow; rowNo++)
                {
                    Excel.Range rangeCell = null;

                    try
                    {
                        try
                        {

                            rangeCell = ws.Cells[rowNo, formatRangeColumnNo] as Excel.Range;
                            if (rangeCell == null) continue;

                            var format = new FormatRow(rowNo, rangeCell.Value2, DefinedLevels);
                            // An invalid marker returns from the whole method rather than skipping
                            // the row, so the scan ends at the first row from 20 on without a
                            // usable marker.
                            if (!format.IsValid) return;

                            // Break handling runs on a total row and on the row right after one.
                            // It acts only where Excel already reports a page break at the current
                            // row.
                            if ((formatRows.Count() > 0 && formatRows.Last().RowType == RowType.Total) || format.RowType == RowType.Total)
                            {
                                //Last row was total, or this row is, so we need to make a page break, 
                                // this has to be done through the end of the last visible row

                                if (rangeCell.EntireRow.PageBreak != (int)Excel.XlPageBreak.xlPageBreakNone)
                                {
                                    // Determine where to put the break.
                                    try
                                    {
                                        // Picks the latest earlier row that matches one of four
                                        // cases: a content row after another content row, any
                                        // blank, any total when the last recorded row is a total,
                                        // or a header after a non-header. The content and header
                                        // cases need more than two recorded rows. The current row
                                        // is not in formatRows yet, because it is added after this
                                        // block. With no match breakPoint is null, and reading its
                                        // RowType throws into the empty catch, so no break is set.
                                        var breakPoint = formatRows.LastOrDefault(r =>
                                                                        (r.RowType == RowType.Content && formatRows.Count > 2 && formatRows.ElementAt(Math.Max(formatRows.IndexOf(r) - 1, 0)).RowType == RowType.Content) // found a content row
                                                                        | r.RowType == RowType.Blank                            // found a blank
                                                                        | (r.RowType == RowType.Total && formatRows.Last().RowType == RowType.Total)		// break between totals
                                                                        | (r.RowType == RowType.Header && formatRows.Count > 2 && formatRows.ElementAt(Math.Max(formatRows.IndexOf(r) - 1, 0)).RowType != RowType.Header) // break between headers
                                                                        );

                                        // The break goes above content and header break points but
                                        // below blank and total ones, so a total or spacer row
                                        // stays on the page it ends.
                                        SetPageBreak(rangeCell.Parent as Excel.Worksheet, format.RowNo, breakPoint, breakPoint.RowType != RowType.Total && breakPoint.RowType != RowType.Blank);
                                    }
                                    catch
                                    {
                                        // don't care if nothing returned.
                                    }
                                }
                            }

                            // Only rows that passed IsValid are recorded, so RowType is never read
                            // with a null Type.
                            formatRows.Add(format);

                        }
                        catch (Exception ex)
                        {
                            Log.Debug(ex, "ERROR checking/setting page breaks for {Sheet} Row {RowNo}", ws.Name, rowNo);
                        }
                    }
                    finally
                    {
                        Utils.ReleaseRange(ref rangeCell);
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error setting page breaks for {Sheet}", worksheetName);
                return;
            }
            finally
            {
                if (usedRange != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(usedRange);
                }
                if (ws != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(ws);
                }
            }
        }

        /// <summary>
        /// Moves the break at currentRow to the chosen row: the current row's break is removed and
        /// a manual break is set on the target row, which Excel places above that row.
        /// </summary>
        private void SetPageBreak(Excel.Worksheet ws, int currentRow, FormatRow setPoint, bool insertAbove = true)
        {
            if (ws == null) return;

            Excel.Range range1 = null;
            Excel.Range range2 = null;

            try
            {

                var setRow = 0;
                if (setPoint != null) setRow = setPoint.RowNo;
                // Below a blank or total break point the target is the next row.
                if (!insertAbove) setRow++;

                // Sanity checks
                if (setRow < 10) return;
                //if the row is already there
                if (setRow == currentRow) return;
                // or if its way up the report
                if (setRow + 12 < currentRow) return;

                // E.g. currentRow 60 with a blank break point at row 50 gives target 51, which is
                // within 12 rows, so the break moves from 60 to 51. A break point at row 40 gives
                // 41, and 41 + 12 < 60, so nothing changes. A null set point gives row 0 or 1,
                // which the row-10 check refuses.
                range1 = ws.Rows[currentRow] as Excel.Range;
                range2 = ws.Rows[setRow] as Excel.Range;

                range1.PageBreak = (int)Excel.XlPageBreak.xlPageBreakNone;
                range2.PageBreak = (int)Excel.XlPageBreak.xlPageBreakManual;


            }
            finally
            {
                Utils.ReleaseRange(ref range1);
                Utils.ReleaseRange(ref range2);
            }
        }


        #region Formatting Work paper

        /// <param name="rowStart">Excel based indexing, start at one, not 0</param>
        public void FormatWorkpaperSheet(Excel.Workbook workbook, string worksheetName, int rowStart, int rowEnd = 0)
        {
            Excel.Worksheet ws = null;
            Excel.Range ur = null;
            try
            {
                // A missing sheet leaves ws null, so the next line throws and the outer catch logs
                // it as an error.
                ws = workbook.Worksheets[worksheetName] as Excel.Worksheet;

                ur = ws.UsedRange;

                // for excel indexing
                rowStart = Math.Max(rowStart, ur.Row);
                if (rowEnd == 0)
                {
                    rowEnd = ur.Row + ur.Rows.Count - 1;
                }
                else
                {
                    rowEnd = Math.Min(ur.Row + ur.Rows.Count - 1, rowEnd);
                }

                var columns = Utils.GetColumnInfo(ws);

                // Missing Links or Formatting columns fall back to 0 rather than null.
                var linksColumn = Utils.GetColumnInt(columns, "Links") ?? default(int);
                var formattingColumn = Utils.GetColumnInt(columns, "Formatting") ?? default(int);

                for (var rowNo = rowStart; rowNo <= rowEnd; rowNo++)
                {

                    Excel.Range row = ws.Rows[rowNo] as Excel.Range;
                    Excel.Range range1 = null;
                    Excel.Range valueCell = null;

                    try
                    {

                        try
                        {
                            // Styling runs first; if it throws, the Links clearing below is
                            // skipped for that row as well.
                            FormatWorkpaperRow(row, columns);


                            // An empty Formatting cell makes Value null, so ToString throws and
                            // the row is only logged.
                            valueCell = row.Cells[1, formattingColumn] as Excel.Range;
                            //  This is brought forwards from the last period and then replaced when the current balances are updated. Don't carry it forward
                            if (valueCell.Value.ToString().Split('_')[0] == "Header")
                            {
                                range1 = row.Cells[1, linksColumn] as Excel.Range;
                                range1.ClearContents();
                            }

                        }
                        catch (Exception ex)
                        {
                            Log.Debug(ex, "ERROR formatting {Sheet} Row {RowNo}", ws.Name, row.Row);
                        }
                    }
                    finally
                    {
                        Utils.ReleaseRange(ref row);
                        Utils.ReleaseRange(ref range1);
                        Utils.ReleaseRange(ref valueCell);
                    }
                }
                return;

            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to format data for {Sheet}", worksheetName);
                return;

            }
            finally
            {
                if (ur != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(ur);
                }
                if (ws != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(ws);
                }
            }
        }

        /// <summary>
        /// Uses the full marker text as the style prefix, after capping its level part at
        /// DefinedLevels; e.g. 'Total_9' becomes 'Total_6', while any further parts are kept. A
        /// non-string cell value fails the cast and throws to the caller's per-row catch.
        /// </summary>
        private void FormatWorkpaperRow(Excel.Range row, List<ColumnInfo> columns, string altNumberFormat = "")
        {

            var formattingCell = row.Cells[1, Utils.GetColumnInt(columns, "Formatting")] as Excel.Range;

            var format = (string)formattingCell.Value2;

            if (string.IsNullOrEmpty(format)) return;

            var split = format.Split(_seperator, StringSplitOptions.None);
            // Unlike FormatRow, the level is parsed with int.Parse, so a non-numeric second part
            // throws to the caller instead of being ignored.
            if (split.Count() > 1 && int.Parse(split[1]) > DefinedLevels)
            {
                split[1] = DefinedLevels.ToString();
                format = string.Join("_", split);
            }

            var column = row.Cells[1, Utils.GetColumnInt(columns, "AccountName")] as Excel.Range;
            ApplyCellFormat(format + "_Name", column);

            // Current Balance - always there, just formatted or not
            var balanceColumn = row.Cells[1, Utils.GetColumnInt(columns, "Balance")] as Excel.Range;
            ApplyCellFormat(format + "_Value", balanceColumn);

            // Comparatives
            var comparativesColumn = row.Cells[1, Utils.GetColumnInt(columns, "Comparatives")] as Excel.Range;
            ApplyCellFormat(format + "_Value", comparativesColumn);


            if (formattingCell != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(formattingCell);
            if (column != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(column);
            if (balanceColumn != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(balanceColumn);
            if (comparativesColumn != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(comparativesColumn);
        }

        #endregion
    }

    /// <summary>
    /// Parses a marker such as 'Line_2' into its type, an optional level capped at the given
    /// maximum, and a style prefix; the constructor computes all three once.
    /// </summary>
    class FormatRow
    {
        public int RowNo { get; set; }
        public string FormatText { get; set; }
        public string LimitedFormatText { get; set; }
        public string Type { get; set; }

        public RowType RowType
        {
            get
            {
                // The substring checks run in this order, so a type containing Header counts as a
                // header even if it also contains Total, and anything unmatched counts as blank.
                // E.g. 'NoteHeader' is Header and 'Text' is Content.
                if (Type.Contains("Header")) return RowType.Header;
                if (Type.Contains("Line") || Type.Contains("Text")) return RowType.Content;
                if (Type.Contains("Total")) return RowType.Total;
                return RowType.Blank;
            }
        }
        public int? Level { get; set; }
        public bool IsValid
        {
            get
            {
                // Valid means a positive row number, a non-empty type and a level that is absent
                // or non-zero. 'Line_0' is invalid, while 'Line' and 'Line_x' are valid.
                if (
                    RowNo > 0 &&
                    !string.IsNullOrEmpty(Type) &&
                    (!Level.HasValue || Level.Value != 0)
                    )
                    return true;
                else
                    return false;
            }
        }

        private readonly int _definedLevels;

        public FormatRow(int rowNo, string text, int definedLevels)
        {
            RowNo = rowNo;
            FormatText = text;
            _definedLevels = definedLevels;

            // The order matters: IsValid, read by GetLimitedFormatText, needs Type and Level, and
            // GetLevel needs _definedLevels set above.
            Type = GetFormatId();
            Level = GetLevel();
            LimitedFormatText = GetLimitedFormatText();
        }



        /// <summary>
        /// Get the enumerable version of the format ID eg the 'Content' for Content_2
        /// </summary>
        /// <returns></returns>
        private string GetFormatId()
        {
            if (string.IsNullOrEmpty(FormatText))
                return null;
            // E.g. 'Total_3_x' gives 'Total'; text without underscores is returned whole.
            var split = FormatText.Split('_');
            if (split.Length == 0)
                return null;
            else
                return split[0];
        }


        private int? GetLevel()
        {
            if (string.IsNullOrWhiteSpace(FormatText))
                return default(int?);
            var split = FormatText.Split('_');
            if (split.Count() > 1)
            {
                int level;
                // A non-numeric level gives null rather than failing; 'Line_9' with six defined
                // levels gives 6.
                if (int.TryParse(split[1], out level))
                {
                    return Math.Min(level, _definedLevels);
                }
                else
                    return default(int?);
            }
            return default(int?);
        }


        private string GetLimitedFormatText()
        {
            if (IsValid)
            {
                // Parts after the level are dropped, e.g. 'Line_9_extra' becomes 'Line_6'; an
                // invalid marker gives an empty string.
                if (!Level.HasValue) return Type;
                // trim the number to the define levels only
                return Type + "_" + Level.Value.ToString();
            }
            return string.Empty;
        }


    }
}
