using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using Melrivex.Common;

namespace Melrivex.Views.Journals
{
    /// <summary>
    /// Interaction logic for JournalScreen.xaml
    /// </summary>
    public partial class JournalScreen : MetroWindow
    {
        private readonly JournalViewModel viewModel;

        public JournalScreen(Journal journal)
        {
            InitializeComponent();
            viewModel = new JournalViewModel(journal, this);
            DataContext = viewModel;
        }

        private void JournalScreen_Closing(object sender, CancelEventArgs e)
        {
            // A journal still in edit mode was not saved, so its old values and lines are put
            // back.
            viewModel.journal.CancelEdit();
        }

        private void DataGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            // A single click starts editing the cell.
            if (e.OriginalSource is DataGridCell cell)
            {
                ((DataGrid)sender).BeginEdit(e);
                cell.GetFirstChildByType<Control>()?.Focus();
            }
        }
    }
}
