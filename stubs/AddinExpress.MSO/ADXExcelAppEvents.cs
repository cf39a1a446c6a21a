// Stand-in for Add-in Express's ADXExcelAppEvents (AddinExpress.MSO; the package is not served
// here): the Excel application events the add-in handles. A test or host raises them with the
// Raise* methods, passing the workbook, window or sheet objects Excel would pass.
using System.ComponentModel;

namespace AddinExpress.MSO
{
    public delegate void ADXHostActiveObject_EventHandler(object sender, object hostObj);
    public delegate void ADXHostActiveObjectWindow_EventHandler(object sender, object hostObj, object window);
    public delegate void ADXExcelSheetBefore_EventHandler(object sender, ADXExcelSheetBeforeEventArgs e);

    public class ADXExcelSheetBeforeEventArgs : System.EventArgs
    {
        public ADXExcelSheetBeforeEventArgs(object sheet, object range) { Sheet = sheet; Range = range; }
        public object Sheet { get; }
        public object Range { get; }
        public bool Cancel { get; set; }
    }

    public class ADXExcelAppEvents : Component
    {
        public ADXExcelAppEvents(IContainer container) { container?.Add(this); }

        public event ADXExcelSheetBefore_EventHandler SheetBeforeRightClick;
        public event ADXHostActiveObject_EventHandler WorkbookOpen;
        public event ADXHostActiveObject_EventHandler WorkbookActivate;
        public event ADXHostActiveObject_EventHandler WorkbookDeactivate;
        public event ADXHostActiveObjectWindow_EventHandler WindowActivate;

        public bool RaiseSheetBeforeRightClick(object sheet, object range)
        {
            var e = new ADXExcelSheetBeforeEventArgs(sheet, range);
            SheetBeforeRightClick?.Invoke(this, e);
            return e.Cancel;
        }

        public void RaiseWorkbookOpen(object workbook) => WorkbookOpen?.Invoke(this, workbook);
        public void RaiseWorkbookActivate(object workbook) => WorkbookActivate?.Invoke(this, workbook);
        public void RaiseWorkbookDeactivate(object workbook) => WorkbookDeactivate?.Invoke(this, workbook);
        public void RaiseWindowActivate(object workbook, object window) => WindowActivate?.Invoke(this, workbook, window);
    }
}
