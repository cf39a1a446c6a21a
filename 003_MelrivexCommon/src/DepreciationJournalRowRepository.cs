/*
 * Loads and replaces the depreciation journal rows of one data set. UpdateForDataSet drops empty
 * rows and validates the rest through ValidateRows, which throws on the first broken rule. Only
 * after that does it pass the existing rows and the remaining new rows to ReplaceRows, so a failed
 * check never reaches ReplaceRows.
 */
using Melrivex.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melrivex.Common
{
    public sealed class DepreciationJournalRowRepository : Repository<DepreciationJournalRow>
    {
        public DepreciationJournalRowRepository()
            : base("DepreciationJournalRows")
        {

        }

        public IEnumerable<DepreciationJournalRow> FindForDataSet(int datasetId)
        {
            return Find(new { datasetId }, false);
        }

        public void UpdateForDataSet(int datasetId, IEnumerable<DepreciationJournalRow> rows)
        {
            if (datasetId == 0)
                throw new ArgumentException("Provide a dataset id to save distribution row records for");

            // Rows with neither an account name nor a classification are dropped here, so they are
            // neither validated nor saved.
            rows = rows.Where(r => !r.IsEmpty());

            ValidateRows(datasetId, rows);

            ReplaceRows(Find(new { datasetId }, false), rows);
        }

        /// <summary>
        /// Each asset group must have exactly two rows, and exactly one of them must be of type
        /// Depreciation. Rows must also belong to the given data set and pass their own field
        /// validation.
        /// </summary>
        public void ValidateRows(int datasetId, IEnumerable<DepreciationJournalRow> rows)
        {
            if (rows.Any(r => r.DataSetId != datasetId))
                throw new ArgumentException("Cannot save distributions rows not linked to the correct dataset");
            // Example: asset group 7 with one Depreciation row and one row of another type passes.
            // A single row, three rows or two Depreciation rows throws.
            foreach (var asset in rows.Select(r => r.AssetGroupId).Distinct())
            {
                var relevantRows = rows.Where(r => r.AssetGroupId == asset);
                if (!relevantRows.IsEmpty())
                    if (relevantRows.Count() != 2 || relevantRows.Count(r => r.Type == DepreciationRowType.Depreciation) != 1)
                        throw new ArgumentException("There must be only one row each allocated to depreciation and accumulated depreciation");
            }

            // Field checks come after the grouping checks, so a grouping error is reported before
            // any row-level message.
            foreach (var row in rows)
            {
                if (!row.IsValid())
                    throw new HandledException(row.ValidationErrors());
            }
        }
    }
}
