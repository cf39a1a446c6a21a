using MahApps.Metro.Controls;
using ExcelAddin.Common;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelAddin.Views
{
	/// <summary>
	/// Connection settings of a workpaper: its Melrivex file, the entity and dataset it shows and
	/// the comparison dataset.
	/// </summary>
	public partial class WorkpaperSettingsView : MetroWindow
	{
		public WorkpaperSettingsViewModel viewModel;

		public WorkpaperSettingsView(Excel.Workbook workbook, WorkpaperSettings settings)
		{
			this.InitializeComponent();
			viewModel = new WorkpaperSettingsViewModel(workbook, settings, this);
			DataContext = viewModel;
		}
	}
}
