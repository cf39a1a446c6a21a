using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace Melrivex.Common.Migrations
{
    public class Version_1_6_0_0 : VersionBase
    {
        /// <summary>
        /// Expected paragraph count per policy Id; an Id not listed reads as 0.
        /// </summary>
        private readonly Dictionary<int, int> _policyParagraphCount;
        /// <summary>
        /// Expected content length per paragraph Id, compared by SameParagraph; unlisted Ids read
        /// as 0.
        /// </summary>
        private readonly Dictionary<int, int> _paragraphCheckSums;
        /// <summary>
        /// Filled in Upgrade before the per-policy check reads it, so calling CheckIfCustomised
        /// before Upgrade finds it null.
        /// </summary>
        private IEnumerable<PolicyParagraph> _policyParagraphs;
        private readonly PolicyRepository _policyRepository;

        public Version_1_6_0_0()
        {
            _policyRepository = new PolicyRepository();
            _policyParagraphCount = new Dictionary<int, int>
            {
                { 1, 3 },
                { 2, 2 },
                { 3, 9 },
                { 4, 2 },
                { 5, 1 },
                { 6, 1 },
                { 7, 2 },
                { 8, 2 },
                { 9, 1 },
                { 10, 2 },
            };
            _paragraphCheckSums = new Dictionary<int, int>
            {
                { 1, 377 },
                { 2, 303 },
                { 3, 237 },
                { 4, 356 },
                { 5, 74 },
                { 6, 159 },
                { 7, 560 },
                { 8, 8 },
                { 9, 162 },
                { 10, 17 },
                { 11, 117 },
                { 12, 122 },
                { 13, 12 },
                { 14, 160 },
                { 15, 173 },
                { 16, 560 },
                { 17, 209 },
                { 18, 265 },
                { 19, 150 },
                { 20, 295 },
                { 21, 155 },
                { 22, 72 },
                { 23, 172 },
                { 24, 215 },
                { 25, 138 },
            };
        }

        public override Version UpgradeVersion => new Version("1.6.0.0");

        public override void Upgrade(ManagedTransaction trans)
        {
            // MasterPolicyId starts null; the version and confirmed columns start at 1 on every
            // existing policy.
            trans.AddCommand(
                @" ALTER TABLE Policies ADD COLUMN MasterPolicyId STRING DEFAULT NULL;
                                ALTER TABLE Policies ADD COLUMN MasterPolicyVersion INTEGER NOT NULL DEFAULT 1;
                                ALTER TABLE Policies ADD COLUMN MasterPolicyVersionConfirmed INTEGER NOT NULL DEFAULT 1;");

            //MasterPolicyVersion and MasterPolicyVersionConfirmed stay the same for all policies

            LinkMasterPolicy(trans, 1, "0170f624-cfa7-4ec7-a58b-50dfbf73ac64");
            LinkMasterPolicy(trans, 2, "eee901e4-b700-4bd1-b73a-648ba401844c");
            LinkMasterPolicy(trans, 3, "6b03c212-b599-45a9-a27a-082c973d5e72");
            LinkMasterPolicy(trans, 10, "74d3c687-e2c8-4b51-a399-aaa200ae4f59");
            LinkMasterPolicy(trans, 4, "079e9fe8-a413-49c5-b5fc-09cc69163a36");
            LinkMasterPolicy(trans, 5, "b3db0661-1ace-4226-83a5-f4eaa52ef088");
            LinkMasterPolicy(trans, 6, "26faf66d-bca9-4b6c-bf23-cc2bb2e88a40");
            LinkMasterPolicy(trans, 7, "952c34cd-f984-4bbf-9809-313bfed263cf");
            LinkMasterPolicy(trans, 8, "ff695990-6043-4392-9c33-717304db6a21");
            LinkMasterPolicy(trans, 9, "6eceecba-4989-4ca4-9cab-b3962be19c9d");

            _policyParagraphs = new PolicyParagraphRepository().ReadAll(true, trans.Transaction);
            // Only policies flagged as system notes are checked; the rest are not updated here.
            _policyRepository.ReadAll(true, trans.Transaction).Where(p => p.IsSystemNote)
                .ForEach(p =>
                 {
                     CheckIfCustomised(trans, p);
                 });
        }

        /// <summary>
        /// Adds a parameterised update that sets MasterPolicyId for the policy with the given Id.
        /// </summary>
        public void LinkMasterPolicy(ManagedTransaction trans, int id, string guid)
        {
            trans.AddCommand("UPDATE Policies SET MasterPolicyId = @guid WHERE Id = @id",
                new SQLiteParameter("@guid", guid), new SQLiteParameter("@id", id));
        }

        public void CheckIfCustomised(ManagedTransaction trans, Policy policy)
        {
            policy.Paragraphs = _policyParagraphs.Where(p => p.PolicyId == policy.Id).ToList();
            // TryGetValue leaves 0 for an unknown policy, so one with any paragraphs counts as
            // changed; policy 3 expects 9, so with 8 paragraphs it loses its system-note flag.
            _policyParagraphCount.TryGetValue(policy.Id, out var oldParagraphCount);
            if (oldParagraphCount != policy.Paragraphs.Count() || policy.Paragraphs.Any(p => !SameParagraph(p)))
            {
                trans.AddCommand("UPDATE Policies SET IsSystemNote = 0 WHERE Id = @id",
                new SQLiteParameter("@id", policy.Id));
            }
        }

        public bool SameParagraph(PolicyParagraph paragraph)
        {
            _paragraphCheckSums.TryGetValue(paragraph.Id, out var sum);
            // The check is the content's character count: paragraph 5, for example, matches when
            // its Content is 74 characters long.
            var currentSum = paragraph.Content.Length;
            return currentSum == sum;
        }
    }
}
