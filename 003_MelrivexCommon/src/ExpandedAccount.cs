/*
 * Extends an Accounts record with its chart-of-accounts Header and SystemHeader. The constructor
 * builds it by assigning the base record's fields one by one.
 */
using Melrivex.Common;

namespace Melrivex.Common
{public class ExpandedAccount : Accounts
    {
        public ExpandedAccount(Accounts account)
        {
            Id = account.Id;
            SourceId = account.SourceId;
            ClassificationId = account.ClassificationId;
            DisplayAccountNo = account.DisplayAccountNo;
            AccountNo = account.AccountNo;
            AccountName = account.AccountName;
            LineId = account.LineId;
            DivisionId = account.DivisionId;
            OwnedLedgers = account.OwnedLedgers;
            Classification = account.Classification;
            Line = account.Line;
        }

        public bool IsRetainedEarningsMovement
        {
            get
            {
                // True for a SystemHeader Id from 33000 through 33999, except 33100. For example,
                // 33200 / 1000 is 33, so it counts, while 34000 gives 34. False when SystemHeader
                // is null.
                return (SystemHeader != null) && ((SystemHeader.Id / 1000) == 33) && (SystemHeader.Id != 33100);
            }
        }

        public COA Header { get; set; }

        public COA SystemHeader { get; set; }
    }
}
