/*
 * Maps an Accounts record to an AccountBalance by copying its id, classification, name and
 * balance. A null input returns null, and a failure is logged through Serilog and rethrown inside
 * a generic Exception.
 */
using Serilog;
using System;

namespace Melrivex.Common.DTOs.Mappers
{
    public class AccountsToAccountBalanceMapper : IMapToNew<Accounts, AccountBalance>
    {
        public AccountBalance Map(Accounts source)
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
                    Balance = source.Balance
                };
            }
            catch (Exception e)
            {
                // The source object fills the {Source} placeholder of the Serilog message
                // template.
                Log.ForContext<AccountsToAccountBalanceMapper>().Error("Failed to map {Source} to type of " + typeof(AccountBalance).FullName + ".", source);
                throw new Exception("Failed to convert data to an appropriate format.", e);
            }
        }
    }
}
