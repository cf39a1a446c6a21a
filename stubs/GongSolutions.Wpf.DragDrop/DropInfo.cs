// Stand-in for GongSolutions.Wpf.DragDrop's drop handler interfaces and drag/drop info (the package
// is not served here).
using System;
using System.Collections;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);
        void Drop(IDropInfo dropInfo);
    }

    public interface IDragInfo
    {
        object SourceItem { get; }
        IEnumerable SourceItems { get; }
        int SourceIndex { get; }
    }

    public interface IDropInfo
    {
        IDragInfo DragInfo { get; }
        object TargetItem { get; }
        int InsertIndex { get; }
        RelativeInsertPosition InsertPosition { get; }
        Type DropTargetAdorner { get; set; }
        DragDropEffects Effects { get; set; }
    }

    /// <summary>The adorner kinds a drop handler may ask for; this stand-in draws none.</summary>
    public static class DropTargetAdorners
    {
        public static Type Highlight { get { return typeof(HighlightAdorner); } }
        public static Type Insert { get { return typeof(InsertAdorner); } }

        private sealed class HighlightAdorner { }
        private sealed class InsertAdorner { }
    }

    internal class DragInfo : IDragInfo
    {
        public object SourceItem { get; set; }
        public IEnumerable SourceItems { get; set; }
        public int SourceIndex { get; set; }
    }

    internal class DropInfo : IDropInfo
    {
        public IDragInfo DragInfo { get; set; }
        public object TargetItem { get; set; }
        public int InsertIndex { get; set; }
        public RelativeInsertPosition InsertPosition { get; set; }
        public Type DropTargetAdorner { get; set; }
        public DragDropEffects Effects { get; set; }
    }
}
