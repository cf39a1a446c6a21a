/*
 * Imports general-ledger balances from the MYOB Essentials web API for one business and turns them
 * into Ledger rows. ImportLedger fetches the business, its accounts and their balances for the
 * dataset's period, then joins balances to accounts by Uid. All requests go through GetRequest or
 * GetSingleObjectRequest, which build an HttpClient via GetHttpClient. That method needs an access
 * token from GetAccessToken, which reads the lazily created OAuthKeyService. If no OAuth response
 * is held yet, the OAuthKeyService getter runs an interactive login and swaps the code for tokens,
 * so the first API call can block on user sign-in.
 */
using System;
using System.Collections.Generic;
using MYOB.AccountRight.SDK;
using System.Threading.Tasks;
using System.Net.Http;
using MYOB.Essentials.Model;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using System.Runtime.Serialization.Json;
using System.Web;
using System.Web.UI;
using System.Net.Http.Headers;
using System.Threading;
using Melrivex.Common.OAuth;

namespace Melrivex.Common
{
	/// <summary>
	/// One importer instance holds its own configuration and token service, so tokens obtained by
	/// one call are reused by later calls on the same instance.
	/// </summary>
	public class MYOBEssentials : ImportBase, IImport
	{
		
		private const string DeveloperKey = "YOUR_DEVELOPER_KEY";
		private const string DeveloperSecret = "YOUR_DEVELOPER_SECRET";
		
		/// <summary>
		/// Passed into the SDK configuration and URL-encoded into the authorization URL, so both
		/// places carry the same redirect target.
		/// </summary>
		private const string RedirectURL = "http://desktop";
		private const string CsOAuthServer = "https://secure.myob.com/oauth2/account/authorize/";
		private const string CsOAuthScope = "la.global";

		private IApiConfiguration _Configuration;
		private OAuthKeyService _OAuthKeyService;

		/// <summary>
		/// Identifies this importer among the source types handled by ImportBase.
		/// </summary>
		public override int SourceTypeId => 4;
		public override string SourceTypeName => "MYOB Essentials";

		/// <summary>
		/// A dataset qualifies only if it has a Source with a non-empty FileId, which ImportLedger
		/// later uses as the business id, and passes the shared API-source check.
		/// </summary>
		public bool CanImport(DataSet dataset)
		{
			if (dataset == null)
			{
				return false;
			}

			var sources = dataset.Source;
			if (sources == null)
			{
				return false;
			}

			if (string.IsNullOrEmpty(sources.FileId))
			{
				return false;
			}

			// APIs sources must have source type from API
			return Melrivex.Common.Import.ValidAPISource(dataset);
		}

		public MYOBEssentials(Source source) : base(source) { }
		
		/// <summary>
		/// Built on first read with the Essentials base URL; GetRequest, GetSingleObjectRequest and
		/// GetHttpClient all build request URLs from its ApiBaseUrl.
		/// </summary>
		private IApiConfiguration Configuration
		{
			get
			{
				if (_Configuration == null)
				{
					_Configuration = new ApiConfiguration(
						DeveloperKey, DeveloperSecret,
						RedirectURL, "https://api.myob.com/au/essentials", true);
				}
				return _Configuration;
			}
			set
			{
				_Configuration = value;
			}
		}

		/// <summary>
		/// Each read with no held OAuthResponse starts a login and, if an authorization code comes
		/// back, exchanges it for tokens. If the login returns an empty code, OAuthResponse stays
		/// null and the next read prompts again.
		/// </summary>
		private OAuthKeyService OAuthKeyService
		{
			get
			{
				if (_OAuthKeyService == null)
				{
					_OAuthKeyService = new OAuthKeyService(APIType.MYOBEssentials);
				}
				if (_OAuthKeyService.OAuthResponse == null)
				{
					var key = new OAuthLogin(APIType.MYOBAccountRightLive).GetAuthCode(GetAuthorizationURL(Configuration));
					var service = new MYOB.AccountRight.SDK.Services.OAuthService(Configuration);
					if (!string.IsNullOrEmpty(key))
					{
						_OAuthKeyService.OAuthResponse = service.GetTokens(key);
					}
				}

				return _OAuthKeyService;
			}
			set
			{
				_OAuthKeyService = value;
			}
		}

