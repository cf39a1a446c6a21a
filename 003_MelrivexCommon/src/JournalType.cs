/*
 * Lists journal kinds with fixed values 0 to 3. Normal is 0, the default, and has an empty
 * description.
 */
using System.ComponentModel;

namespace Melrivex.Common
{
    public enum JournalType
    {
        [Description("")]
        Normal = 0,
        [Description("Movement")]
        Movement = 1,
        [Description("Distribution")]
        Distribution = 2,
        [Description("Depreciation")]
        Depreciation = 3,
    }
}
