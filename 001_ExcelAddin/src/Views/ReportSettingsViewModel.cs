/*
 * Backs the report settings view and edits a ReportSettings object in place; connectionString and
 * UseTradingAccounts write its fields directly and raise change notices only on real changes. On
 * construction the stored connection string is checked on a background thread, and IsConnected
 * becomes Visible on success and Hidden otherwise, while IsConnecting drives a spinner. Work
 * started on that thread returns to the UI thread through the dispatcher captured in the
 * constructor, both to stop the spinner and to show error dialogs.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ExcelAddin.Common;
using ExcelAddin.Views.ReportSettingsCommands;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;

namespace ExcelAddin.Views
{
    /// <summary>
    /// ViewModel for the ReportSettingsView
    /// </summary>
    public class ReportSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Captured in the constructor so the connection thread can run UI updates and dialogs on
        /// the view's thread.
        /// </summary>
        private readonly Dispatcher currentDispatcher;
        public ReportSettingsView window;

        public System.Windows.Forms.Form FormsWindow { get; set; }

        public Microsoft.Office.Interop.Excel.Workbook Workbook { get; set; }

        /// <summary>
        /// The object passed in is edited directly, so changes show in the caller's instance before
        /// any save.
        /// </summary>
        public ReportSettings settings { get; set; }

        public string connectionString
        {
            get { return settings.FileConnectionString; }
            set
            {
                // Setting an equal value does nothing; a real change also notifies fileName, which
                // is derived from it.
                if (settings.FileConnectionString != value)
                {
                    settings.FileConnectionString = value;
                    OnPropertyChanged(nameof(connectionString));
                    OnPropertyChanged(nameof(fileName));
                }
            }
        }
        /// <summary>
        /// Passes straight through to settings, with the same change-only notification as
        /// connectionString.
        /// </summary>
        public bool UseTradingAccounts
        {
            get
            {
                return settings.UseTradingAccounts;
            }
            set
            {
                if (settings.UseTradingAccounts != value)
                {
                    settings.UseTradingAccounts = value;
                    OnPropertyChanged(nameof(UseTradingAccounts));
                }
            }
        }
        /// <summary>
        /// Starts Hidden, so the OK command stays disabled until a connection succeeds.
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
                            // and the result is null.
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

        #region commands
        public ICommand OKCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand SelectCommand { get; set; }
        #endregion

        /// <summary>
        /// ctor
        /// </summary>
        public ReportSettingsViewModel(Microsoft.Office.Interop.Excel.Workbook workbook, ReportSettings _settings, ReportSettingsView _window)
        {
            Workbook = workbook;
            currentDispatcher = Dispatcher.CurrentDispatcher;
            window = _window;
            settings = _settings;
            // The check runs on another thread, so the constructor returns while IsConnected is
            // still Hidden.
            AttemptConnection(settings.FileConnectionString);

            OKCommand = new OKCommand(this);
            CancelCommand = new CancelCommand(this);
            SelectCommand = new SelectCommand(this);
        }

        private void StartSpinner()
        {
            IsConnecting = true;
        }

        private void StopSpinner()
        {
            currentDispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                IsConnecting = false;
            }));
        }

        private void Message(string title, string message)
        {
            currentDispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                // ShowMessageAsync is started on the UI thread, and its result is not awaited.
                DialogManager.ShowMessageAsync(window, title, message);
            }));
        }

        internal void AttemptConnection(string conString)
        {
            try
            {
                StartSpinner();

                Thread thread = new Thread(delegate ()
                {
                    Database.Setup(conString, false);

                    if (Database.IsActive)
                    {
                        // The string is stored only after a successful connection, so a failed
                        // attempt keeps the previous file.
                        connectionString = conString;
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
                // Covers starting the spinner and the thread; code running inside the thread body
                // is outside this try.
                Utils.ReportError(ex);
            }
        }
    }
}
