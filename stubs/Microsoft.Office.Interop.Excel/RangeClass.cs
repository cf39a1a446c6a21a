// Stand-in for Excel ranges, fonts, fills and borders (Microsoft.Office.Interop.Excel; the PIA and
// Excel are not available here). A range is a block of cells on a WorksheetClass; a Rows or Columns
// range indexes by row or column. Values read from more than one cell come back as Excel gives
// them: a 1-based object[,]. Formatting properties are stored as format records on the sheet
// (see WorksheetClass); AutoFit has no layout to measure and changes nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public class RangeClass : Range
    {
        internal const int MaxRows = 1048576, MaxColumns = 16384;
        internal enum Kind { Cells, Rows, Columns }
        internal enum ReadAs { Value2, Value, Formula }

        // Excel's #N/A as Value2 returns it: the error code as an int.
        internal const int ErrorNA = -2146826246;

        internal readonly WorksheetClass Sheet;
        internal readonly int R1, C1, R2, C2;
        private readonly Kind _kind;

        internal RangeClass(WorksheetClass sheet, int r1, int c1, int r2, int c2, Kind kind = Kind.Cells)
        {
            if (r1 < 1 || c1 < 1 || r2 > MaxRows || c2 > MaxColumns || r2 < r1 || c2 < c1) throw Error("The range is outside the sheet");
            Sheet = sheet; R1 = r1; C1 = c1; R2 = r2; C2 = c2; _kind = kind;
        }

        internal static COMException Error(string message) => new COMException(message, unchecked((int)0x800A03EC));
        internal static bool Absent(object o) => o == null || o is Missing;
        internal static bool IsNumber(object o) => o != null && Type.GetTypeCode(o.GetType()) >= TypeCode.SByte && Type.GetTypeCode(o.GetType()) <= TypeCode.Decimal;

        private int Height => R2 - R1 + 1;
        private int Width => C2 - C1 + 1;
        private bool WholeRows => C1 == 1 && C2 == MaxColumns;
        private bool WholeColumns => R1 == 1 && R2 == MaxRows;
        private bool Contains(int r, int c) => R1 <= r && r <= R2 && C1 <= c && c <= C2;
        private RangeClass At(int r, int c) => new RangeClass(Sheet, r, c, r, c);
        private static int ToInt(object o, bool column = false) => column && o is string s ? WorksheetClass.ColumnNumber(s) : Convert.ToInt32(o, CultureInfo.InvariantCulture);

        public dynamic this[object RowIndex, object ColumnIndex = null]
        {
            get
            {
                if (!Absent(ColumnIndex)) return At(R1 + ToInt(RowIndex) - 1, C1 + ToInt(ColumnIndex, true) - 1);
                int i = ToInt(RowIndex);
                if (_kind == Kind.Rows) return new RangeClass(Sheet, R1 + i - 1, C1, R1 + i - 1, C2, Kind.Rows);
                if (_kind == Kind.Columns) return new RangeClass(Sheet, R1, C1 + i - 1, R2, C1 + i - 1, Kind.Columns);
                if (i < 1) throw Error("Invalid cell index " + i);
                return At(R1 + (i - 1) / Width, C1 + (i - 1) % Width);
            }
        }

        #region Values

        public dynamic Value { get => Read(ReadAs.Value); set => Write((object)value); }
        public dynamic Value2 { get => Read(ReadAs.Value2); set => Write((object)value); }
        public dynamic Formula { get => Read(ReadAs.Formula); set => Write((object)value); }

        private object Read(ReadAs mode)
        {
            if (Height == 1 && Width == 1) return Sheet.Read(R1, C1, mode);
            var values = (object[,])Array.CreateInstance(typeof(object), new[] { Height, Width }, new[] { 1, 1 });
            for (int r = 1; r <= Height; r++)
                for (int c = 1; c <= Width; c++) values[r, c] = Sheet.Read(R1 + r - 1, C1 + c - 1, mode);
            return values;
        }

        // An array fills the range from its first element whatever its lower bounds; a single row or
        // column repeats across a larger range, and cells beyond a longer side get #N/A.
        private void Write(object value)
        {
            if (!(value is Array a))
            {
                for (int r = R1; r <= R2; r++) for (int c = C1; c <= C2; c++) Sheet.Write(r, c, value);
                return;
            }
            bool flat = a.Rank == 1;
            int rows = flat ? 1 : a.GetLength(0), cols = flat ? a.GetLength(0) : a.GetLength(1);
            for (int r = 0; r < Height; r++)
                for (int c = 0; c < Width; c++)
                {
                    int i = rows == 1 ? 0 : r, j = cols == 1 ? 0 : c;
                    Sheet.Write(R1 + r, C1 + c, i >= rows || j >= cols ? ErrorNA
                        : flat ? a.GetValue(a.GetLowerBound(0) + j) : a.GetValue(a.GetLowerBound(0) + i, a.GetLowerBound(1) + j));
                }
        }

        public dynamic ClearContents()
        {
            foreach (var key in Sheet.CellMap.Keys.Where(k => Contains(k.Row, k.Column)).ToList()) Sheet.CellMap.Remove(key);
            return true;
        }

        #endregion

        #region Shape

        public Range Cells => new RangeClass(Sheet, R1, C1, R2, C2);
        public Range Rows => new RangeClass(Sheet, R1, C1, R2, C2, Kind.Rows);
        public Range Columns => new RangeClass(Sheet, R1, C1, R2, C2, Kind.Columns);
        public Range EntireRow => new RangeClass(Sheet, R1, 1, R2, MaxColumns);
        public Range EntireColumn => new RangeClass(Sheet, 1, C1, MaxRows, C2);
        /// <summary>
        /// Past int.MaxValue cells the count is capped here, where Excel raises an overflow error
        /// for Count and gives the full number only through CountLarge.
        /// </summary>
        public int Count => _kind == Kind.Rows ? Height : _kind == Kind.Columns ? Width : (int)Math.Min((long)Height * Width, int.MaxValue);
        public int Row => R1;
        public int Column => C1;
        public dynamic Parent => Sheet;

        public IndexedProperty<Range> Resize => new IndexedProperty<Range>(get_Resize);
        public IndexedProperty<Range> Offset => new IndexedProperty<Range>((rows, columns) =>
        {
            int dr = Absent(rows) ? 0 : ToInt(rows), dc = Absent(columns) ? 0 : ToInt(columns);
            return new RangeClass(Sheet, R1 + dr, C1 + dc, R2 + dr, C2 + dc);
        });

        public Range get_Resize(object RowSize = null, object ColumnSize = null) =>
            new RangeClass(Sheet, R1, C1, R1 + (Absent(RowSize) ? Height : ToInt(RowSize)) - 1, C1 + (Absent(ColumnSize) ? Width : ToInt(ColumnSize)) - 1);

        // Addresses are read relative to this range's top-left cell, as Range.Range does in Excel.
        public Range get_Range(object Cell1, object Cell2 = null) => Sheet.Resolve(Cell1, Cell2, R1 - 1, C1 - 1);

        /// <summary>
        /// External and RelativeTo are ignored here; in Excel, External set to true adds the
        /// workbook and sheet name in front of the address.
        /// </summary>
        public string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null)
        {
            string row(int r) => (RowAbsolute is bool b && !b ? "" : "$") + r;
            string col(int c) => (ColumnAbsolute is bool b && !b ? "" : "$") + WorksheetClass.ColumnName(c);
            if (WholeRows) return row(R1) + ":" + row(R2);
            if (WholeColumns) return col(C1) + ":" + col(C2);
            return col(C1) + row(R1) + (Height == 1 && Width == 1 ? "" : ":" + col(C2) + row(R2));
        }

        #endregion

        #region Find, sort, insert, delete, copy

        // Searches row by row from the cell after After (by default after the top-left cell, which is
        // looked at last). Without LookAt the match is on part of the text, as Excel starts out.
        public Range Find(object What, object After = null, object LookIn = null, object LookAt = null, object SearchOrder = null, XlSearchDirection SearchDirection = XlSearchDirection.xlNext, object MatchCase = null, object MatchByte = null, object SearchFormat = null)
        {
            // SearchOrder, SearchDirection, MatchByte and SearchFormat are ignored, so the search
            // always runs forward by rows, whereas Excel can also search by columns or backward.
            var what = WorksheetClass.Text(What);
            bool formulas = !(LookIn is XlFindLookIn l) || l == XlFindLookIn.xlFormulas;
            bool whole = LookAt is XlLookAt k && k == XlLookAt.xlWhole;
            var comparison = MatchCase is bool mc && mc ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            var start = After is RangeClass a ? (a.R1, a.C1) : (R1, C1);
            var cells = Sheet.CellMap.Where(e => Contains(e.Key.Row, e.Key.Column)).OrderBy(e => e.Key.Row).ThenBy(e => e.Key.Column).ToList();
            bool afterStart(KeyValuePair<(int Row, int Column), Cell> e) => e.Key.Row > start.Item1 || e.Key.Row == start.Item1 && e.Key.Column > start.Item2;
            foreach (var e in cells.Where(afterStart).Concat(cells.Where(e => !afterStart(e))))
            {
                var text = formulas && e.Value.Formula != null ? e.Value.Formula : WorksheetClass.Text(e.Value.Value ?? e.Value.Formula);
                if (whole ? string.Equals(text, what, comparison) : text.IndexOf(what, comparison) >= 0) return At(e.Key.Row, e.Key.Column);
            }
            return null;
        }

        // Reorders the rows of this range by up to three key columns (a Range or an address). As in
        // Excel, numbers come before text before TRUE/FALSE before errors, text ignores case, blanks
        // go last in either order, and equal rows keep their order.
        public dynamic Sort(object Key1, XlSortOrder Order1, object Key2, object Type, XlSortOrder Order2, object Key3, XlSortOrder Order3, XlYesNoGuess Header, object OrderCustom, object MatchCase, XlSortOrientation Orientation, XlSortMethod SortMethod)
        {
            // Header, OrderCustom, MatchCase, Orientation and SortMethod are ignored: every row of
            // the range is sorted and text never by case, whereas Excel can leave a header row in
            // place or sort columns left to right.
            var keys = new[] { (Key1, Order1), (Key2, Order2), (Key3, Order3) }.Where(k => !Absent(k.Item1))
                .Select(k => (column: ((RangeClass)Sheet.Resolve(k.Item1, null, 0, 0)).C1, descending: k.Item2 == XlSortOrder.xlDescending)).ToList();
            var inside = Sheet.CellMap.Where(e => Contains(e.Key.Row, e.Key.Column)).ToList();
            var rows = Enumerable.Range(R1, Height).Select(r => inside.Where(e => e.Key.Row == r).ToDictionary(e => e.Key.Column, e => e.Value)).ToList();
            object key(Dictionary<int, Cell> row, int column) => row.TryGetValue(column, out var cell) ? cell.Value ?? cell.Formula : null;
            var order = Enumerable.Range(0, rows.Count).ToList();
            order.Sort((x, y) =>
            {
                foreach (var k in keys)
                {
                    int c = CompareForSort(key(rows[x], k.column), key(rows[y], k.column), k.descending);
                    if (c != 0) return c;
                }
                return x.CompareTo(y);
            });
            // Only cell contents move; format records on the sheet stay where they are, whereas
            // Excel's sort carries each cell's formatting along with its row.
            foreach (var e in inside) Sheet.CellMap.Remove(e.Key);
            for (int i = 0; i < order.Count; i++)
                foreach (var e in rows[order[i]]) Sheet.CellMap[(R1 + i, e.Key)] = e.Value;
            return true;
        }

        private static int CompareForSort(object x, object y, bool descending)
        {
            if (x == null || y == null) return x == null ? (y == null ? 0 : 1) : -1;
            int rank(object o) => o is double ? 0 : o is string ? 1 : o is bool ? 2 : 3;
            int c = rank(x) != rank(y) ? rank(x).CompareTo(rank(y))
                : x is string s ? string.Compare(s, (string)y, StringComparison.CurrentCultureIgnoreCase)
                : ((IComparable)x).CompareTo(y);
            return descending ? -c : c;
        }

        // Whole rows are inserted or deleted as rows; any other range moves the cells below it within
        // its own columns.
        public dynamic Insert(object Shift = null, object CopyOrigin = null)
        {
            // Shift and CopyOrigin are ignored, so a range that is not whole rows always pushes
            // cells down, whereas Excel can also shift them to the right.
            if (WholeColumns && !WholeRows) throw new NotSupportedException("Inserting columns is not kept by this stand-in");
            Sheet.InsertRows(R1, Height, C1, C2);
            return true;
        }

        public dynamic Delete(object Shift = null)
        {
            // Shift is ignored, so cells below always move up to fill the gap, whereas Excel can
            // also pull cells in from the right.
            if (WholeColumns && !WholeRows) throw new NotSupportedException("Deleting columns is not kept by this stand-in");
            Sheet.DeleteRows(R1, R2, C1, C2);
            return true;
        }

        // Without a destination the range waits on the application's clipboard for PasteSpecial.
        public dynamic Copy(object Destination = null)
        {
            if (Destination is RangeClass d) d.PasteFrom(this);
            else Sheet.Book.App.Clipboard = this;
            return true;
        }

        public dynamic PasteSpecial(XlPasteType Paste = XlPasteType.xlPasteAll, XlPasteSpecialOperation Operation = XlPasteSpecialOperation.xlPasteSpecialOperationNone, object SkipBlanks = null, object Transpose = null)
        {
            // Paste, Operation, SkipBlanks and Transpose are ignored, so values and formats are
            // always pasted unchanged, whereas Excel can paste values only, combine them
            // arithmetically or transpose them.
            PasteFrom(Sheet.Book.App.Clipboard ?? throw Error("Nothing has been copied"));
            return true;
        }

        // Pastes values and formats; a destination that is a whole multiple of the source is tiled
        // with it. Column widths and hidden columns stay with their columns.
        private void PasteFrom(RangeClass source)
        {
            var cells = source.Sheet.CellMap.Where(e => source.Contains(e.Key.Row, e.Key.Column))
                .Select(e => (r: e.Key.Row - source.R1, c: e.Key.Column - source.C1, cell: e.Value)).ToList();
            var formats = source.Sheet.Formats
                .Where(f => f.Key != "ColumnWidth" && f.Key != "ColumnHidden" && f.R1 <= source.R2 && f.R2 >= source.R1 && f.C1 <= source.C2 && f.C2 >= source.C1)
                .Select(f => (r1: Math.Max(f.R1, source.R1) - source.R1, c1: Math.Max(f.C1, source.C1) - source.C1, r2: Math.Min(f.R2, source.R2) - source.R1, c2: Math.Min(f.C2, source.C2) - source.C1, f.Key, f.Value)).ToList();
            int h = source.Height, w = source.Width;
            int down = Height % h == 0 ? Height / h : 1, across = Width % w == 0 ? Width / w : 1;
            for (int i = 0; i < down; i++)
                for (int j = 0; j < across; j++)
                {
                    int r0 = R1 + i * h, c0 = C1 + j * w;
                    if (r0 + h - 1 > MaxRows || c0 + w - 1 > MaxColumns) continue;
                    new RangeClass(Sheet, r0, c0, r0 + h - 1, c0 + w - 1).ClearContents();
                    foreach (var x in cells) Sheet.CellMap[(r0 + x.r, c0 + x.c)] = x.cell.Clone();
                    foreach (var f in formats) Sheet.AddFormat(r0 + f.r1, c0 + f.c1, r0 + f.r2, c0 + f.c2, f.Key, f.Value);
                }
        }

        #endregion

        #region Formatting

        /// <summary>
        /// Every format is read from the top-left cell alone, whereas Excel gives null for a
        /// property such as Font.Bold when it differs across the range.
        /// </summary>
        internal object GetFormat(string key, object byDefault) => Sheet.FormatAt(R1, C1, key) ?? byDefault;

        internal void SetFormat(string key, object value) => Sheet.AddFormat(R1, C1, R2, C2, key, value);

        /// <summary>
        /// Merging only records a format: Across is ignored and every cell keeps its value, whereas
        /// Excel merges each row on its own when Across is true and keeps only the top-left value.
        /// </summary>
        public void Merge(object Across = null) => SetFormat("MergeCells", true);
        public void UnMerge() => SetFormat("MergeCells", false);
        public dynamic MergeCells => GetFormat("MergeCells", false);
        public dynamic AutoFit() => true;

        // Only whole rows or whole columns can be hidden, as in Excel.
        public dynamic Hidden
        {
            get => WholeRows ? GetFormat("RowHidden", false) : WholeColumns ? GetFormat("ColumnHidden", false) : throw Error("Unable to get the Hidden property");
            set
            {
                if (WholeRows) SetFormat("RowHidden", (object)value);
                else if (WholeColumns) SetFormat("ColumnHidden", (object)value);
                else throw Error("Unable to set the Hidden property");
            }
        }

        /// <summary>
        /// Row heights and column widths that were never set read as fixed numbers here, whereas
        /// Excel takes them from the sheet's standard width and its font.
        /// </summary>
        public dynamic RowHeight { get => Sheet.FormatAt(R1, 1, "RowHeight") ?? 15.0; set => Sheet.AddFormat(R1, 1, R2, MaxColumns, "RowHeight", (object)value); }
        public dynamic ColumnWidth { get => Sheet.FormatAt(1, C1, "ColumnWidth") ?? 8.43; set => Sheet.AddFormat(1, C1, MaxRows, C2, "ColumnWidth", (object)value); }
        public int PageBreak { get => (int)(Sheet.FormatAt(R1, 1, "PageBreak") ?? (int)XlPageBreak.xlPageBreakNone); set => Sheet.AddFormat(R1, 1, R2, MaxColumns, "PageBreak", value); }
        public dynamic WrapText { get => GetFormat("WrapText", false); set => SetFormat("WrapText", (object)value); }
        public dynamic NumberFormat { get => GetFormat("NumberFormat", "General"); set => SetFormat("NumberFormat", (object)value); }
        public dynamic HorizontalAlignment { get => GetFormat("HorizontalAlignment", 1); set => SetFormat("HorizontalAlignment", (object)value); }
        public dynamic VerticalAlignment { get => GetFormat("VerticalAlignment", -4107); set => SetFormat("VerticalAlignment", (object)value); }
        public dynamic IndentLevel { get => GetFormat("IndentLevel", 0); set => SetFormat("IndentLevel", (object)value); }

        public Font Font => new FontClass(this);
        public Interior Interior => new InteriorClass(this);
        public Borders Borders => new BordersClass(this);

        #endregion
    }

    public class FontClass : Font
    {
        private readonly RangeClass _range;
        internal FontClass(RangeClass range) { _range = range; }
        public dynamic Name { get => _range.GetFormat("Font.Name", "Calibri"); set => _range.SetFormat("Font.Name", (object)value); }
        public dynamic Size { get => _range.GetFormat("Font.Size", 11.0); set => _range.SetFormat("Font.Size", (object)value); }
        public dynamic Bold { get => _range.GetFormat("Font.Bold", false); set => _range.SetFormat("Font.Bold", (object)value); }
        public dynamic Color { get => _range.GetFormat("Font.Color", 0.0); set => _range.SetFormat("Font.Color", (object)value); }
    }

    public class InteriorClass : Interior
    {
        private readonly RangeClass _range;
        internal InteriorClass(RangeClass range) { _range = range; }
        public dynamic Color { get => _range.GetFormat("Interior.Color", 16777215.0); set => _range.SetFormat("Interior.Color", (object)value); }
        public dynamic ColorIndex { get => _range.GetFormat("Interior.ColorIndex", -4142); set => _range.SetFormat("Interior.ColorIndex", (object)value); }
    }

    // Setting LineStyle or Color on the collection sets every edge and inside line; reading it gives
    // null when they differ, as Excel does.
    public class BordersClass : Borders
    {
        private static readonly XlBordersIndex[] All = (XlBordersIndex[])Enum.GetValues(typeof(XlBordersIndex));
        private readonly RangeClass _range;
        internal BordersClass(RangeClass range) { _range = range; }
        public Border this[XlBordersIndex Index] => new BorderClass(_range, Index);
        public dynamic LineStyle { get => Get("LineStyle"); set => Set("LineStyle", (object)value); }
        public dynamic Color { get => Get("Color"); set => Set("Color", (object)value); }

        private object Get(string property)
        {
            var values = All.Select(i => BorderClass.Read(_range, i, property)).Distinct().ToList();
            return values.Count == 1 ? values[0] : null;
        }

        private void Set(string property, object value)
        {
            foreach (var i in All) _range.SetFormat("Border." + i + "." + property, value);
        }
    }

    public class BorderClass : Border
    {
        private readonly RangeClass _range;
        private readonly XlBordersIndex _index;
        internal BorderClass(RangeClass range, XlBordersIndex index) { _range = range; _index = index; }

        internal static object Read(RangeClass range, XlBordersIndex index, string property) =>
            range.GetFormat("Border." + index + "." + property, property == "LineStyle" ? (object)XlLineStyle.xlLineStyleNone : property == "Weight" ? (object)XlBorderWeight.xlThin : 0.0);

        public dynamic LineStyle { get => Read(_range, _index, "LineStyle"); set => _range.SetFormat("Border." + _index + ".LineStyle", (object)value); }
        public dynamic Color { get => Read(_range, _index, "Color"); set => _range.SetFormat("Border." + _index + ".Color", (object)value); }
        public dynamic Weight { get => Read(_range, _index, "Weight"); set => _range.SetFormat("Border." + _index + ".Weight", (object)value); }
    }
}
