/*
 * Code-behind for the detailed depreciation report: it builds a DepreciationReportViewModel from
 * the given report and binds the view to it.
 */
using Melrivex.Common;

namespace Melrivex.Views.DepreciationReports {
    public partial class Detailed : IDepreciationReport {
        public DepreciationReportViewModel ViewModel { get; set; }

        public Detailed(DepreciationReport report) {
            InitializeComponent();
            ViewModel = new DepreciationReportViewModel(report);
            DataContext = ViewModel;
        }
        
    }

}
