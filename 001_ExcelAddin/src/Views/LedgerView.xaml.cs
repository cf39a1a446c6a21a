using MahApps.Metro.Controls;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelAddin.Views
{
	/// <summary>
	/// The ledger lines behind one workpaper balance (or comparative) cell, grouped by account.
	/// </summary>
	public partial class LedgerView : MetroWindow
	{
		public LedgerViewModel viewModel;

		public LedgerView(Excel.Workbook workbook, int sortingId, bool forComparative)
		{
			this.InitializeComponent();
			viewModel = new LedgerViewModel(workbook, sortingId, forComparative, this);
			DataContext = viewModel;
			Loaded += async (s, e) => await viewModel.Load();
		}
	}
}
