using MahApps.Metro.Controls;
using ExcelAddin.Common;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelAddin.Views
{
	/// <summary>
	/// Connection settings of a report workbook: its Melrivex file and whether it uses trading accounts.
	/// </summary>
	public partial class ReportSettingsView : MetroWindow
	{
		public ReportSettingsViewModel viewModel;

		public ReportSettingsView(Excel.Workbook workbook, ReportSettings settings)
		{
			this.InitializeComponent();
			viewModel = new ReportSettingsViewModel(workbook, settings, this);
			DataContext = viewModel;
		}
	}
}
