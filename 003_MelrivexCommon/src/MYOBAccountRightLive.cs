/*
 * Imports general-ledger balances and per-account transactions from an AccountRight company file
 * through the MYOB AccountRight SDK, and posts a balancing general journal back into it. A nested
 * service class builds the SDK service objects once, against either the cloud API with OAuth
 * tokens or a local server URL, and loads the chosen company file and the credentials. That
 * service is cached in _apiService, so every later call shares it until Logout clears it.
 * ImportLedger pages through accounts and account registers, sums monthly register movements into
 * period balances and pushes the residual into retained earnings. PostJournal creates any missing
 * accounts, reloads the account list and then inserts one journal.
 */
using MYOB.AccountRight.SDK;
using MYOB.AccountRight.SDK.Contracts;
using MYOB.AccountRight.SDK.Contracts.Version2;
using MYOB.AccountRight.SDK.Contracts.Version2.GeneralLedger;
using MYOB.AccountRight.SDK.Services;
using MYOB.AccountRight.SDK.Services.GeneralLedger;
using GLClassification = MYOB.AccountRight.SDK.Contracts.Version2.GeneralLedger.Classification;
using Melrivex.Common.OAuth;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace Melrivex.Common
{
    /// <summary>
    /// Keeps at most one initialised API service. Both GetApiService overloads initialise only when
    /// nothing is cached, so the first caller's file, cloud flag and server stay in use until
    /// Logout resets the cache.
    /// </summary>
    public class MYOBAccountRightLive : ImportBase, IImport
    {
        /// <summary>
        /// Holds the SDK services, company file and credentials used by every request. Initialise
        /// must finish before RunAPIAction will run anything, because RunAPIAction checks
        /// Initialised first.
        /// </summary>
        public class MYOBAccountRightLiveApiService
        {
            // Developer Keys
            private const string DeveloperKey = "YOUR_MYOB_DEVELOPER_KEY";
            private const string DeveloperSecret = "YOUR_MYOB_DEVELOPER_SECRET";
            /// <summary>
            /// Passed into the cloud configuration, and URL-encoded again when the authorization
            /// URL is built.
            /// </summary>
            private const string RedirectUrl = "http://desktop";

            private const string CsOAuthServer = "https://secure.myob.com/oauth2/account/authorize/";
            private const string CsOAuthScope = "CompanyFile";

            /// <summary>
            /// Replaced by Initialise when a server is given. LocalApiUrl reads it only when the
            /// local configuration is first built, because that configuration is cached, so a
            /// server passed after that point is not picked up.
            /// </summary>
            private string _myobServerPath = "http://localhost:8080";

            private delegate void SetDataSourceCallback(CompanyFile[] companyFiles);

            /// <summary>
            /// Set only at the very end of Initialise, after the company file lookup, so a lookup
            /// that throws leaves it false.
            /// </summary>
            public bool Initialised { get; private set; }
            public CompanyFile CompanyFile { get; set; }
            public ICompanyFileCredentials Credentials { get; set; }
            public CancellationToken CancellationToken { get; set; }

            public CompanyFileService CompanyFileService { get; set; }
            public AccountService AccountService { get; set; }
            public AccountRegisterService AccountRegisterService { get; set; }
            public LinkedAccountService LinkedAccountService { get; set; }
            public TaxCodeService TaxCodeService { get; set; }
            public GeneralJournalService GeneralJournalService { get; set; }
            public JournalTransactionService JournalTransactionService { get; set; }

            /// <summary>
            /// Takes the file id, the cloud flag and the server from the source itself.
            /// </summary>
            public async Task Initialise(Source source)
            {
                await Initialise(source, source.FileId, source.IsMYOBCloud, source.MyobServer);
            }

            /// <summary>
            /// The SDK services are created before the company file lookup because GetCompanyFile
            /// goes through CompanyFileService. An empty fileId skips the lookup and leaves
            /// CompanyFile as it was. The credentials always come from the source's username and
            /// password.
            /// </summary>
            public async Task Initialise(Source source, string fileId, bool useCloud, string myobServer)
            {
                if (myobServer != null) _myobServerPath = myobServer;
                // Both configurations are created on first use and then reused for every later
                // Initialise on this instance.
                var config = useCloud ? ConfigurationCloud : ConfigurationLocal;
                // Reading OAuthKeyService may start an interactive login when no token response is
                // held. The local path passes null, so the SDK services get no OAuth keys.
                var oauthService = useCloud ? OAuthKeyService : null;
                CompanyFileService = new CompanyFileService(config, null, oauthService);
                AccountService = new AccountService(config, null, oauthService);
                AccountRegisterService = new AccountRegisterService(config, null, oauthService);
                LinkedAccountService = new LinkedAccountService(config, null, oauthService);
                TaxCodeService = new TaxCodeService(config, null, oauthService);
                GeneralJournalService = new GeneralJournalService(config, null, oauthService);
                JournalTransactionService = new JournalTransactionService(config, null, oauthService);

                if (!string.IsNullOrEmpty(fileId)) CompanyFile = await GetCompanyFile(fileId);
                Credentials = new CompanyFileCredentials(source.Username, source.Password);
                Initialised = true;
            }

            private async Task<CompanyFile> GetCompanyFile(string companyFileId)
            {
                // Compares the Guid's default string form, which is lowercase with hyphens, to
                // fileId. An id written in uppercase therefore finds no match and leads to the
                // exception below.
                CompanyFile selectedCompanyFile = (await GetCompanyFileList()).FirstOrDefault(c => c.Id.ToString() == companyFileId);
                return selectedCompanyFile ?? throw new Exception("Unable to connect to the MYOB file as it does not appear in your company files list, check your my.myob account is authorised to access this file.");
            }

            public async Task<List<CompanyFile>> GetCompanyFileList()
            {
                var files = await CompanyFileService.GetRangeAsync();
                // Returns the files sorted by name. The outer class's GetCompanyFileList does the
                // same through the cached service.
                return files.OrderBy(c => c.Name).ToList();
            }

            private string LocalApiUrl => _myobServerPath + (_myobServerPath.EndsWith("/") ? string.Empty : "/") + "accountright";

            private IApiConfiguration _configurationCloud;
            private IApiConfiguration _configurationLocal;
            private OAuthKeyService _oAuthKeyService;

            private IApiConfiguration ConfigurationCloud => _configurationCloud ?? (_configurationCloud = new ApiConfiguration(DeveloperKey, DeveloperSecret, RedirectUrl, "https://api.myob.com/accountright"));
            private IApiConfiguration ConfigurationLocal => _configurationLocal ?? (_configurationLocal = new ApiConfiguration(LocalApiUrl));

            /// <summary>
            /// Creates the key service once. When it holds no token response, it opens a login to
            /// get an authorization code and exchanges that code for tokens. If the code comes back
            /// empty, the response stays null and the next read tries the login again.
            /// </summary>
            private OAuthKeyService OAuthKeyService
            {
                get
                {
                    if (_oAuthKeyService == null) _oAuthKeyService = new OAuthKeyService(APIType.MYOBAccountRightLive);
                    if (_oAuthKeyService.OAuthResponse == null)
                    {
                        string authCode = new OAuthLogin(APIType.MYOBAccountRightLive).GetAuthCode(GetAuthorizationURL(ConfigurationCloud));
                        var service = new OAuthService(ConfigurationCloud);
                        if (!string.IsNullOrEmpty(authCode)) _oAuthKeyService.OAuthResponse = service.GetTokens(authCode);
                    }
                    return _oAuthKeyService;
                }
                set { _oAuthKeyService = value; }
            }

            private string GetAuthorizationURL(IApiConfiguration config)
            {
                // Builds the authorize request from the client id and scope. Only the redirect URI
                // is URL-encoded here.
                return $"{CsOAuthServer}?client_id={config.ClientId}&redirect_uri={HttpUtility.UrlEncode(config.RedirectUrl)}&scope={CsOAuthScope}&response_type=code";
            }

            /// <summary>
            /// Runs a synchronous SDK call. It throws ArgumentException while the service is
            /// uninitialised, and turns validation errors into a single ArgumentException whose
            /// messages are joined with ". ", so errors "A" and "B" become "A. B".
            /// </summary>
            public void RunAPIAction(Action action)
            {
                if (!Initialised) throw new ArgumentException("MYOB Service is not initialised");
                try
                {
                    action.Invoke();
                }
                catch (ApiValidationException ex)
                {
                    if (ex.Errors != null) throw new ArgumentException(string.Join(". ", ex.Errors.Select(er => er.Message).ToArray()));
                }
            }
        }

        /// <summary>
        /// Shared by every import and post call. Logout sets it back to null.
        /// </summary>
        private MYOBAccountRightLiveApiService _apiService;

        public override int SourceTypeId => 2;
        public override string SourceTypeName => "MYOB AccountRight Live";
        public override bool CanPostJournal() => true;
        public override bool CanImportAccountLedger() => true;

        /// <summary>
        /// Assigns the cache before Initialise runs, using the Source given to the constructor.
        /// </summary>
        private async Task<MYOBAccountRightLiveApiService> GetApiService()
        {
            if (_apiService == null)
            {
                _apiService = new MYOBAccountRightLiveApiService();
                await _apiService.Initialise(Source);
            }
            return _apiService;
        }

        /// <summary>
        /// Assigns the cache only after Initialise completes, so a failed initialise leaves nothing
        /// cached. If a service is already cached, the arguments are ignored.
        /// </summary>
        private async Task<MYOBAccountRightLiveApiService> GetApiService(string fileId, bool useCloud, string myobServer)
        {
            if (_apiService == null)
            {
                var apiService = new MYOBAccountRightLiveApiService();
                await apiService.Initialise(Source, fileId, useCloud, myobServer);
                _apiService = apiService;
            }
            return _apiService;
        }

        public MYOBAccountRightLive(Source source) : base(source) { }

        /// <summary>
        /// Returns an empty string when the date is valid and a message otherwise. Day 1 passes,
        /// and day 2 returns the message.
        /// </summary>
        public string ValidateStartDate(DateTime date) => (date.Day != 1) ? "Start date should be at the beginning of a month" : string.Empty;
        /// <summary>
        /// DaysInMonth handles leap years, so the last day of February is 29 in a leap year and 28
        /// otherwise.
        /// </summary>
        public string ValidateEndDate(DateTime date) => (date.Day != DateTime.DaysInMonth(date.Year, date.Month)) ? "End date should be at the end of a month" : string.Empty;

        /// <summary>
        /// A null dataset, a null source or an empty FileId returns false before the general API
        /// check is made.
        /// </summary>
        public bool CanImport(DataSet dataset)
        {
            var source = dataset?.Source;
            if (source == null || string.IsNullOrEmpty(source.FileId)) return false;
            return Import.ValidAPISource(dataset);
        }

        /// <summary>
        /// The GetApiService call sits outside the try, so initialise failures such as a file
        /// missing from the list propagate instead of returning false. A file with no non-header
        /// accounts also counts as a failed connection.
        /// </summary>
        public async Task<bool> TestConnection(string fileId, bool useCloud, string myobServer)
        {
            var service = await GetApiService(fileId, useCloud, myobServer);
            try
            {
                var accounts = await service.AccountService.GetRangeAsync(service.CompanyFile, null, service.Credentials, null);
                return accounts.Count > 0;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to connect to MYOB File");
                return false;
            }
        }

        /// <summary>
        /// Deletes the stored token file and drops the cached service, so the next call builds and
        /// initialises a fresh service.
        /// </summary>
        public void Logout()
        {
            var secureStorage = new SecureStorage<OAuthTokens>("Tokens.json");
            secureStorage.DeleteFile();
            _apiService = null;
        }

        public async Task<List<CompanyFile>> GetCompanyFileList()
        {
            var apiService = await GetApiService();
            var companyFiles = await apiService.CompanyFileService.GetRangeAsync();
            return companyFiles.OrderBy(c => c.Name).ToList();
        }

        /// <summary>
        /// The ledgers are materialised because they are enumerated twice, once to create accounts
        /// and once to build journal lines. The tax code used is the "N-T" code if it exists,
        /// otherwise any code whose rate is within 0.00001 of zero; with neither, the method throws
        /// before anything is written.
        /// </summary>
        public override async Task PostJournal(DataSet dataset, IEnumerable<Accounts> ledgers, JournalExport journalExport)
        {
            ledgers = ledgers.ToList();
            const string NonTaxable = "N-T";
            MYOBAccountRightLiveApiService service = await GetApiService();
            List<Account> accounts = await GetAccounts(service, default(CancellationToken));
            PagedCollection<TaxCode> taxCodes = await service.TaxCodeService.GetRangeAsync(service.CompanyFile, "", service.Credentials, null);
            TaxCode taxCode = taxCodes.Items.FirstOrDefault(t => t.Code == NonTaxable);
            if (taxCode == null) taxCode = taxCodes.Items.FirstOrDefault(t => Math.Abs(t.Rate) < 0.00001);
            if (taxCode == null) throw new ArgumentException("Unable to find a suitable tax code for new accounts");

            // create any accounts that don't exist
            bool anyCreatedAccounts = false;
            foreach (Accounts account in ledgers)
            {
                // An account counts as missing when no non-header account has a DisplayID equal to
                // its AccountNo.
                if (accounts.All(a => a.DisplayID != account.AccountNo))
                {
                    // A new account number must be six characters long, with characters three to
                    // six numeric. For example, "1-1100" gives Substring(2, 4) = "1100" and Number
                    // 1100, while a five-character number is rejected.
                    if (account.AccountNo == null || account.AccountNo.Length != 6 || !int.TryParse(account.AccountNo.Substring(2, 4), out int accountNoInt))
                    {
                        throw new ArgumentException($"Account {account.AccountNo} {account.AccountName} has an invalid account number.");
                    }

                    // Each new account gets a fresh UID, a type and classification mapped from its
                    // classification letter, RowVersion "1" and the chosen zero-rate tax code.
                    Account apiAccount = new Account
                    {
                        UID = Guid.NewGuid(),
                        Type = ConvertToMYOBType(account.ClassificationId),
                        DisplayID = account.AccountNo,
                        Name = account.AccountName,
                        Number = accountNoInt,
                        Classification = ConvertToMYOBClassification(account.ClassificationId),
                        RowVersion = "1",
                        TaxCode = new TaxCodeLink { UID = taxCode.UID }
                    };

                    // anyCreatedAccounts is set only after an insert returns, which triggers the
                    // account reload below.
                    try
                    {
                        service.RunAPIAction(() => service.AccountService.Insert(service.CompanyFile, apiAccount, service.Credentials));
                        anyCreatedAccounts = true;
                    }
                    catch (ApiValidationException ex)
                    {
                        if (ex.Errors != null)
                        {
                            throw new ArgumentException(string.Join(". ", ex.Errors.Select(er => er.Message).ToArray()));
                        }
                    }
                }
            }

            // get the accounts again so that apiAccount instances are up to date with accountNo.
            if (anyCreatedAccounts) accounts = await GetAccounts(service, default(CancellationToken));

            // Create the journal
            GeneralJournal journal = new GeneralJournal
            {
                UID = Guid.NewGuid(),
                DateOccurred = dataset.DateTimeEndDate,
                RowVersion = "1",
                Lines = new List<GeneralJournalLine>(),
                Memo = string.Format("{0} Melrivex Balancing Journal ({1})", journalExport.DisplayId, dataset.Name)
            };

            // transform the account balances to journal transactions
            foreach (Accounts item in ledgers)
            {
                // The account UID is looked up by DisplayID in the reloaded list, and First throws
                // if the account is still absent. The sign of the balance picks the side: -250.00
                // becomes Amount 250.00 with IsCredit true, and 100.00 becomes a debit of 100.00.
                GeneralJournalLine journalLine = new GeneralJournalLine() { Account = new AccountLink { UID = accounts.First(a => a.DisplayID == item.AccountNo).UID }, TaxCode = new TaxCodeLink { UID = taxCode.UID }, Amount = Math.Abs(item.Balance), IsCredit = item.Balance < 0, RowVersion = 1, Memo = string.Format("Melrivex Balancing Journal ({0})", dataset.Name) };
                journal.Lines.Add(journalLine);
            }

            // Inserts every line in one journal, dated at the dataset end date, only after all the
            // accounts exist.
            service.RunAPIAction(() => service.GeneralJournalService.Insert(service.CompanyFile, journal, service.Credentials));
        }

        /// <summary>
        /// Maps the single-letter classification to an account type. Any other value, including
        /// null, becomes OtherAsset.
        /// </summary>
        private AccountType ConvertToMYOBType(string classification)
        {
            switch (classification)
            {
                case "A": return AccountType.OtherAsset;
                case "L": return AccountType.OtherLiability;
                case "E": return AccountType.Equity;
                case "R": return AccountType.Income;
                case "C": return AccountType.CostOfSales;
                case "X": return AccountType.Expense;
                case "O": return AccountType.OtherIncome;
                default: return AccountType.OtherAsset;
            }
        }

        /// <summary>
        /// Maps the same letters to a ledger classification. Any other value, including null,
        /// becomes OtherIncome.
        /// </summary>
        private GLClassification ConvertToMYOBClassification(string classification)
        {
            switch (classification)
            {
                case "A": return GLClassification.Asset;
                case "L": return GLClassification.Liability;
                case "E": return GLClassification.Equity;
                case "R": return GLClassification.Income;
                case "C": return GLClassification.CostOfSales;
                case "X": return GLClassification.Expense;
                case "O": return GLClassification.OtherIncome;
                default: return GLClassification.OtherIncome;
            }
        }


        /// <summary>
        /// Periods are counted as year*12+month, so month 12 of one year and month 1 of the next
        /// are consecutive numbers and a single range comparison spans year ends.
        /// </summary>
        public override async Task<List<Ledger>> ImportLedger(DataSet dataset, IProgress<double> progress = null, CancellationToken cancellationToken = default)
        {
            MYOBAccountRightLiveApiService apiService = await GetApiService();
            DateTime startDate = DateConv.SQLToDate(dataset.PeriodStartDate);
            DateTime endDate = DateConv.SQLToDate(dataset.PeriodEndDate);
            int startPeriod = startDate.Year * 12 + startDate.Month;
            int endPeriod = endDate.Year * 12 + endDate.Month;

            // Progress starts at 0.1, register paging reports between 0.1 and 0.9, and 0.9 is
            // reported once all registers are loaded.
            progress?.Report(0.1);
            cancellationToken.ThrowIfCancellationRequested();

            // The account and linked-account requests start here and run while register paging is
            // awaited. They are awaited only after all the registers are in.
            var accountsRangeTask = GetAccounts(apiService, cancellationToken);
            var systemAccountsTask = apiService.LinkedAccountService.GetRangeAsync(apiService.CompanyFile, null, apiService.Credentials, cancellationToken);
            var allRegisters = await GetAccountRegisters(apiService, null, progress, cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();
            progress?.Report(0.9);

            var systemAccounts = await systemAccountsTask;
            // Retained and current earnings are found by the descriptions of the linked system
            // accounts.
            AccountLink retainedEarnings = systemAccounts.Items.FirstOrDefault(l => l.Description == "EquityAccountRetainedEarnings").Account;
            AccountLink currentEarnings = systemAccounts.Items.FirstOrDefault(l => l.Description == "EquityAccountCurrentEarnings").Account;
            var accounts = await accountsRangeTask;

            List<Ledger> ledger = new List<Ledger>();

            foreach (var account in accounts)
            {
                // Current earnings is left out of the import. Its amount ends up in the retained
                // earnings adjustment below.
                if (account.DisplayID == currentEarnings.DisplayID) continue;

                // The attributes derived from the account number decide whether the account is a
                // balance-sheet account, its sign and its classification.
                var attr = ImportUtils.AttributesFromMYOBAccountNo(account.DisplayID);
                decimal runningBalance;
                var registersForAccount = allRegisters.Where(r => r.Account.DisplayID == account.DisplayID);

                // Balance-sheet accounts are cumulative, so they take the opening balance plus
                // every register month up to the end period. All other accounts sum only the
                // months from the start period to the end period inclusive, starting from zero.
                if (attr.location == Location.BalanceSheet)
                {
                    runningBalance = account.OpeningBalance;
                    var applicableRegisters = registersForAccount.Where(r => (r.Year * 12 + r.Month) <= endPeriod);
                    foreach (var reg in applicableRegisters)
                    {
                        // A register month's movement is the sum of activity, adjustment, year-end
                        // activity and year-end adjustment.
                        runningBalance += reg.Activity + reg.Adjustment + reg.YearEndActivity + reg.YearEndAdjustment;
                    }
                }
                else
                {
                    runningBalance = 0;
                    var applicableRegisters = registersForAccount.Where(r =>
                    {
                        int regPeriod = r.Year * 12 + r.Month;
                        return regPeriod <= endPeriod && regPeriod >= startPeriod;
                    });
                    foreach (var reg in applicableRegisters)
                    {
                        runningBalance += reg.Activity + reg.Adjustment + reg.YearEndActivity + reg.YearEndAdjustment;
                    }
                }

                // decimal.Round uses banker's rounding by default, so 10.125 becomes 10.12. The
                // natural sign is applied afterwards, so with natural -1 a balance of 500.00
                // becomes -500.00.
                runningBalance = decimal.Round(runningBalance, 2);
                runningBalance *= (decimal)attr.natural;

                // Zero balances produce no row, so retained earnings may need to be added below.
                if (runningBalance != 0)
                {
                    ledger.Add(new Ledger
                    {
                        DataSetsId = dataset.Id,
                        DisplayAccountNo = account.DisplayID,
                        AccountName = account.Name,
                        ClassificationId = attr.classification,
                        Balance = runningBalance,
                    });
                }
            }

            // adjust retained earnings
            var totalImportedAmount = ledger.Sum(l => l.Balance);
            // Subtracts the total of all imported rows, the retained earnings row included, from
            // retained earnings so that the list sums to zero. For example, with retained earnings
            // at 200 and the other rows totalling 400, the total is 600 and retained earnings
            // becomes 200 - 600 = -400.
            var retainedEarningsLedger = ledger.FirstOrDefault(l => l.DisplayAccountNo == retainedEarnings.DisplayID);
            // When retained earnings had no nonzero balance, a new equity row is added and then
            // receives the same adjustment.
            if (retainedEarningsLedger == null)
            {
                retainedEarningsLedger = new Ledger
                {
                    DataSetsId = dataset.Id,
                    DisplayAccountNo = retainedEarnings.DisplayID,
                    AccountName = retainedEarnings.Name,
                    ClassificationId = "E",
                };
                ledger.Add(retainedEarningsLedger);
            }
            retainedEarningsLedger.Balance = retainedEarningsLedger.Balance - totalImportedAmount;
            // Orders the rows by display number as strings, not numerically.
            return ledger.OrderBy(l => l.DisplayAccountNo).ToList();
        }

        /// <summary>
        /// Fetches registers in pages of 1000 using $top and $skip, appending any given filter with
        /// "&amp;". The page count comes from the total in the first response, so a Count of 2500
        /// gives 3 pages with skips of 0, 1000 and 2000, and a Count of 0 stops after one request.
        /// </summary>
        private async Task<List<AccountRegister>> GetAccountRegisters(MYOBAccountRightLiveApiService service, string query, IProgress<double> progress, CancellationToken cancellationToken)
        {
            var allRegisters = new List<AccountRegister>();
            int currentPage = 1;
            int totalPages = 1;
            bool hasMorePages = true;

            while (hasMorePages)
            {
                // Progress is reported before each fetch. The first page reports 0.1 because
                // totalPages is still 1, and page 2 of 3 reports 0.1 + (2/3)*0.8, about 0.633.
                if (progress != null) progress.Report(0.1 + (totalPages == 1 ? 0 : (double)currentPage / totalPages) * 0.8);
                cancellationToken.ThrowIfCancellationRequested();

                string pagingQuery = $"$top={1000}&$skip={1000 * (currentPage - 1)}";
                string finalQuery = string.IsNullOrEmpty(query) ? pagingQuery : query + "&" + pagingQuery;
                var range = await service.AccountRegisterService.GetRangeAsync(service.CompanyFile, finalQuery, service.Credentials, cancellationToken);

                totalPages = int.Parse(Math.Ceiling((decimal)range.Count.Value / 1000).ToString());
                allRegisters = allRegisters.Concat(range.Items.ToList()).ToList();
                currentPage++;
                hasMorePages = (currentPage <= totalPages);
            }
            return allRegisters;
        }

        /// <summary>
        /// Pages through accounts 400 at a time, filtering out header accounts on the server and
        /// again on the result.
        /// </summary>
        private async Task<List<Account>> GetAccounts(MYOBAccountRightLiveApiService service, CancellationToken cancellationToken)
        {
            List<Account> accounts = new List<Account>();
            int currentPage = 1, totalPages = 1;
            bool hasMorePages = true;

            while (hasMorePages)
            {
                string query = $"$filter=IsHeader eq false&$top={400}&$skip={400 * (currentPage - 1)}";
                var range = await service.AccountService.GetRangeAsync(service.CompanyFile, query, service.Credentials, cancellationToken);
                totalPages = int.Parse(Math.Ceiling((decimal)range.Count.Value / 400).ToString());
                accounts = accounts.Concat(range.Items.ToList()).ToList();
                currentPage++;
                hasMorePages = (currentPage <= totalPages);
            }
            return accounts.Where(a => !a.IsHeader).ToList();
        }

        /// <summary>
        /// Puts the opening balance row, if any, first and the period's journal lines after it.
        /// Every row is then stamped with the number, name and object of the account passed in.
        /// </summary>
        public override async Task<List<Ledger>> ImportAccountLedger(DataSet dataset, Accounts account, IProgress<double> progress = null, CancellationToken cancellationToken = default)
        {
            MYOBAccountRightLiveApiService service = await GetApiService();
            List<Ledger> ledger = new List<Ledger>();
            DateTime startDate = DateConv.SQLToDate(dataset.PeriodStartDate);
            DateTime endDate = DateConv.SQLToDate(dataset.PeriodEndDate);

            var attr = ImportUtils.AttributesFromMYOBAccountNo(account.AccountNo);
            var obLedger = await GetOpeningbalance(service, account.AccountNo, attr, dataset, cancellationToken);
            if (obLedger != null) ledger.Add(obLedger);
            ledger.AddRange(await GetJournalTransactions(service, account.AccountNo, attr, dataset, cancellationToken));

            foreach (var l in ledger)
            {
                l.DisplayAccountNo = account.DisplayAccountNo;
                l.AccountNo = account.AccountNo;
                l.AccountName = account.AccountName;
                l.Account = account;
            }
            return ledger;
        }

        /// <summary>
        /// Only accounts whose first character is the digit 1, 2 or 3 get an opening balance. For
        /// example, "2-1100" gets one, while "4-1000" or a non-digit first character returns null.
        /// Any error is logged and rethrown.
        /// </summary>
        private async Task<Ledger> GetOpeningbalance(MYOBAccountRightLiveApiService service, string accountNo, AccountAttributes attr, DataSet dataset, CancellationToken cancellationToken)
        {
            try
            {
                int accountIdentifier = 0;
                int.TryParse(accountNo[0].ToString(), out accountIdentifier);
                if (accountIdentifier < 1 | accountIdentifier > 3) return null;

                string query = $"$filter = DisplayID eq '{accountNo}'";
                PagedCollection<Account> accounts = await service.AccountService.GetRangeAsync(service.CompanyFile, query, service.Credentials, cancellationToken);

                Account account = accounts.Items.FirstOrDefault(a => a.DisplayID == accountNo);
                if (account == null) return null;

                // Loads this account's registers for every year up to the end date's year, without
                // progress reporting.
                var registersForYear = await GetAccountRegisters(service, $"$filter=Year le {dataset.DateTimeEndDate.Year} and Account/DisplayID eq '{accountNo}'", null, cancellationToken);

                // Adds to the account's opening balance every register month at or before the
                // month of the day before the start date. A start on the first of a month
                // therefore includes the whole previous month, and the natural sign is applied to
                // the result.
                decimal runningBalance = account.OpeningBalance + registersForYear
                    .Where(r => r.Account.DisplayID == account.DisplayID && InPeriod(r, dataset.DateTimeStartDate.AddDays(-1)))
                    .Sum(r => r.Activity + r.Adjustment + r.YearEndActivity + r.YearEndAdjustment);

                // The row is dated at the start date and labelled with the journal number "Op Bal"
                // so it sits before the period's transactions.
                return new Ledger()
                {
                    DataSetsId = dataset.Id,
                    ClassificationId = attr.classification,
                    Balance = (decimal)attr.natural * runningBalance,
                    FromAPI = true,
                    Description = "Opening Balance",
                    Date = dataset.DateTimeStartDate,
                    Journal = new Journal() { JournalNo = "Op Bal" }
                };
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error getting opening balance from MYOB for account " + accountNo);
                throw;
            }
        }

        /// <summary>
        /// The date filter uses the end date plus one day as an exclusive bound, so transactions on
        /// the end date itself are included. Lines/any asks the server only for transactions that
        /// touch this account.
        /// </summary>
        private async Task<List<Ledger>> GetJournalTransactions(MYOBAccountRightLiveApiService service, string accountNo, AccountAttributes attr, DataSet dataset, CancellationToken cancellationToken)
        {
            DateTime startDate = dataset.DateTimeStartDate;
            DateTime endDate = dataset.DateTimeEndDate;
            string dateFormat = "yyyy-MM-dd";
            string baseQuery = $"$filter=DateOccurred ge datetime'{startDate.ToString(dateFormat)}' and DateOccurred lt datetime'{endDate.AddDays(1).ToString(dateFormat)}' and Lines/any(x: x/Account/DisplayID eq '{accountNo}')";

            List<JournalTransaction> transactions = new List<JournalTransaction>();
            int currentPage = 1, totalPages = 1;
            bool hasMorePages = true;

            while (hasMorePages)
            {
                // Pages 400 at a time, with the page count taken from the reported total just as
                // in GetAccounts.
                string query = $"{baseQuery}&$top={400}&$skip={400 * (currentPage - 1)}";
                var range = await service.JournalTransactionService.GetRangeAsync(service.CompanyFile, query, service.Credentials, cancellationToken);
                totalPages = int.Parse(Math.Ceiling((decimal)range.Count.Value / 400).ToString());
                transactions = transactions.Concat(range.Items.ToList()).ToList();
                currentPage++;
                hasMorePages = (currentPage <= totalPages);
            }

            List<Ledger> ledger = new List<Ledger>();
            foreach (var transaction in transactions)
            {
                // Each matching line becomes its own row, so a transaction that hits the account
                // twice yields two rows. Debits are positive and credits negative, and no natural
                // sign is applied here, unlike the opening balance.
                foreach (var line in transaction.Lines.Where(l => l.Account.DisplayID == accountNo))
                {
                    ledger.Add(new Ledger
                    {
                        DataSetsId = dataset.Id,
                        ClassificationId = attr.classification,
                        Balance = !line.IsCredit ? line.Amount : -line.Amount,
                        FromAPI = true,
                        Description = transaction.Description,
                        Date = transaction.DateOccurred,
                        Journal = new Journal() { JournalNo = transaction.DisplayID }
                    });
                }
            }
            return ledger;
        }

        /// <summary>
        /// Returns true when the register's month is at or before the date's month. For example,
        /// month 12 of one year against month 1 of the next gives year*12+12 &lt; (year+1)*12+1,
        /// which is true.
        /// </summary>
        private bool InPeriod(AccountRegister register, DateTime date)
        {
            int registerPeriod = (register.Year * 12) + register.Month;
            int inputDatePeriod = (date.Year * 12) + date.Month;
            return registerPeriod <= inputDatePeriod;
        }
    }
}
