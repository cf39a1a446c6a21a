using System;
using System.Collections.Generic;
using System.Linq;

namespace Melrivex.Common
{
    public sealed class DistributionRowRepository : Repository<DistributionRow>
    {
        public DistributionRowRepository()
            : base("DistributionRows")
        {

        }

        public IEnumerable<DistributionRow> FindForDataSet(int datasetId)
        {
            return Find(new { datasetId }, false);
        }

        /// <summary>
        /// Replaces every stored row for the data set in one transaction, so a failure leaves the
        /// old rows in place. Blank rows are dropped and the rest validated before anything is deleted.
        /// </summary>
        public void UpdateForDataSet(int datasetId, IEnumerable<DistributionRow> rows)
        {
            if (datasetId == 0)
                throw new ArgumentException("Provide a dataset id to save distribution row records for");

            rows = GetValidRows(datasetId, rows).ToList();

            ReplaceRows(Find(new { datasetId }, false), rows);
        }

        /// <summary>
        /// Drops blank rows (no name, no classification, nothing entered; the screen's unset
        /// distribution account row too) and checks the rest belong to the data set and pass their
        /// own validation.
        /// </summary>
        public IEnumerable<DistributionRow> GetValidRows(int datasetId, IEnumerable<DistributionRow> rows)
        {
            var validRows = rows.Where(r => !IsBlank(r)).ToList();

            if (validRows.Any(r => r.DataSetId != datasetId))
                throw new ArgumentException("Cannot save distributions rows not linked to the correct dataset");

            foreach (var row in validRows)
            {
                if (!row.IsValid())
                    throw new HandledException(row.ValidationErrors());
            }

            return validRows;
        }

        private static bool IsBlank(DistributionRow row)
        {
            return string.IsNullOrEmpty(row.AccountName) && string.IsNullOrEmpty(row.ClassificationId)
                && row.Balance == 0 && row.Percent == 0;
        }
    }
}
