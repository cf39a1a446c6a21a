namespace Melrivex.Views.DepreciationReports
{
    /// <summary>
    /// A depreciation report control whose data GenerateReportCommand loads through its view model.
    /// </summary>
    public interface IDepreciationReport
    {
        DepreciationReportViewModel ViewModel { get; }
    }
}
