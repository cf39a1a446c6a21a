/*
 * Lets the user pick a QuickBooks Online file from a list returned by a QuickbooksOnline service
 * built on the given Source, and writes that choice back onto the Source. The constructor sets the
 * control as its own binding context and starts LoadFiles. LoadFiles replaces AllFiles, then
 * either preselects the file matching Source.FileId or clears the Source's file fields when none
 * is saved. It then refreshes Files through ApplySearch. Search text narrows Files, and
 * Connect_Click copies the chosen file's id and name onto Source.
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
using Melrivex.Common.Api.QBOApi;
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

namespace Melrivex.Views.Importers.QBOView
{
    /// <summary>
    /// Interaction logic for QuickbooksControl.xaml
    /// </summary>
    public partial class QBOControl : UserControl, INotifyPropertyChanged
    {
        private readonly ApiService _apiService;
        /// <summary>
        /// Built from the same Source the control edits, and it supplies the file list in
        /// LoadFiles.
        /// </summary>
        private readonly QuickbooksOnline _quickbooksService;
        private bool _isLoading;
        private bool _isConnecting;
        private bool _showManageLink;
        private string _searchString;
        private AccountingFile _selectedFile;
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
        /// ApplySearch runs before the notification, so Files already reflects the new text when
        /// bindings react.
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
                OnPropertyChanged("IsFileSelected");

                // Any non-null file scrolls the connect element into view, even one without a
                // FileId.
                if (value != null)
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
        /// control; LoadFiles is started without awaiting and keeps running after the constructor
        /// returns.
        /// </summary>
        public QBOControl(Source source, MetroWindow parent)
        {
            DataContext = this;
            Window = parent;
            _apiService = new ApiService();
            _quickbooksService = new QuickbooksOnline(source);
            Source = source;
            InitializeComponent();
            LoadFiles();
        }

        public async Task LoadFiles()
        {   
            // AllFiles is cleared before the fetch, so after a failed load it stays null. Files
            // keeps the list from the previous successful load because the catch path skips
            // ApplySearch.
            AllFiles = null;
            IsLoading = true;
            ShowManageLink = false;
            
            try
            {
                AllFiles = await _quickbooksService.GetFiles();
                
                if (!string.IsNullOrEmpty(Source.FileId))
                {
                    // A saved FileId missing from the new list yields null and clears the
                    // selection.
                    SelectedFile = AllFiles.FirstOrDefault(f => f.FileId == Source.FileId);
                }
                else
                {
                    // Without a saved FileId, the Source's name fields are cleared as well, so no
                    // stale name survives the load.
                    Source.FileId = null;
                    Source.FileName = null;
                    Source.Name = null;
                }

                ApplySearch();
            }
            catch (Exception ex)
            {
                if (Window != null) DialogManager.ShowMessageAsync(Window, "Error", ex.Message);
            }
            finally
            {
                IsLoading = false;
            }
        }
        
        /// <summary>
        /// Keeps files whose FileName contains the search text using ordinal, case-sensitive
        /// matching, so "book" does not match "Books". Null or empty search text exposes AllFiles
        /// itself.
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

                // With nothing selected, _selectedFile is null and this throws; the catch block
                // then reports the exception and shows its message.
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
            // Setting the property rather than the field reruns ApplySearch and restores the full
            // list.
            SearchString = null;
        }
        
        private void AddFileHyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var config = new CloudConfig();
                // Points at the QuickBooks Online management page under the configured site base
                // URL; if starting it fails, the error is shown in a dialog instead of being
                // thrown.
                var url = $"{config.SiteBaseUrl}/user/connections/manage/qbo";
                System.Diagnostics.Process.Start(url);
            }
            catch (Exception exception)
            {
                if (Window != null) DialogManager.ShowMessageAsync(Window, "Error", exception.Message);
            }
        }
    }
}
