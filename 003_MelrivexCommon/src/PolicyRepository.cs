/*
 * Keeps the local SQLite copy of accounting policies and their paragraphs in step with the master
 * policies served by PoliciesCloudRepository. UpdatePoliciesToMaster drives the sync. It records
 * master versions for linked non-system-note policies and deletes system-note policies whose
 * master is no longer active. It then creates local copies of new masters, rewrites system notes
 * whose master version changed, and reorders everything to follow the cloud order. Local and cloud
 * records are matched by comparing the local MasterPolicyId with the string produced by
 * GetCloudPolicyId.
 */
using Dapper;
using Melrivex.Common.Cloud.Repositories;
using Melrivex.Common.DTOs.SmartWorkpapers.Melrivex;
using Serilog;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;

namespace Melrivex.Common
{
    public sealed class PolicyRepository : SortRepository<Policy>
    {
        /// <summary>
        /// Single cloud client shared by every method here that fetches master policies.
        /// </summary>
        private readonly PoliciesCloudRepository _policiesCloudRepository;


        public PolicyRepository() : base("Policies")
        {
            _policiesCloudRepository = new PoliciesCloudRepository();
        }

        public IEnumerable<PolicyParagraph> GetParagraphs(int policyId)
        {
            return new PolicyParagraphRepository().Find(new { PolicyId = policyId });
        }

        public async Task<IEnumerable<PolicyParagraph>> GetParagraphsWithMasters(int policyId, string masterPolicyId)
        {
            // Local paragraphs are padded with blank ones until they at least match the master
            // count, then master content is copied across by position. With 2 local and 4 master,
            // two blanks are added and all four get MasterContent. With 5 local and 3 master, the
            // last two keep MasterContent unset. A null master leaves the local list unchanged.
            var paragraphs = GetParagraphs(policyId).ToList();
            var masterPolicy = await _policiesCloudRepository.GetPolicy(masterPolicyId);
            if (masterPolicy == null)
            {
                return paragraphs;
            }

            while (masterPolicy.Policy.Paragraphs.Count() > paragraphs.Count)
            {
                paragraphs.Add(PolicyParagraph.Create(policyId, ""));
            }
            for (int i = 0; i < paragraphs.Count && i < masterPolicy.Policy.Paragraphs.Count(); i++)
            {
                paragraphs[i].MasterContent = masterPolicy.Policy.Paragraphs.ElementAt(i).Content;
            }
            return paragraphs;
        }


        public async Task RevertToMaster(Policy policy)
        {
            // Policies without a master link, or whose master cannot be fetched, are left
            // untouched.
            if (policy == null || string.IsNullOrEmpty(policy.MasterPolicyId))
            {
                return;
            }

            var masterPolicy = await _policiesCloudRepository.GetPolicy(policy.MasterPolicyId);

            if (masterPolicy == null)
            {
                return;
            }

            // Only the passed object is changed; nothing in this method writes to the database.
            // Setting IsSystemNote puts the policy under master control, so UpdatePolicy and the
            // removal step in UpdatePoliciesToMaster apply to it.
            policy.IsSystemNote = true;
            policy.MasterPolicyVersionConfirmed = masterPolicy.Policy.Version;
            policy.Name = masterPolicy.Policy.Name;
            policy.Title = masterPolicy.Policy.Title;
            policy.Paragraphs = masterPolicy.Policy.Paragraphs.Select(p => PolicyParagraph.Create(policy.Id, p.Content));
            policy.DefaultInclude = masterPolicy.IncludeByDefault;
        }

        public void Save(Policy item, IEnumerable<PolicyParagraph> paragraphs, bool keepCon = false)
        {
            //Use single transaction for multiple rows:
            //http://stackoverflow.com/questions/1711631/improve-insert-per-second-performance-of-sqlite
            Save(item);
            // The policy row is saved before its paragraphs are written against item.Id, and
            // keepCon is passed through unchanged.
            new PolicyParagraphRepository().BulkUpdateParagraphs(paragraphs, item.Id, keepCon);
        }

