/*
 * Connects QuickBooks Online to the import pipeline through ApiService: it lists accounting files,
 * imports a trial balance and imports one account's ledger. Both imports first require a file id
 * on the source. They then serialize the file id and the dataset's date range into a JSON body,
 * PUT it to a path under the connections/qbo/ prefix, and stamp each returned Ledger with the
 * dataset id. Any failure whose message mentions authorization or connection is rethrown as a
 * HandledException that asks the user to reconfigure the source. Other failures propagate
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Melrivex.Common;
using Melrivex.Common.Cloud;
using Melrivex.Common.DTOs.SmartWorkpapers;
using Melrivex.Common.Exceptions;

namespace Melrivex.Common.Api.QBOApi
{
    public class QuickbooksOnline : ImportBase, IImport
    {
        private readonly ApiService _apiService;
        /// <summary>
        /// Prefix for the import paths. GetFiles spells out the same prefix in its own literal.
        /// </summary>
        private const string Endpoint = "connections/qbo/";

        public override int SourceTypeId => 5;

        public override string SourceTypeName=> "Quickbooks Online";

        /// <summary>
        /// Returning true makes ImportAccountLedger below an available import path for this source
        /// type.
        /// </summary>
        public override bool CanImportAccountLedger()
        {
            return true;
        }

        /// <summary>
        /// base(source) runs before the null check, so the base constructor sees a null source
        /// before the ArgumentException is thrown.
        /// </summary>
        public QuickbooksOnline(Source source) : base(source)
        {
            if (source == null)
            {
                throw new ArgumentException("Cannot perform QBO API actions with a null source");
            }

            Source = source;
            _apiService = new ApiService();

        }

        public bool CanImport(DataSet dataset)
        {
            if (dataset == null)
            {
                return false;
            }

            var source = dataset.Source;
            if (source == null)
            {
                return false;
            }

            // An empty file id fails here, but the import methods only test for null.
            if (string.IsNullOrEmpty(source.FileId))
            {
                return false;
            }

            return Import.ValidAPISource(dataset);
        }

        public string ValidateStartDate(DateTime date)
        {
            return string.Empty;
        }

        public string ValidateEndDate(DateTime date)
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns the files the connection can reach. Each AccountingFile carries the FileId that
        /// the imports later send.
        /// </summary>
        public async Task<List<AccountingFile>> GetFiles()
        {
            return await _apiService.GetHttpResponseAsync<List<AccountingFile>>("connections/qbo/files");
        }

        public override async Task<List<Ledger>> ImportLedger(DataSet dataset, IProgress<double> progress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // ThrowReAuthorizeError always throws, so a null file id never reaches the payload. An
            // empty id passes this check.
            if (dataset.Source.FileId == null)
            {
                ThrowReAuthorizeError();
            }
            // Json.NET writes the two DateTime values in its default ISO 8601 form inside the
            // body.
            var payload = new StringContent(JsonConvert.SerializeObject(new
            {
                fileId = dataset.Source.FileId,
                startDate = dataset.DateTimeStartDate,
                endDate = dataset.DateTimeEndDate
            }), Encoding.UTF8, "application/json");
            try
            {
                var response =
                    await _apiService.PutHttpResponseAsync<List<Ledger>>(
                        $"{Endpoint}melrivex/trialbalance", payload);
                // Sets the id on every returned row so each one is linked to the dataset being
                // imported.
                response.ForEach(r => r.DataSetsId = dataset.Id);

                return response;
            }
            catch (Exception e)
            {
                // The test is a case-sensitive substring match, so messages such as "Unauthorized"
                // or "disconnected" qualify but "Connection refused" does not, because its capital
                // C misses "connect".
                if (e.Message.Contains("author") || e.Message.Contains("connect"))
                {
                    ThrowReAuthorizeError(e);
                }

                // A bare throw rethrows the original exception with its stack trace intact.
                throw;
            }
            
        }
        /// <summary>
        /// Always throws. The caught exception becomes the inner exception; when it is called for a
        /// missing file id, the inner exception is null.
        /// </summary>
        private void ThrowReAuthorizeError(Exception e = null)
        {
            throw new HandledException("Unable to connect. Please reconfigure your Quickbooks connection by editing the Source prior to trying again.", e);
        }

        /// <summary>
        /// Works like ImportLedger but adds the account number to the body, uses the ledger path
        /// and marks each row FromAPI.
        /// </summary>
        public override async Task<List<Ledger>> ImportAccountLedger(DataSet dataset, Accounts account, IProgress<double> progress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (dataset.Source.FileId == null)
            {
                ThrowReAuthorizeError();
            }
            var payload = new StringContent(JsonConvert.SerializeObject(new
            {
                fileId = dataset.Source.FileId,
                accountNo = account.AccountNo,
                startDate = dataset.DateTimeStartDate,
                endDate = dataset.DateTimeEndDate
            }), Encoding.UTF8, "application/json");
            try
            {
                var response =
                    await _apiService.PutHttpResponseAsync<List<Ledger>>(
                        $"{Endpoint}melrivex/ledger", payload);
                response.ForEach(r =>
                {
                    r.DataSetsId = dataset.Id;
                    // Marks rows that came from this call, unlike the trial-balance import, which
                    // leaves FromAPI unset.
                    r.FromAPI = true;
                });

                return response;
            }
            catch (Exception e)
            {
                // The same case-sensitive message test as ImportLedger converts authorization or
                // connection failures into the reconfigure message.
                if (e.Message.Contains("author") || e.Message.Contains("connect"))
                {
                    ThrowReAuthorizeError(e);
                }

                throw;
            }
        }
    }
}
