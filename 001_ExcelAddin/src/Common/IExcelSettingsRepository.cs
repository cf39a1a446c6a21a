/*
 * Contract for reading and saving settings of type T kept in an Excel workbook.
 */
namespace ExcelAddin.Common
{
    using Melrivex.Common;

    using Excel = Microsoft.Office.Interop.Excel;

    public interface IExcelSettingsRepository<T>
    {
        Excel.Workbook Workbook { get; set; }
        T Read();
        bool Save(T settings);
    }
}
