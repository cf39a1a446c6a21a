/*
 * Defines policy paragraphs that compare their content with a master text, and a repository that
 * returns paragraphs in SortOrder on every read path. BulkUpdateParagraphs replaces a policy's
 * paragraph set in a set order: it renumbers the incoming list, deletes stored rows missing from
 * it in one transaction, saves new rows, then bulk-updates the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;

namespace Melrivex.Common
{
    [Table ("PolicyParagraphs")]
    public class PolicyParagraph : TableBase, ISortTableBase
    {
        public int Id { get; set; }
        public int SortOrder { get; set; }

        private int _PolicyId;
        public int PolicyId { get { return _PolicyId; } set { _PolicyId = value; OnPropertyChanged(nameof(PolicyId)); } }
        private string _Content;

        public string Content
        {
            get { return _Content; }
            set { _Content = value;
                OnPropertyChanged(nameof(Content));    // this will trigger validation so we need SameAsMaster there as well.
                OnPropertyChanged(nameof(SameAsMaster));    // Needs to be recalculated
            }
        }

        private string _masterContent;

        [Editable(false)]
        public bool SameAsMaster { get { return MasterContent == Content; } }

     
        [Editable(false)]
        public string MasterContent { get { return _masterContent; }
            // SameAsMaster depends on this value, so it is notified too.
            set { _masterContent = value; OnPropertyChanged("MasterContent"); OnPropertyChanged("SameAsMaster"); }
        }

        [Editable(false), Obsolete]
        public decimal RowHeight { get; set; }

        [Editable(false)]
        public string PolicyTitle { get; set; }

        [Editable(false)]
        public Policy Policy { get; set; }

        public PolicyParagraph() { }
        public static PolicyParagraph Create(int policyId, string content)
        {
            return new PolicyParagraph() { PolicyId = policyId, Content = content };
        }
    }

    public sealed class PolicyParagraphRepository : RelationshipRepository<PolicyParagraph>
    {
        public PolicyParagraphRepository() : base("PolicyParagraphs") { }

        public override IEnumerable<PolicyParagraph> Find(object searchCriteria, bool keepCon = false)
        {
            return base.Find(searchCriteria, keepCon).OrderBy(p => p.SortOrder);
        }

        public override IEnumerable<PolicyParagraph> FindPOCO(object searchCriteria, bool keepCon = false)
        {
            return base.FindPOCO(searchCriteria, keepCon).OrderBy(p => p.SortOrder);
        }

        public override IEnumerable<PolicyParagraph> ReadAll(bool keepCon = false, System.Data.IDbTransaction transaction = null)
        {
            return base.ReadAll(keepCon, transaction).OrderBy(p => p.SortOrder);
        }

        public override IEnumerable<PolicyParagraph> ReadAllPOCO(bool keepCon = false)
        {
            return base.ReadAllPOCO(keepCon).OrderBy(p => p.SortOrder);
        }

        public override void AttachRelatedObjects(IEnumerable<PolicyParagraph> paragraphs, bool keepCon = false)
        {
            // All policies are read once and matched in memory. A paragraph with no matching
            // policy gets null.
            var policies = new PolicyRepository().ReadAll(keepCon, null);
            foreach (var paragraph in paragraphs)
            {
                paragraph.Policy = policies.FirstOrDefault(p => p.Id == paragraph.PolicyId);
            }
        }

        public override void AttachRelatedObjects(PolicyParagraph paragraph, bool keepCon = false)
        {
            paragraph.Policy = new PolicyRepository().FindById(paragraph.PolicyId, keepCon);
        }

        public void BulkUpdateParagraphs(IEnumerable<PolicyParagraph> newList, int policyId, bool keepCon = false)
        {
            // A null or empty list returns early, so it never deletes existing paragraphs.
            if (newList == null || newList.Count() < 1)
                return;
            foreach (var p in newList)
            {
                p.PolicyId = policyId;
                // Sort orders are 1-based list positions. For example, the third paragraph gets 3.
                p.SortOrder = newList.ToList().IndexOf(p) + 1;  // Set the sort orders to be correct.
            }
            var oldList = base.Find(new { PolicyId = policyId });    // Need to find the ones to be deleted.
            // Stored rows whose Id is absent from the incoming list are the ones to delete.
            var toDelete = oldList.Where(c => !newList.Select(n => n.Id).Contains(c.Id)).ToList(); // Any objects in current table NOT in incoming list.
            var mt = new ManagedTransaction();
            foreach (var paragraph in toDelete)
                mt.AddCommand($"DELETE FROM PolicyParagraphs WHERE Id = {paragraph.Id}"); // delete these entries
            // The deletes are committed before any saves run.
            mt.Commit(true);
            // Now do the normal save and bulk update
            foreach (var paragraph in newList.Where(c => !oldList.Select(n => n.Id).Contains(c.Id)))
                Save(paragraph, true, null); // Save the new ones
            foreach (var paragraph in newList)
                base.BulkUpdate(newList, keepCon); // Update all
        }

    }
}
