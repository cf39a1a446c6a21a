using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using Melrivex.Common;
using ExcelAddin.Common;

namespace ExcelAddin.Views
{
	/// <summary>
	/// Adds or edits one journal and its lines.
	/// </summary>
	public partial class JournalScreen : MetroWindow
	{
		public JournalViewModel viewModel;

		public JournalScreen(Journal journal)
		{
			this.InitializeComponent();
			viewModel = new JournalViewModel(journal, this);
			DataContext = viewModel;
		}

		// A single click starts editing the cell.
		void DataGrid_GotFocus(object sender, RoutedEventArgs e)
		{
			if (e.OriginalSource is DataGridCell cell)
			{
				((DataGrid)sender).BeginEdit(e);
				cell.GetFirstChildByType<Control>()?.Focus();
			}
		}
	}
}
