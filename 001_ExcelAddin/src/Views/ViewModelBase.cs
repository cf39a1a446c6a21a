using System.ComponentModel;

namespace ExcelAddin.Views
{
    /// <summary>
    /// Change notification for the add-in's view models. Each view model keeps its own window, as
    /// inside Excel there is no WPF Application to look windows up from.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
