/*
 * Defines the shared base for source import repositories and the fallback used when a source has
 * no API type. ImportBase holds the Source, rejects a null one for every type but Excel, and gives
 * defaults for the optional capabilities. ExcelDefault turns down every API-style import.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Melrivex.Common.Api.QBOApi;
using Melrivex.Common.Api.ClassApi;
using Melrivex.Common.Api.XeroApi;
using System.Data;

namespace Melrivex.Common
{
    public abstract class ImportBase
    {
        protected Source Source { get; set; }
        public abstract int SourceTypeId { get; }
        public abstract string SourceTypeName { get; }
        /// <summary>
        /// SourceTypeName is an abstract property read here before the derived constructor runs, so
        /// overrides must return a constant and not depend on fields of the derived class.
        /// </summary>
        public ImportBase(Source source)
        {
            if (SourceTypeName != "Excel" && source == null)
            {
                throw new ArgumentException("Cannot access " + SourceTypeName + " API with a null Source object");
            }
            Source = source;
        }
        public async Task<List<Ledger>> ImportLedger(DataSet dataset, CancellationToken cancellationToken)
        {
            return await ImportLedger(dataset, null, cancellationToken);
        }
        /// <summary>
        /// Capability flags default to false; a subclass that overrides PostJournal or
        /// ImportAccountLedger should also override the matching flag.
        /// </summary>
        public virtual bool CanPostJournal() { return false; }
        public virtual bool CanImportAccountLedger() { return false; }
        public virtual async Task<List<Ledger>> ImportAccountLedger(DataSet dataset, Accounts account, IProgress<double> progress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The default returns null rather than an empty list, so callers must check
            // CanImportAccountLedger or handle null.
            return null;
        }
        public virtual Task PostJournal(DataSet dataset, IEnumerable<Accounts> ledgers, JournalExport journalExport)
        {
            throw new NotSupportedException();
        }
        public abstract Task<List<Ledger>> ImportLedger(DataSet dataset, IProgress<double> progress = null, CancellationToken cancellationToken = default(CancellationToken));
    }

    public class ExcelDefault : ImportBase, IImport
    {
        public ExcelDefault(Source source) : base(source) { }

        /// <summary>
        /// An empty string means the date passes; Excel applies no date limits here.
        /// </summary>
        public virtual string ValidateStartDate(DateTime date)
        {
            return string.Empty;
        }
        public virtual string ValidateEndDate(DateTime date)
        {
            return string.Empty;
        }

        public override int SourceTypeId { get { return 1; } }
        public override string SourceTypeName { get { return "Excel"; } }
        public bool CanImport(DataSet dataset)
        {
            return false;
        }

        /// <summary>
        /// GetImportRepository falls back to this class for any source with no API type, so asking
        /// such a repository for ledgers always throws.
        /// </summary>
        public override Task<List<Ledger>> ImportLedger(DataSet dataset, IProgress<double> progress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException();
        }
    }
}
