/*
 * Hosts the matching rules editor window: it binds a MatchingRulesViewModel that is given this
 * window, and on OK saves the selected rule before closing.
 */
using System.Windows;
using Melrivex.Common;
using System.Windows.Controls;

namespace Melrivex.Views.MatchingRulesView
{
    public partial class MatchingRuleScreen : MahApps.Metro.Controls.MetroWindow
    {
        private MatchingRulesViewModel viewModel;

        public MatchingRuleScreen()
        {
            InitializeComponent();

            viewModel = new MatchingRulesViewModel(this);
            DataContext = viewModel;
        }

        private void OK_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            // Saves the selected rule explicitly, because the view model otherwise saves a rule
            // only when the selection moves away from it; a null or invalid selection is logged
            // and not saved.
            viewModel.UpdateRecord(viewModel.selectedRule);
            Close();
        }

        private void DataGrid_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // A focused cell enters edit mode and passes focus to its first Control, so one click
            // starts editing.
            if (e.OriginalSource.GetType() == typeof(System.Windows.Controls.DataGridCell))
            {
                System.Windows.Controls.DataGrid dataGrid = (System.Windows.Controls.DataGrid)sender;
                dataGrid.BeginEdit(e);

                var control = UIHelpers.GetFirstChildByType<Control>(e.OriginalSource as DataGridCell);
                control?.Focus();
            }            
        }
    }
}
