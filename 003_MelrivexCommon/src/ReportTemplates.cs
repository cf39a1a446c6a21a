/*
 * Defines a report template, and a repository that creates, saves and duplicates it together with
 * its child records: columns, layout records, sub-report links, policy links and depreciation
 * reports. Each operation saves the template row first so its Id is known, then hands each child
 * set to its own repository. Name is the only validated field.
 */
using System;
using Melrivex.Common;
using System.Collections.Generic;
using System.Data.SQLite;
using Dapper;

namespace Melrivex.Common
{
    [Table("ReportTemplates")]
    public class ReportTemplate : EditableTableBase<ReportTemplate>, ITableBase, ICloneable
    {
        public int Id { get; set; }

        private string _Name;
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        private bool _IsDefault;
        public bool IsDefault
        {
            get
            {
                return _IsDefault;
            }
            set
            {
                _IsDefault = value;
                OnPropertyChanged(nameof(IsDefault));
            }
        }
        public int? EntityId { get; set; }
        public int? EntityTypeId { get; set; }
        public string HeaderLine1 { get; set; }
        public string HeaderLine2 { get; set; }

        private bool _UseTradingAccounts;
        public bool UseTradingAccounts
        {
            get
            {
                return _UseTradingAccounts;
            }
            set
            {
                _UseTradingAccounts = value;
                OnPropertyChanged(nameof(UseTradingAccounts));
            }
        }

       

        public override bool IsValid()
        {
            if (ValidateName() != string.Empty) { return false; }
            return true;
        }

        /// <summary>
        /// Gives per-property error text for Name; other names return empty. Each lookup raises
        /// IsValid so bindings refresh.
        /// </summary>
        [Editable(false)]
        public override string this[string columnName]
        {
            get
            {
                string result = null;
                if (columnName == "Name") { result = ValidateName(); }
                else { result = string.Empty; }
                OnPropertyChanged(nameof(IsValid));
                return result;
            }
        }

        private string ValidateName()
        {
            if (string.IsNullOrEmpty(Name)) { return "Name must not be blank"; }
            return string.Empty;
        }

        /// <summary>
        /// MemberwiseClone gives a shallow copy: Id and scalar fields are copied, and
        /// reference-type fields are shared with the source.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    public sealed class ReportTemplatesRepository : Repository<ReportTemplate>
    {
        public ReportTemplatesRepository() : base("ReportTemplates") { }

        /// <summary>
        /// Id is reset to 0 before Save, and each child set is then stamped with the id the
        /// template holds after Save and bulk-inserted. Every insert but the last passes true for
        /// keepCon; the depreciation insert gets the caller's value.
        /// </summary>
        public ReportTemplate Create(ReportTemplate template, IEnumerable<ReportColumn> columns, IEnumerable<LayoutRecord> layoutRecords, IEnumerable<ReportSubReport> subReports, IEnumerable<ReportPolicy> policies, IEnumerable<DepreciationReport> depreciationReports, bool keepCon = false)
        {
            template.Id = 0;
            Save(template);
            columns.ForEach(l => l.ReportTemplateId = template.Id);
            layoutRecords.ForEach(l => l.ReportTemplateId = template.Id);
            subReports.ForEach(l => l.ReportTemplateId = template.Id);
            policies.ForEach(l => l.ReportTemplateId = template.Id);
            depreciationReports.ForEach(l => l.ReportTemplateId = template.Id);
            var columnsRepo = new ReportColumnRepository();
            columnsRepo.BulkCopyInsert(columns, true);
            var layoutRecordsRepo = new LayoutRecordsRepository();
            layoutRecordsRepo.BulkCopyInsert(layoutRecords, true);
            var subReportsRepo = new ReportSubReportRepository();
            subReportsRepo.BulkCopyInsert(subReports, true);
            var policiesRepo = new ReportPoliciesRepository();
            policiesRepo.BulkCopyInsert(policies, true);
            var depreciationRepo = new DepreciationReportRepository();
            depreciationRepo.BulkCopyInsert(depreciationReports, keepCon);
            return template;
        }

        /// <summary>
        /// Saves the template row and updates layout, sub-report and policy rows in place. Columns
        /// and depreciation reports go through template-aware updates that also delete and insert
        /// rows. Only the template's own Save result is returned.
        /// </summary>
        public bool Save(ReportTemplate template, IEnumerable<ReportColumn> columns, IEnumerable<LayoutRecord> layoutRecords, IEnumerable<ReportSubReport> subReports, IEnumerable<ReportPolicy> policies, IEnumerable<DepreciationReport> depreciationReports, bool keepCon = false)
        {
            var saveResult = Save(template);
            var layoutRecordsRepo = new LayoutRecordsRepository();
            layoutRecordsRepo.BulkUpdate(layoutRecords, true);
            var subReportsRepo = new ReportSubReportRepository();
            subReportsRepo.BulkUpdate(subReports, true);
            var policiesRepo = new ReportPoliciesRepository();
            policiesRepo.BulkUpdate(policies, true);
            var columnsRepo = new ReportColumnRepository();
            // BulkUpdateTemplate returns early on an empty list, so passing no columns leaves the
            // stored columns untouched rather than deleting them.
            columnsRepo.BulkUpdateTemplate(columns, template.Id, true);
            var depRepo = new DepreciationReportRepository();
            depRepo.BulkUpdateTemplate(depreciationReports, template.Id, true);

            return saveResult;
        }

        /// <summary>
        /// Copies the template under a new name as a non-default template with Id 0, then saves it
        /// to get its new id. Each child repository then copies rows from the source id to that id.
        /// Saving first matters, because before Save the duplicate's Id is still 0.
        /// </summary>
        public ReportTemplate Duplicate(ReportTemplate reportTemplate, string newName)
        {
            var duplicate = reportTemplate.Clone() as ReportTemplate;
            duplicate.Id = 0;
            duplicate.Name = newName;
            duplicate.IsDefault = false;


            new ReportTemplatesRepository().Save(duplicate);
            new ReportColumnRepository().DuplicateTemplateRecords(reportTemplate.Id, duplicate.Id);
            new LayoutRecordsRepository().DuplicateTemplateRecords(reportTemplate.Id, duplicate.Id);
            new ReportSubReportRepository().DuplicateTemplateRecords(reportTemplate.Id, duplicate.Id);
            new ReportPoliciesRepository().DuplicateTemplateRecords(reportTemplate.Id, duplicate.Id);
            new DepreciationReportRepository().DuplicateTemplateRecords(reportTemplate.Id, duplicate.Id);
            return duplicate;
        }
    }
}
