/*
 * Edits one DepreciationYear in a modal window and, on Update, saves it and recalculates
 * depreciation for the asset groups found for its entity. The year is kept in an edit session: the
 * constructor opens it, a successful save commits and reopens it, and Cancel or closing rolls it
 * back with CancelEdit. Recalculation runs on a worker thread behind a progress dialog.
 */
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Melrivex.Views
{
    /// <summary>
    /// Interaction logic for YearDetail.xaml
    /// </summary>
    public partial class YearDetail : MahApps.Metro.Controls.MetroWindow
    {
        public YearDetail(DepreciationYear depreciationYear, bool isYearEditable)
        {
            DataContext = this;
            Year = depreciationYear;
            Year.BeginEdit();
            IsYearEditable = isYearEditable;
            InitializeComponent();
            Loaded += MainWindow_Loaded;
        }

        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var tRequest = new TraversalRequest(FocusNavigationDirection.Next);
            MoveFocus(tRequest);
            Loaded -= MainWindow_Loaded;
        }

        public bool IsYearEditable { get; set; }
        public DepreciationYear Year { get; set; }
        public int DisplayYear
        {
            get
            {
                return Year.Year;
            }
            set
            {
                // Only a changed year is stored and notified. When the year then has no validation
                // error (the indexer returns an empty string), TaxYear and the start and end dates
                // follow from FYDates built on 1 January of that year; for example, 2024 uses
                // FYDates for 1 January 2024.
                if(Year.Year != value)
                {
                    Year.Year = value;
                    if(Year["Year"] == string.Empty)
                    {
                        Year.TaxYear = value;
                        var f = new FYDates(new System.DateTime(value, 1, 1));
                        Year.StartDate_DateTime = f.currentFYStart;
                        Year.EndDate_DateTime = f.currentFYEnd;
                    }
                    OnPropertyChanged("DisplayYear");
                }
            }
        }

        private async void Update_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var yearCtrl = new DepreciationYearRepository();
            // A failed save shows a message and returns with the window open and the edit session
            // untouched.
            if (!yearCtrl.Save(Year))
            {
                await DialogManager.ShowMessageAsync(this, "Failure", "Failed to save year");
                return;
            }
            // The saved values become the state that Cancel or closing rolls back to.
            Year.EndEdit();
            Year.BeginEdit();

            ProgressDialogController controller = await DialogManager.ShowProgressAsync(this, "Please wait...", "Recalculating depreciation records for all assets");
            // Progress<double> is created here on the UI thread, so reports from the worker thread
            // reach the dialog on the UI thread.
            var progress = new Progress<double>(value => controller.SetProgress(value));
            bool saved = false;

            try
            {
                var repo = new AssetGroupRepository();
                var groups = repo.Find(new { EntityId = Year.EntityId });

                // Task.Run keeps the long recalculation off the UI thread, and awaiting it brings
                // any exception back into the catch below.
                await Task.Run(() => repo.RecalculateAssetGroup(groups, progress));

                // By this point the year row is already saved. The final EndEdit runs only after
                // recalculation succeeds.
                Year.EndEdit();
                saved = true;

                DialogResult = true;
                Close();
            }

            catch (System.Exception ex)
            {
                // On failure the window stays open and the year row stays saved, so Cancel or
                // closing rolls back only to the values saved above.
                AppState.Report(ex);
                DialogManager.ShowMessageAsync(this, "Error",
                    "Failed to save and update year calculations: " + ex.Message);
            }

            finally
            {
                controller.CloseAsync();
                // The progress dialog is closed on every path, and the success message follows
                // only a completed recalculation.
                if (saved)
                    DialogManager.ShowMessageAsync(this, "Success", "Successfully rolled over to new year");
            }
        }

        private void Update_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Year != null;
            // Update is enabled only when a year exists and IsValid passes.
            e.CanExecute &= Year.IsValid();
            e.Handled = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Year.CancelEdit();
            Close();
        }

        private void DepreciationYearScreen_Closing(object sender, CancelEventArgs e)
        {
            // If user hits cancel...
            Year.CancelEdit();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
