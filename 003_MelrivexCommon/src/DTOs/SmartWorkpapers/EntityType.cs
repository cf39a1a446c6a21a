/*
 * Lists the kinds of entity. Description attributes give display text for the two-word names, and
 * Unspecified, which is 0 and the default, carries a null description.
 */
using System.ComponentModel;

namespace Melrivex.Common.DTOs.SmartWorkpapers
{
    public enum EntityType
    {
        [Description(null)]
        Unspecified,
        Company,
        Trust,
        Partnership,
        [Description("Sole Trader")]
        SoleTrader,
        [Description("Superannuation Fund")]
        SuperannuationFund,
        Association,
    }
}
