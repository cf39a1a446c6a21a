/*
 * Base class for view models, providing property change notification, a validation error counter,
 * and helpers that find the window bound to the view model in order to show messages or close it.
 * ShowMessage and CloseWindow both depend on GetWindow's search.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Melrivex.Views
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        #region fields

        public int _ErrorCount;

        #endregion

        #region GUI

        /// <summary>
        /// Returns the first open window whose DataContext is this instance, cast to MetroWindow.
        /// The result is null when none matches or when the match is not a MetroWindow.
        /// </summary>
        public MetroWindow GetWindow()
        {
            foreach (Window w in Application.Current.Windows)
            {
                if (w.DataContext == this)
                {
                    return w as MetroWindow;
                }
            }
            return null;
        }

        public async Task ShowMessage(string title, string message)
        {
            var window = GetWindow();
            if (window != null)
            {
                await window.ShowMessageAsync(title, message);
            }
            else
            {
                // Without a Metro window, the message falls back to a standard blocking
                // MessageBox.
                MessageBox.Show(message, title);
            }
        }

        public void CloseWindow()
        {
            var window = GetWindow();
            window?.Close();
        }

        #endregion

        #region Validation

        public void Validation_Error(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added)
            {
                _ErrorCount++;
            }
            else if (e.Action == ValidationErrorEventAction.Removed)
            {
                _ErrorCount--;
            }
        }

        #endregion

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the name when this is called from a property setter without
        /// arguments.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

    }
}