        /// <summary>
        /// Retrieves the latest Policies from the cloud and updates the existing values in the local database to reflect it.
        /// Missing Policies are created
        /// Policy Names belonging to the user are swapped to reorder
        /// </summary>
        /// <returns></returns>
        public async Task UpdatePoliciesToMaster()
        {
            try
            {
                var policies = ReadAll().ToList();

                // The version pass and the no-change check only run when local policies exist. The
                // check only logs, and the full sync below runs either way.
                if (!policies.IsEmpty())
                {
                    // Inactive master policies are excluded here and at the fetch below, so they
                    // count as removed from the master list.
                    var cloudPolicies = (await _policiesCloudRepository.GetPolicies()).Where(p => !p.Inactive).ToList();
                    UpdateNonSystemNoteVersions(policies, cloudPolicies);
                    if (!IsUpdateDownloadRequired(policies, cloudPolicies))
                    {
                        Log.Information("Downloaded and confirmed no changes to accounting policies required");
                    }
                }
              
                var cloudPoliciesWithParagraphs = (await _policiesCloudRepository.GetPoliciesWithParagraphs()).Where(p => !p.Inactive);
                var _cloudPoliciesWithParagraphs = cloudPoliciesWithParagraphs.ToList();

                //Remove policies that are no longer in master list
                policies.Where(p => !string.IsNullOrEmpty(p.MasterPolicyId) && !_cloudPoliciesWithParagraphs.Any(op => GetCloudPolicyId(op.Policy) == p.MasterPolicyId) && p.IsSystemNote).ForEach(p => Delete(p));
                policies.RemoveAll(p => !string.IsNullOrEmpty(p.MasterPolicyId) && !_cloudPoliciesWithParagraphs.Any(op => GetCloudPolicyId(op.Policy) == p.MasterPolicyId) && p.IsSystemNote);


                //Add up to date master policies
                _cloudPoliciesWithParagraphs.Where(p => !policies.Select(po => po.MasterPolicyId).Contains(GetCloudPolicyId(p.Policy)))
                    .ForEach(p => policies.Add(CreatePolicy(p, policies)));

                //Update existing
                policies.ForEach(p => UpdatePolicy(p, _cloudPoliciesWithParagraphs, policies));

                //Consistency check. Did the above logic add / remove all new policies properly?
                if (_cloudPoliciesWithParagraphs.Any(p => !policies.Select(po => po.MasterPolicyId).Contains(GetCloudPolicyId(p.Policy))))
                {
                    // Thrown inside this method's own try, so it is reported at the catch below,
                    // and the reordering and report-policy steps are skipped.
                    throw new Exception("Not all master policies have an equivalent record in this file. Cannot proceed with updating policies.");
                }

                //Apply ordering
                ReorderPolicies(policies, _cloudPoliciesWithParagraphs);

                // New in v1.8.1.0: Create ReportPolicy records for any missing systemnote policies
                new ReportPoliciesRepository().CreateMissingRecords();
            }
            catch (Exception ex)
            {
                Central.ReportError(ex, new[] { "Policies" });
            }
        }

        /// <summary>
        /// Before we swap out policy names for master names, we do an initial pass on all policies
        /// to update the MasterPolicyVersion as these cannot be changed and the policy paragraphs don't need to be changed.
        /// </summary>
        /// <param name="policies"></param>
        /// <param name="cloudPolicies"></param>
        private void UpdateNonSystemNoteVersions(List<Policy> policies, List<OrderedPolicy> cloudPolicies)
        {
            // Updates are queued on one ManagedTransaction and committed together after the loop.
            var batch = new ManagedTransaction();
            // Covers linked policies the user keeps as their own. Only their version is recorded,
            // while their name and paragraphs are left as edited.
            policies.Where(p => !p.IsSystemNote && !string.IsNullOrEmpty(p.MasterPolicyId)).ForEach(p =>
            {
                var cp = cloudPolicies.FirstOrDefault(c => GetCloudPolicyId(c.Policy) == p.MasterPolicyId);
                if (cp != null)
                {
                    try
                    {
                        // The in-memory version is set too, so IsUpdateDownloadRequired sees the
                        // new value without re-reading.
                        p.MasterPolicyVersion = cp.Policy.Version;
                        batch.AddCommand("UPDATE Policies SET MasterPolicyVersion = @MasterPolicyVersion WHERE Id = @Id",
                            new SQLiteParameter("@MasterPolicyVersion", (object)p.MasterPolicyVersion ?? DBNull.Value),
                            new SQLiteParameter("@Id", p.Id));
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Failed to update master policy version in table");
                    }
                }
            });
            batch.Commit();
        }

