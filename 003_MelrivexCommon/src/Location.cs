/*
 * Lists statement locations. BalanceSheet is 0, so an unset value reads as BalanceSheet.
 */
namespace Melrivex.Common
{
    public enum Location
    {
        BalanceSheet = 0,
        ProfitAndLoss,
    }
}
