/*
 * Window that hosts a RefreshViewModel for the given workbook and binds to it. When it loads, it
 * checks for a selected dataset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Excel = Microsoft.Office.Interop.Excel;
using Melrivex.Common;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.Controls;


namespace ExcelAddin.Views
{
	public partial class RefreshView : MetroWindow
	{
		public RefreshViewModel viewModel;

		public RefreshView(Excel.Workbook workbook)
		{
			this.InitializeComponent();
			viewModel = new RefreshViewModel(workbook, this);
			DataContext = viewModel;
			Loaded += MainWindow_Loaded;
		}

		async void MainWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			// A DataSetId of zero means no dataset was chosen for the workbook, so the user is
			// told to pick one and the window closes after the dialog is dismissed.
			if (viewModel.DataSetId == 0)
			{
				await DialogManager.ShowMessageAsync(this, "No Dataset Selected", "Please go to Connection Settings and choose a dataset for this workpaper", MessageDialogStyle.Affirmative);
				Close();
			}
		}
	}
}
