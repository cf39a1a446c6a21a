/*
 * Links report templates to sub-reports with one row per pair and an IsIncluded flag. Reads attach
 * each SubReport and return rows in its SortOrder, and raw SQL fills in missing pairs and copies a
 * template's rows.
 */
using Melrivex.Common;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using Dapper;
using System.Linq;

namespace Melrivex.Common
{
    [Table("ReportSubReports")]
    public class ReportSubReport: TableBase, ITableBase
    {
        public int Id { get; set; }
        public int ReportTemplateId { get; set; }
        public int SubReportId { get; set; }
        public bool IsIncluded { get; set; }

        [Editable(false)]
        public SubReport SubReport { get; set; }
    }

    public sealed class ReportSubReportRepository : Repository<ReportSubReport>
    {
        public ReportSubReportRepository() : base("ReportSubReports") { }

        /// <summary>
        /// The base read passes true for keepCon, and the sub-report read gets the caller's value.
        /// Ordering reads SubReport.SortOrder, so every row needs a matching sub-report.
        /// </summary>
        public override IEnumerable<ReportSubReport> ReadAll(bool keepCon = false, IDbTransaction transaction = null)
        {
            // ToList fixes the rows so the SubReport objects attached below are the ones that get
            // ordered and returned.
            var reports = base.ReadAll(true, transaction).ToList();
            var dBsubReports = new SubReportRepository().ReadAll(keepCon, transaction).ToList();
            foreach (var report in reports)
            {
                report.SubReport = (from s in dBsubReports
                                 where s.Id == report.SubReportId
                                 select s).FirstOrDefault();
            }
            return reports.OrderBy(r => r.SubReport.SortOrder).ToList();
        }

        /// <summary>
        /// Matches and sorts the same way, but sub-reports are read with default arguments.
        /// </summary>
        public override IEnumerable<ReportSubReport> Find(object searchCriteria, bool keepCon = false)
        {
            var reports = base.Find(searchCriteria, keepCon).ToList();
            var dBsubReports = new SubReportRepository().ReadAll().ToList();
            foreach (var report in reports)
            {
                report.SubReport = (from s in dBsubReports
                                    where s.Id == report.SubReportId
                                    select s).FirstOrDefault();
            }
            return reports.OrderBy(r => r.SubReport.SortOrder).ToList();
        }

        /// <summary>
        /// Inserts a link for each missing template and sub-report pair. IsIncluded is not
        /// supplied, so it takes whatever the table gives by default. The statement is queued on
        /// the transaction when one is passed.
        /// </summary>
        public void CreateMissingRecords(bool keepCon = false, ManagedTransaction trans = null)
        {
            var query = @"
                INSERT INTO ReportSubReports (ReportTemplateId, SubReportId)
                SELECT ReportTemplates.Id, SubReports.Id FROM SubReports JOIN ReportTemplates
                WHERE NOT EXISTS(SELECT 1 FROM ReportSubReports WHERE ReportTemplateId = ReportTemplates.Id AND SubReportId = SubReports.Id)";
            if (trans == null)
            {
                Database.ExecuteQuery(query, keepCon);
            }
            else
            {
                trans.AddCommand(query);
            }
        }

        /// <summary>
        /// Deletes the target's links, then copies the source's sub-report ids and IsIncluded flags
        /// under the target id in the same statement batch.
        /// </summary>
        public void DuplicateTemplateRecords(int CopyId, int PasteId, bool keepCon = false)
        {
            Database.ExecuteQuery($@"
                DELETE FROM ReportSubReports WHERE ReportTemplateId = {PasteId};
                INSERT INTO ReportSubReports (ReportTemplateId, SubReportId, IsIncluded)
                SELECT {PasteId} AS 'ReportTemplateId', SubReportId, IsIncluded FROM ReportSubReports WHERE ReportTemplateId = {CopyId};", keepCon);
        }
    }

}
