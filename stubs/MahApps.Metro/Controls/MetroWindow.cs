// Stand-in for MahApps.Metro's MetroWindow (the package is not served here): a plain WPF Window.
// Window commands have no title bar to live in, so once the XAML is loaded they are docked at the
// top of the window's content.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty LeftWindowCommandsProperty = DependencyProperty.Register(nameof(LeftWindowCommands), typeof(WindowCommands), typeof(MetroWindow));
        public static readonly DependencyProperty RightWindowCommandsProperty = DependencyProperty.Register(nameof(RightWindowCommands), typeof(WindowCommands), typeof(MetroWindow));

        public WindowCommands LeftWindowCommands { get { return (WindowCommands)GetValue(LeftWindowCommandsProperty); } set { SetValue(LeftWindowCommandsProperty, value); } }
        public WindowCommands RightWindowCommands { get { return (WindowCommands)GetValue(RightWindowCommandsProperty); } set { SetValue(RightWindowCommandsProperty, value); } }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            if (LeftWindowCommands == null && RightWindowCommands == null)
                return;
            var content = Content;
            Content = null;
            var bar = new DockPanel { LastChildFill = false };
            if (LeftWindowCommands != null) { DockPanel.SetDock(LeftWindowCommands, Dock.Left); bar.Children.Add(LeftWindowCommands); }
            if (RightWindowCommands != null) { DockPanel.SetDock(RightWindowCommands, Dock.Right); bar.Children.Add(RightWindowCommands); }
            var root = new DockPanel();
            DockPanel.SetDock(bar, Dock.Top);
            root.Children.Add(bar);
            if (content != null) root.Children.Add(content as UIElement ?? new ContentPresenter { Content = content });
            Content = root;
        }
    }

    /// <summary>Stand-in for MahApps' WindowCommands: the buttons in a row.</summary>
    public class WindowCommands : ItemsControl
    {
        public WindowCommands()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanel = new ItemsPanelTemplate(panel);
        }
    }
}
