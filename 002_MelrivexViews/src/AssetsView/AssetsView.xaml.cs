/*
 * Code-behind for the assets control, which sets a new AssetsViewModel as its DataContext and
 * filters depreciation records by pool.
 */
using Melrivex.Common;
using System.Windows.Data;

namespace Melrivex.Views.AssetsView
{
/// <summary>
/// Interaction logic for AssetsView.xaml
/// </summary>
public partial class AssetsControl : System.Windows.Controls.UserControl
{
AssetsViewModel viewModel;

public AssetsControl()
{
InitializeComponent();
viewModel = new AssetsViewModel();
this.DataContext = viewModel;
}

private void Pooling_Filter(object sender, System.Windows.Data.FilterEventArgs e)
{
DepreciationRecord depreciationRecord = e.Item as DepreciationRecord;
// Only records assigned to some pool pass the filter.
if (depreciationRecord.DepreciationPool != DepreciationPool.NoPool)
{
e.Accepted = true;
}
else
{
e.Accepted = false;
}
}
}
}
