/*
 * Lists where a division is placed. None is 0, the default, and has an empty description.
 */
using System.ComponentModel;

namespace Melrivex.Common
{
    public enum DivisionLocation
    {
        [Description("")]
        None,
        Income,
        [Description("Other Income")]
        OtherIncome,
    }
}
