using System;
using System.Data.SQLite;

namespace Melrivex.Common.Migrations
{
    public class Version_1_5_1_0 : VersionBase
    {
        public override Version UpgradeVersion => new Version("1.5.1.0");

        public override void Upgrade(ManagedTransaction trans)
        {
            // None of the three columns has a default, so existing rows hold null.
            trans.AddCommand(
                @"
                                ALTER TABLE Sources ADD COLUMN AccountSystem INTEGER;
                                ALTER TABLE DataSets ADD COLUMN LastUpdatedDate TEXT;
                                ALTER TABLE DataSets ADD COLUMN LastUpdatedBy TEXT;
                            ");
        }
    }
}