		/// <summary>
		/// Returns an empty string for any date, so this importer raises no date message of its
		/// own.
		/// </summary>
		public string ValidateStartDate(DateTime date)
		{
			return string.Empty;
		}

		public string ValidateEndDate(DateTime date)
		{
			return string.Empty;
		}

		/// <summary>
		/// Builds the authorize URL with client id, encoded redirect, scope and response_type=code;
		/// the login window uses it to obtain the code that the OAuthKeyService getter exchanges.
		/// </summary>
		private String GetAuthorizationURL(IApiConfiguration config)
		{
			return string.Format("{0}?client_id={1}&redirect_uri={2}&scope={3}&response_type=code", CsOAuthServer, config.ClientId, HttpUtility.UrlEncode(config.RedirectUrl), CsOAuthScope);
		}

		/// <summary>
		/// Renews expired tokens before returning one. A NullReferenceException, for example when
		/// login produced no OAuthResponse, is turned into null, which GetHttpClient reports as not
		/// logged in.
		/// </summary>
		private String GetAccessToken()
		{
			try
			{
				if (OAuthKeyService.OAuthResponse.HasExpired)
				{
					var service = new MYOB.AccountRight.SDK.Services.OAuthService(Configuration);
					OAuthKeyService.OAuthResponse = service.RenewTokens(OAuthKeyService.OAuthResponse);
					if (String.IsNullOrEmpty(OAuthKeyService.OAuthResponse.AccessToken))
					{
						return null;
					}
				}
				return OAuthKeyService.OAuthResponse.AccessToken;
			}
			catch (NullReferenceException)
			{
				return null;
			}
		}

		/// <summary>
		/// Deletes the stored Essentials token file, so a later importer instance has no saved
		/// tokens to load.
		/// </summary>
		public void Logout()
		{
			var secureStorage = new SecureStorage<MYOB.AccountRight.SDK.Contracts.OAuthTokens>("Tokens.json.Essentials");
			secureStorage.DeleteFile();

			var service = new MYOB.AccountRight.SDK.Services.OAuthService(Configuration);
		}

		public async Task<Business> GetBusiness(string gid)
		{
			var businessList = await GetSingleObjectRequest<Business>("businesses/" + gid);
			
			return businessList;
		}

		/// <summary>
		/// Each returned Business can be passed to GetBusiness by id or used directly by the ledger
		/// queries.
		/// </summary>
		public async Task<List<Business>> GetCompanyFileList()
		{
			var businessList = await GetRequest<Business>("businesses");
			return businessList.items;
		}

		private async Task<List<MYOB.Essentials.Model.Account>> GetAccounts(Business business)
		{
			// Requests at most 1000 accounts in a single call; no further pages are fetched.
			var accountsResponse = await GetRequestForBusiness<MYOB.Essentials.Model.Account>(business, "generalledger/accounts?size=1000");
			return accountsResponse.items;
		}

		private async Task<List<MYOB.Essentials.Model.AccountBalance>> GetAccountBalances(Business business, DateTime startDate, DateTime endDate)
		{
			var dateFormat = "yyyy-MM-dd";
			// Both dates are sent as yyyy-MM-dd with a 1000-row limit. The API answers Bad Request
			// when the range is invalid, which ImportLedger translates.
			var query = String.Format("generalledger/accounts/balances?fromDate={0}&toDate={1}&size=1000", startDate.ToString(dateFormat), endDate.ToString(dateFormat));
			var accountbalancesResponse = await GetRequestForBusiness<MYOB.Essentials.Model.AccountBalance>(business, query);
			return accountbalancesResponse.items;
		}

