using System.ComponentModel;

namespace Melrivex.Common
{
    /// <summary>
    /// Consolidated Balance or Elimination Entries
    /// </summary>
    public enum ConsolidationMode
    {
        /// <summary>
        /// Display Consolidated Balances and Elimation Entries
        /// </summary>
        [Description("Show All")]
        None = 0x00,

        /// <summary>
        /// Display Consolidated Balances (Default)
        /// </summary>
        [Description("Consolidated Balances")]
        ConsolidatedBalances = 0x1,

        /// <summary>
        /// Display Elimination Entries
        /// </summary>
        [Description("Elimination Entries")]
        EliminationEntries = 0x2,
    }
}
