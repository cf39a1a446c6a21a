/*
 * Builds the rows of the general ledger export. Header holds a marker for the row's kind: Content
 * for a ledger, Spacer for a gap, GroupHeader for an account or line, and GroupTotal for the
 * closing total.
 */
namespace Melrivex.Common.Model.Reports
{
    public class LedgerReportRow
    {
        public string Header { get; set; }
        public string ClassificationId { get; set; }
        public string AccountNo { get; set; }
        public string AccountName { get; set; }
        public string JournalNo { get; set; }
        public string Memo { get; set; }
        public decimal? Debit { get; set; }
        public decimal? Credit { get; set; }
        
        /// <summary>
        /// Private, so rows without a ledger can only come from the static factory methods.
        /// </summary>
        private LedgerReportRow() { }

        public LedgerReportRow(Ledger ledger, bool showAccount)
        {
            Header = "Content";
            ClassificationId = ledger.ClassificationId;

            if (showAccount)
            {
                AccountNo = ledger.DisplayAccountNo;
                AccountName = ledger.AccountName;
            }

            JournalNo = ledger.Journal == null ? string.Empty : ledger.Journal.JournalNo;
            // When there is no journal, a ledger with an Id of 1 or more gets the memo "Original
            // Import" and one with a lower Id gets an empty memo. Otherwise the journal's memo is
            // used.
            Memo = ledger.Journal == null ? ledger.Id >= 1 ? "Original Import" : string.Empty : ledger.Journal.Memo;
            Debit = ledger.Debit;
            Credit = ledger.Credit;
        }

        public static LedgerReportRow CreateSpacer() => new LedgerReportRow()
        {
            Header = "Spacer"
        };

        /// <summary>
        /// byClientAccount decides whether the header describes the ledger's account or that
        /// account's line. A balance of 0 or more goes to Debit, and a negative balance goes to
        /// Credit as a positive amount. For example, -250 gives Credit 250 with Debit null.
        /// </summary>
        public static LedgerReportRow CreateHeader(Ledger ledger, bool byClientAccount, decimal balance)
        {
            var output = new LedgerReportRow()
            {
                Header = "GroupHeader",
                ClassificationId = byClientAccount ? ledger.ClassificationId : ledger.Account.Line.ClassificationId,
                AccountNo = byClientAccount ? ledger.DisplayAccountNo : ledger.Account.Line.DisplayAccountNo,
                AccountName = byClientAccount ? ledger.AccountName : ledger.Account.Line.AccountName,
                Debit = balance >= 0M ? balance : default(decimal?),
                Credit = balance < 0M ? -balance : default(decimal?)
            };

            return output;
        }

        public static LedgerReportRow CreateGrandTotal(decimal debits, decimal credits) => new LedgerReportRow()
        {
            Header = "GroupTotal",
            AccountName = "Total",
            Debit = debits,
            Credit = credits
        };
    }
}
