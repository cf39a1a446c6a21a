/*
 * Handles settings for report workbooks. ReportSettings adds UseTradingAccounts to the shared
 * settings, and ReportSettingsRepository reads and writes it alongside FileConnectionString in the
 * workbook's Setting_ named ranges. Both methods throw unless Utils.GetWorkbookType reports a
 * report workbook, which is narrower than the base class check.
 */
using Excel = Microsoft.Office.Interop.Excel;
using System;

namespace ExcelAddin.Common
{
    public class ReportSettings : ExcelSettings
    {
        public bool UseTradingAccounts { get; set; }
    }
    public class ReportSettingsRepository : ExcelSettingsRepository<ReportSettings>, IExcelSettingsRepository<ReportSettings>
    {
        public ReportSettingsRepository(Excel.Workbook workbook) : base(workbook)
        {
        }

        public override ReportSettings Read()
        {
            if (Utils.GetWorkbookType(Workbook) == WorkbookType.MelrivexReport)
            {
                // nameof(FileConnectionString) here names the repository's own property, which
                // yields the same Setting_FileConnectionString as the settings property. A Version
                // text that fails to parse leaves Version null.
                ReportSettings settings = new ReportSettings()
                {
                    FileConnectionString = Utils.GetNamedRangeValue<string>($"Setting_{nameof(FileConnectionString)}", Workbook, true),
                    UseTradingAccounts = Utils.GetNamedRangeValue<bool>($"Setting_{nameof(settings.UseTradingAccounts)}", Workbook, true),
                    PrimaryColour = Utils.GetNamedRangeValue<string>($"Setting_{nameof(settings.PrimaryColour)}", Workbook, true)
                };
                Utils.SetPrimaryColour(settings);
                Version version;
                Version.TryParse(Utils.GetNamedRangeValue<string>($"Setting_{nameof(settings.Version)}", Workbook, true), out version);
                settings.Version = version;
                return settings;
            }
            else
            {
                throw new Exception("Not a valid Melrivex Excel report, cannot access file settings.");
            }
        }

        /// <summary>
        /// Only FileConnectionString and UseTradingAccounts are written back; PrimaryColour and
        /// Version are only read. Unlike the base Save, an exception from UpdateRange propagates
        /// instead of returning false.
        /// </summary>
        public override bool Save(ReportSettings settings)
        {
            if (Utils.GetWorkbookType(Workbook) == WorkbookType.MelrivexReport)
            {
                Utils.UpdateRange($"Setting_{nameof(settings.FileConnectionString)}", settings.FileConnectionString, Workbook, doRecalc: true);
                Utils.UpdateRange($"Setting_{nameof(settings.UseTradingAccounts)}", settings.UseTradingAccounts, Workbook, doRecalc: true);
                return true;
            }
            else
            {
                throw new Exception("Not a valid Melrivex Excel report, cannot save file settings.");
            }
        }
    }
}
