/*
 * Backs the workpaper settings view and edits a WorkpaperSettings object in place through
 * properties that notify only on real changes. A connection check runs on a background thread. On
 * success it loads the entity list and two dataset lists, one for the main entity and one for the
 * compare entity, each headed by a blank entry with id 0. The view model listens to its own
 * PropertyChanged: choosing one entity fills the other when that one is 0, and each entity change
 * reloads the matching dataset list. The constructor's dispatcher stops the spinner and shows
 * error dialogs from the connection thread.
 */
using ExcelAddin.Common;
using ExcelAddin.Views.ExcelSettingsCommands;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace ExcelAddin.Views
{
    /// <summary>
    /// ViewModel for the WorkpaperSettingsView
    /// </summary>
    public class WorkpaperSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Captured in the constructor so the connection thread can update the spinner and show
        /// dialogs on the view's thread.
        /// </summary>
        private readonly Dispatcher currentDispatcher;
        public WorkpaperSettingsView window;        

        public System.Windows.Forms.Form FormsWindow { get; set; }

        /// <summary>
        /// Edited in place; the commands save this same object to the workbook.
        /// </summary>
        public ExcelAddin.Common.WorkpaperSettings settings { get; set; }

        public Microsoft.Office.Interop.Excel.Workbook Workbook { get; set; }

        public string connectionString
        {
            get { return settings.FileConnectionString; }
            set
            {
                // Ignores equal values; a change also notifies fileName, which is derived from it.
                if (settings.FileConnectionString != value)
                {
                    settings.FileConnectionString = value;                    
                    OnPropertyChanged(nameof(connectionString));  
                    OnPropertyChanged(nameof(fileName));                    
                }
            }
        }
        /// <summary>
        /// Starts Hidden, which keeps the commands that require a connection disabled until one
        /// succeeds.
        /// </summary>
        private Visibility _IsConnected = Visibility.Hidden;
        public Visibility IsConnected
        {
            get
            {
                return _IsConnected;
                
            }
            set
            {
                _IsConnected = value;
                OnPropertyChanged(nameof(IsConnected));                
            }
        }
        private bool _IsConnecting;
        public bool IsConnecting
        {
            get
            {
                return _IsConnecting;
            }
            set
            {
                _IsConnecting = value;
                OnPropertyChanged(nameof(IsConnecting));
            }
        }
        /// <summary>
        /// Example: the blank entry plus two entities gives Count 3, which is multi-entity; the
        /// blank entry plus one entity gives 2, which is not.
        /// </summary>
        public bool IsMultiEntityMode
        {
            get
            {
                // More than one real entity is needed; the list also holds the blank entry added
                // in ReloadData.
                return !entities.IsEmpty() && entities.Count() > 2;
            }
        }
        public string fileName
        {
            get
            {
                try
                {
                    if (connectionString != null)
                    {
                        // Takes the last backslash-separated segment and cuts it at its last dot,
                        // e.g. C:\Data\Client.rep gives Client.
                        var split = connectionString.Split('\\');

                        try
                        {
                            var fileWithExt = split[split.Count() - 1];
                            return fileWithExt.Substring(0, fileWithExt.LastIndexOf(".")); // subtract file extension
                        }
                        catch
                        {
                            // A name with no dot makes LastIndexOf return -1, so Substring throws
                            // and null is returned.
                            return null;
                        }
                    }
                    else
                        return null;
                }
                catch
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Changes to EntityId and CompareEntityId are handled by ViewModel_PropertyChanged, which
        /// reloads the dataset lists.
        /// </summary>
        public int EntityId
        {
            get
            {
                return settings.EntityId;
            }
            set
            {
                if (settings.EntityId != value)
                {                    
                    settings.EntityId = value;
                    OnPropertyChanged(nameof(EntityId));                    
                }
            }
        }
        public int CompareEntityId
        {
            get
            {
                return settings.CompareEntityId;
            }
            set
            {
                if (settings.CompareEntityId != value)
                {                    
                    settings.CompareEntityId = value;
                    OnPropertyChanged(nameof(CompareEntityId));                                        
                }
            }
        }
        /// <summary>
        /// LoadCommand compares this id with the workbook's stored id and requires it to be
        /// non-zero.
        /// </summary>
        public int DataSetId
        {
            get
            {
                return settings.DataSetId;
            }
            set
            {
                if (settings.DataSetId != value)
                {                    
                    settings.DataSetId = value;
                    OnPropertyChanged(nameof(DataSetId));
                }
            }
        }
        public int CompareDataSetId
        {
            get
            {
                return settings.CompareDataSetId;
            }
            set
            {
                if (settings.CompareDataSetId != value)
                {
                    settings.CompareDataSetId = value;
                    OnPropertyChanged(nameof(CompareDataSetId));
                    // Also notifies VarianceRelevant, which is computed from the compare dataset
                    // id.
                    OnPropertyChanged(nameof(VarianceRelevant));
                }
            }
        }
        public bool ShowSubTotals
        {
            get
            {
                return settings.ShowSubTotals;
            }
            set
            {
                if (settings.ShowSubTotals != value)
                {
                    settings.ShowSubTotals = value;
                    OnPropertyChanged(nameof(ShowSubTotals));
                }
            }
        }
        public bool ShowVariance
        {
            get
            {
                return settings.ShowVariance;
            }
            set
            {
                if (settings.ShowVariance != value)
                {
                    settings.ShowVariance = value;
                    OnPropertyChanged(nameof(ShowVariance));
                }
            }
        }
        public bool VarianceRelevant
        {
            get
            {
                // Variance applies only when a compare dataset other than the blank entry with id
                // 0 is chosen.
                return !CompareDataSetId.IsNullOrZero();
            }
        }

        private IEnumerable<Entity> _entities;
        public IEnumerable<Entity> entities
        {
            get
            {
                return _entities;
            }
            set
            {
                // Only a different list reference counts as a change; the notice also refreshes
                // IsMultiEntityMode.
                if (_entities != value)
                {
                    _entities = value;
                    OnPropertyChanged(nameof(entities));                    
                    OnPropertyChanged(nameof(IsMultiEntityMode));
                }
            }
        }

        private IEnumerable<DataSet> _datasets;
        public IEnumerable<DataSet> datasets
        {
            get
            {
                return _datasets;
            }
            set
            {
                _datasets = value;
                OnPropertyChanged(nameof(datasets));
            }
        }

        private IEnumerable<DataSet> _compareDatasets;
        public IEnumerable<DataSet> compareDatasets
        {
            get
            {
                return _compareDatasets;
            }
            set
            {
                _compareDatasets = value;
                OnPropertyChanged(nameof(compareDatasets));
            }
        }

        /// <summary>
        /// Created in the constructor and used by the reload methods, which run on the connection
        /// thread.
        /// </summary>
        EntityRepository entityRepository { get; set; }
        DataSetsRepository datasetsRepository { get; set; }

        #region commands
        public ICommand OKCommand { get; set; }
        public ICommand LoadCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand SelectCommand { get; set; }
        #endregion

        /// <summary>
        /// ctor
        /// </summary>
        public WorkpaperSettingsViewModel(Microsoft.Office.Interop.Excel.Workbook workbook, WorkpaperSettings _settings, WorkpaperSettingsView _window)
        {
            currentDispatcher = Dispatcher.CurrentDispatcher;

            window = _window;
            Workbook = workbook;
            settings = _settings;

            entityRepository = new EntityRepository();
            datasetsRepository = new DataSetsRepository();

            // Runs on another thread, so the constructor returns before the lists are loaded.
            AttemptConnection(settings.FileConnectionString);

            OKCommand = new OKCommand(this);
            LoadCommand = new LoadCommand(this);
            CancelCommand = new CancelCommand(this);
            SelectCommand = new SelectCommand(this);

            // Entity changes raised before this subscription do not reload the dataset lists.
            PropertyChanged += ViewModel_PropertyChanged;
        }
        private void StartSpinner()
        {
            IsConnecting = true;
        }

        private void StopSpinner()
        {
            // Invoke blocks the calling thread until the UI thread has cleared the flag.
            currentDispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                IsConnecting = false;
            }));
        }

        private void Message(string title, string message)
        {
            currentDispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                DialogManager.ShowMessageAsync(window, title, message);
            }));
        }

        /// <summary>
        /// Example: with both ids at 0, choosing entity 7 sets CompareEntityId to 7. That change's
        /// own event fills nothing more, because EntityId is already 7, and reloads the compare
        /// list; the main list is then reloaded. The setters skip equal values, so the two ids
        /// cannot bounce back and forth.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(EntityId))
            {
                if (CompareEntityId == 0 && EntityId != 0)                
                    CompareEntityId = EntityId;                
                ReloadDataSets();
            }

            if (e.PropertyName == nameof(CompareEntityId))
            {
                if (EntityId == 0 && CompareEntityId != 0)                
                    EntityId = CompareEntityId;                
                ReloadCompareDataSets();
            }
        }

        internal void AttemptConnection(string conString)
        {
            try
            {
                StartSpinner(); 

                // A null or empty string ends the check at once, stopping the spinner and leaving
                // IsConnected Hidden.
                if (string.IsNullOrEmpty(conString))
                {
                    StopSpinner();
                    IsConnected = Visibility.Hidden;
                    return;
                }

                Thread thread = new Thread(delegate ()
                {
                    Database.Setup(conString, false);

                    if (Database.IsActive)
                    {
                        // Stored only after a successful setup, so a failed attempt keeps the
                        // previous file name.
                        connectionString = conString;
                        // The lists are reloaded while the connection opened by Setup is still
                        // active, before it is closed.
                        ReloadData();
                        Database.CloseOpenConnection();
                    }
                    else
                    {
                        Message("Connection error", "Failed to connect to file " + conString + ". Confirm you have access to the file and it is a genuine Melrivex file.");
                    }

                    StopSpinner();

                    if (Database.IsActive)                    
                        IsConnected = Visibility.Visible;                    
                    else                    
                        IsConnected = Visibility.Hidden;                                        
                });
                thread.Start();
            }
            catch (Exception ex)
            {
                // Covers only the code up to starting the thread; exceptions in the thread body
                // are not caught here.
                Utils.ReportError(ex);
            }
        }

        internal void ReloadData()
        {
            // Does nothing when no database is active, leaving the earlier lists in place.
            if (Database.IsActive)
            {
                var entityList = entityRepository.ReadAll().ToList();
                // The blank entry with id 0 stands for no entity; while EntityId is 0, the dataset
                // lists are not filtered.
                entityList.Insert(0, new Entity() { Id = 0, Name = "" });
                entities = entityList;

                ReloadDataSets();
                ReloadCompareDataSets();
            }
        }

        internal void ReloadDataSets()
        {
            if (Database.IsActive)
            {
                // An EntityId of 0 lists every dataset, and any other value keeps only the
                // datasets whose EntityId matches. Either way a blank dataset with id 0 heads the
                // list, and LoadCommand treats that id as nothing chosen.
                if (EntityId == 0)
                {
                    var dsList = datasetsRepository.ReadAll().ToList();
                    dsList.Insert(0, new DataSet() { Id = 0, Name = "" });
                    datasets = dsList;                    
                }
                else
                {
                    var dsList = datasetsRepository.ReadAll().Where(d => d.EntityId == EntityId).ToList();
                    dsList.Insert(0, new DataSet() { Id = 0, Name = "" });
                    datasets = dsList;                  
                }
            }
        }

        internal void ReloadCompareDataSets()
        {
            if (Database.IsActive)
            {
                // Same rule as ReloadDataSets, keyed on CompareEntityId and filling
                // compareDatasets.
                if (CompareEntityId == 0)
                {
                    var dsList = datasetsRepository.ReadAll().ToList();
                    dsList.Insert(0, new DataSet() { Id = 0, Name = "" });
                    compareDatasets = dsList;
                }
                else
                {
                    var dsList = datasetsRepository.ReadAll().Where(d => d.EntityId == CompareEntityId).ToList();
                    dsList.Insert(0, new DataSet() { Id = 0, Name = "" });
                    compareDatasets = dsList;
                }
            }
        }
    }
}
