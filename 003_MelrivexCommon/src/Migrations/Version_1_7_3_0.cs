using System;
using System.Data.SQLite;

namespace Melrivex.Common.Migrations
{
    public class Version_1_7_3_0 : VersionBase
    {
        public override Version UpgradeVersion => new Version("1.7.3.0");

        public override void Upgrade(ManagedTransaction trans)
        {
            // Only the row with Id 74200 is touched; if it is absent the update changes nothing.
            trans.AddCommand(@" UPDATE COA SET Natural = -1 WHERE Id = 74200");
            trans.AddCommand(
                @"
                                CREATE TABLE IF NOT EXISTS DepreciationJournalRows (
                                    Id INTEGER PRIMARY KEY, 
                                    DataSetId INTEGER NOT NULL, 
                                    AssetGroupId NUMERIC, 
                                    Type NUMERIC,
                                    ClassificationId TEXT NOT NULL, 
                                    DisplayAccountNo TEXT,
                                    AccountNo TEXT, 
                                    AccountName TEXT NOT NULL, 
                                    FOREIGN KEY(ClassificationId) REFERENCES Classification(Id) ON DELETE RESTRICT ON UPDATE CASCADE,
                                    FOREIGN KEY(DataSetId) REFERENCES DataSets(Id) ON DELETE CASCADE ON UPDATE CASCADE,
                                    FOREIGN KEY(AssetGroupId) REFERENCES AssetGroups(Id) ON DELETE CASCADE ON UPDATE CASCADE
                                );
                                CREATE INDEX IF NOT EXISTS DepreciationJournalRowsDataSetsIndex ON DepreciationJournalRows(DataSetId);
                                CREATE INDEX IF NOT EXISTS DepreciationJournalRowsAccountNameIndex ON DepreciationJournalRows(AccountName);
                                CREATE INDEX IF NOT EXISTS DepreciationJournalRowsAccountNoIndex ON DepreciationJournalRows(AccountNo);
                                CREATE INDEX IF NOT EXISTS DepreciationJournalRowsDisplayAccountNoIndex ON DepreciationJournalRows(DisplayAccountNo);
                                CREATE INDEX IF NOT EXISTS DepreciationJournalRowsClassificationIdIndex ON DepreciationJournalRows(ClassificationId);
                                CREATE INDEX IF NOT EXISTS DepreciationJournalRowsAssetGroupIdIndex ON DepreciationJournalRows(AssetGroupId);
                            ");
        }
    }
}
