using Excel = Microsoft.Office.Interop.Excel;
using System.Collections.Generic;
using System.Linq;
using Melrivex.Common;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using ExcelAddin.Common;
using System.Runtime.CompilerServices;

namespace ExcelAddin.Views
{
	public partial class ExcelImportView : MetroWindow
	{
		public ExcelImportViewModel viewModel;

		public ExcelImportView(Excel.Workbook workbook, List<EditableLedger> trialBalance)
		{
			this.InitializeComponent();
			viewModel = new ExcelImportViewModel(workbook, trialBalance, this);
			DataContext = viewModel;
			Loaded += MainWindow_Loaded;
		}

		/// <summary>
		/// The handler removes itself, so it runs only on the first load.
		/// </summary>
		void MainWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			// We don't want any automatic focus so we will unload this immediately
			Loaded -= MainWindow_Loaded;
		}

		// Force Data Grid cells to focus when the cell is selected
		void DataGrid_GotFocus(object sender, System.Windows.RoutedEventArgs e)
		{
			// Lookup the control for the first cell that is being focused and if editing is turned on then focus the control
			if (e.OriginalSource.GetType() == typeof(System.Windows.Controls.DataGridCell))
			{
				var grid = (System.Windows.Controls.DataGrid)sender;
				// Edit mode starts before the child lookup so that the control found belongs to
				// the editing cell. If the cell has no control, nothing is focused.
				grid.BeginEdit(e);
				var control = (e.OriginalSource as System.Windows.Controls.DataGridCell).GetFirstChildByType<System.Windows.Controls.Control>();
				control?.Focus();
			}
		}
	}
}
