// Test helper standing in for WPF's Window under Mono: the type and the Close the add-in's commands call,
// so view models holding a window load and their commands compile; a test passes them no window.
namespace System.Windows
{
    public class Window
    {
        public void Close()
        {
        }
    }
}
