/*
 * Backs the refresh view. It reads the workbook's stored settings, then opens the stored
 * connection string on a background thread and looks up the stored dataset. Dataset feeds the
 * derived ImageSource and SourceName, while IsConnected and IsConnecting report the outcome and
 * the progress. The spinner is started on the constructing thread and stopped through the
 * dispatcher captured in the constructor. The commands are created after the check starts, so it
 * may still be running when they first exist.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ExcelAddin.Common;
using ExcelAddin.Views.RefreshCommands;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;

namespace ExcelAddin.Views
{
    /// <summary>
    /// ViewModel for the RefreshView
    /// </summary>
    public class RefreshViewModel : ViewModelBase
    {
        /// <summary>
        /// Dispatcher of the thread that built the view model, used to get back to the UI thread
        /// from the connection thread.
        /// </summary>
        private readonly Dispatcher currentDispatcher;
        public RefreshView window;

        public System.Windows.Forms.Form FormsWindow { get; set; }

        public Microsoft.Office.Interop.Excel.Workbook Workbook { get; set; }

        public int DataSetId { get; set; }
        private Melrivex.Common.DataSet _Dataset;
        public Melrivex.Common.DataSet Dataset
        {
            get
            {
                return _Dataset;
            }
            set
            {
                // Also raises change notices for ImageSource and SourceName, since both are
                // computed from Dataset.
                _Dataset = value;
                OnPropertyChanged(nameof(Dataset));
                OnPropertyChanged(nameof(ImageSource));
                OnPropertyChanged(nameof(SourceName));
            }
        } 
        public string ImageSource 
        {
            get
            {
                if (Dataset != null)
                {
                    // Replaces the second path segment of the source type's image path with the
                    // ExcelAddin;component assembly name, e.g. "/Other/images/a.png" splits to "",
                    // "Other", "images", "a.png" and is rejoined as
                    // "/ExcelAddin;component/images/a.png".
                    var uriString = Dataset.Source.SourceType.ImageFile.Split('/');
                    uriString[1] = "ExcelAddin;component";
                    var uri = string.Join("/", uriString);
                    return uri;
                }
                else
                    return string.Empty;
            }
        }

        public string SourceName
        {
            get
            {
                if (Dataset != null)
                    return Dataset.Source.SourceType.Name;
                else
                    return string.Empty;
            }
        }
        private bool _IsConnected;
        public bool IsConnected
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

        EntityRepository entityRepository { get; set; }
        DataSetsRepository datasetsRepository { get; set; }

        #region commands
        public ICommand LoadCommand { get; set; }
        public ICommand LoadFromSourceCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        #endregion

        /// <summary>
        /// ctor
        /// </summary>
        public RefreshViewModel(Microsoft.Office.Interop.Excel.Workbook workbook, RefreshView _window)
        {
            currentDispatcher = Dispatcher.CurrentDispatcher;

            window = _window;
            Workbook = workbook;

            var settings = new WorkpaperSettingsRepository(workbook).Read();

            datasetsRepository = new DataSetsRepository();
            DataSetId = settings.DataSetId;

            // The work runs on another thread, so the constructor returns without waiting for the
            // check to finish.
            AttemptConnection(settings.FileConnectionString);

            LoadCommand = new LoadCommand(this);
            LoadFromSourceCommand = new LoadFromSourceCommand(this);
            CancelCommand = new CancelCommand(this);
        }
        private void StartSpinner()
        {
            IsConnecting = true;
        }
        private void StopSpinner()
        {
            // Re-queried both before and after IsConnecting is cleared on the UI thread, so bound
            // commands refresh their enabled state.
            CommandManager.InvalidateRequerySuggested();

            // Invoke blocks the connection thread until the UI thread has run this update.
            currentDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
                IsConnecting = false;
                OnPropertyChanged(nameof(ImageSource));
                OnPropertyChanged(nameof(SourceName));

                CommandManager.InvalidateRequerySuggested();
            }));
        }
        private void AttemptConnection(string conString)
        {
            StartSpinner();

            Thread thread = new Thread(delegate ()
            {
                try
                {
                    Database.Setup(conString, false);

                    if (Database.IsActive)
                    {
                        // Set true as soon as the file opens, and reset below when no dataset with
                        // DataSetId is found.
                        IsConnected = true;
                        Database.CloseOpenConnection();

                        Dataset = datasetsRepository.FindById(DataSetId);
                    }

                    // A missing dataset is handled the same way as a failed connection.
                    if (!Database.IsActive || Dataset == null)
                    {
                        IsConnected = false;
                        if (window != null)
                            Console.WriteLine(@"Failed to connect to the file at " + conString + "." +
                                              @" Check the settings and confirm you have access to the file and it is a genuine Melrivex file.");
                    }
                }
                catch
                {
                    // Any exception from setup or lookup counts as not connected; the spinner is
                    // still stopped below.
                    IsConnected = false;
                }

                StopSpinner();
            });
            thread.Start();
        }
    }
}
