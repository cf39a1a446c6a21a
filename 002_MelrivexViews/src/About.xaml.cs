/*
 * Shows the application version, the database version and the latest version published on the
 * selected update stream, with actions to open the update download, the license file and
 * hyperlinks. The window is its own data context. GetLatestVersionDetails queries the update
 * server at construction and whenever VersionStream changes. It sets LatestVersion, UpdateRequired
 * and Current through notifying setters, and keeps the Track that Update_Click later uses.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Navigation;

namespace Melrivex.Views
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    /// 
    public partial class About : MetroWindow, INotifyPropertyChanged
    {
        public About()
        {
            InitializeComponent();
            DataContext = this;
            // This call is async void, so the constructor carries on at its first await. The
            // window opens before the server answers, and the version fields fill in later.
            GetLatestVersionDetails();
        }

        private bool _Current;
        public bool Current
        {
            get { return _Current; }
            set
            {
                _Current = value;
                OnPropertyChanged("Current");
            }
        }

        private bool _UpdateRequired;
        public bool UpdateRequired
        {
            get { return _UpdateRequired; }
            set
            {
                _UpdateRequired = value;
                OnPropertyChanged("UpdateRequired");
            }
        }
        public UpdaterTrack Track { get; set; }

        private string _LatestVersion;
        public string LatestVersion
        {
            get { return _LatestVersion; }
            set
            {
                _LatestVersion = value;
                OnPropertyChanged("LatestVersion");
            }
        }

        public string VersionStream
        {
            get
            {
                return Configuration.VersionStream;
            }
            set
            {
                // The stream is stored in the shared Configuration, then the latest version is
                // fetched again for the new stream.
                Configuration.VersionStream = value;
                OnPropertyChanged("VersionStream");
                GetLatestVersionDetails();
            }
        }

        public string ApplicationVersion
        {
            get
            {
                return Configuration.Version;
            }
        }

        public string DatabaseVersion
        {
            get
            {
                // This is computed on each read and never notified. With no active database, a
                // fixed message is shown instead of the stored "Version" setting.
                if (Database.IsActive)
                {
                    // Check version
                    SettingsRepository settingsRepo = new SettingsRepository();
                    return settingsRepo.GetSetting("Version");
                }
                else
                {
                    return "No file open";
                }
            }
        }

        public async void GetLatestVersionDetails()
        {
            Track = await UpdaterClient.GetTrack(Configuration.VersionDetailsPath, VersionStream);

            if (Track != null)
            {
                LatestVersion = "Latest version: " + Track.Version;
                // The nullable result maps to the flags as follows: null leaves both false, true
                // sets only UpdateRequired, and false sets only Current.
                var updateRequired = UpdaterClient.UpdateRequired(ApplicationVersion, Track);
                UpdateRequired = updateRequired ?? false;
                Current = updateRequired.HasValue && !UpdateRequired;
            }
            else
            {
                LatestVersion = "Unable to connect to update server";
                Current = false;
                UpdateRequired = false;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void Update_Click(object sender, RoutedEventArgs e)
        {
            if (Track != null)
            {
                Uri uri;
                // Only an absolute http or https address is opened in the default handler;
                // anything else, or a missing track, does nothing.
                if (Uri.TryCreate(Track.SuggestedURL(ApplicationVersion), UriKind.Absolute, out uri)
                    && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    Process.Start(new ProcessStartInfo(uri.AbsoluteUri));
                }
            }
        }

        private void License_Click(object sender, RoutedEventArgs e)
        {
            string path = null;

            try
            {
                path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // The path climbs from the assembly's folder to its parent: an assembly in X\bin
                // gives X\Resources\Licenses.txt.
                List<string> tokens = new List<string>(Directory.GetParent(path).FullName.Split('\\'));
                tokens.Add("Resources");
                tokens.Add("Licenses.txt");
                path = string.Join("\\", tokens);
                if (path != null)
                    Process.Start(path);
            }
            catch
            {
                // Any failure while building the path or starting the file ends up here, and the
                // message shows whatever path was built so far.
                DialogManager.ShowMessageAsync(this, "Error", "Unable to find license file at " + path);
            }
        }

        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marking the event handled stops it from being processed further once the link has
            // been opened externally.
            e.Handled = true;
        }
    }
}
