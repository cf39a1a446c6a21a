/*
 * Converts a report line into an account balance, with null input mapping to null. Any error while
 * building it is logged with the source line and rethrown wrapped, keeping the original as the
 * inner exception.
 */
using Serilog;
using System;

namespace Melrivex.Common.DTOs.Mappers
{
    public class ReportLineToAccountBalanceMapper : IMapToNew<ReportLine, AccountBalance>
    {
        public AccountBalance Map(ReportLine source)
        {
            if (source == null)
            {
                return null;
            }

            try
            {
                // Only Line-type rows use their own AccountNo; other rows take
                // Line.DisplayAccountNo, and Balance is the first entry of Balances.
                return new AccountBalance() {
                    Id = source.Id,
                    ClassificationId = source.ClassificationId,
                    AccountNo = source.Type == LineType.Line ? source.AccountNo : source.Line.DisplayAccountNo,
                    AccountName = source.AccountName,
                    Balance = source.Balances[0],
                };
            }
            catch (Exception e)
            {
                Log.ForContext<ReportLineToAccountBalanceMapper>().Error("Failed to map {Source} to type of " + typeof(AccountBalance).FullName + ".", source);
                throw new Exception("Failed to convert data to an appropriate format.", e);
            }
        }
    }
}
