/*
 * Lets the user pick a fund from a list fetched from the API and records that choice on the given
 * Source. The constructor makes the control its own binding context and starts LoadFiles.
 * LoadFiles fills AllFiles and preselects the entry whose FileId matches Source.FileId.
 * ApplySearch then derives the visible Files from AllFiles and the current search text.
 * Connect_Click copies the chosen file's id and name onto Source, and each setter raises
 * PropertyChanged so the XAML bindings refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Newtonsoft.Json;
using Serilog;
using Melrivex.Common;
using Melrivex.Common.Cloud;
using Melrivex.Common.DTOs.SmartWorkpapers;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using Grid = System.Windows.Controls.Grid;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
using UserControl = System.Windows.Controls.UserControl;

namespace Melrivex.Views.Importers.ClassView
{
    /// <summary>
    /// Interaction logic for ClassControl.xaml
    /// </summary>
    public partial class ClassControl : UserControl, INotifyPropertyChanged
    {
        private readonly ApiService _apiService;
        private bool _isLoading;
        private bool _isConnecting;
        private bool _showManageLink;
        private string _searchString;
        private AccountingFile _selectedFile;
        /// <summary>
        /// Backing field for Files, the filtered list shown in the UI; AllFiles keeps the
        /// unfiltered result of the last load.
        /// </summary>
        private IEnumerable<AccountingFile> _files;
        
        public MetroWindow Window { get; set; }
        public Source Source { get; set; }

        public bool IsLoading
        { 
            get { return _isLoading; } 
            set { 
                _isLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }
        
        public bool IsConnecting
        { 
            get { return _isConnecting; } 
            set { 
                _isConnecting = value;
                OnPropertyChanged("IsConnecting");
            }
        }

        public bool ShowManageLink
        {
            get { return _showManageLink; }
            set
            {
                _showManageLink = value;
                OnPropertyChanged("ShowManageLink");
            }
        }

        /// <summary>
        /// Filtering runs before the change notification, so Files is already current when bindings
        /// react to the new text.
        /// </summary>
        public string SearchString
        {
            get { return _searchString; }
            set
            {
                _searchString = value;
                ApplySearch();
                OnPropertyChanged("SearchString");
            }
        }
        
        public AccountingFile SelectedFile
        {
            get { return _selectedFile; }
            set
            {
                _selectedFile = value;
                OnPropertyChanged("SelectedFile");
                // IsFileSelected is computed from SelectedFile, so its change must be raised here
                // or bound controls would not re-evaluate it.
                OnPropertyChanged("IsFileSelected");

                // Scrolls the ConnectControl element into view only for a file that has an id;
                // clearing the selection leaves the view where it is.
                if (value?.FileId != null)
                {
                    ConnectControl.BringIntoView();
                }
            }
        }

        public bool IsFileSelected => (SelectedFile != null) && (!string.IsNullOrEmpty(SelectedFile.FileId));
        
        public IEnumerable<AccountingFile> AllFiles { get; set; }
        
        public IEnumerable<AccountingFile> Files
        {
            get { return _files;}
            set { 
                _files = value;
                OnPropertyChanged("Files");
            }
        }
        
        /// <summary>
        /// DataContext is set before InitializeComponent so markup bindings resolve against this
        /// control; LoadFiles is started without awaiting, so the constructor returns while the
        /// fetch is still running.
        /// </summary>
        public ClassControl(Source source, MetroWindow parent)
        {
            DataContext = this;
            Window = parent;
            _apiService = new ApiService();
            Source = source;
            InitializeComponent();
            LoadFiles();
        }

        public async Task LoadFiles()
        {   
            IsLoading = true;
            ShowManageLink = false;
        
            try
            {
                AllFiles = await _apiService.GetHttpResponseAsync<List<AccountingFile>>("connections/class/funds");

                // With no saved FileId the selection is left as it was; a saved FileId missing
                // from the fetched list makes FirstOrDefault yield null, which clears the
                // selection.
                if (!string.IsNullOrEmpty(Source.FileId))
                {
                    SelectedFile = AllFiles.FirstOrDefault(f => f.FileId == Source.FileId);
                }
            
                ApplySearch();
            }
            catch (Exception ex)
            {
                // An error message naming the connections path, the page that
                // CreateConnection_Click opens, shows the manage link and clears the saved file
                // name instead of a dialog; the finally block still resets IsLoading after this
                // return.
                if (ex.Message.Contains("user/connections"))
                {
                    ShowManageLink = true;
                    Source.FileName = null;
                    return;
                }

                if (Window != null) DialogManager.ShowMessageAsync(Window, "Error", ex.Message);
            }
            finally
            {
                IsLoading = false;
            }
        }
        
        /// <summary>
        /// Keeps files whose FileName contains the search text using ordinal, case-sensitive
        /// matching, so "acm" does not match "Acme". A null or empty search exposes AllFiles itself
        /// rather than a copy.
        /// </summary>
        private void ApplySearch()
        {
            if (!string.IsNullOrEmpty(_searchString))
            {
                Files = AllFiles
                    .Where(f => f.FileName.Contains(_searchString))
                    .ToList();
            }
            else
            {
                Files = AllFiles;
            }
        }
        
        private async void Refresh_Click(object sender, RoutedEventArgs e)
        {
            await LoadFiles();
        }
        
        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                IsConnecting = true;
                
                // With no file selected, _selectedFile is null and this line throws, which sends
                // control to the catch block that reports and shows the error.
                Source.FileId = _selectedFile.FileId;
                Source.FileName = _selectedFile.FileName;
                Source.Name = _selectedFile.FileName;

                IsConnecting = false;
            }
            catch (Exception exception)
            {
                AppState.Report(exception);
                if (Window != null) DialogManager.ShowMessageAsync(Window, "Error", exception.Message);
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        
        private void ClearSearch_Click(object sender, RoutedEventArgs e)
        {
            // Going through the property reruns ApplySearch, which brings back the full list.
            SearchString = null;
        }

        private void CreateConnection_Click(object sender, RoutedEventArgs e)
        {
            var cloudConfig = new CloudConfig();
            // Opens the connections page under the configured site base URL with the shell's
            // default handler.
            System.Diagnostics.Process.Start(cloudConfig.SiteBaseUrl + "/user/connections");
        }
    }
}
