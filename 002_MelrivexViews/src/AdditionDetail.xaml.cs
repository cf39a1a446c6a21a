/*
 * Edits one Addition in a modal window whose data context is the window itself, wrapping the edit
 * in a BeginEdit/EndEdit/CancelEdit session. The constructor opens the session, and Update commits
 * it with EndEdit and returns DialogResult true. Cancel and the window's Closing handler roll it
 * back with CancelEdit.
 */
using Melrivex.Common;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Melrivex.Views
{
    /// <summary>
    /// Interaction logic for AdditionDetail.xaml
    /// </summary>
    public partial class AdditionDetail : MahApps.Metro.Controls.MetroWindow
    {
        public AdditionDetail(Addition addition)
        {
            DataContext = this;
            Addition = addition;
            Addition.BeginEdit();
            InitializeComponent();
            Loaded += MainWindow_Loaded;
        }

        /// <summary>
        /// Runs once: it moves keyboard focus to the first focusable element, then detaches itself
        /// so later Loaded events leave focus alone.
        /// </summary>
        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var tRequest = new TraversalRequest(FocusNavigationDirection.Next);
            MoveFocus(tRequest);
            Loaded -= MainWindow_Loaded;
        }

        public bool IsYearEditable { get; set; }
        public Addition Addition { get; set; }

        public DateTime Date_DateTime
        {
            get
            {
                // An unset date (MinValue) is shown as the prior financial year end for today, but
                // it is written to the addition only if the user sets it.
                if (Addition.Date_DateTime == DateTime.MinValue)
                {
                    return new FYDates(DateTime.Today).priorFYEnd;
                }
                else 
                {
                    return Addition.Date_DateTime;
                }
            }
            set
            {
                Addition.Date_DateTime = value;
                OnPropertyChanged("Date_DateTime");
            }
        }

        public bool IsPrimeCost => Addition.Asset.Taxation.DepreciationMethod == DepreciationMethod.PrimeCost;

        private void Update_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Addition.EndEdit();

            DialogResult = true;
            Close();
        }

        private void Update_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Update is enabled only when an addition exists and passes IsValidButAssetNotSaved.
            e.CanExecute = Addition != null;
            e.CanExecute &= Addition.IsValidButAssetNotSaved();
            e.Handled = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Addition.CancelEdit();
            Close();
        }

        private void DepreciationYearScreen_Closing(object sender, CancelEventArgs e)
        {
            // If user hits cancel...
            Addition.CancelEdit();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
