using System;
using System.Data.SQLite;

namespace Melrivex.Common.Migrations
{
    public class Version_1_5_4_1 : VersionBase
    {
        public override Version UpgradeVersion => new Version("1.5.4.1");

        public override void Upgrade(ManagedTransaction trans)
        {
            // SortOrder starts equal to Id, then every entry at 7 or above moves down one, so 7
            // becomes 8 and the new statement takes the freed 7.
            trans.AddCommand(
                @" 
                                ALTER TABLE SubReports ADD COLUMN SortOrder INTEGER;

                                UPDATE SubReports SET SortOrder = Id;

                                UPDATE SubReports SET SortOrder = SortOrder + 1 WHERE SortOrder >= 7;
                                INSERT INTO SubReports(SortOrder, Name, Type) VALUES (7, 'Appropriation Statement', 'Statutory');

                                INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (33000, 2, 'Accumulated Income (Losses)');
                                INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (33000, 3, 'Accumulated Income (Losses)');
                                INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (33000, 6, 'Accumulated Income (Losses)');
                                INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (33000, 7, 'Retained Association Funds');
                            ");
        }
    }
}
