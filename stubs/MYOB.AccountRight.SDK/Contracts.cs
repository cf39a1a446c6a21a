// Stand-in for the MYOB.AccountRight.SDK package's contract classes (the package is not served here).
using System;
using System.Collections.Generic;

namespace MYOB.AccountRight.SDK.Contracts
{
    public class CompanyFile
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class OAuthTokens
    {
        public string AccessToken { get; set; }
        public DateTime ExpiresAt { get; set; }
        public bool HasExpired => DateTime.UtcNow >= ExpiresAt;
    }
}

namespace MYOB.AccountRight.SDK.Contracts.Version2
{
    public class PagedCollection<T>
    {
        public T[] Items { get; set; }
        public long? Count { get; set; }
    }
}

namespace MYOB.AccountRight.SDK.Contracts.Version2.GeneralLedger
{
    public enum AccountType { OtherAsset, OtherLiability, Equity, Income, CostOfSales, Expense, OtherIncome }

    public enum Classification { Asset, Liability, Equity, Income, CostOfSales, Expense, OtherIncome }

    public class AccountLink
    {
        public Guid UID { get; set; }
        public string DisplayID { get; set; }
        public string Name { get; set; }
    }

    public class TaxCodeLink
    {
        public Guid UID { get; set; }
    }

    public class Account
    {
        public Guid UID { get; set; }
        public string DisplayID { get; set; }
        public string Name { get; set; }
        public int Number { get; set; }
        public AccountType Type { get; set; }
        public Classification Classification { get; set; }
        public bool IsHeader { get; set; }
        public decimal OpeningBalance { get; set; }
        public TaxCodeLink TaxCode { get; set; }
        public string RowVersion { get; set; }
    }

    public class TaxCode
    {
        public Guid UID { get; set; }
        public string Code { get; set; }
        public double Rate { get; set; }
    }

    public class AccountRegister
    {
        public AccountLink Account { get; set; }
        public int Year { get; set; }
        public int Month { get; set; }
        public decimal Activity { get; set; }
        public decimal Adjustment { get; set; }
        public decimal YearEndActivity { get; set; }
        public decimal YearEndAdjustment { get; set; }
    }

    public class LinkedAccount
    {
        public string Description { get; set; }
        public AccountLink Account { get; set; }
    }

    public class GeneralJournal
    {
        public Guid UID { get; set; }
        public DateTime DateOccurred { get; set; }
        public string Memo { get; set; }
        public List<GeneralJournalLine> Lines { get; set; }
        public string RowVersion { get; set; }
    }

    public class GeneralJournalLine
    {
        public AccountLink Account { get; set; }
        public TaxCodeLink TaxCode { get; set; }
        public decimal Amount { get; set; }
        public bool IsCredit { get; set; }
        public string Memo { get; set; }
        public int RowVersion { get; set; }
    }

    public class JournalTransaction
    {
        public string DisplayID { get; set; }
        public DateTime DateOccurred { get; set; }
        public string Description { get; set; }
        public List<JournalTransactionLine> Lines { get; set; }
    }

    public class JournalTransactionLine
    {
        public AccountLink Account { get; set; }
        public decimal Amount { get; set; }
        public bool IsCredit { get; set; }
    }
}
