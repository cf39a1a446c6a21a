/*
 * Code-behind for the full summary depreciation report: it builds a DepreciationReportViewModel
 * from the given report and binds the view to it.
 */
using Melrivex.Common;
using Serilog;

namespace Melrivex.Views.DepreciationReports {
    public partial class FullSummary : IDepreciationReport {


        public DepreciationReportViewModel ViewModel { get; set; }

        public FullSummary(DepreciationReport report) {
            InitializeComponent();
            ViewModel = new DepreciationReportViewModel(report);
            DataContext = ViewModel;
        }
        
    }

    
}
