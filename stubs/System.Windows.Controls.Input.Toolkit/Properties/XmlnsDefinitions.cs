// Stand-in for the WPF Toolkit's XAML namespace mapping (the package is not served here).
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/wpf/2008/toolkit", "System.Windows.Controls")]
