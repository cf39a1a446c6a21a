/*
 * Window for the distribution journal: it creates the view model with itself as dialog owner,
 * hands Closing to the view model's cleanup, and puts a focused grid cell straight into edit mode.
 */
using MahApps.Metro.Controls;
using Melrivex.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melrivex.Views.DistributionJournal
{
    /// <summary>
    /// Interaction logic for DistributionJournalScreen.xaml
    /// </summary>
    public partial class DistributionJournalScreen : MetroWindow
    {
        private DistributionJournalViewModel viewModel;

        public DistributionJournalScreen(DataSet dataset)
        {
            // DataContext is set before InitializeComponent, so XAML bindings resolve against the
            // view model as soon as they are created.
            viewModel = new DistributionJournalViewModel(dataset, this);

            DataContext = viewModel;

            InitializeComponent();

            this.Closing += viewModel.OnWindowClosing;
            this.Loaded += MainWindow_Loaded;
        }

        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
            this.MoveFocus(tRequest);

            // The handler removes itself, so the first focus move happens only on the first
            // Loaded.
            this.Loaded -= MainWindow_Loaded;
        }

        private void DataGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            // The type comparison is exact, so editing starts only when the cell itself gets
            // focus. Focus then moves to the control that UIHelpers finds in the cell.
            if (e.OriginalSource.GetType() == typeof(DataGridCell))
            {
                // Starts the Edit on the row;
                DataGrid grd = (DataGrid)sender;
                grd.BeginEdit(e);

                Control control = UIHelpers.GetFirstChildByType<Control>(e.OriginalSource as DataGridCell);
                if (control != null)
                    control.Focus();
            }
        }
    }
}
