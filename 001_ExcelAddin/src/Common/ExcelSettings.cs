using System;
using System.ComponentModel;

namespace ExcelAddin.Common
{
    /// <summary>
    /// Settings shared by every Melrivex workbook, kept in the workbook's "Setting_" named ranges.
    /// </summary>
    public class ExcelSettings : INotifyPropertyChanged
    {
        public string FileConnectionString { get; set; }

        public string PrimaryColour { get; set; }

        public Version Version { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
