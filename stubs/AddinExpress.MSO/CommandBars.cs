// Stand-in for Add-in Express's command bar components (AddinExpress.MSO; the package is not
// served here): context menus and their buttons keep the designer's properties, and a test or host
// clicks a button with RaiseClick.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
    /// <summary>
    /// This enum lists Excel only, whereas Add-in Express's ADXOfficeHostApp also names the other
    /// Office hosts it supports, such as Word and Outlook.
    /// </summary>
    public enum ADXOfficeHostApp { ohaExcel }
    public enum ADXMsoButtonStyle { msoButtonIconAndCaption }
    public enum ADXOlExplorerItemTypes { oeitAll }
    public enum ADXOlInspectorItemTypes { oiitAll }

    public delegate void ADXClick_EventHandler(object sender);

    public abstract class ADXCommandBar : Component
    {
        protected ADXCommandBar(IContainer container) { container?.Add(this); }
        public string CommandBarName { get; set; }
        public string CommandBarTag { get; set; }
        public bool Temporary { get; set; }
        public int UpdateCounter { get; set; }
        public List<Component> Controls { get; } = new List<Component>();
    }

    public class ADXContextMenu : ADXCommandBar
    {
        public ADXContextMenu(IContainer container) : base(container) { }
        public ADXOfficeHostApp SupportedApp { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
    }

    // An Outlook explorer menu; Excel never shows it.
    public class ADXOlExplorerMainMenu : ADXCommandBar
    {
        public ADXOlExplorerMainMenu(IContainer container) : base(container) { }
        public bool UseForRibbon { get; set; }
    }

    public class ADXCommandBarButton : Component
    {
        public ADXCommandBarButton(IContainer container) { container?.Add(this); }
        public string Caption { get; set; }
        public string ControlTag { get; set; }
        public int Image { get; set; } = -1;
        public ImageList ImageList { get; set; }
        public Color ImageTransparentColor { get; set; }
        public ADXOlExplorerItemTypes OlExplorerItemTypes { get; set; }
        public ADXOlInspectorItemTypes OlInspectorItemTypes { get; set; }
        public ADXMsoButtonStyle Style { get; set; }
        public bool Temporary { get; set; }
        public string TooltipText { get; set; }
        public int UpdateCounter { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;

        public event ADXClick_EventHandler Click;
        public void RaiseClick() => Click?.Invoke(this);
    }
}
