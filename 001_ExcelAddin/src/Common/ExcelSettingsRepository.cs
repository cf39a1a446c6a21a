/*
 * Stores per-workbook settings in named ranges called "Setting_" plus a property name, reading
 * them into a new T and writing them back. The constructor fixes the workbook every later call
 * works on. Read and Save first ask Utils.GetWorkbookType and throw for an unrecognised workbook.
 * The report and workpaper repositories override both methods so that each accepts only its own
 * workbook type and handles more properties. Changing FileConnectionString on the repository
 * raises PropertyChanged.
 */
using Excel = Microsoft.Office.Interop.Excel;
using System;
using System.ComponentModel;

namespace ExcelAddin.Common
{
    public interface IExcelSettingsRepository<T> : INotifyPropertyChanged where T : ExcelSettings
    {
        Excel.Workbook Workbook { get; set; }

        string FileConnectionString { get; set; }

        T Read();

        bool Save(T tS);

    }

    /// <summary>
    /// The new() constraint is what lets Read create the settings object it fills.
    /// </summary>
    public class ExcelSettingsRepository<T> : IExcelSettingsRepository<T> where T : ExcelSettings, new()
    {
        public Excel.Workbook Workbook { get; set; }

        private string _FileConnectionString;

        public ExcelSettingsRepository(Excel.Workbook workbook)
        {
            Workbook = workbook;
            if (Workbook == null) { throw new Exception("Cannot access Excel Settings for a NULL workbook"); }
        }

        public string FileConnectionString
        {
            get { return _FileConnectionString; }
            set
            {
                // The equality check means assigning the same string raises no event.
                if (_FileConnectionString != value)
                {
                    _FileConnectionString = value;
                    OnPropertyChanged(nameof(FileConnectionString));
                }
            }
        }
        



        public virtual T Read()
        {
            // The base class refuses workbooks that are not Melrivex ones and reads any Melrivex
            // type. The subclasses narrow this to their own type.
            if (Utils.GetWorkbookType(Workbook) != WorkbookType.None)
            {
                T settings = new T();
                // nameof makes the range name follow the property name, giving
                // Setting_FileConnectionString, so renaming the property changes which named range
                // is looked up.
                settings.FileConnectionString = Utils.GetNamedRangeValue<string>($"Setting_{nameof(settings.FileConnectionString)}", Workbook, true);
                settings.PrimaryColour = Utils.GetNamedRangeValue<string>($"Setting_{nameof(settings.PrimaryColour)}", Workbook, true);
                // SetPrimaryColour receives the settings only after PrimaryColour has been filled
                // in.
                Utils.SetPrimaryColour(settings);
                Version version;
                // If the stored text is not a valid version, TryParse leaves version null and
                // Version is set to null.
                Version.TryParse(Utils.GetNamedRangeValue<string>($"Setting_{nameof(settings.Version)}", Workbook, true), out version);
                settings.Version = version;
                return settings;
            }
            else
            {
                throw new Exception("Not a valid Melrivex Excel file, cannot access file settings.");
            }
        }

        /// <summary>
        /// Only FileConnectionString is written here. Any exception from UpdateRange becomes a
        /// false return, but an unrecognised workbook still throws.
        /// </summary>
        public virtual bool Save(T settings)
        {
            if (Utils.GetWorkbookType(Workbook) != WorkbookType.None)
            {
                try
                {
                    Utils.UpdateRange($"Setting_{nameof(settings.FileConnectionString)}", settings.FileConnectionString, Workbook, doRecalc: true);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                throw new Exception("Not a valid Melrivex Excel file, cannot access file settings.");
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }

        
    }
}
