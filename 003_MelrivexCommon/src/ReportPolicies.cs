/*
 * Links report templates to policies with one row per pair and an IsIncluded flag. Reads attach
 * the matching Policy, and raw SQL fills in missing pairs and copies a template's rows.
 */
using Melrivex.Common;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using Dapper;
using System.Linq;


namespace Melrivex.Common
{
    [Table("ReportPolicies")]
    public class ReportPolicy : TableBase, ITableBase
    {
        public int Id { get; set; }
        public int ReportTemplateId { get; set; }
        public int PolicyId { get; set; }
        public bool IsIncluded { get; set; }

        [Editable(false)]
        public Policy Policy { get; set; }
    }

    public sealed class ReportPoliciesRepository : Repository<ReportPolicy>
    {
        public ReportPoliciesRepository() : base("ReportPolicies") { }

        /// <summary>
        /// The base read passes true for keepCon and the policy read gets the caller's value. Each
        /// row gets the policy whose Id equals its PolicyId, or null if none matches.
        /// </summary>
        public override IEnumerable<ReportPolicy> ReadAll(bool keepCon = false, IDbTransaction transaction = null)
        {
            var policies = base.ReadAll(true, transaction);
            var dbPolicies = new PolicyRepository().ReadAll(keepCon, transaction);
            foreach (var policy in policies)
            {
                policy.Policy = (from p in dbPolicies
                                 where p.Id == policy.PolicyId
                                 select p).FirstOrDefault();
            }
            return policies;
        }

        /// <summary>
        /// Same matching as ReadAll, but policies are read with default arguments.
        /// </summary>
        public override IEnumerable<ReportPolicy> Find (object searchCriteria, bool keepCon= false)
        {
            var policies = base.Find(searchCriteria, keepCon);
            var dbPolicies = new PolicyRepository().ReadAll();
            foreach (var policy in policies)
            {
                policy.Policy = (from p in dbPolicies
                                 where p.Id == policy.PolicyId
                                 select p).FirstOrDefault();
            }
            return policies;
        }

        /// <summary>
        /// Adds a row for every template and policy pair that lacks one, taking IsIncluded from the
        /// policy's DefaultInclude. JOIN without ON pairs every policy with every template. With a
        /// transaction the statement is only queued and runs when the caller commits.
        /// </summary>
        public void CreateMissingRecords(bool keepCon = false, ManagedTransaction trans = null)
        {
            var query = @"
                INSERT INTO ReportPolicies (ReportTemplateId, PolicyId, IsIncluded)
                SELECT ReportTemplates.Id, Policies.Id, Policies.DefaultInclude FROM Policies JOIN ReportTemplates
                WHERE NOT EXISTS(SELECT 1 FROM ReportPolicies WHERE ReportTemplateId = ReportTemplates.Id AND PolicyId = Policies.Id)";
            if(trans == null)
            {
                Database.ExecuteQuery(query, keepCon);
            }
            else
            {
                trans.AddCommand(query);
            }
        }

        /// <summary>
        /// Replaces the target template's rows with copies of the source's, deleting first, so the
        /// target ends with exactly the source's policies and flags.
        /// </summary>
        public void DuplicateTemplateRecords(int CopyId, int PasteId, bool keepCon = false)
        {
            Database.ExecuteQuery($@"
                DELETE FROM ReportPolicies WHERE ReportTemplateId = {PasteId};
                INSERT INTO ReportPolicies (ReportTemplateId, PolicyId, IsIncluded)
                SELECT {PasteId} AS 'ReportTemplateId', PolicyId, IsIncluded FROM ReportPolicies WHERE ReportTemplateId = {CopyId};", keepCon);
        }

    }

}
