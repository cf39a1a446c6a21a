/*
 * Dialog that edits a Division in place. It calls BeginEdit when it opens, and CancelEdit whenever
 * it closes. Update calls EndEdit, saves through the repository and closes. Update is enabled only
 * while the division reports itself valid.
 */
using MahApps.Metro.Controls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Melrivex.Common;
using ValidationError = System.Windows.Controls.ValidationError;

namespace Melrivex.Views
{
    public partial class DivisionDetail : MetroWindow
    {
        private Division division;

        /// <summary>
        /// Counts the validation errors raised by bound controls: one up when an error is added,
        /// one down when it is removed.
        /// </summary>
        public int _ErrorCount;

        public DivisionDetail(Division _division)
        {
            division = _division;
            InitializeComponent();
            division.BeginEdit();
            this.DataContext = division;
            // Closing also fires after Update, because Update_Executed calls Close, so CancelEdit
            // then follows EndEdit.
            this.Closing += OnWindowClosing;
            // Wait for the window to finish loading before setting focus
            this.Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
            this.MoveFocus(tRequest);
            // Unhooks itself so focus moves only on the first load.
            this.Loaded -= MainWindow_Loaded;
        }

        private void Validation_Error(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added) _ErrorCount += 1;
            else if (e.Action == ValidationErrorEventAction.Removed) _ErrorCount -= 1;
        }
        private void Update_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = division.IsValid();
            e.Handled = true;
        }
        private void Update_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // EndEdit comes before Save so the saved object holds the committed values.
            division.EndEdit();
            var repository = new DivisionRepository();
            // The DataContext is the same object as division.
            repository.Save(this.DataContext as Division);
            this.Close();
            e.Handled = true;
        }
        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            division.CancelEdit();
        }
    }
}
