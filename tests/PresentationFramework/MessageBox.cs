// Test helper standing in for WPF's MessageBox under Mono: the text goes to the test output.
using System;

namespace System.Windows
{
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    public enum MessageBoxButton { OK = 0, OKCancel = 1, YesNoCancel = 3, YesNo = 4 }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            Console.Error.WriteLine("MessageBox: " + messageBoxText);
            return MessageBoxResult.OK;
        }

        // The MahApps stand-in's ShowMessageAsync, which the add-in's view models call with or without a window.
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return Show(caption + ": " + messageBoxText);
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button)
        {
            return Show(messageBoxText, caption, button);
        }
    }
}
