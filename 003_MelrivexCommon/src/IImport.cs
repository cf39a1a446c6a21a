/*
 * Contract for importing ledgers from one source type, identified by an id and a name. CanImport
 * reports whether a DataSet suits the importer. CanImportAccountLedger and CanPostJournal report
 * whether the matching optional operations are supported. The date validators return a string
 * rather than a bool.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;

namespace Melrivex.Common
{
    public interface IImport
    {
        int SourceTypeId { get; }
        string SourceTypeName { get; }

        bool CanImport(DataSet dataset);
        string ValidateStartDate(DateTime date);
        string ValidateEndDate(DateTime date);
        /// <summary>
        /// A call with a DataSet and a token binds to this overload. A call with only a DataSet
        /// binds to the next one, whose defaults supply a null progress and a default token.
        /// </summary>
        Task<List<Ledger>> ImportLedger(DataSet dataset, CancellationToken cancellationToken);
        Task<List<Ledger>> ImportLedger(DataSet dataset, IProgress<double> progress = null, CancellationToken cancellationToken = default);
        Task<List<Ledger>> ImportAccountLedger(DataSet dataset, Accounts account, IProgress<double> progress = null, CancellationToken cancellationToken = default);
        Task PostJournal(DataSet dataset, IEnumerable<Accounts> ledgers, JournalExport journalExport);
        bool CanPostJournal();
        bool CanImportAccountLedger();
    }
}
