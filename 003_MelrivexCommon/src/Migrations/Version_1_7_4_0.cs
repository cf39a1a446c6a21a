using System;
using System.Data.SQLite;

namespace Melrivex.Common.Migrations
{
    public class Version_1_7_4_0 : VersionBase
    {
        public override Version UpgradeVersion => new Version("1.7.4.0");

        public override void Upgrade(ManagedTransaction trans)
        {
            // Added without a default, so rows that already exist read NULL for this column rather
            // than false.
            trans.AddCommand(" ALTER TABLE DepreciationRecords ADD COLUMN PreviouslyDisposed BOOLEAN; ");
        }
    }
}
