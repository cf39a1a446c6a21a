using System;
using System.Data.SQLite;

namespace Melrivex.Common.Migrations
{
    public class Version_1_7_1_0 : VersionBase
    {
        public override Version UpgradeVersion => new Version("1.7.1.0");

        public override void Upgrade(ManagedTransaction trans)
        {
            trans.AddCommand(" ALTER TABLE MatchingRules ADD COLUMN MatchType INT NOT NULL DEFAULT 0; ");
            // Rules at 62 and after shift down one first, freeing 62 for the new rule.
            trans.AddCommand(" UPDATE MatchingRules SET SortOrder = SortOrder + 1 Where SortOrder >= 62;");
            trans.AddCommand(" INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (62, 'L', 'Input Tax', 'Anywhere', 22100, 0);");
        }
    }
}
