/*
 * Lets the user pick an MYOB AccountRight company file, either from the cloud or from a local
 * server path, and binds the pick to the shared Source object. CompanyFilesLoad fetches the file
 * list through MYOBAccountRightLive for the current Source and preselects the entry whose Id
 * matches Source.FileId. Changing UseCloud or MyobServer writes straight into Source and triggers
 * that reload. Connect_Click tests the chosen file and copies its id and name into Source only
 * when the test passes. Properties raise PropertyChanged for the XAML bindings, with the control
 * as its own DataContext.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MYOB.AccountRight.SDK.Contracts;
using Newtonsoft.Json;
using Melrivex.Common;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Melrivex.Views.Importers.MYOBARView
{
    /// <summary>
    /// Interaction logic for MYOBARControl.xaml
    /// </summary>
    public partial class MYOBARControl : UserControl, INotifyPropertyChanged
    {
        public MetroWindow Window { get; set; }

        public Common.Source Source { get; set; }

        private bool _IsConnecting;
        private string lastFileId;

        /// <summary>
        /// Has no backing field; the value lives in Source.IsMYOBCloud. The setter acts only on a
        /// real change, and it also notifies ShowPath because that value is derived from this one.
        /// It reloads the list because cloud and local file lists differ.
        /// </summary>
        public bool UseCloud
        {
            get
            {
                return this.Source.IsMYOBCloud;
            }
            set
            {
                if (this.Source.IsMYOBCloud != value)
                {
                    this.Source.IsMYOBCloud = value;
                    this.OnPropertyChanged("UseCloud");
                    this.OnPropertyChanged("ShowPath");
                    CompanyFilesLoad();
                }
            }
        }

        public string MyobServer
        {
            get
            {
                return this.Source.MyobServer;
            }
            set
            {
                // Reloads only when the path actually changes, so retyping the same value costs no
                // fetch.
                if (this.Source.MyobServer != value)
                {
                    this.Source.MyobServer = value;
                    this.OnPropertyChanged("MyobServer");
                    CompanyFilesLoad();
                }
                // Runs on every assignment, changed or not, so the global default server path
                // always follows the last value set here.
                global::Melrivex.Common.Configuration.MYOBServerPath = value;
            }
        }

        public bool IsConnecting
        {
            get { return _IsConnecting; }
            set { _IsConnecting = value; OnPropertyChanged("IsConnecting"); }
        }

        public Visibility ShowPath
        {
            get
            {
                if (UseCloud)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        private CompanyFile _SelectedFile;
        public CompanyFile SelectedFile
        {
            get
            {
                return _SelectedFile;
            }
            // Also notifies IsFileSelected and LoginMessage, which are computed from this value
            // and have no setters of their own to raise the event. A null value skips the scroll,
            // so clearing the selection leaves the view where it is.
            set
            {
                _SelectedFile = value;
                this.OnPropertyChanged("SelectedFile");
                this.OnPropertyChanged("IsFileSelected");
                this.OnPropertyChanged("LoginMessage");
                if (value != null)
                {
                    this.ConnectControl.BringIntoView();
                }
            }
        }

        public bool IsFileSelected
        {
            get
            {
                if (SelectedFile != null)
                {
                    return true;
                }
                return false;
            }
        }

        public string LoginMessage
        {
            get
            {
                if (!IsFileSelected)
                {
                    return "Please enter your User Id and Password";
                }
                else
                {
                    return "Please enter the User Id and Password that you use to sign on to " + this.SelectedFile.Name + ", then click 'Connect to MYOB'";
                }
            }
        }

        private System.Collections.Generic.List<CompanyFile> _CompanyFiles;
        public System.Collections.Generic.List<CompanyFile> CompanyFiles
        {
            get
            {
                return _CompanyFiles;
            }
            set
            {
                _CompanyFiles = value;
                this.OnPropertyChanged("CompanyFiles");
            }
        }



        public MYOBARControl(Common.Source source, MetroWindow parent)
        {
            this.Window = parent;
            InitializeComponent();
            this.Source = source;
            this.lastFileId = this.Source.FileId;
            // Source.IsMYOBCloud already holds this value, so the setter's change check skips it
            // and no reload happens here; the one load at the end of the constructor covers it.
            this.UseCloud = this.Source.IsMYOBCloud;
            if (String.IsNullOrEmpty(this.Source.MyobServer))
            {
                // Writes the Source directly rather than through MyobServer, so neither a reload
                // nor a write back to Configuration happens while the control is being built.
                source.MyobServer = global::Melrivex.Common.Configuration.MYOBServerPath;
            }
            if (String.IsNullOrEmpty(this.Source.Username))
            {
                this.Source.Username = "Administrator";
            }
            // Set before the first load so bindings are live when CompanyFiles and SelectedFile
            // get their values.
            this.DataContext = this;
            CompanyFilesLoad();
        }

        private void RefreshMYOB_Click(object sender, RoutedEventArgs e)
        {
            // Calls Logout on a new MYOBAccountRightLive for this Source before reloading, so the
            // list is fetched after logging out.
            new Common.MYOBAccountRightLive(this.Source).Logout();
            CompanyFilesLoad();
        }

        /// <summary>
        /// Async void, so callers cannot await it and overlapping calls may finish in any order.
        /// Any exception, including a null list reaching the Where call, lands in the catch. The
        /// loader is switched off on both paths.
        /// </summary>
        private async void CompanyFilesLoad()
        {
            this.Loader.IsActive = true;
            // Clears the bound list first, so the grid shows nothing while the fetch runs.
            this.CompanyFiles = null;
            try
            {
                this.CompanyFiles = await new Common.MYOBAccountRightLive(this.Source).GetCompanyFileList();
                // Matches by comparing Id as a string to Source.FileId; when no file matches,
                // FirstOrDefault yields null and no file is selected.
                this.SelectedFile = this.CompanyFiles.Where(cf => cf.Id.ToString() == this.Source.FileId).FirstOrDefault();
                // Uses the grid's first column, so the grid must define at least one column.
                this.CompanyFileDataGrid.ScrollIntoView(this.SelectedFile, this.CompanyFileDataGrid.Columns[0]);
                this.Loader.IsActive = false;
            }
            catch
            {
                // Only the wording depends on the mode: a cloud failure points to the internet
                // connection, and a local failure points to the local connector.
                if (UseCloud)
                {
                    if (this.Window != null)
                    {
                        this.Window.ShowMessageAsync("Connection Failure", "Failed to establish connection with MYOB API, check your internet connection and try 'Refresh' or 'Change my.MYOB account'.");
                    }
                }
                else
                {
                    if (this.Window != null)
                    {
                        this.Window.ShowMessageAsync("Connection Failure", "Failed to establish connection with MYOB Local Host API. Please ensure the MYOB Add-on Connector is running.");
                    }
                }
                this.Loader.IsActive = false;
            }
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            CompanyFilesLoad();
        }

        private async void Connect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The name prompt appears only when the Source is not valid and its Id is nonzero;
                // a Source with Id 0 goes on to connect anyway.
                if (!this.Source.IsValid() && this.Source.Id != 0)
                {
                    if (this.Window != null)
                    {
                        await this.Window.ShowMessageAsync("Blank Name", "Please specify a name for the source before attempting to connect to a Quickbooks Online file");
                    }
                    return;
                }

                this.IsConnecting = true;

                // With no file selected, nothing is tested and only the IsConnecting flag toggles.
                if (this.SelectedFile != null)
                {
                    // Passes the selected file id, cloud flag and server path, so the test uses
                    // the current UI state rather than the values already stored in Source.
                    var connectionPassed = await new Common.MYOBAccountRightLive(this.Source).TestConnection(this.SelectedFile.Id.ToString(), UseCloud, MyobServer);
                    if (connectionPassed)
                    {
                        // Source is changed only after a passing test, so a failed attempt leaves
                        // the earlier file choice intact.
                        Source.FileId = this._SelectedFile.Id.ToString();
                        Source.FileName = this._SelectedFile.Name;
                        Source.Name = this._SelectedFile.Name;
                    }
                    else
                    {
                        this.Window?.ShowMessageAsync("Error", "There was an error connecting to this file, check your connection and that you are sufficiently authorised to access this file.");
                    }
                }
                this.IsConnecting = false;
            }
            catch (Exception ex)
            {
                this.IsConnecting = false;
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
            // Copies the delegate first, so a handler removed between the null check and the call
            // cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }


}
