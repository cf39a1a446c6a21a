using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using MahApps.Metro.Controls;
using Melrivex.Common;

namespace Melrivex.Views
{
    public partial class HeaderDetail : MetroWindow
    {
        private COA coa { get; set; }
        public HeaderDetail(COA _coa)
        {
            coa = _coa;
            this.DataContext = coa;
            // The edit snapshot is taken before InitializeComponent creates the bindings.
            coa.BeginEdit();
            InitializeComponent();
            // Wait for the window to finish loading before setting focus
            this.Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
            this.MoveFocus(tRequest);
            this.Loaded -= MainWindow_Loaded;
        }
        private void Update_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = coa.IsValid();
            e.Handled = true;
        }
        private void Update_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Saved before EndEdit. DialogResult true tells the caller that the header was
            // updated.
            new COARepository().Save(this.DataContext as COA);
            coa.EndEdit();
            this.DialogResult = true;
            this.Close();
            e.Handled = true;
        }
        /// <summary>
        /// Cancel leaves DialogResult unset, so ShowDialog returns false.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            coa.CancelEdit();
            this.Close();
        }
        //The following method is needed in case the user closes the dialog via the
        //Alt+F4, as the click on the Cancel button will not get registered in that case.
        //In this case, the changes made would still be visible on the parent dialog (Class),
        //and then be saved using the Class save method.
        private void HeaderScreen_Closing(object sender, CancelEventArgs e)
        {
            coa.CancelEdit();
        }
    }
}
