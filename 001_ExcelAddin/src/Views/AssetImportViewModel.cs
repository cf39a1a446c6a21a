using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using ExcelAddin.Views.AssetImportCommands;

namespace ExcelAddin.Views
{
    /// <summary>
    /// View model for importing the asset rows read from an Asset Import sheet into the
    /// depreciation year chosen for an entity of a Melrivex file.
    /// </summary>
    public class AssetImportViewModel : ViewModelBase
    {
        public MetroWindow window { get; set; }

        /// <summary>The rows with the entity and year picked for them; IsValid once both are set.</summary>
        public Melrivex.Common.AssetImport AssetImport { get; }

        public StringBuilder LogBuilder { get; } = new StringBuilder();
        public string Log => LogBuilder.ToString();

        private string _connectionString;
        public string ConnectionString
        {
            get => _connectionString;
            set { _connectionString = value; OnPropertyChanged(nameof(ConnectionString)); }
        }

        private bool _isConnected;
        public bool IsConnected
        {
            get => _isConnected;
            set { _isConnected = value; OnPropertyChanged(nameof(IsConnected)); }
        }

        private IEnumerable<Entity> _entities;
        public IEnumerable<Entity> Entities
        {
            get => _entities;
            set { _entities = value; OnPropertyChanged(nameof(Entities)); }
        }

        private IEnumerable<DepreciationYear> _years;
        public IEnumerable<DepreciationYear> Years
        {
            get => _years;
            set { _years = value; OnPropertyChanged(nameof(Years)); }
        }

        public ICommand SelectCommand { get; }
        public ICommand ImportCommand { get; }
        public ICommand CopyLogCommand { get; }
        public ICommand OKCommand { get; }

        public AssetImportViewModel(IEnumerable<AssetImportRecord> records, MetroWindow _window)
        {
            window = _window;
            AssetImport = new Melrivex.Common.AssetImport { AssetImportRecords = records };
            // Each row reads its year through its parent import when it is imported.
            foreach (var record in records ?? Enumerable.Empty<AssetImportRecord>())
                record.Import = AssetImport;
            AssetImport.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(AssetImport.Entity))
                    ReloadYears();
            };

            SelectCommand = new SelectCommand(this);
            ImportCommand = new ImportCommand(this);
            CopyLogCommand = new CopyLogCommand(this);
            OKCommand = new AssetImportCommands.OKCommand(this);

            // The file last opened in this Excel session is offered first.
            ConnectionString = ExcelAddin.Common.Utils.filePath;
            AttemptConnection();
        }

        /// <summary>
        /// Opens ConnectionString and reads its entities; a failure is shown in the window.
        /// </summary>
        internal async Task AttemptConnection()
        {
            var failed = false;
            await Task.Run(() =>
            {
                IsConnected = false;
                if (string.IsNullOrEmpty(ConnectionString))
                    return;
                Database.Setup(ConnectionString);
                if (Database.HasActiveConnection)
                {
                    Entities = new EntityRepository().ReadAll().ToList();
                    Database.CloseOpenConnection();
                    IsConnected = true;
                }
                else
                {
                    failed = true;
                }
            });
            if (failed && window != null)
                await window.ShowMessageAsync("Unable to open", $"Failed to access database. {Database.ConnectionErrorString}");
        }

        private void ReloadYears()
        {
            AssetImport.Year = null;
            Years = AssetImport.Entity == null ? null : new DepreciationYearRepository().ReadAll(AssetImport.Entity.Id).ToList();
        }

        public void RefreshLog()
        {
            OnPropertyChanged(nameof(Log));
        }
    }
}
