/*
 * LayoutRecord holds one report template's display state for one chart-of-accounts entry: whether
 * it is expanded and whether it includes a note. LayoutRecordsRepository keeps those rows in step
 * with the chart and the templates. It can fill in every missing template and account pair, and it
 * can copy one template's flags onto another.
 */
using Dapper;
using System.Linq;
using System.Windows;

namespace Melrivex.Common
{
    [Table("LayoutRecords")]
    public class LayoutRecord : TableBase, Interfaces.ITableBase
    {
        private bool _IncludeNote;
        private bool _IsExpanded = true;
        public LayoutRecord()
        {
            IsExpanded = true;
            IncludeNote = false; 
        }

        public int Id { get; set; }
        public int ReportTemplateId { get; set; }
        public int COAId { get; set; }

        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set { _IsExpanded = value; OnPropertyChanged("IsExpanded"); }
        }
        public bool IncludeNote
        {
            get { return _IncludeNote; }
            set
            {
                _IncludeNote = value;
                OnPropertyChanged("IncludeNote");
            }
        }

        [Editable(false)]
        public bool HideChildren => !IsExpanded || IncludeNote;
    }

    public sealed class LayoutRecordsRepository : Repository<LayoutRecord>
    {
        public LayoutRecordsRepository() : base("LayoutRecords") { }

        /// <summary>
        /// At startup searches for a new chart of acccounts and adds them to any existing report templates
        /// </summary>
        public void CreateMissingRecords(bool keepCon = false, ManagedTransaction trans = null)
        {
            // The join has no ON clause, so it pairs every template with every account, and NOT
            // EXISTS inserts only the pairs that have no row yet. The new rows get the table's
            // defaults for IsExpanded and IncludeNote.
            string queryString = @"
                INSERT INTO LayoutRecords (ReportTemplateId, COAId)
                SELECT ReportTemplates.Id, COA.Id FROM COA JOIN ReportTemplates
                WHERE NOT EXISTS(SELECT 1 FROM LayoutRecords WHERE ReportTemplateId = ReportTemplates.Id AND COAId = COA.Id)";

            if (trans == null)
            {
                Database.ExecuteQuery(queryString, keepCon);
                return;
            }

            // With a transaction, the statement is only queued on it. It runs when that
            // transaction runs, not here.
            trans.AddCommand(queryString);
        }

        /// <summary>
        /// Duplicates IsExpanded and IncludeNote statuses from one template to another one.  Keeps those paste records that aren't copied (newly added acc from the chart)
        /// </summary>
        public void DuplicateTemplateRecords(int CopyId, int PasteId, bool keepCon = false)
        {
            // Every row of the paste template is deleted first, then each row of the copy template
            // is inserted again under PasteId. For example, copying template 2 onto 5 leaves
            // template 5 with exactly template 2's accounts and flags.
            Database.ExecuteQuery(
                @"
                DELETE FROM LayoutRecords WHERE ReportTemplateId = " + PasteId + @";
                INSERT INTO LayoutRecords (ReportTemplateId, COAId, IsExpanded, IncludeNote)
                SELECT " + PasteId + @" AS 'ReportTemplateId', COAId, IsExpanded, IncludeNote FROM LayoutRecords WHERE ReportTemplateId = " + CopyId + ";", keepCon
                );
        }

    }
}
