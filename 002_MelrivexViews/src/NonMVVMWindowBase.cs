/*
 * Base window for views bound to themselves rather than to a view model, giving them property
 * change notification and a running count of validation errors.
 */
using MahApps.Metro.Controls;
using System.ComponentModel;
using System.Windows.Controls;

namespace Melrivex.Views
{
    public class NonMVVMWindowBase : MetroWindow, INotifyPropertyChanged
    {
        #region fields

        public int _ErrorCount;

        #endregion

        #region Validation

        /// <summary>
        /// _ErrorCount goes up for each Added and down for each Removed validation error, so it
        /// holds the number currently active; other actions leave it unchanged.
        /// </summary>
        private void Validation_Error(object sender, ValidationErrorEventArgs e)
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

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

    }
}
