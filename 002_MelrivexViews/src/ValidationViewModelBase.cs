/*
 * View model base that answers IDataErrorInfo by forwarding both the overall error and
 * per-property errors to a wrapped item.
 */
using Melrivex.Common;
using System.Windows;
using System.Windows.Controls;

namespace Melrivex.Views
{
    public class ValidationViewModelBase<T> : ViewModelBase, System.ComponentModel.IDataErrorInfo where T : System.ComponentModel.IDataErrorInfo
    {
        /// <summary>
        /// Must be assigned before bindings read Error or the indexer, because both use it
        /// directly.
        /// </summary>
        public  T validationItem;
        public string Error
        {
            get
            {
                return validationItem.Error;
            }
        }

        public string this[string propertyName]
        {
            get
            {
                return validationItem[propertyName];
            }
        }

    }
}
