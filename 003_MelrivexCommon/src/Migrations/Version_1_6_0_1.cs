using System;
using System.Data.SQLite;

namespace Melrivex.Common.Migrations
{
    public class Version_1_6_0_1 : VersionBase
    {
        public override Version UpgradeVersion => new Version("1.6.0.1");

        public override void Upgrade(ManagedTransaction trans)
        {
            // Every existing paragraph gets sort order 1, so paragraphs in the same policy tie
            // until they are reordered.
            trans.AddCommand(" ALTER TABLE PolicyParagraphs ADD COLUMN SortOrder INTEGER NOT NULL DEFAULT 1;");
        }
    }
}
