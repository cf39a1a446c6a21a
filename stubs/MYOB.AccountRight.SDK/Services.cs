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
    using MYOB.AccountRight.SDK.Contracts.Version2;
    using MYOB.AccountRight.SDK.Contracts.Version2.GeneralLedger;

    public class AccountService
    {
        private readonly IApiConfiguration _config;
        public AccountService(IApiConfiguration config, IWebRequestFactory webRequestFactory, IOAuthKeyService keyService) { _config = config; }

        public Task<PagedCollection<Account>> GetRangeAsync(CompanyFile cf, string queryString, ICompanyFileCredentials credentials, CancellationToken? cancellationToken) =>
            Task.Run(() => CompanyFileStore.Range(_config, cf, queryString, cancellationToken, d => d.Accounts));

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

    public class AccountRegisterService
    {
        private readonly IApiConfiguration _config;
        public AccountRegisterService(IApiConfiguration config, IWebRequestFactory webRequestFactory, IOAuthKeyService keyService) { _config = config; }

        public Task<PagedCollection<AccountRegister>> GetRangeAsync(CompanyFile cf, string queryString, ICompanyFileCredentials credentials, CancellationToken? cancellationToken) =>
            Task.Run(() => CompanyFileStore.Range(_config, cf, queryString, cancellationToken, d => d.AccountRegisters));
    }

    public class LinkedAccountService
    {
        private readonly IApiConfiguration _config;
        public LinkedAccountService(IApiConfiguration config, IWebRequestFactory webRequestFactory, IOAuthKeyService keyService) { _config = config; }

        public Task<PagedCollection<LinkedAccount>> GetRangeAsync(CompanyFile cf, string queryString, ICompanyFileCredentials credentials, CancellationToken? cancellationToken) =>
            Task.Run(() => CompanyFileStore.Range(_config, cf, queryString, cancellationToken, d => d.LinkedAccounts));
    }

    public class TaxCodeService
    {
        private readonly IApiConfiguration _config;
        public TaxCodeService(IApiConfiguration config, IWebRequestFactory webRequestFactory, IOAuthKeyService keyService) { _config = config; }

        public Task<PagedCollection<TaxCode>> GetRangeAsync(CompanyFile cf, string queryString, ICompanyFileCredentials credentials, CancellationToken? cancellationToken) =>
            Task.Run(() => CompanyFileStore.Range(_config, cf, queryString, cancellationToken, d => d.TaxCodes));
    }

    public class JournalTransactionService
    {
        private readonly IApiConfiguration _config;
        public JournalTransactionService(IApiConfiguration config, IWebRequestFactory webRequestFactory, IOAuthKeyService keyService) { _config = config; }

        public Task<PagedCollection<JournalTransaction>> GetRangeAsync(CompanyFile cf, string queryString, ICompanyFileCredentials credentials, CancellationToken? cancellationToken) =>
            Task.Run(() => CompanyFileStore.Range(_config, cf, queryString, cancellationToken, d => d.JournalTransactions));
    }

    public class GeneralJournalService
    {
        private readonly IApiConfiguration _config;
        public GeneralJournalService(IApiConfiguration config, IWebRequestFactory webRequestFactory, IOAuthKeyService keyService) { _config = config; }

        public void Insert(CompanyFile cf, GeneralJournal entity, ICompanyFileCredentials credentials)
        {
            CompanyFileStore.Change(_config, cf, d =>
            {
                var lines = entity.Lines ?? new System.Collections.Generic.List<GeneralJournalLine>();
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
