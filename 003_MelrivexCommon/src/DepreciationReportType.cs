using System.ComponentModel;

namespace Melrivex.Common
{
    /// <summary>
    /// Values are distinct bits, so several report types can be selected together. Taxation and
    /// Accounting carry no Description attribute.
    /// </summary>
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
    }
}
