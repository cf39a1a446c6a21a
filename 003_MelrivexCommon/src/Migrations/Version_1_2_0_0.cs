using System;
using System.Data.SQLite;

namespace Melrivex.Common.Migrations
{
    public class Version_1_2_0_0 : VersionBase
    {
        public override Version UpgradeVersion => new Version("1.2.0.0");

        public override void Upgrade(ManagedTransaction trans)
        {
            // Dropping first discards any earlier DataSetGroups table and its rows, so the CREATE
            // that follows always builds this shape despite IF NOT EXISTS.
            trans.AddCommand("DROP TABLE IF EXISTS DataSetGroups");
            trans.AddCommand(
                @"
                                CREATE TABLE IF NOT EXISTS DataSetGroups (
                                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                    DataSetId INTEGER, 
                                    ChildDataSetId INTEGER,
                                    UNIQUE (DataSetId, ChildDataSetId),
                                    FOREIGN KEY(DataSetId) REFERENCES DataSets(Id) ON DELETE CASCADE ON UPDATE CASCADE
                                    FOREIGN KEY(ChildDataSetId) REFERENCES DataSets(Id) ON DELETE CASCADE ON UPDATE CASCADE
                                );
                                CREATE INDEX DataSetGroupsDataSetIndex ON DataSetGroups(DataSetId);
                                CREATE INDEX DataSetGroupsChildDataSetIndex ON DataSetGroups(ChildDataSetId);
                            ");
            // Existing report columns get ConsolidationMode 0.
            trans.AddCommand("ALTER TABLE ReportColumns ADD COLUMN ConsolidationMode INTEGER DEFAULT 0");
        }
    }
}
