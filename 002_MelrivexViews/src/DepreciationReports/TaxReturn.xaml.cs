/*
 * Tax return report control. It creates a DepreciationReportViewModel for the report, exposes it
 * through IDepreciationReport so GenerateReportCommand can refresh it, and binds it as the data
 * context.
 */
using System.Windows.Controls;
using Melrivex.Common;
using Melrivex.Views.AssetsDetail;

namespace Melrivex.Views.DepreciationReports
{
    /// <summary>
    /// Interaction logic for TaxReturn.xaml
    /// </summary>
    public partial class TaxReturn : UserControl, IDepreciationReport
    {
        public DepreciationReportViewModel ViewModel { get; set; }
        public TaxReturn(DepreciationReport report)
        {
            InitializeComponent();
            ViewModel = new DepreciationReportViewModel(report);
            DataContext = ViewModel;
        }
    }
}
