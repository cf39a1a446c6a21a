using System.Collections.Generic;
using MahApps.Metro.Controls;
using Melrivex.Common;

namespace ExcelAddin.Views
{
	/// <summary>
	/// Shows the asset rows read from the sheet and imports them into a chosen entity and year.
	/// </summary>
	public partial class AssetImportView : MetroWindow
	{
		public AssetImportViewModel viewModel;

		public AssetImportView(IEnumerable<AssetImportRecord> assetImportRecords)
		{
			this.InitializeComponent();
			viewModel = new AssetImportViewModel(assetImportRecords, this);
			DataContext = viewModel;
		}
	}
}
