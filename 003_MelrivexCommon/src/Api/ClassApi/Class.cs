/*
 * Imports a trial balance for the "Class" source type through the shared API service. The
 * constructor creates the service and rejects a null source. CanImport checks the dataset, its
 * source and its file id before handing off to Import.ValidAPISource. ImportLedger builds a GET
 * path from the source's file id and the dataset's start and end dates, then turns each returned
 * row into a Ledger tied to the dataset. Both date validators accept any date.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Melrivex.Common;
using Melrivex.Common.Cloud;
using Melrivex.Common.DTOs.SmartWorkpapers;
using Melrivex.Common.Exceptions;

namespace Melrivex.Common.Api.ClassApi
{
    public class Class : ImportBase, IImport
    {
        private readonly ApiService _apiService;

        public override int SourceTypeId => 7;

        public override string SourceTypeName => "Class";

        /// <summary>
        /// base(source) runs before the null check below, so the base constructor sees a null
        /// source before the ArgumentException is thrown.
        /// </summary>
        public Class(Source source) : base(source)
        {
            _apiService = new ApiService();

            if (source == null)
            {
                throw new ArgumentException("Cannot perform Class API actions with a null source");
            }

            Source = source;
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

            // An empty file id is rejected as well as a null one, because both dates and the id
            // are needed to build the import path.
            if (string.IsNullOrEmpty(source.FileId))
            {
                return false;
            }

            return Import.ValidAPISource(dataset);
        }

        public string ValidateStartDate(DateTime date)
        {
            // Returns string.Empty for every date without inspecting it; the end-date validator
            // below does the same.
            return string.Empty;
        }

        public string ValidateEndDate(DateTime date)
        {
            return string.Empty;
        }

        public override async Task<List<Ledger>> ImportLedger(DataSet dataset, IProgress<double> progress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Both dates use this pattern, with a four-digit year and two-digit month and day
            // joined by hyphens, as path segments after "trial-balance".
            const string f = "yyyy-MM-dd";
            var endpoint = $"connections/class/funds/{dataset.Source.FileId}/melrivex/trial-balance/{dataset.DateTimeStartDate.ToString(f)}/{dataset.DateTimeEndDate.ToString(f)}";
            var res = await _apiService.GetHttpResponseAsync<List<DTOs.SmartWorkpapers.Melrivex.Ledger>>(endpoint);
            List<Ledger> returnData = new List<Ledger>();

            // Each response row becomes one Ledger carrying the dataset id. An empty response
            // gives an empty list.
            foreach (var item in res)
            {
                returnData.Add(new Ledger()
                {
                    DataSetsId = dataset.Id,
                    DisplayAccountNo = item.AccountNo,
                    AccountName = item.AccountName,
                    ClassificationId = item.ClassificationId,
                    Balance = item.Balance
                });
            }
            return returnData;
        }
    }
}
