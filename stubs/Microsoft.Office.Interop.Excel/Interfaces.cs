// Stand-in for the Excel primary interop assembly (Microsoft.Office.Interop.Excel; not served
// here): the interfaces and enums the add-in uses, shaped as with "Embed Interop Types", where
// VARIANT members are dynamic and COM indexed properties (Range[..], Resize[..], Offset[..],
// Item[..]) are reached through IndexedProperty. The in-memory classes behind them are in
// ApplicationClass.cs, WorksheetClass.cs and RangeClass.cs.
using System;
using System.Collections;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Each enum declares only some of Excel's members; XlBordersIndex lacks the two diagonal
    /// borders that Excel's enum has, so the border loops in RangeClass.cs cover just these six
    /// edges and inside lines.
    /// </summary>
    public enum XlBordersIndex { xlEdgeLeft = 7, xlEdgeTop = 8, xlEdgeBottom = 9, xlEdgeRight = 10, xlInsideVertical = 11, xlInsideHorizontal = 12 }
    public enum XlLineStyle { xlContinuous = 1, xlLineStyleNone = -4142 }
    public enum XlSheetVisibility { xlSheetVisible = -1, xlSheetHidden = 0 }
    public enum XlBorderWeight { xlThin = 2, xlThick = 4 }
    public enum XlPageBreak { xlPageBreakManual = -4135, xlPageBreakNone = -4142 }
    public enum XlVAlign { xlVAlignCenter = -4108, xlVAlignTop = -4160 }
    public enum XlHAlign { xlHAlignCenter = -4108, xlHAlignLeft = -4131 }
    public enum XlPageOrientation { xlPortrait = 1, xlLandscape = 2 }
    public enum XlLookAt { xlWhole = 1, xlPart = 2 }
    public enum XlFindLookIn { xlFormulas = -4123, xlValues = -4163 }
    public enum XlCalculation { xlCalculationAutomatic = -4105, xlCalculationManual = -4135 }
    public enum XlSortOrder { xlAscending = 1, xlDescending = 2 }
    public enum XlYesNoGuess { xlNo = 2 }
    public enum XlSortOrientation { xlSortColumns = 1 }
    public enum XlSortMethod { xlPinYin = 1 }
    public enum XlSearchDirection { xlNext = 1 }
    public enum XlReferenceStyle { xlA1 = 1 }
    public enum XlPasteType { xlPasteAll = -4104 }
    public enum XlPasteSpecialOperation { xlPasteSpecialOperationNone = -4142 }

    /// <summary>A COM indexed property such as Range.Resize[rows, columns]; absent arguments may be left out or passed as Type.Missing.</summary>
    public sealed class IndexedProperty<T>
    {
        private readonly Func<object, object, T> _get;
        public IndexedProperty(Func<object, object, T> get) { _get = get; }
        public T this[object Index1, object Index2 = null] => _get(Index1, Index2);
    }

    /// <summary>
    /// Only part of Excel's application interface is declared; Workbooks exists on ApplicationClass
    /// alone, so code typed against this interface cannot reach it.
    /// </summary>
    public interface _Application
    {
        Workbook ActiveWorkbook { get; }
        dynamic ActiveSheet { get; }
        Range ActiveCell { get; }
        dynamic Selection { get; }
        Window ActiveWindow { get; }
        bool ScreenUpdating { get; set; }
        bool EnableEvents { get; set; }
        XlCalculation Calculation { get; set; }
        bool DisplayStatusBar { get; set; }
        bool DisplayAlerts { get; set; }
        double Left { get; set; }
        double Top { get; set; }
        void Calculate();
        dynamic InputBox(string Prompt, object Title = null, object Default = null, object Left = null, object Top = null, object HelpFile = null, object HelpContextID = null, object Type = null);
    }

    public interface Application : _Application { }

    public interface Window
    {
        bool DisplayGridlines { get; set; }
    }

    public interface _Workbook
    {
        Sheets Worksheets { get; }
        Names Names { get; }
        dynamic CustomDocumentProperties { get; }
        void Save();
    }

    public interface Workbook : _Workbook { }

    public interface Sheets : IEnumerable
    {
        int Count { get; }
        [IndexerName("_Default")]
        dynamic this[object Index] { get; }
        IndexedProperty<dynamic> Item { get; }
        dynamic Add(object Before = null, object After = null, object Count = null, object Type = null);
        void PrintPreview(object EnableChanges = null);
    }

    public interface _Worksheet
    {
        string Name { get; set; }
        dynamic Parent { get; }
        int Index { get; }
        XlSheetVisibility Visible { get; set; }
        Range Cells { get; }
        Range Rows { get; }
        Range Columns { get; }
        IndexedProperty<Range> Range { get; }
        Range UsedRange { get; }
        Names Names { get; }
        PageSetup PageSetup { get; }
        void Copy(object Before = null, object After = null);
        void Delete();
        void Activate();
        void ResetAllPageBreaks();
    }

    public interface Worksheet : _Worksheet { }

    public interface Range
    {
        [IndexerName("_Default")]
        dynamic this[object RowIndex, object ColumnIndex = null] { get; }
        dynamic Value { get; set; }
        dynamic Value2 { get; set; }
        dynamic Formula { get; set; }
        Range Cells { get; }
        Range Rows { get; }
        Range Columns { get; }
        Range EntireRow { get; }
        Range EntireColumn { get; }
        int Count { get; }
        int Row { get; }
        int Column { get; }
        dynamic Parent { get; }
        IndexedProperty<Range> Resize { get; }
        IndexedProperty<Range> Offset { get; }
        Range get_Resize(object RowSize = null, object ColumnSize = null);
        Range get_Range(object Cell1, object Cell2 = null);
        string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null);
        Range Find(object What, object After = null, object LookIn = null, object LookAt = null, object SearchOrder = null, XlSearchDirection SearchDirection = XlSearchDirection.xlNext, object MatchCase = null, object MatchByte = null, object SearchFormat = null);
        dynamic ClearContents();
        dynamic Insert(object Shift = null, object CopyOrigin = null);
        dynamic Delete(object Shift = null);
        dynamic Copy(object Destination = null);
        dynamic PasteSpecial(XlPasteType Paste = XlPasteType.xlPasteAll, XlPasteSpecialOperation Operation = XlPasteSpecialOperation.xlPasteSpecialOperationNone, object SkipBlanks = null, object Transpose = null);
        /// <summary>
        /// Every argument is required here, and Excel's DataOption1 to DataOption3 arguments are
        /// absent, whereas Excel's Sort takes all of its arguments as optional.
        /// </summary>
        dynamic Sort(object Key1, XlSortOrder Order1, object Key2, object Type, XlSortOrder Order2, object Key3, XlSortOrder Order3, XlYesNoGuess Header, object OrderCustom, object MatchCase, XlSortOrientation Orientation, XlSortMethod SortMethod);
        void Merge(object Across = null);
        void UnMerge();
        dynamic AutoFit();
        dynamic MergeCells { get; }
        dynamic Hidden { get; set; }
        dynamic RowHeight { get; set; }
        dynamic ColumnWidth { get; set; }
        dynamic WrapText { get; set; }
        dynamic NumberFormat { get; set; }
        dynamic HorizontalAlignment { get; set; }
        dynamic VerticalAlignment { get; set; }
        dynamic IndentLevel { get; set; }
        int PageBreak { get; set; }
        Font Font { get; }
        Interior Interior { get; }
        Borders Borders { get; }
    }

    public interface Font
    {
        dynamic Name { get; set; }
        dynamic Size { get; set; }
        dynamic Bold { get; set; }
        dynamic Color { get; set; }
    }

    public interface Interior
    {
        dynamic Color { get; set; }
        dynamic ColorIndex { get; set; }
    }

    public interface Borders
    {
        [IndexerName("_Default")]
        Border this[XlBordersIndex Index] { get; }
        dynamic LineStyle { get; set; }
        dynamic Color { get; set; }
    }

    public interface Border
    {
        dynamic LineStyle { get; set; }
        dynamic Color { get; set; }
        dynamic Weight { get; set; }
    }

    public interface Names : IEnumerable
    {
        int Count { get; }
        /// <summary>
        /// Excel's Names.Add takes further optional arguments, such as Visible and RefersToR1C1,
        /// which this declaration lacks.
        /// </summary>
        Name Add(object Name = null, object RefersTo = null);
    }

    public interface Name
    {
        string Name { get; }
        Range RefersToRange { get; }
    }

    public interface PageSetup
    {
        XlPageOrientation Orientation { get; set; }
        dynamic Zoom { get; set; }
        dynamic FitToPagesWide { get; set; }
        dynamic FitToPagesTall { get; set; }
        double HeaderMargin { get; set; }
        double TopMargin { get; set; }
        double LeftMargin { get; set; }
        double RightMargin { get; set; }
        double BottomMargin { get; set; }
        string PrintTitleRows { get; set; }
        string LeftFooter { get; set; }
        string CenterFooter { get; set; }
        string RightFooter { get; set; }
        dynamic get_PrintQuality(object Index = null);
        void set_PrintQuality(object Index, object RHS);
    }
}
