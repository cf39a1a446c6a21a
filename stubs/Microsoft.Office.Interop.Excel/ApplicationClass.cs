// Stand-in for Excel's application and workbook objects (Microsoft.Office.Interop.Excel; the PIA
// and Excel are not available here). Everything lives in memory: a test makes an ApplicationClass,
// adds workbooks with Workbooks.Add(), fills their sheets, and selects a range through Selection
// or ActiveCell. Formulas are kept as text and never computed, so Calculate() has nothing to do.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public class ApplicationClass : Application
    {
        private object _selection;
        private Range _activeCell;

        public ApplicationClass() { Workbooks = new WorkbooksClass(this); }

        public WorkbooksClass Workbooks { get; }
        public Workbook ActiveWorkbook { get; set; }
        public dynamic ActiveSheet => ((WorkbookClass)ActiveWorkbook)?.ActiveSheet;
        public Window ActiveWindow => ((WorkbookClass)ActiveWorkbook)?.Window;

        public dynamic Selection { get => _selection; set => _selection = value; }

        // The active cell is the top-left cell of the selection unless one was set on its own.
        public Range ActiveCell
        {
            get => _activeCell ?? (_selection is RangeClass r ? new RangeClass(r.Sheet, r.R1, r.C1, r.R1, r.C1) : null);
            set => _activeCell = value;
        }

        public bool ScreenUpdating { get; set; } = true;
        public bool EnableEvents { get; set; } = true;
        public XlCalculation Calculation { get; set; } = XlCalculation.xlCalculationAutomatic;
        public bool DisplayStatusBar { get; set; } = true;
        public bool DisplayAlerts { get; set; } = true;
        public double Left { get; set; }
        public double Top { get; set; }

        /// <summary>What the next InputBox returns; Excel returns false when the user cancels.</summary>
        public object InputBoxAnswer { get; set; } = false;
        public string LastInputBoxPrompt { get; private set; }

        internal RangeClass Clipboard;

        public void Calculate() { }

        public dynamic InputBox(string Prompt, object Title = null, object Default = null, object Left = null, object Top = null, object HelpFile = null, object HelpContextID = null, object Type = null)
        {
            LastInputBoxPrompt = Prompt;
            return InputBoxAnswer;
        }
    }

    public class WorkbooksClass : IEnumerable
    {
        private readonly ApplicationClass _app;
        private readonly List<WorkbookClass> _items = new List<WorkbookClass>();

        internal WorkbooksClass(ApplicationClass app) { _app = app; }

        public int Count => _items.Count;
        public WorkbookClass this[int index] => _items[index - 1];

        /// <summary>A new workbook with one sheet, "Sheet1", which becomes the active workbook.</summary>
        public WorkbookClass Add()
        {
            var wb = new WorkbookClass(_app);
            _items.Add(wb);
            _app.ActiveWorkbook = wb;
            return wb;
        }

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class WorkbookClass : Workbook
    {
        internal readonly ApplicationClass App;
        internal readonly List<WorksheetClass> SheetList = new List<WorksheetClass>();
        internal readonly List<NameClass> NameList = new List<NameClass>();
        internal int SheetCounter;

        internal WorkbookClass(ApplicationClass app)
        {
            App = app;
            ActiveSheet = NewSheet(0);
        }

        public Sheets Worksheets => new SheetsClass(this, null);
        public Names Names => new NamesClass(this, null);
        public dynamic CustomDocumentProperties { get; } = new DocumentPropertiesClass();
        public Window Window { get; } = new WindowClass();
        public Worksheet ActiveSheet { get; internal set; }
        public bool Saved { get; set; }

        /// <summary>Names of the sheets last sent to print preview.</summary>
        public List<string> PrintPreviewed { get; } = new List<string>();

        public void Save() => Saved = true;

        internal WorksheetClass NewSheet(int position)
        {
            string name;
            do { name = "Sheet" + ++SheetCounter; } while (SheetList.Any(s => s.NameIs(name)));
            var sheet = new WorksheetClass(this, name);
            SheetList.Insert(position, sheet);
            return sheet;
        }
    }

    public class WindowClass : Window
    {
        public bool DisplayGridlines { get; set; } = true;
    }

    public class SheetsClass : Sheets
    {
        private readonly WorkbookClass _book;
        private readonly List<WorksheetClass> _subset;

        internal SheetsClass(WorkbookClass book, List<WorksheetClass> subset) { _book = book; _subset = subset; }

        private List<WorksheetClass> Items => _subset ?? _book.SheetList;

        public int Count => Items.Count;
        [System.Runtime.CompilerServices.IndexerName("_Default")]
        public dynamic this[object Index] => Get(Index);

        // Item[name or position], or Item[array of names] for a group of sheets.
        public IndexedProperty<dynamic> Item => new IndexedProperty<dynamic>((a, b) =>
            a is System.Array group ? new SheetsClass(_book, group.Cast<object>().Select(Get).ToList()) : (object)Get(a));

        internal WorksheetClass Get(object index)
        {
            var found = index is string name ? Items.FirstOrDefault(s => s.NameIs(name))
                : index is WorksheetClass w ? w
                : RangeClass.IsNumber(index) && System.Convert.ToInt32(index) >= 1 && System.Convert.ToInt32(index) <= Items.Count ? Items[System.Convert.ToInt32(index) - 1] : null;
            return found ?? throw RangeClass.Error("Invalid sheet index " + index);
        }

        // New sheets go before Before, after After, or else before the active sheet, and become active.
        public dynamic Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            int position = !RangeClass.Absent(Before) ? Get(Before).Index - 1
                : !RangeClass.Absent(After) ? Get(After).Index
                : _book.ActiveSheet == null ? _book.SheetList.Count : ((WorksheetClass)_book.ActiveSheet).Index - 1;
            WorksheetClass sheet = null;
            for (int i = RangeClass.Absent(Count) ? 1 : System.Convert.ToInt32(Count); i > 0; i--) sheet = _book.NewSheet(position);
            _book.ActiveSheet = sheet;
            return sheet;
        }

        public void PrintPreview(object EnableChanges = null)
        {
            _book.PrintPreviewed.Clear();
            _book.PrintPreviewed.AddRange(Items.Select(s => s.Name));
        }

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }
}
