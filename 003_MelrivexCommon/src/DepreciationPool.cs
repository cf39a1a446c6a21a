/*
 * Lists depreciation pools numbered 1, 2 and 4, with None as 0. NoPool, NotAssigned and
 * NotSelected are aliases of None, and Yes is an alias of GeneralPool. Each alias repeats its
 * target's Description, so a description lookup gives the same text whichever name is used.
 */
using System.ComponentModel;

namespace Melrivex.Common
{
    public enum DepreciationPool
    {
        [Description("")]
        None = 0,
        [Description("General Pool")]
        GeneralPool = 1,
        [Description("Low Value Pool")]
        LowValuePool = 2,
        [Description("Software Development Pool")]
        SoftwareDevelopmentPool = 4,
        [Description("")]
        NoPool = None,
        [Description("")]
        NotAssigned = None,
        [Description("")]
        NotSelected = None,
        [Description("General Pool")]
        Yes = GeneralPool,
    }
}
