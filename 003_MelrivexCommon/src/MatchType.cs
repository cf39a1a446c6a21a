/*
 * Lists ways of matching: by account name (0, the default) or by account number.
 */
using System.ComponentModel;

namespace Melrivex.Common
{
    public enum MatchType
    {
        [Description("Account Name")]
        AccountName,
        [Description("Account Number")]
        AccountNumber,
    }
}
