// Stand-in for the MYOB.AccountRight.SDK package's services (the package is not served here). The company-file
// services answer from the local JSON company files (see CompanyFileStore); the cloud sign-in cannot be had.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MYOB.AccountRight.SDK.Contracts;

namespace MYOB.AccountRight.SDK.Services
{
    public class CompanyFileService
    {
        private readonly IApiConfiguration _config;

        public CompanyFileService(IApiConfiguration config, IWebRequestFactory webRequestFactory, IOAuthKeyService keyService)
        {
            _config = config;
        }

        public Task<CompanyFile[]> GetRangeAsync() => Task.Run(() => CompanyFileStore.List(_config));
    }

    // The my.MYOB sign-in server is not here: no code is ever exchanged and no tokens are issued, so callers
    // go on as for a sign-in that gave nothing.
    public class OAuthService
    {
        public OAuthService(IApiConfiguration config)
        {
        }

        public OAuthTokens GetTokens(string code) => null;

        public OAuthTokens RenewTokens(OAuthTokens tokens) => null;
    }
}

namespace MYOB.AccountRight.SDK.Services.GeneralLedger
{
    using System.Collections.Generic;
    using MYOB.AccountRight.SDK.Contracts.Version2;
    using MYOB.AccountRight.SDK.Contracts.Version2.GeneralLedger;

    // Each company-file service reads its own list of the company file, filtered and paged by the query.
    public abstract class RangeService<T>
    {
        protected readonly IApiConfiguration _config;
        private readonly Func<CompanyFileData, List<T>> _set;

        internal RangeService(IApiConfiguration config, Func<CompanyFileData, List<T>> set)
        {
            _config = config;
            _set = set;
        }

        /// <summary>
        /// The credentials are ignored, so any user name and password read the file here; the
        /// AccountRight server refuses wrong company file credentials.
        /// </summary>
        public Task<PagedCollection<T>> GetRangeAsync(CompanyFile cf, string queryString, ICompanyFileCredentials credentials, CancellationToken? cancellationToken) =>
            Task.Run(() => CompanyFileStore.Range(_config, cf, queryString, cancellationToken, _set));
    }

    public class AccountService : RangeService<Account>
    {
        public AccountService(IApiConfiguration config, IWebRequestFactory webRequestFactory, IOAuthKeyService keyService) : base(config, d => d.Accounts) { }

        public void Insert(CompanyFile cf, Account entity, ICompanyFileCredentials credentials)
        {
            CompanyFileStore.Change(_config, cf, d =>
            {
                if (d.Accounts.Any(a => a.DisplayID == entity.DisplayID)) throw new ApiValidationException("An account numbered " + entity.DisplayID + " already exists");
                if (entity.UID == Guid.Empty) entity.UID = Guid.NewGuid();
                d.Accounts.Add(entity);
            });
        }
    }

    public class AccountRegisterService : RangeService<AccountRegister>
    {
        public AccountRegisterService(IApiConfiguration config, IWebRequestFactory webRequestFactory, IOAuthKeyService keyService) : base(config, d => d.AccountRegisters) { }
    }

    public class LinkedAccountService : RangeService<LinkedAccount>
    {
        public LinkedAccountService(IApiConfiguration config, IWebRequestFactory webRequestFactory, IOAuthKeyService keyService) : base(config, d => d.LinkedAccounts) { }
    }

    public class TaxCodeService : RangeService<TaxCode>
    {
        public TaxCodeService(IApiConfiguration config, IWebRequestFactory webRequestFactory, IOAuthKeyService keyService) : base(config, d => d.TaxCodes) { }
    }

    public class JournalTransactionService : RangeService<JournalTransaction>
    {
        public JournalTransactionService(IApiConfiguration config, IWebRequestFactory webRequestFactory, IOAuthKeyService keyService) : base(config, d => d.JournalTransactions) { }
    }

    public class GeneralJournalService
    {
        private readonly IApiConfiguration _config;
        public GeneralJournalService(IApiConfiguration config, IWebRequestFactory webRequestFactory, IOAuthKeyService keyService) { _config = config; }

        public void Insert(CompanyFile cf, GeneralJournal entity, ICompanyFileCredentials credentials)
        {
            CompanyFileStore.Change(_config, cf, d =>
            {
                var lines = entity.Lines ?? new List<GeneralJournalLine>();
                var unknown = lines.Where(l => l.Account == null || d.Accounts.All(a => a.UID != l.Account.UID)).ToList();
                if (unknown.Any()) throw new ApiValidationException(unknown.Select(l => "Journal line account " + l.Account?.UID + " is not in the company file").ToArray());
                decimal debits = lines.Where(l => !l.IsCredit).Sum(l => l.Amount), credits = lines.Where(l => l.IsCredit).Sum(l => l.Amount);
                if (debits != credits) throw new ApiValidationException("The journal is out of balance: debits " + debits + ", credits " + credits);
                if (entity.UID == Guid.Empty) entity.UID = Guid.NewGuid();
                d.GeneralJournals.Add(entity);
            });
        }
    }
}
