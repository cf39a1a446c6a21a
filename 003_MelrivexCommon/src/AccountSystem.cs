using System.ComponentModel;

namespace Melrivex.Common
{
    /// <summary>
    /// Source Account Systems
    /// </summary>
    public enum AccountSystem
    {
        /// <summary>
        /// Default
        /// </summary>
        [Description("")]
        None = 0x00,

        /// <summary>
        /// Myob
        /// </summary>
        MYOB = 0x01,

        /// <summary>
        /// Xero
        /// </summary>
        Xero = 0x02,

        /// <summary>
        /// HandiLedger
        /// </summary>
        HandiLedger = 0x03,

        /// <summary>
        /// APS.Net
        /// </summary>
        APS = 0x04,

        /// <summary>
        /// MYOB Advance
        /// </summary>
        MAS = 0x05,

        /// <summary>
        /// Chart of Accounts from Attache
        /// </summary>
        Attache = 0x06,

        /// <summary>
        /// Other
        /// </summary>
        [Description("Other")]
        AllToOther = 0x3e8,

        /// <summary>
        /// Not yet known (same as None)
        /// </summary>
        [Description("")]
        Unknown = None
    }
}
