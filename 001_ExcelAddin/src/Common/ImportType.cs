namespace ExcelAddin.Common
{
    using System.ComponentModel;

    /// <summary>
    /// Different kinds of data that can be loaded in to Melrivex
    /// </summary>
    public enum ImportType
    {
        /// <summary>
        /// Line items with account number, name and balances, including classification attribute
        /// </summary>
        [Description("Excel has the classification, account number, account name and balances")]
        ClassNoAndName,

        /// <summary>
        /// Line items with account number, name and balances
        /// </summary>
        [Description("Excel has the account number, account name and balances")]
        NoAndName,

        /// <summary>
        /// Line items with name and balances only
        /// </summary>
        [Description("Excel has the account name and balances only")]
        NameOnly,

        /// <summary>
        /// Line items expected in MAS SQL format 
        /// </summary>
        MAS,

        /// <summary>
        /// Line items expected in APS format 
        /// </summary>
        APS,

        /// <summary>
        /// Neither
        /// </summary>
        [Description("No valid data")]
        Invalid
    }
}
