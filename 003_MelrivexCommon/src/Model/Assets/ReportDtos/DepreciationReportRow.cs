/*
 * Holds the rows of a depreciation report. DepreciationReportRow is built from one
 * DepreciationRecord, taking the asset's identity from the record's depreciation group and asset.
 * Further records can be folded into the same row with AddValues, so one row carries running
 * totals. DepreciationReportAssetRow copies the identity fields from such a row and has slots for
 * a taxation row and an accounting row of that asset, which the caller fills in.
 */
using System;

namespace Melrivex.Common.Model.Assets.ReportDtos
{
    public class DepreciationReportAssetRow
    {
        public int? AssetGroupId { get; set; }
        public string GroupName { get; set; }
        public int? AssetId { get; set; }
        public string Name { get; set; }
        public DateTime? AcquisitionDate_DateTime { get; set; }
        public string AcquisitionDate_Display { get; set; }
        
        /// <summary>
        /// The constructor sets neither Taxation nor Accounting, so both stay null until they are
        /// assigned.
        /// </summary>
        public DepreciationReportRow Taxation { get; set; }
        public DepreciationReportRow Accounting { get; set; }

        /// <summary>
        /// Only the identity and acquisition-date fields are copied. The amounts of record are not
        /// copied, and record itself is not stored as Taxation or Accounting.
        /// </summary>
        public DepreciationReportAssetRow(DepreciationReportRow record)
        {
            AssetGroupId = record.AssetGroupId;
            GroupName = record.GroupName;
            AssetId = record.AssetId;
            Name = record.Name;
            AcquisitionDate_DateTime = record.AcquisitionDate_DateTime;
            AcquisitionDate_Display = record.AcquisitionDate_Display;
        }
    }


    public class DepreciationReportRow
    {
        public int? AssetGroupId { get; set; }
        public string GroupName { get; set; }
        public int? AssetId { get; set; }
        public string Name { get; set; }
        public DateTime? AcquisitionDate_DateTime { get; set; }
        public string AcquisitionDate_Display { get; set; }

        public string DepreciationMethodAbbr { get; set; }
        public decimal? Rate { get; set; }
        public decimal PrivatePercent { get; set; }

        public decimal ClosingCost { get; set; }
        public decimal OpeningCarryingAmount { get; set; }
        public decimal CarryingAmountAdjustments { get; set; }
        public decimal AdditionsAndDisposals { get; set; }
        public decimal Depreciation { get; set; }
        public decimal PrivateDepreciation { get; set; }
        public decimal BalancingAdjustment { get; set; }
        public decimal ClosingCarryingAmount { get; set; }

        public decimal PoolOpeningBalance { get; set; }
        public decimal PoolAdditions { get; set; }
        public decimal PoolDisposals { get; set; }
        public decimal PoolDepreciation { get; set; }
        public decimal PoolClosingBalance { get; set; }
        public decimal PoolWriteOffs { get; set; }
        /// <summary>
        /// Every amount starts at 0 and every identity field is null, so AddValues can sum records
        /// into this row from scratch.
        /// </summary>
        public DepreciationReportRow()
        {
        }

        /// <summary>
        /// groupBy supplies the group name, so the caller chooses the label the row is grouped
        /// under. The asset-derived fields are null when the record has no depreciation group or
        /// asset.
        /// </summary>
        public DepreciationReportRow(DepreciationRecord record, Func<DepreciationRecord, string> groupBy)
        {
            AssetId = record.DepreciationGroup?.AssetId;
            AssetGroupId = record.DepreciationGroup?.Asset?.AssetGroupId;
            GroupName = groupBy(record);
            Name = record.DepreciationGroup?.Asset?.Name;
            AcquisitionDate_DateTime = record?.DepreciationGroup?.Asset?.AcquisitionDate_DateTime;
            AcquisitionDate_Display = record?.DepreciationGroup?.Asset?.AcquisitionDate_Display;
            
            // The method, rate and private percentage come from this first record only, and later
            // calls to AddValues leave them unchanged.
            DepreciationMethodAbbr = record.DepreciationMethodAbbr;
            Rate = record.Rate;
            PrivatePercent = record.PrivatePercent;
            
            // Every amount starts at 0, so adding the first record sets the totals to its values.
            AddValues(record);
        }

        /// <summary>
        /// Adds each amount of record to the matching running total. For example, a Depreciation of
        /// 120 plus a record with 80 gives 200. Rate and the identity fields are not compared or
        /// changed.
        /// </summary>
        public void AddValues(DepreciationRecord record)
        {
            ClosingCost += record.ClosingCost;
            OpeningCarryingAmount += record.OpeningCarryingAmount;
            CarryingAmountAdjustments += record.CarryingAmountAdjustments;
            AdditionsAndDisposals += record.AdditionsAndDisposals;
            Depreciation += record.Depreciation;
            PrivateDepreciation += record.PrivateDepreciation;
            BalancingAdjustment += record.BalancingAdjustment;
            ClosingCarryingAmount += record.ClosingCarryingAmount;

            PoolOpeningBalance += record.PoolOpeningBalance;
            PoolAdditions += record.PoolAdditions;
            PoolDisposals += record.PoolDisposals;
            PoolDepreciation += record.PoolDepreciation;
            PoolClosingBalance += record.PoolClosingBalance;
            PoolWriteOffs += record.PoolWriteOffs;
        }
    }
}