        /// <summary>
        /// This doesn't catch if the names or paragraphs are out of order, because in certain circumstances ReorderPolicies function
        /// cannot give a consistent result and it is then forced to 'download again'. 
        /// Alternatively this fully checks all records and only skips update when all records are identical
        /// </summary>
        /// <param name="policies"></param>
        /// <param name="cloudPolicies"></param>
        /// <returns></returns>
        private bool IsUpdateDownloadRequired(List<Policy> policies, List<OrderedPolicy> cloudPolicies)
        {
            // Takes every local policy with a MasterPolicyId, system note or not, and compares it
            // by position with the active cloud list. For example, local [A v2, B v1] against
            // cloud [A v2, B v2] returns true at index 1.
            var systemNotePolicies = policies.Where(p => !string.IsNullOrEmpty(p.MasterPolicyId)).ToList();

            if(systemNotePolicies.Count != cloudPolicies.Count) //check for new or deleted master policies
            {
                return true;
            }
            for (int i = 0; i < systemNotePolicies.Count(); i++)
            {
                var policy = systemNotePolicies[i];
                var cloudPolicy = cloudPolicies[i].Policy;

                if(policy.MasterPolicyId != GetCloudPolicyId(cloudPolicy) || policy.MasterPolicyVersion != cloudPolicy.Version)
                {
                    return true;
                }
            }
            return false;
        }

        private void ReorderPolicies(List<Policy> policies, List<OrderedPolicy> cloudPolicies)
        {
            try
            {
                // Captures each policy's current list position before the SortOrder values are
                // overwritten below.
                var orders = policies.Select(p => new { Id = p.Id, SortOrder = policies.IndexOf(p) }).ToList();

                policies.ForEach(p => p.SortOrder = 0);
                // Every linked policy takes its cloud SortOrder, and policies with no master stay
                // at 0. First throws if a cloud policy has no local match, and the catch below
                // reports that.
                cloudPolicies.ForEach(op => policies.First(p => p.MasterPolicyId == GetCloudPolicyId(op.Policy)).SortOrder = op.SortOrder);

                var updated = policies.Where(p => p.SortOrder != 0).OrderBy(p => p.SortOrder).ToList();

                // Each unlinked policy is placed after the policy that preceded it in the old
                // order, or at the front if it was first. Old order [M1, U, M2] with cloud order
                // M2, M1 gives [M2, M1] and then [M2, M1, U].
                foreach (var p in policies.Where(p => p.SortOrder == 0))
                {
                    var current = orders.First(o => o.Id == p.Id);
                    var insertAfterItem = orders.FirstOrDefault(o => o.SortOrder == current.SortOrder - 1);

                    if (insertAfterItem == null)
                    {
                        updated.Insert(0, p);
                    }
                    else
                    {
                        updated.Insert(updated.IndexOf(updated.First(i => i.Id == insertAfterItem.Id)) + 1, p);
                    }
                }

                // The rebuilt list order is handed to BulkReorder.
                BulkReorder(updated);
            }
            catch (Exception ex)
            {
                Central.ReportError(ex, new[] { "Policies" });
            }
        }

