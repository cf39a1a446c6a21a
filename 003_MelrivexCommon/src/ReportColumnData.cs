/*
 * A plain row linking a report column to a data set, division and period, with a repository bound
 * to the ReportColumnsData table through the shared Repository base.
 */
using Melrivex.Common;
using System.Data.SQLite;
using Dapper;

namespace Melrivex.Common
{
    public class ReportColumnsData : TableBase, ITableBase
    {
        public int Id { get; set; }
        public int ReportColumnId { get; set; }
        public int DataSetId { get; set; }
        public int DivisionId { get; set; }
        public int PeriodId { get; set; }
    }

    public sealed class ReportColumnsDataRepository : Repository<ReportColumnsData>
    {
        public ReportColumnsDataRepository() : base("ReportColumnsData") { }
    }
}
