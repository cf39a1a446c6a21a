/*
 * Connects Xero to the program through ApiService: it lists accounting files, imports a trial
 * balance and posts a balancing journal back. The import sends the file id and dataset date range
 * as JSON in a PUT request and stamps each returned Ledger with the dataset id. PostJournal copies
 * account lines into LedgerDto objects, pairs them with a JournalDto built from the export and the
 * dataset, and PUTs the bundle. Every remote call turns failures mentioning authorization or
 * connection into a HandledException asking the user to reconfigure the Xero source.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Melrivex.Common.Cloud;
using Melrivex.Common.DTOs.SmartWorkpapers;
using Melrivex.Common.DTOs.SmartWorkpapers.Xero;
using Newtonsoft.Json;

namespace Melrivex.Common.Api.XeroApi
{
    

    public class Xero : ImportBase, IImport
    {
        private readonly ApiService _apiService;
        private const string Endpoint = "connections/xero/";

        public override int SourceTypeId => 3;

        public override string SourceTypeName=> "Xero";

        /// <summary>
        /// Returning true makes PostJournal available for this source type.
        /// </summary>
        public override bool CanPostJournal()
        {
            return true;
        }

        /// <summary>
        /// The base constructor receives the source before the null check runs.
        /// </summary>
        public Xero(Source source) : base(source)
        {
            if (source == null)
            {
                throw new ArgumentException("Cannot perform Xero API actions with a null source");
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

            // Rejects an empty file id, while ImportLedger only tests for null.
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

        public async Task<List<AccountingFile>> GetFiles()
        {
            return await _apiService.GetHttpResponseAsync<List<AccountingFile>>("connections/xero/files");
        }

        public override async Task<List<Ledger>> ImportLedger(DataSet dataset, IProgress<double> progress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // ThrowReAuthorizeError always throws, so execution stops here when the id is null.
            if (dataset.Source.FileId == null)
            {
                ThrowReAuthorizeError();
            }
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
                // Ties every returned row to the dataset being imported.
                response.ForEach(r => r.DataSetsId = dataset.Id);

                return response;
            }
            catch (Exception e)
            {
                // A case-sensitive substring test: "unauthorized" and "not connected" qualify,
                // while "Connection" with a capital C does not.
                if (e.Message.Contains("author") || e.Message.Contains("connect"))
                {
                    ThrowReAuthorizeError(e);
                }

                throw;
            }
            
        }

        /// <summary>
        /// Always throws, wrapping the caught exception when one is given.
        /// </summary>
        private void ThrowReAuthorizeError(Exception e = null)
        {
            throw new Exceptions.HandledException("Unable to connect. Please reconfigure your Xero connection by editing the Source prior to trying again.", e);
        }

        /// <summary>
        /// PostJournal does not check the file id before sending, so a null id goes into the body
        /// as JSON null.
        /// </summary>
        public override async Task PostJournal(DataSet dataset, IEnumerable<Accounts> lines, JournalExport journalExport)
        {
            var ledgerDto = new List<LedgerDto>();

            // Each account line becomes one LedgerDto with its signed balance, in enumeration
            // order. Debit and credit are not split out.
            lines.ForEach(ledger =>
            {
                ledgerDto.Add(new LedgerDto
                {
                    AccountName = ledger.AccountName,
                    AccountNo = ledger.AccountNo,
                    ClassificationId = ledger.ClassificationId,
                    Balance = ledger.Balance
                });
            });

            // The body combines the file id, the ledger lines and a journal header made from the
            // export's display id, the dataset name and its date range.
            var payload = new StringContent(JsonConvert.SerializeObject(new
            {
                fileId = dataset.Source.FileId,
                ledger = ledgerDto,
                journalExport = new JournalDto()
                {
                    DisplayId = journalExport.DisplayId,
                    DataSetName = dataset.Name,
                    StartDate = dataset.DateTimeStartDate,
                    EndDate = dataset.DateTimeEndDate
                }
            }), Encoding.UTF8, "application/json");
            try
            {
                // The bool result is discarded. Success is judged only by the call not throwing.
                await _apiService.PutHttpResponseAsync<bool>(
                    $"{Endpoint}melrivex/export/balancingjournal", payload);
            }
            catch (Exception e)
            {
                // The same message test as ImportLedger converts authorization or connection
                // failures into the reconfigure message.
                if (e.Message.Contains("author") || e.Message.Contains("connect"))
                {
                    ThrowReAuthorizeError(e);
                }

                throw;
            }
        }
    }
}
