using System;
using System.Data.SQLite;

namespace Melrivex.Common.Migrations
{
    public class Version_1_4_0_0 : VersionBase
    {
        public override Version UpgradeVersion => new Version("1.4.0.0");

        public override void Upgrade(ManagedTransaction trans)
        {
            // DivisionLocation is NOT NULL with default 0, so existing divisions take 0; the new
            // Lines columns are left null.
            trans.AddCommand(
                @"
                                ALTER TABLE Divisions ADD COLUMN DivisionLocation INTEGER DEFAULT 0 NOT NULL;
                                ALTER TABLE Lines ADD COLUMN OverrideCOAId INTEGER;
                                ALTER TABLE Lines ADD COLUMN DivisionId INTEGER;
                                ALTER TABLE ReportTemplates ADD COLUMN UseTradingAccounts BOOLEAN DEFAULT FALSE;
                                INSERT INTO SubReports(Name, Type) VALUES ('Contents', 'Presentation');
                            ");
        }
    }
}