        private Policy CreatePolicy(OrderedPolicy orderedPolicy, List<Policy> existingPolicies)
        {
            
            Log.Information("Create local copy of Master Accounting Policy {Name}", orderedPolicy.Policy.Name);
            Policy p = new Policy();
            p.MasterPolicyId = GetCloudPolicyId(orderedPolicy.Policy);
            p.MasterPolicyVersion = orderedPolicy.Policy.Version;
            // Both version fields are set to the cloud version, so UpdatePolicy skips this copy
            // until the master changes.
            p.MasterPolicyVersionConfirmed = orderedPolicy.Policy.Version;
            p.Name = GetUniqueName(orderedPolicy.Policy.Name, null, existingPolicies);
            p.Title = orderedPolicy.Policy.Title;
            p.IsSystemNote = true;
            p.DefaultInclude = orderedPolicy.IncludeByDefault;
            // The Select is lazy, so p.Id is read only when BulkUpdateParagraphs enumerates the
            // paragraphs, which happens after Save(item) in the three-argument Save.
            Save(p, orderedPolicy.Policy.Paragraphs.Select(o => PolicyParagraph.Create(p.Id, o.Content)));
            return p;
        }

        /// <summary>
        /// Gets a unique name when there's a newly created system note that matches the name of an existing user created policy
        /// </summary>
        /// <param name="name"></param>
        /// <param name="currentId"></param>
        /// <param name="existingPolicies"></param>
        /// <returns></returns>
        private string GetUniqueName(string name, string currentId, List<Policy> existingPolicies)
        {
            // Appends " (1)" repeatedly until the name is free, e.g. "Cash" becomes "Cash (1)" and
            // then "Cash (1) (1)". With a currentId, policies linked to that same master are not
            // treated as clashes. With null, any same-named policy clashes.
            if (existingPolicies.Any(p => p.Name == name && (currentId == null || p.MasterPolicyId != currentId)))
            {
                return GetUniqueName($"{name} (1)", currentId, existingPolicies);
            }
            return name;
        }

        private void UpdatePolicy(Policy policy, IEnumerable<OrderedPolicy> cloudPolicies, List<Policy> existingPolicies)
        {
            try
            {
                if (!policy.IsSystemNote)
                {
                    return;
                }
                var cp = cloudPolicies.FirstOrDefault(p => GetCloudPolicyId(p.Policy) == policy.MasterPolicyId);

                // A change is detected by comparing against MasterPolicyVersion, not
                // MasterPolicyVersionConfirmed. A missing master leaves the policy as it is.
                if (cp == null || cp.Policy.Version == policy.MasterPolicyVersion)
                {
                    return;
                }
                Log.Information("Updating local accounting policy ({name}) to reflect master policy changes", policy.Name);
                policy.Name = GetUniqueName(cp.Policy.Name, policy.MasterPolicyId, existingPolicies);
                policy.Title = cp.Policy.Title;
                policy.MasterPolicyVersion = cp.Policy.Version;
                policy.MasterPolicyVersionConfirmed = cp.Policy.Version;
                // The local paragraphs are replaced with the master's content, including any user
                // edits to this system note.
                Save(policy, cp.Policy.Paragraphs.Select(o => PolicyParagraph.Create(policy.Id, o.Content)));
            }
            catch (Exception ex)
            {
                // Caught per policy, so one failure is reported with the policy's name, Id and
                // master id, and the remaining policies still update.
                Central.ReportError(new Exception($"Failed to update Policy {policy.Name} ({policy.Id}) from Master Policy Id {policy.MasterPolicyId}",ex), new[] { "Policies" });
            }
        }

        private string GetCloudPolicyId(Melrivex.Common.DTOs.SmartWorkpapers.Melrivex.Policy policy)
        {
            // This string is the key compared against local MasterPolicyId throughout. It uses the
            // cloud record's own MasterPolicyId when it has one, otherwise its Id, so Id 42 with
            // no master gives "42".
            return policy.MasterPolicyId.HasValue ? policy.MasterPolicyId.ToString() : policy.Id.ToString();
        }

    }
}
