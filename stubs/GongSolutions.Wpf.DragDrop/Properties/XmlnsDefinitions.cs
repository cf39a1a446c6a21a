// Stand-in for GongSolutions.Wpf.DragDrop's XAML namespace mapping (the package is not served here).
using System.Windows.Markup;

[assembly: XmlnsDefinition("urn:gong-wpf-dragdrop", "GongSolutions.Wpf.DragDrop")]
[assembly: XmlnsPrefix("urn:gong-wpf-dragdrop", "dd")]
