/*
 * Lists row kinds whose values start at 1, so default (0) matches no member.
 */
using System.ComponentModel;

namespace Melrivex.Common
{
    public enum DepreciationRowType
    {
        Depreciation = 1,
        [Description("Accum Depr")]
        AccumulatedDepreciation = 2,        
    }
}
