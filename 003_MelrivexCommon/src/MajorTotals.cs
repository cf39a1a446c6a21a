/*
 * Lists major report totals with display labels. Values run from 0 to 6 in declaration order, so
 * NetAssets is the default, and reordering the members changes their numbers.
 */
using System.ComponentModel;

namespace Melrivex.Common
{
    public enum MajorTotals
    {
        [Description("Net Assets")]
        NetAssets,
        [Description("Gross Profit")]
        GrossProfit,  
        [Description("Profit from Operations")]
        ProfitFromOperations,        
        [Description("EBITDA")]
        EBITDA,        
        [Description("EBIT")]
        EBIT,
        [Description("Earnings Before Tax")]
        EarningsBeforeTax,
        [Description("Net Profit")]
        NetProfit, 
    }
}
