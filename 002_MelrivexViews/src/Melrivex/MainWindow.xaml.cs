/*
 * The main window's code-behind. It opens, creates, copies and closes the single database file
 * that `Database` holds, switches the central `mainView` between per-tab views, opens owned tool
 * windows, and drives login and the update banner. `IsActiveFile` and the two entity flags are the
 * shared state the XAML binds to through `DataContext = this`. Every file change follows the same
 * order: dispose the current database, clear `mainView`, do the file work off the UI thread, copy
 * `Database.IsActive` into `IsActiveFile`, then call `OnOpenFile` so the views and entity flags
 * catch up.
 */
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using Melrivex.Common;
using Melrivex.Common.Cloud;
using Melrivex.Views;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Melrivex
{
    public partial class MainWindow : INotifyPropertyChanged
    {
        private bool _IsActiveFile;
        /// <summary>
        /// Bound flag for whether a database file is open. The setter raises a change on every
        /// assignment, even when the value is the same, and the entity flags below are computed
        /// from it.
        /// </summary>
        public bool IsActiveFile {
            get { return _IsActiveFile; }
            set {
                _IsActiveFile = value;
                OnPropertyChanged(nameof(IsActiveFile));
            }
        }
        /// <summary>
        /// Always returns the shared `Licensing.Service` instance. Raising a change for `login`
        /// makes bindings read its members again after a login or logout.
        /// </summary>
        public LicensingService login { get { return Licensing.Service; } }

        public MainWindow()
        {
            InitializeComponent();
            // Set before `DataContext` so the menus start in the no-file state.
            IsActiveFile = false;
            DataContext = this;
        }

        /// <summary>
        /// Handles actions after a file has been opened, both through creation and opening existing
        /// </summary>
        public void OnOpenFile()
        {
            if (Database.IsActive)
            {
                // `ShowDialog` blocks until the entity window closes, so the client view below is
                // built only after the first entity has been entered or the window dismissed.
                if (OpenFileNoEntity)
                {
                    Views.EntityDetail.EntityDetail d = new Views.EntityDetail.EntityDetail(new Common.Entity(true), true);
                    d.ShowInTaskbar = false;
                    d.Owner = Application.Current.MainWindow;
                    d.ShowDialog();
                }
                mainView.Content = new ClientDataView();
                Tab.SelectedIndex = 0;
            }
            // Runs even when no database is active, so the flags can fall back to false after a
            // failed open.
            CheckForEntities();
        }

        /// <summary>
        /// Force view refresh of current client
        /// </summary>
        public void CheckForEntities()
        {
            OnPropertyChanged(nameof(OpenFileHasEntity));
            OnPropertyChanged(nameof(OpenFileNoEntity));
        }

        /// <summary>
        /// `async void`, so callers cannot await it or catch its errors. Every failure is handled
        /// by the catch below.
        /// </summary>
        public async void OpenFile(string fileLocation)
        {
            try
            {
                StartSpinner();
                // Disposing, setting up and any migration run on a worker thread while the spinner
                // shows. The code after the await continues on the UI thread, where it updates
                // bindings and views.
                await Task.Run(() =>
                {
                    Database.Dispose();
                    Database.Setup(fileLocation, true);
                    if (Migrate.NeedsUpgrading)
                    {
                        Migrate.Run();
                    }
                });
                IsActiveFile = Database.IsActive;
                StopSpinner();
                // May show the modal entity window before the spinner flag is cleared on the next
                // line.
                OnOpenFile();
                Loader.IsActive = false;
            }
            catch (Exception ex)
            {
                // The previous file is already disposed, so the menus are left as Close leaves them.
                IsActiveFile = false;
                StopSpinner();
                CheckForEntities();
                await DialogManager.ShowMessageAsync(this, "Error", "Cannot open file, " + ex.Message, MessageDialogStyle.Affirmative);
            }
        }

        private bool _UpdateAvailable;
        /// <summary>
        /// `CloseUpdate` clears this flag to hide the update notice.
        /// </summary>
        public bool UpdateAvailable { get { return _UpdateAvailable; } set { _UpdateAvailable = value; OnPropertyChanged(nameof(UpdateAvailable)); } }
        public string userName { get; set; }
        public string password { get; set; }
        /// <summary>
        /// Both flags call `Central.IsFirstEntity()` on every read. With no file open, both are
        /// false. With a file open, exactly one is true: `OpenFileNoEntity` when `IsFirstEntity`
        /// returns true.
        /// </summary>
        public bool OpenFileHasEntity { get { return IsActiveFile && !Central.IsFirstEntity(); } }
        public bool OpenFileNoEntity { get { return IsActiveFile && Central.IsFirstEntity(); } }

        /// <summary>
        /// Startup login, called from `MetroWindow_Loaded` with `Login(false)`, while the button
        /// path uses `Login(true)`. It sets the button text from the result and reports a usage
        /// event only when licensed.
        /// </summary>
        private async Task AttemptLogin()
        {
            await AppState.Login(false);
            if (login.IsLicensed)
            {
                LoginLogout.Content = "Logout";
                UsageReporting.Report(new LoginEvent("Melrivex"));
            }
            else
            {
                LoginLogout.Content = "Login";
            }
            OnPropertyChanged(nameof(login));
        }

        private string _LoginErrorMessage;
        public string LoginErrorMessage
        {
            get { return _LoginErrorMessage; }
            set
            {
                _LoginErrorMessage = value;
                OnPropertyChanged(nameof(LoginErrorMessage));
            }
        }

        /// <summary>
        /// The outer catch covers fetching the update track and reports the error. The inner
        /// catches cover starting the suggested address for the running version.
        /// </summary>
        private async void DownloadUpdate(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdaterTrack trackLoad = await UpdaterClient.GetTrack(Configuration.VersionDetailsPath, Configuration.VersionStream);
                try
                {
                    System.Diagnostics.Process.Start(trackLoad.SuggestedURL(Configuration.Version));
                }
                catch (System.ComponentModel.Win32Exception noBrowser)
                {
                    // Only a `Win32Exception` with this exact `ErrorCode` shows the "No Browser"
                    // dialog. Any other `Win32Exception` ends the handler without a message.
                    if (noBrowser.ErrorCode == -2147467259)
                    {
                        await DialogManager.ShowMessageAsync(this, "No Browser", noBrowser.Message, MessageDialogStyle.Affirmative);
                    }
                }
                catch (Exception other)
                {
                    await DialogManager.ShowMessageAsync(this, "Error opening browser address", other.Message, MessageDialogStyle.Affirmative);
                }
            }
            catch (Exception ex)
            {
                await DialogManager.ShowMessageAsync(this, "Error", "Failed to find download location, please confirm you have a working internet connection. If the problem continues please contact support.", MessageDialogStyle.Affirmative);
                AppState.Report(ex);
            }
        }
        /// <summary>
        /// Creating a file requires login. `RequireLogin` returning false stops here before any
        /// dialog.
        /// </summary>
        private async void New_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!AppState.RequireLogin()) return;
                SaveFileDialog newdlg = GetSaveDialog();
                if (newdlg.ShowDialog() == true)
                {
                    // The current database is disposed and the view dropped before creation, so no
                    // view holds the closed database.
                    Database.Dispose();
                    mainView.Content = null;
                    StartSpinner();
                    try
                    {
                        await Task.Run(() => { Creation.CreateDatabase(newdlg.FileName); });
                    }
                    catch
                    {
                        // After this message the method goes on. `IsActiveFile` then takes
                        // whatever `Database.IsActive` reports, and `OnOpenFile` updates the
                        // flags.
                        await DialogManager.ShowMessageAsync(this, "Failure", "Failed to create database, confirm you have both read and write access to the attempted file save location and try again.", MessageDialogStyle.Affirmative);
                    }
                    IsActiveFile = Database.IsActive;
                    Loader.IsActive = false;
                    OnOpenFile();
                }
            }
            catch (Exception ex)
            {
                Central.ReportError(ex);
                MessageBox.Show("Error creating file, please contact support. " + ex.Message);
            }
        }

        /// <summary>
        /// `OpenFile` hands its work to a worker thread at its first await and reports its own
        /// errors. This catch only covers building and showing the dialog and clearing the view.
        /// </summary>
        private void Open_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog {
                    DefaultExt = ".rep",
                    Filter = "Melrivex files (*.rep)|*.rep",
                    Multiselect = false
                };
                if (dlg.ShowDialog() == true)
                {
                    mainView.Content = null;
                    OpenFile(dlg.FileName);
                }
            }
            catch (Exception ex)
            {
                // The dialog task is not awaited.
                DialogManager.ShowMessageAsync(this, "Failure", "Failed to open database, confirm it is a valid Melrivex file. " + ex.Message, MessageDialogStyle.Affirmative);
            }
        }

        /// <summary>
        /// Copy-then-reopen requires login.
        /// </summary>
        private async void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!AppState.RequireLogin()) return;
                SaveFileDialog newdlg = GetSaveDialog();
                if (newdlg.ShowDialog() == true)
                {
                    // Captured before `Dispose`, because the copy runs after the database is
                    // closed. The value is used directly as the source path for `File.Copy`.
                    string current = Database.ConnectionString;
                    Database.Dispose();
                    mainView.Content = null;
                    StartSpinner();
                    try
                    {
                        // Overwrites an existing target file. The copy is then opened with
                        // `Setup(..., false)`, where `OpenFile` uses `true`.
                        await Task.Run(() => { File.Copy(current, newdlg.FileName, true); Database.Setup(newdlg.FileName, false); });
                    }
                    catch
                    {
                        // As in `New_Click`, the method continues after a failure and takes its
                        // state from `Database.IsActive`.
                        await DialogManager.ShowMessageAsync(this, "Failure", "Failed to copy database, confirm you have both read and write access to the attempted file save location and try again.", MessageDialogStyle.Affirmative);
                    }
                    IsActiveFile = Database.IsActive;
                    Loader.IsActive = false;
                    OnOpenFile();
                }
            }
            catch (Exception ex)
            {
                Central.ReportError(ex);
                MessageBox.Show("Error creating file, please contact support. " + ex.Message);
            }
        }

        /// <summary>
        /// Shared by new and save-as so both use the same extension and filter. `RestoreDirectory`
        /// puts the working directory back after the dialog.
        /// </summary>
        private SaveFileDialog GetSaveDialog()
        {
            SaveFileDialog dlg = new SaveFileDialog { DefaultExt = ".rep", Filter = "Melrivex files (*.rep)|*.rep", RestoreDirectory = true };
            return dlg;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // CheckForEntities runs after IsActiveFile changes, so the Data menu, tabs and
            // "Set up entity" button follow the closed file.
            Database.Dispose();
            IsActiveFile = false;
            mainView.Content = null;
            CheckForEntities();
        }

        private async void Exit_Click(object sender, RoutedEventArgs e)
        {
            // Shows Exit and Cancel buttons. Only an affirmative answer disposes the database and
            // shuts down.
            MetroDialogSettings settings = new MetroDialogSettings() { AffirmativeButtonText = "Exit", NegativeButtonText = "Cancel", AnimateShow = true, AnimateHide = false };
            MessageDialogResult result = await DialogManager.ShowMessageAsync(this, "Exit", "Are you sure you want to close the application?", MessageDialogStyle.AffirmativeAndNegative, settings);
            if (result == MessageDialogResult.Affirmative)
            {
                Database.Dispose();
                Application.Current.Shutdown();
            }
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://help.example");
        }

        private void ContactSupport_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://help.example/support/tickets/new");
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            // Modeless and owned by the main window. The tool windows below follow the same
            // pattern.
            About a = new About();
            a.ShowInTaskbar = false;
            a.Owner = Application.Current.MainWindow;
            a.Show();
        }

        private void Divisions_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opened with `Show`, not `ShowDialog`, so the main window stays usable and
                // repeated clicks open more windows.
                Views.DivisionView.DivisionScreen d = new Views.DivisionView.DivisionScreen();
                d.ShowInTaskbar = false;
                d.Owner = Application.Current.MainWindow;
                d.Show();
            }
            catch (Exception ex)
            {
                Central.ReportError(ex);
            }
        }

        private void Sources_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Views.Sources.SourcesParent d = new Views.Sources.SourcesParent();
                d.ShowInTaskbar = false;
                d.Owner = Application.Current.MainWindow;
                d.Show();
            }
            catch (Exception ex)
            {
                Central.ReportError(ex);
            }
        }

        private void MatchingRules_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Views.MatchingRulesView.MatchingRuleScreen d = new Views.MatchingRulesView.MatchingRuleScreen();
                d.ShowInTaskbar = false;
                d.Owner = Application.Current.MainWindow;
                d.Show();
            }
            catch (Exception ex)
            {
                Central.ReportError(ex);
            }
        }

        private void Policies_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Views.PoliciesView.PoliciesScreen d = new Views.PoliciesView.PoliciesScreen();
                d.ShowInTaskbar = false;
                d.Owner = Application.Current.MainWindow;
                d.Show();
            }
            catch (Exception ex)
            {
                Central.ReportError(ex);
            }
        }

        private void Maintain_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs on the UI thread, and the window waits until it returns. The result dialogs
                // are not awaited.
                Maintenance.Run();
                DialogManager.ShowMessageAsync(this, "Complete", "Successfully performed file maintenance", MessageDialogStyle.Affirmative);
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                DialogManager.ShowMessageAsync(this, "Error", "Unable to maintain database, please contact support. Details: " + ex.Message, MessageDialogStyle.Affirmative);
            }
        }

        private void RegisterAddins_Click(object sender, RoutedEventArgs e)
        {
            AppState.RegisterAddins(false, true);
        }

        private void ClientData_Click(object sender, RoutedEventArgs e)
        {
            // Each menu and tab handler builds a new view instance, so any unsaved state in the
            // previous view is dropped.
            mainView.Content = new ClientDataView();
        }

        private void MatchingScreen_Click(object sender, RoutedEventArgs e)
        {
            mainView.Content = new Views.MatchingView.Matching();
        }

        private void Workpapers_Click(object sender, RoutedEventArgs e)
        {
            mainView.Content = new Views.WorkpapersView.Workpapers();
        }

        private void Reports_Click(object sender, RoutedEventArgs e)
        {
            mainView.Content = new Views.ReportsView.ReportsTemplateView();
        }

        private void Assets_Click(object sender, RoutedEventArgs e)
        {
            mainView.Content = new Views.AssetsView.AssetsControl();
        }

        /// <summary>
        /// The file spinners and login spinners all set the same `Loader` control.
        /// </summary>
        private void StartSpinner()
        {
            Loader.IsActive = true;
        }
        private void StopSpinner()
        {
            Loader.IsActive = false;
        }
        private void StartLoginSpinner()
        {
            Loader.IsActive = true;
        }
        private void StopLoginSpinner()
        {
            Loader.IsActive = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the handler first means a subscriber removed between the null check and the
            // call cannot cause a null invocation.
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Toggles between logging out and logging in, based on the current licence state.
        /// </summary>
        private async void Login_Click(object sender, RoutedEventArgs e)
        {
            if (login.IsLicensed)
            {
                await login.Logout(false);
                LoginLogout.Content = "Login";
                OnPropertyChanged(nameof(login));
            }
            else
            {
                StartLoginSpinner();
                await AppState.Login(true);
                StopLoginSpinner();
                if (login.IsLicensed) LoginLogout.Content = "Logout";
                else
                {
                    // Shows the service's licence message when the interactive login leaves the
                    // app unlicensed.
                    await DialogManager.ShowMessageAsync(this, "Not Licensed", login.LicenseMessage, MessageDialogStyle.Affirmative);
                    LoginLogout.Content = "Login";
                }
                OnPropertyChanged(nameof(login));
            }
        }

        private void SelectMenu(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // If the sender is not a `TabControl`, or no tab is selected, this throws and the
                // error is reported. A header that is not a string gives null, which
                // `SelectContent` maps to an empty view.
                string selected = ((sender as TabControl).SelectedItem as TabItem).Header as string;
                // With no file open, switching tabs leaves `mainView` unchanged.
                if (IsActiveFile) SelectContent(selected);
            }
            catch (Exception ex)
            {
                Central.ReportError(ex);
            }
        }

        /// <summary>
        /// Matches tab header text exactly. For example, "Accounts" shows the matching view, and
        /// any unlisted header clears the content.
        /// </summary>
        private void SelectContent(string name)
        {
            switch (name)
            {
                case "Client Info":
                    mainView.Content = new ClientDataView();
                    break;
                case "Accounts":
                    mainView.Content = new Views.MatchingView.Matching();
                    break;
                case "Workpapers":
                    mainView.Content = new Views.WorkpapersView.Workpapers();
                    break;
                case "Reports":
                    mainView.Content = new Views.ReportsView.ReportsTemplateView();
                    break;
                case "Assets":
                    mainView.Content = new Views.AssetsView.AssetsControl();
                    break;
                default:
                    mainView.Content = null;
                    break;
            }
        }

        private void CloseUpdate(object sender, RoutedEventArgs e)
        {
            UpdateAvailable = false;
        }

        private void SetupEntity_Click(object sender, RoutedEventArgs e)
        {
            // Calls the same path as after opening a file. The entity window shows only while
            // `OpenFileNoEntity` is true.
            OnOpenFile();
        }

        private async void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // After the startup login attempt, `RequireLogin` is called and its result is not
            // used.
            await AttemptLogin();
            AppState.RequireLogin();
        }
    }
}
