/*
 * Holds one account's signed balance and derives its debit and credit columns from that balance.
 */
using System;
namespace Melrivex.Common.DTOs
{
    public class AccountBalance
    {
        public int Id { get; set; }
       
        public string ClassificationId { get; set; }
      
        public string AccountNo { get; set; }
      
        public string AccountName { get; set; }
        
        public decimal Balance { get; set; }
        public decimal Debit
        {
            get
            {
                // A balance of 150 gives Debit 150 and Credit 0. A balance of -40 gives Debit 0
                // and Credit 40.
                return Math.Max(Balance, 0);
            }
        }
        public decimal Credit
        {
            get
            {
                return -Math.Min(Balance, 0);
            }
        }
    }
}
