// Test helper standing in for WPF's DataGrid under Mono: the type alone, so windows that name a grid
// in their XAML fields load when a test builds their view model with no window.
namespace System.Windows.Controls
{
    public class DataGrid
    {
    }
}
