/*
 * Works out tax return figures from one year's taxation depreciation records. Private filter
 * properties narrow Records step by step: Div43 records are removed first, then the subsets kept
 * are either assets acquired this year or assets outside the pool and immediate methods. Public
 * figures sum cost, closing amounts, balancing adjustments, disposal values or depreciation over
 * those subsets. Every figure is recomputed from Records on each read with nothing cached, so
 * Records must be non-null and replacing it changes all results.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

using Melrivex.Common;

#endregion Using Directives

namespace Melrivex.Views.DepreciationReports
{
    public class TaxReport
    {
        public bool UseSmallBusiness
        {
            get
            {
                // With no records the flag is false; otherwise it comes from the first record's
                // Year, which takes one year's setting as standing for every record.
                if (Records.IsEmpty())
                {
                    return false;
                }

                return Records.First().Year.UseSmallBusinessDepreciation;
            }
        }

        public IEnumerable<DepreciationRecord> Records { get; set; }

        private IEnumerable<DepreciationRecord> RecordsExclDiv43 => Records.Where(r => r.DepreciationMethod != DepreciationMethod.Div43);

        /// <summary>
        /// An IsAcquired of null counts as not acquired, so such records are left out of the
        /// first-deducted totals.
        /// </summary>
        private IEnumerable<DepreciationRecord> NonDiv43AssetsAcquired => RecordsExclDiv43.Where(r => r.IsAcquired.HasValue && r.IsAcquired.Value);

        /// <summary>
        /// Removes diminishing pool and immediate write-off records as well, leaving assets
        /// depreciated on their own.
        /// </summary>
        private IEnumerable<DepreciationRecord> NonDiv43NonPoolAssets => RecordsExclDiv43.Where(r => r.DepreciationMethod != DepreciationMethod.DiminishingPool && r.DepreciationMethod != DepreciationMethod.Immediate);

        private IEnumerable<DepreciationRecord> GeneralPoolAssets => Records.Where(r => r.DepreciationPool == DepreciationPool.GeneralPool);

        public decimal IntangibleAssetsFirstDeducted => NonDiv43AssetsAcquired.Where(r => r.DepreciationGroup.Asset.IsIntangible).Sum(r => r.DepreciationGroup.Cost);

        public decimal OtherAssetsFirstDeducted => NonDiv43AssetsAcquired.Where(r => !r.DepreciationGroup.Asset.IsIntangible).Sum(r => r.DepreciationGroup.Cost);

        public bool HaveYouSelfAssessedAny => NonDiv43AssetsAcquired.Any(r => r.DepreciationGroup.IsRateSelfAssessed);

        /// <summary>
        /// This needs IsAcquired to be explicitly false, so a record with null IsAcquired never
        /// counts as recalculated.
        /// </summary>
        public bool HaveYouRecalculatedAny => NonDiv43NonPoolAssets.Any(r => r.IsAcquired.HasValue && !r.IsAcquired.Value && r.IsRateChanged);

        public decimal TotalAdjustableValues => NonDiv43NonPoolAssets.Sum(r => r.ClosingCarryingAmount);

        /// <summary>
        /// Positive and negative adjustments are split per record: intangible adjustments of 500,
        /// -200 and -100 give 500 here and 300 for deductions, because -(0 - 200 - 100) = 300.
        /// </summary>
        public decimal AssessableBalancingAdjustments => NonDiv43NonPoolAssets.Where(r => r.DepreciationGroup.Asset.IsIntangible).Sum(r => Math.Max(decimal.Zero, r.BalancingAdjustment));

        public decimal DeductibleBalancingAdjustments => -NonDiv43NonPoolAssets.Where(r => r.DepreciationGroup.Asset.IsIntangible).Sum(r => Math.Min(decimal.Zero, r.BalancingAdjustment));

        /// <summary>
        /// Termination values skip only general pool records, so other pooled or immediate records
        /// still count, split on whether the asset is intangible.
        /// </summary>
        public decimal IntangibleTerminationValue => RecordsExclDiv43.Where(r => r.DepreciationPool != DepreciationPool.GeneralPool && r.DepreciationGroup.Asset.IsIntangible).Sum(r => r.DisposalValue);

        public decimal OtherTerminationValue => RecordsExclDiv43.Where(r => r.DepreciationPool != DepreciationPool.GeneralPool && !r.DepreciationGroup.Asset.IsIntangible).Sum(r => r.DisposalValue);

        /// <summary>
        /// The small business figures read all Records, including Div43 ones, unlike the figures
        /// above.
        /// </summary>
        public decimal SBImmediate => Records.Where(r => r.DepreciationMethod == DepreciationMethod.Immediate).Sum(r => r.Depreciation);

        public decimal SBPool => Records.Where(r => r.DepreciationPool == DepreciationPool.GeneralPool).Sum(r => r.Depreciation);

        public TaxReport(IEnumerable<DepreciationRecord> records)
        {
            Records = records;
        }
    }
}
