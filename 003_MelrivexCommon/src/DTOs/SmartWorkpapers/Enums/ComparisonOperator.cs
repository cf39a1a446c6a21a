/*
 * Lists comparison operators. Each Description holds the operator's symbol; for example,
 * LessThanOrEqualTo carries "<=". Unspecified is 0, the default, and has an empty description.
 */
using System.ComponentModel;

namespace Melrivex.Common.DTOs.SmartWorkpapers.Enums
{
    public enum ComparisonOperator
    {
        [Description("")]
        Unspecified,
        [Description("<")]
        LessThan,
        [Description("<=")]
        LessThanOrEqualTo,
        [Description("=")]
        EqualTo,
        [Description(">=")]
        GreaterThanOrEqualTo,
        [Description(">")]
        GreaterThan,
    }
}
