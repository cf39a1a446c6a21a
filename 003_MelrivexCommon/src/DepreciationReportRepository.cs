/*
 * Stores depreciation report definitions, grouped under a ReportTemplateId, and turns a single
 * report into spreadsheet-style export data. Find loads the stored rows and then fills each
 * report's Entity, Year and AssetGroupFilter, making one lookup per related table rather than one
 * per report. GetExportInfo first calls AttachMissingObjects and then picks a builder by report
 * type. Each builder fills header rows, column formats and widths, then content rows grouped by
 * name with group totals, spacers and a grand total, and turns them into a grid whose first column
 * holds each row's formatting tag. DuplicateTemplateRecords and BulkUpdateTemplate copy or
 * re-sequence the reports of a template using the base repository's delete, insert and update
 * calls.
 */
using Melrivex.Common.Model.Assets.ReportDtos;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;


namespace Melrivex.Common
{
    public class DepreciationReportRepository : SortRepository<DepreciationReport>
    {
        /// <summary>
        /// Passes the table name "DepreciationReports" to the base repository, and the raw DELETE
        /// statements below build their SQL from the base's TableName.
        /// </summary>
        public DepreciationReportRepository()
            : base("DepreciationReports")
        { }

        /// <summary> This will delete all Reports for the PasteId, and make new copies of the Reports belonging to the copyId. </summary>
        public void DuplicateTemplateRecords(int? CopyId, int? PasteId, bool keepCon = false)
        {
            // With no target template there is nothing to paste into, so the method returns before
            // anything is deleted.
            if (!PasteId.HasValue) return;
            // Copying a template onto itself would delete the source rows first, and the Find that
            // follows would then return nothing to copy. When both ids are null the same check
            // also returns early.
            if (CopyId == PasteId) return;

            //Remove any existing Reports for the Paste Template
            Database.ExecuteQuery("DELETE FROM " + TableName + " WHERE ReportTemplateId = " + PasteId + ";", keepCon);
            //Get the Reports to Copy
            var copies = Find(new { ReportTemplateId = CopyId }, true);
            //Update the PasteId's
            copies.ForEach(r => r.ReportTemplateId = PasteId);
            //Insert this new list of Reports that are going to be pasted
            BulkCopyInsert(copies, false);
        }

        /// <summary>
        /// Reads the matching rows through the base Find and then attaches the related objects.
        /// Entities come from a full ReadAll of their table, while years and filters are fetched by
        /// the id arrays gathered from the reports.
        /// </summary>
        public override IEnumerable<DepreciationReport> Find(object searchCriteria, bool keepCon = false)
        {
            //Use the base Find to collect it initially
            var reports = base.Find(searchCriteria, true);
            //Get the years and Filter Ids to gather
            var years = reports.Select(r => r.YearId).ToArray();
            // A report without a filter has a null AssetGroupFilterId, so this array can hold
            // nulls next to real ids.
            var filterIds = reports.Select(r => r.AssetGroupFilterId).ToArray();

            //Collect the info from different tables
            var entities = new EntityRepository().ReadAll(false);
            // Sends every year id in one criteria object, so the number of queries does not grow
            // with the number of reports.
            var dbYears = new DepreciationYearRepository().Find(new { Id = years });
            var assetGroupFilters = new AssetGroupRepository().Find(new { Id = filterIds });

            //Populate the other tables
            foreach (var report in reports)
            {
                // FirstOrDefault leaves Entity null when no loaded entity matches, for example
                // when EntityId is 0.
                report.Entity = entities.Where(e => e.Id == report.EntityId).FirstOrDefault();
                report.Year = dbYears.Where(y => y.Id == report.YearId).FirstOrDefault();
                // A report whose filter id is null matches no group and ends up with a null
                // AssetGroupFilter, which GetExportInfo later reads as "no filter".
                report.AssetGroupFilter = assetGroupFilters.Where(ag => ag.Id == report.AssetGroupFilterId).FirstOrDefault();
            }

            // The same report objects are returned, now carrying the related objects assigned in
            // the loop.
            return reports;
        }

