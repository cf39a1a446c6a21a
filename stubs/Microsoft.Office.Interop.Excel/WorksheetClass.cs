// Stand-in for Excel worksheets, defined names and page setup (Microsoft.Office.Interop.Excel; the
// PIA and Excel are not available here). A sheet keeps its cells (value or formula text) and a list
// of format records: each record is a block of cells, a property name (NumberFormat, Font.Bold,
// RowHeight, PageBreak...) and the value last set; reading a property takes the latest record over
// the range's first cell. Inserting and deleting rows moves cells, records and names as Excel does.
// UsedRange covers the cells that hold something.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Holds one sheet in memory: Write converts incoming values into stored cells, Read and
    /// FormatAt return them under the newest matching format record, the row helpers move cells,
    /// records and the workbook's names together, and Resolve, Area and TryParse turn ranges, A1
    /// text and defined names into row and column bounds.
    /// </summary>
    internal class Cell
    {
        public object Value;
        public string Formula;
        public Cell Clone() => (Cell)MemberwiseClone();
    }

    internal class FormatRecord
    {
        public int R1, C1, R2, C2;
        public string Key;
        public object Value;
        public FormatRecord Clone() => (FormatRecord)MemberwiseClone();
    }

    public class WorksheetClass : Worksheet
    {
        private const int MaxRows = RangeClass.MaxRows, MaxColumns = RangeClass.MaxColumns;
        private string _name;
        internal readonly WorkbookClass Book;
        internal Dictionary<(int Row, int Column), Cell> CellMap = new Dictionary<(int, int), Cell>();
        internal List<FormatRecord> Formats = new List<FormatRecord>();

        internal WorksheetClass(WorkbookClass book, string name) { Book = book; Name = name; }

        public string Name
        {
            get => _name;
            set
            {
                if (string.IsNullOrWhiteSpace(value) || value.Length > 31 || value.IndexOfAny(new[] { '[', ']', ':', '*', '?', '/', '\\' }) >= 0
                    || Book.SheetList.Any(s => s != this && s.NameIs(value)))
                    throw RangeClass.Error("Cannot rename a sheet to " + value);
                _name = value;
            }
        }

        internal bool NameIs(string name) => string.Equals(_name, name, StringComparison.OrdinalIgnoreCase);

        public dynamic Parent => Book;
        public int Index => Book.SheetList.IndexOf(this) + 1;
        /// <summary>
        /// Any sheet can be hidden here, including the last visible one, whereas Excel refuses to
        /// hide the only visible sheet.
        /// </summary>
        public XlSheetVisibility Visible { get; set; } = XlSheetVisibility.xlSheetVisible;
        public Range Cells => new RangeClass(this, 1, 1, MaxRows, MaxColumns);
        public Range Rows => new RangeClass(this, 1, 1, MaxRows, MaxColumns, RangeClass.Kind.Rows);
        public Range Columns => new RangeClass(this, 1, 1, MaxRows, MaxColumns, RangeClass.Kind.Columns);
        public IndexedProperty<Range> Range => new IndexedProperty<Range>((a, b) => Resolve(a, b, 0, 0));
        public Names Names => new NamesClass(Book, this);
        public PageSetup PageSetup { get; private set; } = new PageSetupClass();

        /// <summary>
        /// Cells that carry only formatting are left out here, though Excel counts them in
        /// UsedRange.
        /// </summary>
        public Range UsedRange => CellMap.Count == 0
            ? new RangeClass(this, 1, 1, 1, 1)
            : new RangeClass(this, CellMap.Keys.Min(k => k.Row), CellMap.Keys.Min(k => k.Column), CellMap.Keys.Max(k => k.Row), CellMap.Keys.Max(k => k.Column));

        public void Activate() => Book.ActiveSheet = this;

        public void ResetAllPageBreaks() => Formats.RemoveAll(f => f.Key == "PageBreak");

        // The copy is named "<name> (2)" and gets its own copies of the cells, formats, page setup
        // and of the names that refer to this sheet, as local names.
        public void Copy(object Before = null, object After = null)
        {
            // With neither Before nor After this throws, whereas Excel copies the sheet into a new
            // workbook.
            if (RangeClass.Absent(Before) && RangeClass.Absent(After))
                throw new NotSupportedException("Copying a sheet into a new workbook is not kept by this stand-in");
            var sheets = new SheetsClass(Book, null);
            int position = !RangeClass.Absent(Before) ? sheets.Get(Before).Index - 1 : sheets.Get(After).Index;
            int n = 2;
            while (Book.SheetList.Any(s => s.NameIs(_name + " (" + n + ")"))) n++;
            var copy = new WorksheetClass(Book, _name + " (" + n + ")")
            {
                CellMap = CellMap.ToDictionary(e => e.Key, e => e.Value.Clone()),
                Formats = Formats.Select(f => f.Clone()).ToList(),
                PageSetup = ((PageSetupClass)PageSetup).Clone(),
                Visible = Visible
            };
            foreach (var name in Book.NameList.Where(x => x.Target == this && (x.Scope == null || x.Scope == this)).ToList())
                Book.NameList.Add(new NameClass(copy, name.LocalName) { Target = copy, R1 = name.R1, C1 = name.C1, R2 = name.R2, C2 = name.C2 });
            Book.SheetList.Insert(position, copy);
            Book.ActiveSheet = copy;
        }

        public void Delete()
        {
            if (Book.SheetList.Count == 1) throw RangeClass.Error("A workbook must contain at least one sheet");
            Book.SheetList.Remove(this);
            Book.NameList.RemoveAll(x => x.Scope == this);
            foreach (var name in Book.NameList.Where(x => x.Target == this)) name.Target = null;
            if (Book.ActiveSheet == this) Book.ActiveSheet = Book.SheetList[0];
        }

        #region Cells and format records

        internal object Read(int r, int c, RangeClass.ReadAs mode)
        {
            CellMap.TryGetValue((r, c), out var cell);
            if (mode == RangeClass.ReadAs.Formula) return cell == null ? "" : cell.Formula ?? Text(cell.Value);
            var value = cell?.Value ?? cell?.Formula;
            return mode == RangeClass.ReadAs.Value && value is double d && IsDateFormat(FormatAt(r, c, "NumberFormat") as string) ? DateTime.FromOADate(d) : value;
        }

        // Values are stored as Excel stores them: numbers (and numeric text) as double, dates as
        // their serial number, "'text" as text, "=..." as a formula, null or "" as an empty cell.
        internal void Write(int r, int c, object v)
        {
            var key = (r, c);
            if (v == null || v is string e && e.Length == 0) { CellMap.Remove(key); return; }
            if (v is string s)
            {
                if (s[0] == '=') { CellMap[key] = new Cell { Formula = s }; return; }
                if (s[0] == '\'') v = s.Substring(1);
                else if ((FormatAt(r, c, "NumberFormat") as string) != "@")
                {
                    if (double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var number)) v = number;
                    else if (bool.TryParse(s, out var flag)) v = flag;
                }
            }
            else if (v is DateTime date)
            {
                v = date.ToOADate();
                if ((FormatAt(r, c, "NumberFormat") ?? "General") as string == "General") AddFormat(r, c, r, c, "NumberFormat", "m/d/yyyy");
            }
            else if (v is char) v = v.ToString();
            else if (RangeClass.IsNumber(v) || v is Enum) v = Convert.ToDouble(v, CultureInfo.InvariantCulture);
            else if (!(v is bool)) throw RangeClass.Error("Type mismatch: " + v.GetType().Name);
            CellMap[key] = new Cell { Value = v };
        }

        internal static string Text(object value) =>
            value is bool b ? (b ? "TRUE" : "FALSE") : Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";

        private static bool IsDateFormat(string format) =>
            format != null && Regex.Replace(format, "\"[^\"]*\"|\\[[^\\]]*\\]", "").IndexOfAny(new[] { 'd', 'D', 'y', 'Y' }) >= 0;

        internal object FormatAt(int r, int c, string key)
        {
            for (int i = Formats.Count - 1; i >= 0; i--)
            {
                var f = Formats[i];
                if (f.Key == key && f.R1 <= r && r <= f.R2 && f.C1 <= c && c <= f.C2) return f.Value;
            }
            return null;
        }

        internal void AddFormat(int r1, int c1, int r2, int c2, string key, object value)
        {
            Formats.RemoveAll(f => f.Key == key && r1 <= f.R1 && f.R2 <= r2 && c1 <= f.C1 && f.C2 <= c2);
            Formats.Add(new FormatRecord { R1 = r1, C1 = c1, R2 = r2, C2 = c2, Key = key, Value = value });
        }

        // Inserts count rows at row within columns c1..c2; whole rows also move formats and names.
        internal void InsertRows(int row, int count, int c1, int c2)
        {
            // Cells pushed past the last row are silently dropped here, whereas Excel refuses an
            // insert that would push non-blank cells off the sheet.
            CellMap = CellMap.Where(e => !(e.Key.Column >= c1 && e.Key.Column <= c2 && e.Key.Row >= row && e.Key.Row + count > MaxRows))
                .ToDictionary(e => e.Key.Column >= c1 && e.Key.Column <= c2 && e.Key.Row >= row ? (e.Key.Row + count, e.Key.Column) : e.Key, e => e.Value);
            // When the block spans only some columns, formats and names stay where they were here,
            // whereas Excel also shifts the block's formatting and adjusts names that point into
            // it.
            if (c1 != 1 || c2 != MaxColumns) return;
            foreach (var f in Formats) ShiftOnInsert(ref f.R1, ref f.R2, row, count);
            foreach (var n in Book.NameList.Where(x => x.Target == this)) ShiftOnInsert(ref n.R1, ref n.R2, row, count);
        }

        private static void ShiftOnInsert(ref int a1, ref int a2, int row, int count)
        {
            if (a1 == 1 && a2 == MaxRows) return;
            if (row <= a1) a1 += count;
            if (row <= a2) a2 = Math.Min(a2 + count, MaxRows);
            a1 = Math.Min(a1, MaxRows);
        }

        // Deletes rows r1..r2 within columns c1..c2, moving what is below up; a name whose rows are
        // all deleted becomes #REF!.
        internal void DeleteRows(int r1, int r2, int c1, int c2)
        {
            int count = r2 - r1 + 1;
            CellMap = CellMap.Where(e => !(e.Key.Column >= c1 && e.Key.Column <= c2 && e.Key.Row >= r1 && e.Key.Row <= r2))
                .ToDictionary(e => e.Key.Column >= c1 && e.Key.Column <= c2 && e.Key.Row > r2 ? (e.Key.Row - count, e.Key.Column) : e.Key, e => e.Value);
            // As with inserts, a delete over only some columns leaves formats and names unmoved
            // here, unlike Excel.
            if (c1 != 1 || c2 != MaxColumns) return;
            Formats.RemoveAll(f => !ShiftOnDelete(ref f.R1, ref f.R2, r1, r2));
            foreach (var n in Book.NameList.Where(x => x.Target == this))
                if (!ShiftOnDelete(ref n.R1, ref n.R2, r1, r2)) n.Target = null;
        }

        private static bool ShiftOnDelete(ref int a1, ref int a2, int d1, int d2)
        {
            if ((a1 == 1 && a2 == MaxRows) || a2 < d1) return true;
            int count = d2 - d1 + 1;
            if (a1 > d2) { a1 -= count; a2 -= count; return true; }
            int n1 = a1 < d1 ? a1 : d1, n2 = a2 > d2 ? a2 - count : d1 - 1;
            a1 = n1; a2 = n2;
            return n2 >= n1;
        }

        #endregion

        #region Addresses

        internal Range Resolve(object cell1, object cell2, int rowBase, int columnBase)
        {
            var a = Area(cell1, rowBase, columnBase);
            if (RangeClass.Absent(cell2)) return new RangeClass(a.sheet, a.r1, a.c1, a.r2, a.c2);
            var b = Area(cell2, rowBase, columnBase);
            return new RangeClass(this, Math.Min(a.r1, b.r1), Math.Min(a.c1, b.c1), Math.Max(a.r2, b.r2), Math.Max(a.c2, b.c2));
        }

        // A Range, an A1 address (relative to rowBase/columnBase, as Range.Range reads it) or a defined name.
        private (WorksheetClass sheet, int r1, int c1, int r2, int c2) Area(object reference, int rowBase, int columnBase)
        {
            if (reference is RangeClass r) return (r.Sheet, r.R1, r.C1, r.R2, r.C2);
            var text = reference as string ?? throw RangeClass.Error("Invalid range reference");
            if (TryParse(text, out var a))
                return (this, a.r1 + rowBase, a.c1 + columnBase, Math.Min(a.r2 + rowBase, MaxRows), Math.Min(a.c2 + columnBase, MaxColumns));
            var name = Book.NameList.FirstOrDefault(x => x.Scope == this && x.Is(text)) ?? Book.NameList.FirstOrDefault(x => x.Scope == null && x.Is(text));
            var target = (RangeClass)(name ?? throw RangeClass.Error("No range or name " + text)).RefersToRange;
            return (target.Sheet, target.R1, target.C1, target.R2, target.C2);
        }

        private static readonly Regex Part = new Regex(@"^\$?([A-Za-z]{1,3})?\$?([0-9]{1,7})?$");

        // "A1", "A1:C3", "4:6" (whole rows) or "B:D" (whole columns), with or without $.
        internal static bool TryParse(string address, out (int r1, int c1, int r2, int c2) area)
        {
            area = default;
            var parts = address.Split(':');
            if (parts.Length > 2) return false;
            var m = parts.Select(p => Part.Match(p.Trim())).ToArray();
            if (m.Any(x => !x.Success || (!x.Groups[1].Success && !x.Groups[2].Success))) return false;
            bool hasColumn = m[0].Groups[1].Success, hasRow = m[0].Groups[2].Success;
            if (m.Any(x => x.Groups[1].Success != hasColumn || x.Groups[2].Success != hasRow) || (parts.Length == 1 && !(hasColumn && hasRow))) return false;
            var last = m[m.Length - 1];
            area = (hasRow ? int.Parse(m[0].Groups[2].Value) : 1, hasColumn ? ColumnNumber(m[0].Groups[1].Value) : 1,
                    hasRow ? int.Parse(last.Groups[2].Value) : MaxRows, hasColumn ? ColumnNumber(last.Groups[1].Value) : MaxColumns);
            if (area.r1 > area.r2) area = (area.r2, area.c1, area.r1, area.c2);
            if (area.c1 > area.c2) area = (area.r1, area.c2, area.r2, area.c1);
            return area.r1 >= 1 && area.r2 <= MaxRows && area.c2 <= MaxColumns;
        }

        internal static int ColumnNumber(string letters) => letters.ToUpperInvariant().Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1);

        internal static string ColumnName(int column)
        {
            var name = "";
            for (; column > 0; column = (column - 1) / 26) name = (char)('A' + (column - 1) % 26) + name;
            return name;
        }

        #endregion
    }

    public class NameClass : Name
    {
        internal readonly WorksheetClass Scope;
        internal readonly string LocalName;
        internal WorksheetClass Target;
        internal int R1, C1, R2, C2;

        internal NameClass(WorksheetClass scope, string localName) { Scope = scope; LocalName = localName; }

        internal bool Is(string name) => string.Equals(LocalName, name, StringComparison.OrdinalIgnoreCase);

        // A sheet-level name reads as Sheet!Name, the sheet name quoted only when it needs quotes.
        public string Name => Scope == null ? LocalName
            : (Regex.IsMatch(Scope.Name, @"^[A-Za-z_][A-Za-z0-9_.]*$") ? Scope.Name : "'" + Scope.Name.Replace("'", "''") + "'") + "!" + LocalName;

        public Range RefersToRange => Target == null ? throw RangeClass.Error("The name " + LocalName + " refers to #REF!") : new RangeClass(Target, R1, C1, R2, C2);
    }

    public class NamesClass : Names
    {
        private readonly WorkbookClass _book;
        private readonly WorksheetClass _scope;

        internal NamesClass(WorkbookClass book, WorksheetClass scope) { _book = book; _scope = scope; }

        private IEnumerable<NameClass> Items => _book.NameList.Where(n => _scope == null || n.Scope == _scope);

        public int Count => Items.Count();

        // RefersTo is a Range or a formula such as "=Index!$B$2:$B$9"; adding an existing name redefines it.
        public Name Add(object Name = null, object RefersTo = null)
        {
            var localName = (string)Name;
            if (string.IsNullOrWhiteSpace(localName) || WorksheetClass.TryParse(localName, out _)) throw RangeClass.Error("Invalid name " + localName);
            RangeClass target;
            if (RefersTo is RangeClass r) target = r;
            else
            {
                var text = ((string)RefersTo ?? throw RangeClass.Error("RefersTo is required")).TrimStart('=');
                int bang = text.LastIndexOf('!');
                var sheet = bang < 0 ? _scope ?? (WorksheetClass)_book.ActiveSheet : new SheetsClass(_book, null).Get(text.Substring(0, bang).Trim('\'').Replace("''", "'"));
                target = (RangeClass)sheet.Range[text.Substring(bang + 1)];
            }
            var name = _book.NameList.FirstOrDefault(n => n.Scope == _scope && n.Is(localName));
            if (name == null) _book.NameList.Add(name = new NameClass(_scope, localName));
            name.Target = target.Sheet;
            name.R1 = target.R1; name.C1 = target.C1; name.R2 = target.R2; name.C2 = target.C2;
            return name;
        }

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    public class PageSetupClass : PageSetup
    {
        private object _printQuality = 600;
        public XlPageOrientation Orientation { get; set; } = XlPageOrientation.xlPortrait;
        public dynamic Zoom { get; set; } = 100;
        public dynamic FitToPagesWide { get; set; } = 1;
        public dynamic FitToPagesTall { get; set; } = 1;
        /// <summary>
        /// Margins start at 0 here, whereas a new Excel sheet has non-zero default margins.
        /// </summary>
        public double HeaderMargin { get; set; }
        public double TopMargin { get; set; }
        public double LeftMargin { get; set; }
        public double RightMargin { get; set; }
        public double BottomMargin { get; set; }
        public string PrintTitleRows { get; set; } = "";
        public string LeftFooter { get; set; } = "";
        public string CenterFooter { get; set; } = "";
        public string RightFooter { get; set; } = "";
        /// <summary>
        /// Index is ignored here and a single value is kept, whereas Excel reads Index 1 as
        /// horizontal and 2 as vertical quality and returns both as a two-element array when Index
        /// is omitted.
        /// </summary>
        public dynamic get_PrintQuality(object Index = null) => _printQuality;
        public void set_PrintQuality(object Index, object RHS) => _printQuality = RHS;
        internal PageSetupClass Clone() => (PageSetupClass)MemberwiseClone();
    }
}
