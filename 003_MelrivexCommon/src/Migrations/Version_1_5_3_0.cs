using System;
using System.Data.SQLite;

namespace Melrivex.Common.Migrations
{
    public class Version_1_5_3_0 : VersionBase
    {
        public override Version UpgradeVersion => new Version("1.5.3.0");

        public override void Upgrade(ManagedTransaction trans)
        {
            // Existing types get SortOrder Id + 1, so Id 1 becomes 2 and Id 5 becomes 6, leaving
            // SortOrder 1 free for the new type 6.
            trans.AddCommand(
                @"
                                ALTER TABLE SourceTypes ADD COLUMN SortOrder INTEGER;
                                UPDATE SourceTypes Set SortOrder = Id + 1;
                                INSERT INTO SourceTypes (Id, SortOrder, Name, IsCloudEnabled, ImageFile) VALUES (6, 1, 'Melrivex',0,'/Melrivex;component/Resources/Images/Icons/Icon_Melrivex.png');

                                ALTER TABLE DataSets ADD COLUMN OpeningDataSetId INT DEFAULT NULL;

                                ALTER TABLE Journal ADD COLUMN JournalType INTEGER DEFAULT 0;

                                ALTER TABLE DepreciationYears ADD COLUMN DataSetsId INTEGER;
                            ");
        }
    }
}
