// Stand-in for GongSolutions.Wpf.DragDrop's RelativeInsertPosition (the package is not served here).
using System;

namespace GongSolutions.Wpf.DragDrop
{
    [Flags]
    public enum RelativeInsertPosition
    {
        None = 0,
        BeforeTargetItem = 1,
        AfterTargetItem = 2,
        TargetItemCenter = 4
    }
}
