using System;
using Dapper;

namespace Melrivex.Common
{
    /// <summary>
    /// One posting of a data set's journals to its source; journals carry its Id as JournalExportId.
    /// </summary>
    [Table("JournalExports")]
    public class JournalExport : TableBase, ITableBase
    {
        public int Id { get; set; }
        public int DataSetId { get; set; }
        public int SourceId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }

        /// <summary>Reference shown in the source system's journal memo.</summary>
        [Editable(false)]
        public string DisplayId { get { return Id.ToString(); } }

        public JournalExport() { }

        public JournalExport(DataSet dataSet)
        {
            DataSetId = dataSet.Id;
            SourceId = dataSet.SourceId ?? 0;
            CreatedDate = DateTime.Now;
            CreatedBy = Cloud.Licensing.Service.UserDisplay;
        }
    }

    public sealed class JournalExportRepository : Repository<JournalExport>
    {
        public JournalExportRepository() : base("JournalExports")
        {
        }
    }
}
