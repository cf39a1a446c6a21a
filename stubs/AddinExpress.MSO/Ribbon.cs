// Stand-in for Add-in Express's ribbon and backstage components (AddinExpress.MSO; the package is
// not served here). Each control keeps the properties the designer sets; nothing is drawn. A test
// or host presses a control by calling its Raise* method, which raises the event as Office would.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
    /// <summary>
    /// This enum lists the Excel workbook ribbon only, whereas Add-in Express's ADXRibbons also has
    /// values for the ribbons of the other Office hosts.
    /// </summary>
    public enum ADXRibbons { rExcelWorkbook }
    public enum ADXRibbonXControlSize { Regular, XCS_ImageAndTextLarge }

    /// <summary>
    /// This stub's interface has Id only, whereas the control that Office passes to ribbon
    /// callbacks also carries Context and Tag.
    /// </summary>
    public interface IRibbonControl
    {
        string Id { get; }
    }

    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);
    public delegate void ADXRibbonShow_EventHandler(object sender, object context);
    public delegate void ADXRibbonPropertyChanging_EventHandler(object sender, ADXRibbonPropertyChangingEventArgs e);

    public class ADXRibbonPropertyChangingEventArgs : System.EventArgs
    {
        public ADXRibbonPropertyChangingEventArgs(object value) { Value = value; }
        public object Value { get; set; }
        public bool Cancel { get; set; }
    }

    public abstract class ADXRibbonCustomControl : Component, IRibbonControl
    {
        protected ADXRibbonCustomControl(IContainer container) { container?.Add(this); }

        public string Id { get; set; }
        public string Caption { get; set; }
        public ADXRibbons Ribbons { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public Color ImageTransparentColor { get; set; }
        public int Image { get; set; } = -1;
        public ImageList ImageList { get; set; }
        public ADXRibbonXControlSize Size { get; set; }
        public string ScreenTip { get; set; }
        public List<Component> Controls { get; } = new List<Component>();
    }

    public class ADXRibbonTab : ADXRibbonCustomControl { public ADXRibbonTab(IContainer container) : base(container) { } }
    public class ADXRibbonGroup : ADXRibbonCustomControl { public ADXRibbonGroup(IContainer container) : base(container) { } }
    public class ADXRibbonMenu : ADXRibbonCustomControl { public ADXRibbonMenu(IContainer container) : base(container) { } }
    public class ADXRibbonSeparator : ADXRibbonCustomControl { public ADXRibbonSeparator(IContainer container) : base(container) { } }

    public class ADXRibbonButton : ADXRibbonCustomControl
    {
        public ADXRibbonButton(IContainer container) : base(container) { }
        public event ADXRibbonOnAction_EventHandler OnClick;
        public void RaiseClick(bool pressed = false) => OnClick?.Invoke(this, this, pressed);
    }

    public class ADXRibbonSplitButton : ADXRibbonButton { public ADXRibbonSplitButton(IContainer container) : base(container) { } }

    public class ADXBackstageView : ADXRibbonCustomControl
    {
        public ADXBackstageView(IContainer container) : base(container) { }
        public event ADXRibbonShow_EventHandler OnShow;
        public void RaiseShow(object context = null) => OnShow?.Invoke(this, context);
    }

    public class ADXBackstageTab : ADXRibbonCustomControl
    {
        public ADXBackstageTab(IContainer container) : base(container) { }
        public List<Component> FirstColumn { get; } = new List<Component>();
        public List<Component> SecondColumn { get; } = new List<Component>();
        public int FirstColumnMaxWidth { get; set; }
        public int FirstColumnMinWidth { get; set; }
    }

    public class ADXBackstageGroup : ADXRibbonCustomControl
    {
        public ADXBackstageGroup(IContainer container) : base(container) { }
        public List<Component> TopItems { get; } = new List<Component>();
        public List<Component> BottomItems { get; } = new List<Component>();
        public bool ShowCaption { get; set; } = true;
    }

    public class ADXBackstageLabelControl : ADXRibbonCustomControl { public ADXBackstageLabelControl(IContainer container) : base(container) { } }
    public class ADXBackstageHyperlink : ADXRibbonCustomControl { public ADXBackstageHyperlink(IContainer container) : base(container) { } }
    public class ADXBackstageImageControl : ADXRibbonCustomControl { public ADXBackstageImageControl(IContainer container) : base(container) { } }

    public class ADXBackstageCheckBox : ADXRibbonCustomControl
    {
        public ADXBackstageCheckBox(IContainer container) : base(container) { }
        public bool Pressed { get; private set; }
        public event ADXRibbonPropertyChanging_EventHandler PropertyChanging;

        // The user ticking or clearing the box: handlers see the new value first and may cancel it.
        public void SetPressed(bool value)
        {
            var e = new ADXRibbonPropertyChangingEventArgs(value);
            PropertyChanging?.Invoke(this, e);
            if (!e.Cancel) Pressed = value;
        }
    }
}
