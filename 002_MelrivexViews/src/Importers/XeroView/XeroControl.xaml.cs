/*
 * Lets the user pick a Xero file, filter the list by name, and record the choice on the shared
 * Source object. LoadFiles fetches all files through the Xero service into AllFiles, restores the
 * earlier selection from Source.FileId, then ApplySearch derives the bound Files list from
 * AllFiles and the search text. Connect_Click copies the selected file's id and name into Source
 * without calling the service. Properties raise PropertyChanged for the XAML bindings.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using Melrivex.Common.Api.XeroApi;
using Melrivex.Common.Cloud;
using Melrivex.Common.DTOs.SmartWorkpapers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Melrivex.Views.Importers.XeroView
{
    /// <summary>
    /// Interaction logic for XeroControl.xaml
    /// </summary>
    public partial class XeroControl : UserControl, INotifyPropertyChanged
    {
        public MetroWindow Window { get; set; }

        public Common.Source Source { get; set; }

        public bool IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; this.OnPropertyChanged("IsLoading"); }
        }

        public bool IsConnecting
        {
            get { return _isConnecting; }
            set { _isConnecting = value; this.OnPropertyChanged("IsConnecting"); }
        }

        public bool ShowManageLink
        {
            get { return _showManageLink; }
            set { _showManageLink = value; this.OnPropertyChanged("ShowManageLink"); }
        }

        public string SearchString
        {
            get { return _searchString; }
            // Filters before notifying, so Files already matches the new text when bindings react
            // to SearchString.
            set
            {
                _searchString = value;
                ApplySearch();
                this.OnPropertyChanged("SearchString");
            }
        }

        public AccountingFile SelectedFile
        {
            get { return _selectedFile; }
            set
            {
                _selectedFile = value;
                this.OnPropertyChanged("SelectedFile");
                this.OnPropertyChanged("IsFileSelected");
                if (value != null)
                {
                    this.ConnectControl.BringIntoView();
                }
            }
        }

        /// <summary>
        /// Also requires a non-empty FileId, so a selected entry without an id still counts as not
        /// selected.
        /// </summary>
        public bool IsFileSelected => this.SelectedFile != null && !string.IsNullOrEmpty(this.SelectedFile.FileId);
        /// <summary>
        /// Holds the full fetched list and raises no change event; the UI is updated through Files,
        /// which ApplySearch assigns.
        /// </summary>
        public IEnumerable<AccountingFile> AllFiles { get; set; }
        public IEnumerable<AccountingFile> Files { get { return _files; } set { _files = value; OnPropertyChanged("Files"); } }

        private readonly ApiService _apiService;
        private readonly global::Melrivex.Common.Api.XeroApi.Xero _xeroService;
        private bool _isLoading;
        private bool _isConnecting;
        private bool _showManageLink;
        private string _searchString;
        private AccountingFile _selectedFile;
        private IEnumerable<AccountingFile> _files;

        public XeroControl(Common.Source source, MetroWindow parent)
        {
            // DataContext is set before InitializeComponent, so bindings resolve against this
            // control as soon as the XAML loads.
            this.DataContext = this;
            this.Window = parent;
            _apiService = new ApiService();
            _xeroService = new global::Melrivex.Common.Api.XeroApi.Xero(source);
            this.Source = source;
            InitializeComponent();
            // The returned Task is not awaited, so the constructor returns while the fetch is
            // still running.
            LoadFiles();
        }

        public async System.Threading.Tasks.Task LoadFiles()
        {
            this.AllFiles = null;
            this.IsLoading = true;
            this.ShowManageLink = false;
            try
            {
                this.AllFiles = await _xeroService.GetFiles();
                // With a stored FileId, it reselects the matching file, or null if it is no longer
                // in the list. With none, it clears the file fields and Name on Source so no stale
                // label remains.
                if (!string.IsNullOrEmpty(this.Source.FileId))
                {
                    this.SelectedFile = this.AllFiles.FirstOrDefault(f => f.FileId == this.Source.FileId);
                }
                else
                {
                    Source.FileId = null;
                    Source.FileName = null;
                    Source.Name = null;
                }
                ApplySearch();
            }
            catch (Exception ex)
            {
                if (this.Window != null)
                {
                    this.Window.ShowMessageAsync("Error", ex.Message);
                }
            }
            finally
            {
                // Runs on success and failure alike, so the loading indicator never stays on after
                // a failed fetch.
                this.IsLoading = false;
            }
        }

        private void ApplySearch()
        {
            if (!string.IsNullOrEmpty(_searchString))
            {
                // string.Contains is ordinal and case-sensitive: with search text "Ltd", "Acme
                // Ltd" is kept but "acme ltd" is not. ToList turns the result into a fixed list,
                // which is rebuilt on each search change.
                this.Files = this.AllFiles.Where(f => f.FileName.Contains(_searchString)).ToList();
            }
            else
            {
                // Null or empty search text shows the whole list unfiltered.
                this.Files = this.AllFiles;
            }
        }

        #region User Interface

        private async void Refresh_Click(object sender, RoutedEventArgs e)
        {
            await this.LoadFiles();
        }

        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.IsConnecting = true;

                // Fills Source.Name with the file name as well, so the source is labelled after
                // the chosen file. With no file selected, the null access is caught and reported
                // below.
                Source.FileId = _selectedFile.FileId;
                Source.FileName = _selectedFile.FileName;
                Source.Name = _selectedFile.FileName;
                this.IsConnecting = false;
            }
            catch (Exception ex)
            {
                global::Melrivex.Common.AppState.Report(ex);
                if (this.Window != null)
                {
                    this.Window.ShowMessageAsync("Error", ex.Message);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void ClearSearch_Click(object sender, RoutedEventArgs e)
        {
            // Going through the property reruns ApplySearch, so the full list comes back.
            this.SearchString = null;
        }

        private void AddFileHyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var cloudConfig = new CloudConfig();
                // Builds the Xero connection-management page address from the configured site base
                // URL and opens it with the system's default handler.
                string URL = cloudConfig.SiteBaseUrl + "/user/connections/manage/xero";
                System.Diagnostics.Process.Start(URL);
            }
            catch (Exception ex)
            {
                if (this.Window != null)
                {
                    _ = this.Window.ShowMessageAsync("Error", ex.Message);
                }
            }
        }
        #endregion


    }


}
