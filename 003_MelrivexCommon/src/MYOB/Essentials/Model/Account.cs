/*
 * Plain data classes describing a ledger account, its balance figures, its account type and that
 * type's classification, each carrying its own identifiers and a Uri.
 */
using System;

namespace MYOB.Essentials.Model
{
    public class Account
    {
        public string Uid { get; set; }
        public string Name { get; set; }
        public string DisplayId { get; set; }
        public AccountType Type { get; set; }
        public Uri Uri { get; set; }

        private AccountBalance _AccountBalance;

        /// <summary>
        /// Reading this never yields null: if nothing was set, or null was assigned, the first read
        /// stores and returns a new AccountBalance with zero balances, and later reads return that
        /// same instance.
        /// </summary>
        public AccountBalance AccountBalance
        {
            get
            {
                if(_AccountBalance == null)
                {
                    _AccountBalance = new AccountBalance();
                }
                return _AccountBalance;
            }
            set { _AccountBalance = value; }
        }
    }

    public class AccountBalance
    {
        public string Uid { get; set; }
        public string Name { get; set; }
        public string DisplayId { get; set; }
        public decimal OpeningBalance { get; set; }
        public decimal CurrentBalance { get; set; }
    }

    public class AccountType
    {
        public string Uid { get; set; }
        public string Name { get; set; }
        public Classification Classification { get; set; }
        public Uri Uri { get; set; }
    }

    public class Classification
    {
        public int Uid { get; set; }
        public string Name { get; set; }
        public Uri Uri { get; set; }
    }

}