		private async Task<List<MYOB.Essentials.Model.AccountType>> GetTypes(Business business)
		{
			var typesResponse = await GetRequest<MYOB.Essentials.Model.AccountType>("account/types");
			return typesResponse.items;
		}

		public override async Task<List<Ledger>> ImportLedger(DataSet dataset, IProgress<double> progress = null, CancellationToken cancellationToken = default(CancellationToken))
		{
			var source = dataset.Source;

			// Requesting dates
			DateTime sDate = DateConv.SQLToDate(dataset.PeriodStartDate);
			DateTime eDate = DateConv.SQLToDate(dataset.PeriodEndDate);

			Business business = await GetBusiness(source.FileId).ConfigureAwait(false);
			progress?.Report(0.2);
			cancellationToken.ThrowIfCancellationRequested();
			
			List<MYOB.Essentials.Model.Account> accounts = await GetAccounts(business).ConfigureAwait(false);
			progress?.Report(0.5);
			cancellationToken.ThrowIfCancellationRequested();

			List<MYOB.Essentials.Model.AccountBalance> accountbalances = null;
			try
			{
				accountbalances = await GetAccountBalances(business, sDate, eDate).ConfigureAwait(false);
			}
			catch (InvalidOperationException e)
			{
				// Checks the StatusCode entry that GetRequest attaches to its exception for failed
				// responses. Bad Request is rethrown with a clearer message about the financial
				// year; any other failure passes through unchanged.
				if (e.Data["StatusCode"] != null && e.Data["StatusCode"].ToString() == "BadRequest")
				{
					throw new InvalidOperationException("Dates supplied must be within the financial year", e);
				}
				throw;
			}
			progress?.Report(0.8);
			cancellationToken.ThrowIfCancellationRequested();

			// Merging balances into accounts
			accounts.ForEach(a =>
			{
				// An account with no matching balance keeps a null AccountBalance, which the
				// balance step below treats as zero.
				a.AccountBalance = accountbalances.FirstOrDefault(b => b.Uid == a.Uid);
			});
			progress?.Report(0.85);
			cancellationToken.ThrowIfCancellationRequested();

			// Creating ledgers
			var ledgers = new List<Ledger>();
			foreach (var a in accounts)
			{
				AccountAttributes attributes = new AccountAttributes(true);
				decimal balance;

				try
				{
					// A missing Type or Classification raises NullReferenceException here, which
					// is rethrown as a general error about missing related objects.
					attributes = ImportUtils.AttributesFromMYOBAccountNo(a.Type.Classification.Uid.ToString());

					// Ignoring Income summary and Retained earnings, don't import those
					if (a.Type.Uid == "13" || a.Type.Uid == "14")
					{
						continue;
					}
				}
				catch (NullReferenceException e)
				{
					throw new Exception("Account data from MYOB Essentials missing required related objects", e);
				}

				// Multiplies by the natural sign from the classification and rounds half-to-even
				// to cents. For example, a raw balance of 100.005 with natural -1 gives -100.00.
				balance = Math.Round((a.AccountBalance?.CurrentBalance ?? 0) * attributes.natural, 2);
				if (balance!= 0) // Ignore zero balance accounts
				{
					ledgers.Add(new Ledger()
					{
						DataSetsId = dataset.Id,
						DisplayAccountNo = a.DisplayId,
						AccountName = a.Name,
						ClassificationId = attributes.classification,
						Balance = balance
					});
				}
			}


			// If the imported rows do not net to zero, the difference goes to the income-summary
			// account (type 13). For example, rows summing to 250.00 add a row of -250.00 classed
			// as "E", so the set balances.
			if (ledgers.Sum(l => l.Balance) != 0)
			{
				var incomesum = accounts.FirstOrDefault(a => a.Type.Uid == "13");
				if (incomesum != null)
				{
					ledgers.Add(new Ledger()
						{
							DataSetsId = dataset.Id,
							DisplayAccountNo = incomesum.DisplayId,
							AccountName = incomesum.Name,
							ClassificationId = ImportUtils.AttributesFromClass("E").classification,
							Balance = ledgers.Sum(l => l.Balance) * -1
						});
				}
			}
			
			return ledgers;
		}

