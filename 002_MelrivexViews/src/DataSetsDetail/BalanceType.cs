namespace Melrivex.Views.DataSetsDetail
{
    /// <summary>
    /// Which balances the dataset screen lists.
    /// </summary>
    public enum BalanceType
    {
        Ledger,
        Accounts,
        TrialBalance,
        Consolidated
    }

    /// <summary>
    /// Which ledgers count toward the listed account balances.
    /// </summary>
    public enum BalanceDisplayType
    {
        Complete,
        BalancingJournals,
        PostedJournals,
        DisplayJournals,
        ImportedLedgers
    }
}
