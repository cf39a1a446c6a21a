/*
 * Trial-balance row as returned by the Class endpoint, with debit and credit derived from its
 * signed balance.
 */
using System;

namespace Melrivex.Common.DTOs.SmartWorkpapers.Melrivex
{
    public class Ledger
    {
        public string ClassificationId { get; set; }

        public string AccountNo { get; set; }

        public string AccountName { get; set; }

        public decimal Balance { get; set; }

        /// <summary>
        /// A balance of 75 is reported as Debit 75 and Credit 0. A balance of -20 gives Debit 0 and
        /// Credit 20.
        /// </summary>
        public decimal Debit => Math.Max(Balance, 0);

        public decimal Credit => -Math.Min(Balance, 0);
    }
}