		delegate void SetDataSourceCallback(MYOB.AccountRight.SDK.Contracts.CompanyFile[] companyFiles);

		/// <summary>
		/// Executes a get request specifying query
		/// </summary>
		private async Task<EssentialsResponse<T>> GetRequestForBusiness<T>(Business business, String query) where T : new()
		{
			// For business Uid "abc" and query "generalledger/accounts?size=1000", the path
			// becomes "businesses/abc/generalledger/accounts?size=1000".
			query = String.Format("businesses/{0}/{1}", business.Uid, query);
			return await GetRequest<T>(query);
		}

		private async Task<EssentialsResponse<T>> GetRequest<T>(String query) where T : new()
		{
			// The query, including any query string, is appended after the base URL and a slash.
			var uriQuery = new Uri(Configuration.ApiBaseUrl + "/" + query);
			using (var httpClient = GetHttpClient())
			{
				HttpResponseMessage webResponse = null;
				try
				{
					webResponse = await httpClient.GetAsync(uriQuery);
					if (!webResponse.IsSuccessStatusCode)
					{
						var exc = new HandledException("Unable to request data from MYOB Essentials API, " + webResponse.ReasonPhrase);
						// The status code is stored in Data so callers such as ImportLedger can
						// tell a Bad Request from other failures without parsing the message.
						exc.Data.Add("StatusCode", webResponse.StatusCode);
						throw exc;
					}
				}
				catch (HttpRequestException e)
				{
					throw new HandledException("Failed to connect to the web, please check your internet connection. Details: " + e.Message, e);
				}

				// Deserializes the body into the paged wrapper whose items list the callers
				// return.
				return Cloud.CloudUtils.ConvertWebResponse<EssentialsResponse<T>>(webResponse);
			}
		}

		/// <summary>
		/// Executes a get request specifying query
		/// </summary>
		private async Task<T> GetSingleObjectRequest<T>(String query) where T : new()
		{
			var uriQuery = new Uri(Configuration.ApiBaseUrl + "/" + query);
			using (var httpClient = GetHttpClient())
			{
				HttpResponseMessage webResponse = null;
				try
				{
					webResponse = await httpClient.GetAsync(uriQuery);
					if (!webResponse.IsSuccessStatusCode)
					{
						throw new HandledException("Unable to retrieve requested data from MYOB Essentials API, " + webResponse.ReasonPhrase);
					}
				}
				catch (HttpRequestException e)
				{
					throw new HandledException("Failed to connect to the web, please check your internet connection. Details: " + e.Message, e);
				}

				// Unlike GetRequest, the body is read as a single T rather than a wrapper with
				// items.
				return Cloud.CloudUtils.ConvertWebResponse<T>(webResponse);
			}
		}

		/// <summary>
		/// Create HTTP Client with required headers
		/// </summary>
		private HttpClient GetHttpClient()
		{
			// The first call renews expired tokens, and a null result stops the request before any
			// HTTP call. The header below reads the token again after that renewal.
			if (GetAccessToken() == null)
			{
				throw new HandledException("You are not logged in to a valid my.myob account, please try again.");
			}

			var httpClient = new HttpClient()
			{
				BaseAddress = new Uri(Configuration.ApiBaseUrl),
				DefaultRequestHeaders =
				{
					{ "Authorization", String.Format("Bearer {0}", GetAccessToken()) },
					{ "x-myobapi-key", Configuration.ClientId },
					{ "x-myobapi-version", "v0" }
				}
			};
			// The Accept list is reset and set to JSON only, so every response is requested as
			// JSON for the deserializer.
			httpClient.DefaultRequestHeaders.Accept.Clear();
			httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			return httpClient;
		}
	}
}
