using System;
using System.Data.SQLite;

namespace Melrivex.Common.Migrations
{
    public class Version_1_7_2_0 : VersionBase
    {
        public override Version UpgradeVersion => new Version("1.7.2.0");

        public override void Upgrade(ManagedTransaction trans)
        {
            // The new column is nullable with no default, so existing sources get NULL.
            trans.AddCommand(" ALTER TABLE Sources ADD COLUMN MyobServer TEXT; ");
        }
    }
}
