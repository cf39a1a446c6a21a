/*
 * Pooling report control. It builds a DepreciationReportViewModel from the report and binds it,
 * and its collection-view filter keeps only depreciation records with no pool.
 */
using Melrivex.Common;
using System.Windows.Controls;
using System.Windows.Data;

namespace Melrivex.Views.DepreciationReports
{
    /// <summary>
    /// Interaction logic for Pooling.xaml
    /// </summary>
    public partial class Pooling : UserControl, IDepreciationReport
    {
        public DepreciationReportViewModel ViewModel { get; set; }
        public Pooling(DepreciationReport report)
        {
            InitializeComponent();
            ViewModel = new DepreciationReportViewModel(report);
            DataContext = ViewModel;
        }

        private void Pooling_Filter(object sender, FilterEventArgs e)
        {
            DepreciationRecord row = e.Item as DepreciationRecord;
            // Null items and items of other types are rejected, as are records assigned to a pool.
            if (row != null && row.DepreciationPool == DepreciationPool.None)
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
