/*
 * Maps a Line to an AccountBalance, taking its balance as the sum of the line's owned accounts. A
 * null input returns null, and a mapping failure is logged through Serilog and rethrown wrapped.
 */
using Serilog;
using System;
using System.Linq;

namespace Melrivex.Common.DTOs.Mappers
{
    public class LineToAccountBalanceMapper : IMapToNew<Line, AccountBalance>
    {
        public AccountBalance Map(Line source)
        {
            if (source == null)
            {
                return null;
            }

            try
            {
                return new AccountBalance()
                {
                    Id = source.Id,
                    ClassificationId = source.ClassificationId,
                    AccountNo = source.AccountNo != source.AccountName ? source.AccountNo : null,
                    AccountName = source.AccountName,
                    Balance = source.OwnedAccounts?.Sum(s => s.Balance) ?? 0,
                };
            }
            catch (Exception e)
            {
                Log.ForContext<LineToAccountBalanceMapper>().Error("Failed to map {Source} to type of " + typeof(AccountBalance).FullName + ".", source);
                throw new Exception("Failed to convert data to an appropriate format.", e);
            }
        }
    }
}