        #region CRUD Methods

        /// <summary>
        /// Must list the same report types that GetExportInfo handles. A new DepreciationReportType
        /// needs a case here and a builder there, or it is refused for export.
        /// </summary>
        public bool CanExport(DepreciationReport report)
        {
            // An invalid report is refused before its type is looked at, which matches the null
            // that GetExportInfo returns for the same report.
            if (!report.IsValid()) return false;

            switch (report.ReportType)
            {
                case DepreciationReportType.FullSummary:
                    return true;
                case DepreciationReportType.Taxation:
                    return true;
                case DepreciationReportType.Accounting:
                    return true;
                case DepreciationReportType.PoolingAccounting:
                    return true;
                case DepreciationReportType.PoolingTaxation:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns null when the report is invalid or its type has no builder. Otherwise the
        /// builder for that type produces headers, formats, widths and content that have passed
        /// ExportInfo.IsValid.
        /// </summary>
        public ExportInfo GetExportInfo(DepreciationReport report)
        {
            if (!report.IsValid()) return null;
            //Attach any missing objects
            AttachMissingObjects(report);

            var info = new ExportInfo();
            // A null or zero filter id means all asset groups. Otherwise the filter is a one-item
            // list holding the group that AttachMissingObjects just loaded, for example id 7 gives
            // a list with group 7.
            var filter = (HelperExtensions.IsNullOrZero(report.AssetGroupFilterId)) ? null : new List<AssetGroup>() { report.AssetGroupFilter };

            // Taxation and Accounting share the detailed builder, and the two pooling types share
            // the pooling builder. Only the DepreciationType passed in tells the paired cases
            // apart.
            switch (report.ReportType)
            {
                case DepreciationReportType.FullSummary:
                    return GetFullSummary(report, filter);
                case DepreciationReportType.Taxation:
                    return GetDetailed(report, filter, DepreciationType.Taxation);
                case DepreciationReportType.Accounting:
                    return GetDetailed(report, filter, DepreciationType.Accounting);
                case DepreciationReportType.PoolingAccounting:
                    return GetPooling(report, filter, DepreciationType.Accounting);
                case DepreciationReportType.PoolingTaxation:
                    return GetPooling(report, filter, DepreciationType.Taxation);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Entity and Year are fetched only when their id is positive and the object is still null.
        /// The filter group is fetched again whenever its id is positive, even if one is already
        /// attached, so the export uses the group as it is stored now.
        /// </summary>
        public void AttachMissingObjects(DepreciationReport report)
        {
            //Attach the Entity if Missing and still populated
            if (report.EntityId > 0 && report.Entity == null) report.Entity = new EntityRepository().FindById(report.EntityId, false);
            //Attach the Year object if missing
            if (report.YearId > 0 && report.Year == null) report.Year = new DepreciationYearRepository().FindById(report.YearId, false);
            //Attach the Asset Group Filter if still populated
            if (report.AssetGroupFilterId > 0 && report.AssetGroupFilterId != null && report.AssetGroupFilterId > 0)
                report.AssetGroupFilter = new AssetGroupRepository().FindById((int)report.AssetGroupFilterId, false);
        }
        #endregion

        #region Export Methods

        /// <summary>
        /// Writes values into one header row from column 0 to the right. Cells after the last value
        /// stay null, and passing more values than the array has columns throws an
        /// IndexOutOfRangeException. For example, row 0 of a 5×17 array gets the tag and the entity
        /// name, and its other 15 cells stay null.
        /// </summary>
        private static void SetHeaderRow(string[,] headers, int row, params string[] values)
        {
            for (int i = 0; i < values.Length; i++)
                headers[row, i] = values[i];
        }

        /// <summary>
        /// Builds one row per asset that shows its accounting and taxation figures side by side, so
        /// the grid is 17 columns wide. The header arrays, the format list, the width list and the
        /// 17 properties of FullSummary all appear in the same column order, and IsValid rejects
        /// the result if their counts differ.
        /// </summary>
        private ExportInfo GetFullSummary(DepreciationReport report, List<AssetGroup> filter)
        {
            var info = new ExportInfo();
            // The guard sits after the ExportInfo is created but before any data is read, so a
            // wrong report type throws without running a query.
            if (report.ReportType != DepreciationReportType.FullSummary) throw new Exception("Report object contains wrong report type");

            var entity = new EntityRepository().FindById(report.EntityId, false);

            // Headers
            var headers = new string[5, 17];
            // Column 0 of each header row holds a style tag such as "SmallHeaderGray" rather than
            // visible text, in the same way as the content rows.
            SetHeaderRow(headers, 0, "SmallHeaderGray", entity.Name);
            SetHeaderRow(headers, 1, "BigHeader", "Depreciation Report - Full Summary");
            SetHeaderRow(headers, 2, "SmallHeader", "For the period " + report.StartDate_Display + " to " + report.EndDate_Display);
            // With the tag in column 0, "Accounting" covers columns 5 to 10 and "Taxation" covers
            // columns 11 to 16, right above the matching labels in the next row.
            SetHeaderRow(headers, 3, "HeaderMerge", string.Empty, string.Empty, string.Empty, string.Empty, "Accounting", "Accounting", "Accounting", "Accounting", "Accounting", "Accounting", "Taxation", "Taxation", "Taxation", "Taxation", "Taxation", "Taxation");
            SetHeaderRow(headers, 4, "Header", string.Empty, "Acq Date", "Total", "Add / Disp", "OWDV", "Type", "Rate", "Depr", "CWDV", "Bal Adj", "OWDV", "Type", "Rate", "Depr", "CWDV", "Bal Adj");

            // Column number formats
            var columnNumberFormats = new List<string>() {
                    ExportConstants.String, ExportConstants.String, ExportConstants.ShortDateFormat, ExportConstants.NumberFormat0,
                    ExportConstants.NumberFormat0, ExportConstants.NumberFormat0, ExportConstants.String, ExportConstants.Percent, ExportConstants.NumberFormat0,
                    ExportConstants.NumberFormat0, ExportConstants.NumberFormat0, ExportConstants.NumberFormat0, ExportConstants.String, ExportConstants.Percent,
                    ExportConstants.NumberFormat0, ExportConstants.NumberFormat0, ExportConstants.NumberFormat0
            };

            // Column Widths
            var columnWidths = new List<double>() { 0, 28, 10, 10, 10, 10, 5, 7, 10, 10, 10, 10, 5, 7, 10, 10, 10 };

            #region Content

            // Each record carries an Accounting part and a Taxation part, and either one can be
            // null. This is why every field read below uses ?. and ends up null rather than
            // throwing.
            var assets = new AssetGroupRepository().GetDepreciationRecordsForBothAccountingAndTaxation(report.EntityId, report.Year, filter, false).ToList();

            // GroupBy keeps groups in the order their first asset appears in the record list, so
            // the export shows groups in that order and not sorted by name.
            var groups = assets.GroupBy(a => a.GroupName).ToList();

            // Totals use the nullable Sum, which skips nulls and gives 0 for an all-null column.
            // For example, closing costs of 1000, null and 500 total 1500. Total and Add / Disp
            // are taken from the Taxation side only.
            var content = new List<FullSummary>();
            // Each group adds, in order, a header row, its content rows, a total row and an empty
            // spacer row. Type and Rate have no total, so those cells stay null in the total rows.
            foreach (var group in groups)
            {
                content.Add(new FullSummary() { Formatting = "GroupHeader", Name = group.Key });

                // Within a group, rows are sorted by acquisition date. Assets with a null date
                // sort before all dated ones.
                foreach (var row in group.OrderBy(g => g.AcquisitionDate_DateTime))
                {
                    try
                    {
                        content.Add(new FullSummary()
                        {
                            Formatting = "Content",
                            Name = row.Name,
                            Date = row.AcquisitionDate_DateTime,
                            Total = row.Taxation?.ClosingCost,
                            AdditionsDisposals = row.Taxation?.AdditionsAndDisposals,
                            AccOWDV = row.Accounting?.OpeningCarryingAmount,
                            AccType = row.Accounting?.DepreciationMethodAbbr,
                            AccRate = row.Accounting?.Rate,
                            AccDepr = row.Accounting?.Depreciation,
                            AccCWDV = row.Accounting?.ClosingCarryingAmount,
                            AccBalAdj = row.Accounting?.BalancingAdjustment,
                            TaxOWDV = row.Taxation?.OpeningCarryingAmount,
                            TaxType = row.Taxation?.DepreciationMethodAbbr,
                            TaxRate = row.Taxation?.Rate,
                            TaxDepr = row.Taxation?.Depreciation,
                            TaxCWDV = row.Taxation?.ClosingCarryingAmount,
                            TaxBalAdj = row.Taxation?.BalancingAdjustment
                        });
                    }
                    catch
                    {
                        throw;
                    }
                }

                //Add the Group Total
                content.Add(new FullSummary()
                {
                    Formatting = "GroupTotal",
                    Name = "Total " + group.Key,
                    Total = group.Sum(r => r.Taxation?.ClosingCost),
                    AdditionsDisposals = group.Sum(r => r.Taxation?.AdditionsAndDisposals),
                    AccOWDV = group.Sum(r => r.Accounting?.OpeningCarryingAmount),
                    AccDepr = group.Sum(r => r.Accounting?.Depreciation),
                    AccCWDV = group.Sum(r => r.Accounting?.ClosingCarryingAmount),
                    AccBalAdj = group.Sum(r => r.Accounting?.BalancingAdjustment),
                    TaxOWDV = group.Sum(r => r.Taxation?.OpeningCarryingAmount),
                    TaxDepr = group.Sum(r => r.Taxation?.Depreciation),
                    TaxCWDV = group.Sum(r => r.Taxation?.ClosingCarryingAmount),
                    TaxBalAdj = group.Sum(r => r.Taxation?.BalancingAdjustment)
                });

                //Add a spacer
                content.Add(new FullSummary() { Formatting = "Spacer" });
            }

            //Add the Grand Total
            content.Add(new FullSummary()
            {
                Formatting = "GrandTotal",
                Name = "Grand Total",
                Total = assets.Sum(r => r.Taxation?.ClosingCost),
                AdditionsDisposals = assets.Sum(r => r.Taxation?.AdditionsAndDisposals),
                AccOWDV = assets.Sum(r => r.Accounting?.OpeningCarryingAmount),
                AccDepr = assets.Sum(r => r.Accounting?.Depreciation),
                AccCWDV = assets.Sum(r => r.Accounting?.ClosingCarryingAmount),
                AccBalAdj = assets.Sum(r => r.Accounting?.BalancingAdjustment),
                TaxOWDV = assets.Sum(r => r.Taxation?.OpeningCarryingAmount),
                TaxDepr = assets.Sum(r => r.Taxation?.Depreciation),
                TaxCWDV = assets.Sum(r => r.Taxation?.ClosingCarryingAmount),
                TaxBalAdj = assets.Sum(r => r.Taxation?.BalancingAdjustment)
            });
            #endregion

            info.Headers = headers;
            info.ColumnNumberFormats = columnNumberFormats;
            // Each item in the list becomes one grid row, with Formatting as the first cell, which
            // is why FirstColumnContainsRowFormatting is set just after.
            info.Content = content.To2DArray();
            info.FirstColumnContainsRowFormatting = true;
            // The width of 0 for column 0 goes with the tag column, while the name column gets the
            // widest setting at 28.
            info.ColumnWidths = columnWidths;

            // Per its message, this check throws when headers, formats, widths and content
            // disagree on their column counts.
            if (!info.IsValid()) throw new Exception("ExportInfo object is not valid, inconsistent column and row numbers");
            return info;
        }

        private ExportInfo GetDetailed(DepreciationReport report, List<AssetGroup> filter, DepreciationType type)
        {
            // Reads records for one DepreciationType only and merges them so that each on-screen
            // row has one summary object. The group name comes through a null-conditional chain,
            // so an asset missing any link in that chain falls under a null group key. The data is
            // read before the report type check just below.
            var repo = new AssetGroupRepository();
            //Collect the data and put it into a format where the number of Asset objects is the same as the number of rows on the screen
            var summaries = repo.SummariseReportRows(repo.GetDepreciationRecords(report.EntityId, type, report.Year, filter, false), r => r.DepreciationGroup?.Asset?.AssetGroup?.Name, true);
                                
            var info = new ExportInfo();
            // Only the Taxation and Accounting types reach this builder through GetExportInfo; the
            // check also refuses pooling or summary reports from any other caller.
            if (report.ReportType != DepreciationReportType.Taxation && report.ReportType != DepreciationReportType.Accounting) throw new Exception("A Taxation or Accounting report type is required to get a detailed ExportInfo object");

            var entity = new EntityRepository().FindById(report.EntityId, false);

            // Headers
            var headers = new string[4, 14];
            SetHeaderRow(headers, 0, "SmallHeaderGray", entity.Name);
            SetHeaderRow(headers, 1, "BigHeader", "Depreciation Report - " + type.GetDescription());
            SetHeaderRow(headers, 2, "SmallHeader", "For the period " + report.StartDate_Display + " to " + report.EndDate_Display);
            // This row has 14 cells, which matches the 14 formats, the 14 widths and the 14
            // properties of Detailed. The labels "OAV" and "CAV" fill the OWDV and CWDV
            // properties, and the first "Pvt" column is the private percentage, shown in Percent
            // format.
            SetHeaderRow(headers, 3, "Header", string.Empty, "Acquired", "Total", "Pvt", "OAV", "Adjust", "Add / Disp", "Type", "Rate", "Depr", "Pvt", "Bal Adj", "CAV");

            // Column number formats
            var columnNumberFormats = new List<string>() {
                    ExportConstants.String, ExportConstants.String, ExportConstants.ShortDateFormat, ExportConstants.NumberFormat0,
                    ExportConstants.Percent, ExportConstants.NumberFormat0, ExportConstants.NumberFormat0, ExportConstants.NumberFormat0,
                    ExportConstants.String, ExportConstants.Percent, ExportConstants.NumberFormat0, ExportConstants.NumberFormat0, ExportConstants.NumberFormat0, ExportConstants.NumberFormat0,
                };

            // Column Widths
            var columnWidths = new List<double>() { 0, 28, 10, 10, 7, 10, 10, 10, 5, 7, 10, 10, 10, 10 };

            #region Content
            var content = new List<Detailed>();
            // The groups are turned into a list here because the grand total below goes over them
            // a second time.
            var groups = summaries.GroupBy(a => a.GroupName).ToList();

            foreach (var group in groups)
            {
                // Each group adds, in order, a header row, its content rows, a total row and a
                // spacer row, so the grid has four more rows per group than it has assets.
                content.Add(new Detailed() { Formatting = "GroupHeader", Name = group.Key });

                foreach (var row in group.OrderBy(g => g.AcquisitionDate_DateTime))
                {
                    // Each property is copied straight from its summary row, and only the Total
                    // and the Adjust, Add / Disp, Depr, Pvt, Bal Adj and CAV amounts are summed in
                    // the totals.
                    content.Add(new Detailed()
                    {
                        Formatting = "Content",
                        Name = row.Name,
                        Date = row.AcquisitionDate_DateTime,
                        Total = row.ClosingCost,
                        PvtPer = row.PrivatePercent,
                        OWDV = row.OpeningCarryingAmount,
                        Adj = row.CarryingAmountAdjustments,
                        AddDisp = row.AdditionsAndDisposals,
                        Type = row.DepreciationMethodAbbr,
                        Rate = row.Rate,
                        Depr = row.Depreciation,
                        Pvt = row.PrivateDepreciation,
                        BalAdj = row.BalancingAdjustment,
                        CWDV = row.ClosingCarryingAmount
                    });
                }

                //Add the Group Total
                content.Add(new Detailed()
                {
                    Formatting = "GroupTotal",
                    Name = "Total " + group.Key,
                    Total = group.Sum(r => r.ClosingCost),
                    OWDV = group.Sum(r => r.OpeningCarryingAmount),
                    Adj = group.Sum(r => r.CarryingAmountAdjustments),
                    AddDisp = group.Sum(r => r.AdditionsAndDisposals),
                    Depr = group.Sum(r => r.Depreciation),
                    Pvt = group.Sum(r => r.PrivateDepreciation),
                    BalAdj = group.Sum(r => r.BalancingAdjustment),
                    CWDV = group.Sum(r => r.ClosingCarryingAmount)
                });

                //Add a spacer
                content.Add(new Detailed() { Formatting = "Spacer" });
            }

            //Add the Grand Total
            content.Add(new Detailed()
            {
                Formatting = "GrandTotal",
                Name = "Grand Total",
                Total = groups.Sum(g => g.Sum(r => r.ClosingCost)),
                OWDV = groups.Sum(g => g.Sum(r => r.OpeningCarryingAmount)),
                Adj = groups.Sum(g => g.Sum(r => r.CarryingAmountAdjustments)),
                AddDisp = groups.Sum(g => g.Sum(r => r.AdditionsAndDisposals)),
                Depr = groups.Sum(g => g.Sum(r => r.Depreciation)),
                Pvt = groups.Sum(g => g.Sum(r => r.PrivateDepreciation)),
                BalAdj = groups.Sum(g => g.Sum(r => r.BalancingAdjustment)),
                CWDV = groups.Sum(g => g.Sum(r => r.ClosingCarryingAmount))
            });
            #endregion

            // Set in the same way as in the full summary, so the export layer reads all three
            // report shapes the same way.
            info.Headers = headers;
            info.ColumnNumberFormats = columnNumberFormats;
            info.Content = content.To2DArray();
            info.FirstColumnContainsRowFormatting = true;
            info.ColumnWidths = columnWidths;

            if (!info.IsValid()) throw new Exception("ExportInfo object is not valid, inconsistent column and row numbers");
            return info;
        }

        /// <summary>
        /// Builds a pooled report with one row per pool entry, using only money columns. The data
        /// call differs from the detailed builder only in its final true argument, and rows are
        /// grouped by the pool's description rather than by asset group.
        /// </summary>
        private ExportInfo GetPooling(DepreciationReport report, List<AssetGroup> filter, DepreciationType type)
        {
            var repo = new AssetGroupRepository();
            //Collect the data and put it into a format where the number of Asset objects is the same as the number of rows on the screen
            var summaries = repo.SummariseReportRows(repo.GetDepreciationRecords(report.EntityId, type, report.Year, filter, true), r => r.DepreciationPool.GetDescription(), true);

            var info = new ExportInfo();
            // This guard has the same role as in the other builders: it stops a non-pooling report
            // from producing this layout.
            if (report.ReportType != DepreciationReportType.PoolingTaxation && report.ReportType != DepreciationReportType.PoolingAccounting)
                throw new Exception("A pooling report type is required to get pooling ExportInfo");

            var entity = new EntityRepository().FindById(report.EntityId, false);

            // Headers
            var headers = new string[4, 8];
            SetHeaderRow(headers, 0, "SmallHeaderGray", entity.Name);
            SetHeaderRow(headers, 1, "BigHeader", "Pooling Report - " + type.GetDescription());
            SetHeaderRow(headers, 2, "SmallHeader", "For the period " + report.StartDate_Display + " to " + report.EndDate_Display);
            // These eight cells match eight formats, eight widths and the eight Pooling
            // properties. The "Balance Ass(Ded)" column is filled from PoolWriteOffs.
            SetHeaderRow(headers, 3, "Header", string.Empty, "Opening Balance", "Additions", "Disposals", "Depreciation", "Balance Ass(Ded)", "Closing Balance");

            // Column number formats
            var columnNumberFormats = new List<string>() {
                    ExportConstants.String, ExportConstants.String, ExportConstants.NumberFormat0,
                    ExportConstants.NumberFormat0, ExportConstants.NumberFormat0, ExportConstants.NumberFormat0, ExportConstants.NumberFormat0, ExportConstants.NumberFormat0
                };

            // Column Widths
            var columnWidths = new List<double>() { 0, 28, 12, 12, 12, 12, 12, 12 };

            #region Content
            var content = new List<Pooling>();
            var groups = summaries.GroupBy(a => a.GroupName).ToList();
            // Each group adds a header row, its content rows, a total row and a spacer row. The
            // rows are still ordered by acquisition date even though this layout has no date
            // column.
            foreach (var group in groups)
            {
                content.Add(new Pooling() { Formatting = "GroupHeader", Name = group.Key });

                foreach (var row in group.OrderBy(g => g.AcquisitionDate_DateTime))
                {
                    // Every pool amount is copied straight across, and no rate or type is shown in
                    // this layout.
                    content.Add(new Pooling()
                    {
                        Formatting = "Content",
                        Name = row.Name,
                        OpeningBalance = row.PoolOpeningBalance,
                        Additions = row.PoolAdditions,
                        Disposals = row.PoolDisposals,
                        Depreciation = row.PoolDepreciation,
                        BalancingAdj = row.PoolWriteOffs,
                        ClosingBalance = row.PoolClosingBalance
                    });
                }

                //Add the Group Total
                content.Add(new Pooling()
                {
                    Formatting = "GroupTotal",
                    Name = "Total " + group.Key,
                    OpeningBalance = group.Sum(g => g.PoolOpeningBalance),
                    Additions = group.Sum(g => g.PoolAdditions),
                    Disposals = group.Sum(g => g.PoolDisposals),
                    Depreciation = group.Sum(g => g.PoolDepreciation),
                    BalancingAdj = group.Sum(g => g.PoolWriteOffs),
                    ClosingBalance = group.Sum(g => g.PoolClosingBalance)
                });

                //Add a spacer
                content.Add(new Pooling() { Formatting = "Spacer" });
            }

            //Add the Grand Total
            content.Add(new Pooling()
            {
                Formatting = "GrandTotal",
                Name = "Grand Total",
                OpeningBalance = summaries.Sum(r => r.PoolOpeningBalance),
                Additions = summaries.Sum(r => r.PoolAdditions),
                Disposals = summaries.Sum(r => r.PoolDisposals),
                Depreciation = summaries.Sum(r => r.PoolDepreciation),
                BalancingAdj = summaries.Sum(r => r.PoolWriteOffs),
                ClosingBalance = summaries.Sum(r => r.PoolClosingBalance)
            });
            #endregion

            // The grand total is summed over all summaries directly, which gives the same figures
            // as adding up the group totals because every summary falls in exactly one group.
            info.Headers = headers;
            info.ColumnNumberFormats = columnNumberFormats;
            info.Content = content.To2DArray();
            info.FirstColumnContainsRowFormatting = true;
            info.ColumnWidths = columnWidths;

            if (!info.IsValid()) throw new Exception("ExportInfo object is not valid, inconsistent column and row numbers");
            return info;
        }
        #endregion

        #region ExportDtos
        /// <summary>
        /// Describes one grid row of the full summary, with one property per export column in
        /// column order. Formatting holds the row's style tag, such as "GroupHeader", "Content",
        /// "GroupTotal", "Spacer" or "GrandTotal".
        /// </summary>
        private struct FullSummary
        {
            public string Formatting { get; set; }
            public string Name { get; set; }
            public DateTime? Date { get; set; }
            public decimal? Total { get; set; }
            public decimal? AdditionsDisposals { get; set; }
            public decimal? AccOWDV { get; set; }
            public string AccType { get; set; }
            public decimal? AccRate { get; set; }
            public decimal? AccDepr { get; set; }
            public decimal? AccCWDV { get; set; }
            public decimal? AccBalAdj { get; set; }
            public decimal? TaxOWDV { get; set; }
            public string TaxType { get; set; }
            public decimal? TaxRate { get; set; }
            public decimal? TaxDepr { get; set; }
            public decimal? TaxCWDV { get; set; }
            public decimal? TaxBalAdj { get; set; }
        }

        /// <summary>
        /// Describes one grid row of the detailed Taxation or Accounting report. Its 14 properties
        /// follow the column order of that builder's headers.
        /// </summary>
        private struct Detailed
        {
            public string Formatting { get; set; }
            public string Name { get; set; }
            public DateTime? Date { get; set; }
            public decimal? Total { get; set; }
            public decimal? PvtPer { get; set; }
            public decimal? OWDV { get; set; }
            public decimal? Adj { get; set; }
            public decimal? AddDisp { get; set; }
            public string Type { get; set; }
            public decimal? Rate { get; set; }
            public decimal? Depr { get; set; }
            public decimal? Pvt { get; set; }
            public decimal? BalAdj { get; set; }
            public decimal? CWDV { get; set; }
        }

        /// <summary>
        /// Describes one grid row of the pooling report. Its eight properties follow the column
        /// order of the pooling headers.
        /// </summary>
        private struct Pooling
        {
            public string Formatting { get; set; }
            public string Name { get; set; }
            public decimal? OpeningBalance { get; set; }
            public decimal? Additions { get; set; }
            public decimal? Disposals { get; set; }
            public decimal? Depreciation { get; set; }
            public decimal? BalancingAdj { get; set; }
            public decimal? ClosingBalance { get; set; }

        }
        #endregion

        /// <summary> Used to bulk update the SortOrder for a report template, rows missing from the new list will be deleted, new rows will be inserted in the database</summary>
        public void BulkUpdateTemplate(IEnumerable<DepreciationReport> newList, int reportTemplateId, bool keepCon = false)
        {
            // A null list changes nothing. An empty list still goes on, and every stored row of
            // the template is then deleted as missing.
            if (newList == null) return;

            foreach (var r in newList)
            {
                // Sort orders are positions counted from 1, so a list holding A, B and C gets 1, 2
                // and 3. Each row is also moved onto the given template.
                r.SortOrder = newList.ToList().IndexOf(r) + 1;
                r.ReportTemplateId = reportTemplateId;
            }

            // Uses the base Find, so the old rows are compared only by Id and their related
            // objects are not loaded.
            var oldList = base.Find(new { ReportTemplateId = reportTemplateId }, false);

            // This query is lazy and runs when the loop below enumerates it. It picks every stored
            // row whose Id is missing from the new list.
            var deleteMe = oldList.Where(c => !newList.Select(n => n.Id).Contains(c.Id));
            // Each DELETE is queued on the transaction and runs only when Commit is called.
            var tx = new ManagedTransaction();

            foreach (var delete in deleteMe)
            {
                tx.AddCommand("DELETE FROM " + this.TableName + " WHERE Id = " + delete.Id);
            }

            // Deletes are committed before the inserts, and rows kept in both lists are never
            // removed.
            tx.Commit(true);

            //Insert any rows that are found to be new
            foreach (var insert in newList.Where(c => !oldList.Select(n => n.Id).Contains(c.Id)))
                Save(insert, true);

            foreach (var r in newList)
            {
                // Sends the whole new list, with the sort orders and template ids set above, to
                // the base BulkUpdate, including the rows that were just inserted.
                BulkUpdate(newList, keepCon);
            }
        }

    }
}
