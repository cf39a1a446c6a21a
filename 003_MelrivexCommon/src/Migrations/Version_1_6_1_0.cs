using System;
using System.Data.SQLite;

namespace Melrivex.Common.Migrations
{
    public class Version_1_6_1_0 : VersionBase
    {
        public override Version UpgradeVersion => new Version("1.6.1.0");

        public override void Upgrade(ManagedTransaction trans)
        {
            // Each ALTER is its own command; both new columns start null.
            trans.AddCommand(" ALTER TABLE Journal ADD COLUMN Date TEXT;");
            trans.AddCommand(" ALTER TABLE Journal ADD COLUMN JournalExportId INTEGER;");
            // Deleting a data set or source cascades to its exports, and both foreign keys are
            // indexed.
            trans.AddCommand(
                @"
                                CREATE TABLE IF NOT EXISTS JournalExports (
                                    Id INTEGER PRIMARY KEY,
                                    DataSetId INTEGER NOT NULL,
                                    SourceId INTEGER NOT NULL,
                                    CreatedDate TEXT NOT NULL,
                                    CreatedBy TEXT,
                                    FOREIGN KEY(DataSetId) REFERENCES DataSets(Id) ON DELETE CASCADE ON UPDATE CASCADE,
                                    FOREIGN KEY(SourceId) REFERENCES Sources(Id) ON DELETE CASCADE ON UPDATE CASCADE
                                );
                                CREATE INDEX JournalExportsDataSetIdIndex ON JournalExports(DataSetId);
                                CREATE INDEX JournalExportsSourceIdIndex ON JournalExports(SourceId);
                            ");
        }
    }
}
