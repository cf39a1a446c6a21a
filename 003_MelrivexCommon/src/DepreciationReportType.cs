/*
 * Lists depreciation report types whose values double from 1 to 32, with None as 0. The later
 * members are alternate names for those six values. For example, DefinedPools, PrivateTaxation and
 * LowValuePoolStatement all equal PoolingTaxation (8). Aliases that carry a Description repeat
 * their target's text.
 */
using System.ComponentModel;

namespace Melrivex.Common
{
    public enum DepreciationReportType
    {
        [Description("")]
        None = 0,
        [Description("Full Summary")]
        FullSummary = 1,
        Taxation = 2,
        Accounting = 4,
        [Description("Pooling - Taxation")]
        PoolingTaxation = 8,
        [Description("Pooling - Accounting")]
        PoolingAccounting = 16,
        [Description("Tax Return Report")]
        TaxReturn = 32,
        /// <summary>
        /// Private and CostSummary both equal Taxation (2), and CompleteSummary equals Accounting
        /// (4). A switch on this type therefore cannot give them separate cases, since duplicate
        /// labels do not compile.
        /// </summary>
        Private = Taxation,
        [Description("Full Summary")]
        All = FullSummary,
        CostSummary = Taxation,
        CompleteSummary = Accounting,
        [Description("Pooling - Taxation")]
        DefinedPools = PoolingTaxation,
        [Description("Pooling - Accounting")]
        IndividualPools = PoolingAccounting,
        [Description("Pooling - Taxation")]
        PrivateTaxation = PoolingTaxation,
        [Description("Pooling - Accounting")]
        AccountRightPoolStatement = PoolingAccounting,
        [Description("Pooling - Taxation")]
        LowValuePoolStatement = PoolingTaxation,
        [Description("Tax Return Report")]
        TaxationDetail = TaxReturn,
        [Description("Tax Return Report")]
        DepreciationCostLimitStatement = TaxReturn,
    }
}
