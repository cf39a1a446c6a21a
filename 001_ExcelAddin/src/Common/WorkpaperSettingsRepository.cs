/*
 * Handles settings for workpaper workbooks. WorkpaperSettings holds the entity and data set ids
 * for a workpaper and for a comparison, plus two display flags. WorkpaperSettingsRepository moves
 * these between the object and the workbook's Setting_ named ranges, and Read and Save both throw
 * unless Utils.GetWorkbookType reports a workpaper. EntityId and CompareEntityId raise change
 * notifications through the inherited OnPropertyChanged; the other ids and flags do not.
 */
using Excel = Microsoft.Office.Interop.Excel;
using System;

namespace ExcelAddin.Common
{
    public class WorkpaperSettings : ExcelSettings
    {

        private int _EntityId;

        public int EntityId
        {
            get
            {
                return _EntityId;
            }
            // Notifies on every set, even when the value is unchanged, unlike the repository's
            // FileConnectionString.
            set
            {
                _EntityId = value;
                OnPropertyChanged(nameof(EntityId));
            }
        }
        public int DataSetId { get; set; }

        private int _CompareEntityId;
        public int CompareEntityId
        {
            get
            {
                return _CompareEntityId;
            }
            set
            {
                _CompareEntityId = value;
                OnPropertyChanged(nameof(CompareEntityId));
            }
        }

        public int CompareDataSetId { get; set; }

        public bool ShowSubTotals { get; set; }

        public bool ShowVariance { get; set; }

    }

    public class WorkpaperSettingsRepository : ExcelSettingsRepository<WorkpaperSettings>, IExcelSettingsRepository<WorkpaperSettings>
    {

        public WorkpaperSettingsRepository(Excel.Workbook workbook) : base(workbook)
        {

        }

        public override WorkpaperSettings Read()
        {
            if (Utils.GetWorkbookType(Workbook) == WorkbookType.MelrivexWorkpaper)
            {
                // Each property reads the range named Setting_ plus the property name, and nameof
                // ties the two, so renaming a property means renaming its named range in the
                // workbooks. Assigning EntityId and CompareEntityId here already raises their
                // change notifications.
                WorkpaperSettings settings = new WorkpaperSettings()
                {
                    FileConnectionString = Utils.GetNamedRangeValue<string>($"Setting_{nameof(FileConnectionString)}", Workbook, true),
                    EntityId = Utils.GetNamedRangeValue<int>($"Setting_{nameof(settings.EntityId)}", Workbook, true),
                    DataSetId = Utils.GetNamedRangeValue<int>($"Setting_{nameof(settings.DataSetId)}", Workbook, true),
                    CompareEntityId = Utils.GetNamedRangeValue<int>($"Setting_{nameof(settings.CompareEntityId)}", Workbook, true),
                    CompareDataSetId = Utils.GetNamedRangeValue<int>($"Setting_{nameof(settings.CompareDataSetId)}", Workbook, true),
                    ShowSubTotals = Utils.GetNamedRangeValue<bool>($"Setting_{nameof(settings.ShowSubTotals)}", Workbook, true),
                    ShowVariance = Utils.GetNamedRangeValue<bool>($"Setting_{nameof(settings.ShowVariance)}", Workbook, true),
                    PrimaryColour = Utils.GetNamedRangeValue<string>($"Setting_{nameof(settings.PrimaryColour)}", Workbook, true)
                };
                Utils.SetPrimaryColour(settings);
                return settings;
            }
            else
            {
                throw new Exception("Not a valid Melrivex Excel workpaper, cannot access file settings.");
            }
        }

        /// <summary>
        /// Writes every workpaper setting except PrimaryColour, each with doRecalc set. If
        /// UpdateRange throws part-way, the earlier ranges stay written and the exception reaches
        /// the caller.
        /// </summary>
        public override bool Save(WorkpaperSettings settings)
        {
            if (Utils.GetWorkbookType(Workbook) == WorkbookType.MelrivexWorkpaper)
            {
                Utils.UpdateRange($"Setting_{nameof(settings.FileConnectionString)}", settings.FileConnectionString, Workbook, doRecalc: true);
                Utils.UpdateRange($"Setting_{nameof(settings.EntityId)}", settings.EntityId, Workbook, doRecalc: true);
                Utils.UpdateRange($"Setting_{nameof(settings.DataSetId)}", settings.DataSetId, Workbook, doRecalc: true);
                Utils.UpdateRange($"Setting_{nameof(settings.CompareEntityId)}", settings.CompareEntityId, Workbook, doRecalc: true);
                Utils.UpdateRange($"Setting_{nameof(settings.CompareDataSetId)}", settings.CompareDataSetId, Workbook, doRecalc: true);
                Utils.UpdateRange($"Setting_{nameof(settings.ShowSubTotals)}", settings.ShowSubTotals, Workbook, doRecalc: true);
                Utils.UpdateRange($"Setting_{nameof(settings.ShowVariance)}", settings.ShowVariance, Workbook, doRecalc: true);
                return true;
            }
            else
            {
                throw new Exception("Not a valid Melrivex Excel workpaper, cannot save file settings.");
            }
        }
    }
}
