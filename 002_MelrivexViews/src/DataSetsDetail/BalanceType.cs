namespace Melrivex.Views.DataSetsDetail
{
    /// <summary>
    /// Which balances the dataset screen lists.
    /// </summary>
    public enum BalanceType
    {
        Ledger,
        Accounts,
        // The accounts list is the trial balance (ChangeFilter sets Accounts, the export reads TrialBalance).
        TrialBalance = Accounts,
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
