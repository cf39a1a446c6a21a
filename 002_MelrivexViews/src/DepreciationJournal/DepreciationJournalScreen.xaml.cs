/*
 * Code-behind for the depreciation journal window. It creates the view model for the given data
 * set and hooks window closing to the view model's cleanup. It moves focus into the window once
 * loaded and puts grid cells straight into edit mode when they gain focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Melrivex.Common;

namespace Melrivex.Views.DepreciationJournal {
    public partial class DepreciationJournalScreen {
        private DepreciationJournalViewModel viewModel;

        public DepreciationJournalScreen(DataSet dataset) {
            viewModel = new DepreciationJournalViewModel(dataset, this);
            DataContext = viewModel;
            
            InitializeComponent();

            Closing += viewModel.OnWindowClosing;
            Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e) {
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
            MoveFocus(tRequest);

            // Unsubscribing here makes the focus move happen only on the first load.
            Loaded -= MainWindow_Loaded;
        }

        private void DataGrid_GotFocus(object sender, RoutedEventArgs e) {
            // The exact type check means only focus landing on the cell itself starts an edit, not
            // focus moving inside an editor.
            if (e.OriginalSource.GetType() == typeof(DataGridCell)) {
                var grid = (DataGrid)sender;
                grid.BeginEdit(e);

                var editor = UIHelpers.GetFirstChildByType<Control>(e.OriginalSource as DataGridCell);
                editor?.Focus();
            }
        }

    }
}
