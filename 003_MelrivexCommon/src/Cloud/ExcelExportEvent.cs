/*
 * Usage event named "ExcelExport", recording which kind of export the user ran.
 */
namespace Melrivex.Common.Cloud
{
    public class ExcelExportEvent : ReportEventBase
    {
        public string ExportType { get; set; }
        public ExcelExportEvent(string exportType) : base("ExcelExport")
        {
            ExportType = exportType;
        }
    }
}
