/*
 * Opens the settings window that matches a workbook's type, but only when Utils.GetWorkbookType
 * agrees with the type the caller asks for. Report workbooks get a ReportSettingsView and
 * workpapers get a WorkpaperSettingsView. Each view is built from its repository's Read result,
 * and read failures are reported and shown in a message box.
 */
using Excel = Microsoft.Office.Interop.Excel;
using System;
using ExcelAddin.Views;
using System.Windows;
using static System.Windows.MessageBox;

namespace ExcelAddin.Common
{
    public static class ExcelSettingsUtils
    {
        public static void EditExcelSettings(Excel.Workbook workbook, WorkbookType type)
        {

            if (Utils.GetWorkbookType(workbook) == type)
            {
                ReportSettingsRepository reportRepo = null;
                WorkpaperSettingsRepository paperRepo = null;
                try
                {
                    // Any other matching type opens nothing and shows no message.
                    if (type == WorkbookType.MelrivexReport)
                    {
                        reportRepo = new ReportSettingsRepository(workbook);
                        UIHelpers.OpenWindow(new ReportSettingsView(workbook, reportRepo.Read()));
                    }
                    else if (type == WorkbookType.MelrivexWorkpaper)
                    {
                        paperRepo = new WorkpaperSettingsRepository(workbook);
                        UIHelpers.OpenWindow(new WorkpaperSettingsView(workbook, paperRepo.Read()));
                    }
                }
                catch (Exception e)
                {
                    Utils.ReportError(e);
                    Show($"Error trying to access report settings, {e.Message}");
                }
            }
            else
            {
                Show("Not a valid workbook for editing settings");
            }
        }
    }
}
