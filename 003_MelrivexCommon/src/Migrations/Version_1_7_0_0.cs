using System;
using System.Data.SQLite;

namespace Melrivex.Common.Migrations
{
    public class Version_1_7_0_0 : VersionBase
    {
        public override Version UpgradeVersion => new Version("1.7.0.0");

        public override void Upgrade(ManagedTransaction trans)
        {
            // Deleting a data set cascades to its rows in both tables, while a classification
            // still referenced by a row cannot be deleted because of RESTRICT; changing either key
            // value cascades. Deleting an asset group also removes its depreciation journal rows.
            // Balance and Percent have no default and may be null, while ExcludeIfLoss and
            // IsDistributionAccount default to FALSE.
            trans.AddCommand(
                @"
                               CREATE TABLE IF NOT EXISTS DistributionRows (
                                    Id INTEGER PRIMARY KEY, 
                                    DataSetId INTEGER NOT NULL, 
                                    ClassificationId TEXT NOT NULL, 
                                    DisplayAccountNo TEXT,
                                    AccountNo TEXT, 
                                    AccountName TEXT NOT NULL, 
                                    Balance NUMERIC, 
                                    Percent NUMERIC,
                                    ExcludeIfLoss BOOLEAN DEFAULT FALSE,
                                    IsDistributionAccount BOOLEAN DEFAULT FALSE,
                                    FOREIGN KEY(ClassificationId) REFERENCES Classification(Id) ON DELETE RESTRICT ON UPDATE CASCADE,
                                    FOREIGN KEY(DataSetId) REFERENCES DataSets(Id) ON DELETE CASCADE ON UPDATE CASCADE
                                );
                                CREATE INDEX DistributionRowsDataSetsIndex ON DistributionRows(DataSetId);
                                CREATE INDEX DistributionRowsAccountNameIndex ON DistributionRows(AccountName);
                                CREATE INDEX DistributionRowsAccountNoIndex ON DistributionRows(AccountNo);
                                CREATE INDEX DistributionRowsDisplayAccountNoIndex ON DistributionRows(DisplayAccountNo);
                                CREATE INDEX DistributionRowsClassificationIdIndex ON DistributionRows(ClassificationId);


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
                                CREATE INDEX DepreciationJournalRowsDataSetsIndex ON DepreciationJournalRows(DataSetId);
                                CREATE INDEX DepreciationJournalRowsAccountNameIndex ON DepreciationJournalRows(AccountName);
                                CREATE INDEX DepreciationJournalRowsAccountNoIndex ON DepreciationJournalRows(AccountNo);
                                CREATE INDEX DepreciationJournalRowsDisplayAccountNoIndex ON DepreciationJournalRows(DisplayAccountNo);
                                CREATE INDEX DepreciationJournalRowsClassificationIdIndex ON DepreciationJournalRows(ClassificationId);
                                CREATE INDEX DepreciationJournalRowsAssetGroupIdIndex ON DepreciationJournalRows(AssetGroupId);
                            ");
        }
    }
}
