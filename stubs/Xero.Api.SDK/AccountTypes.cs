// Stand-in for the Xero.Api.SDK (XeroAPI.Net) account enums (the package is not served here).
namespace Xero.Api.Core.Model.Types
{
    public enum AccountClassType
    {
        ASSET,
        EQUITY,
        EXPENSE,
        LIABILITY,
        REVENUE
    }

    public enum AccountType
    {
        DIRECTCOSTS,
        SALES
    }
}
