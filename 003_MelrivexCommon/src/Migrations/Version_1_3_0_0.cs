using System;
using System.Data.SQLite;

namespace Melrivex.Common.Migrations
{
    public class Version_1_3_0_0 : VersionBase
    {
        public override Version UpgradeVersion => new Version("1.3.0.0");

        public override void Upgrade(ManagedTransaction trans)
        {
            // Both settings are seeded with null values.
            trans.AddCommand(
                @"
                                INSERT INTO Settings (Name, Value) VALUES ('AssetEntitySelected', null);
                                INSERT INTO Settings (Name, Value) VALUES ('AssetYearSelected', null);
                            ");

            Creation.CreateDepreciationYearTable(trans);
            // AssetGroups references Entity, so deleting or renumbering an entity cascades to its
            // groups; the index on EntityId serves lookups by entity.
            trans.AddCommand(
                @"
                                    CREATE TABLE IF NOT EXISTS AssetGroups (
                                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                        EntityId INTEGER NOT NULL, 
                                        Name STRING,
                                        DepreciationAccountId INTEGER,
                                        AccumulationAccountId INTEGER,
                                        DefaultTaxDepreciationMethod INTEGER,
                                        DefaultTaxDepreciationPool INTEGER,
                                        DefaultTaxRate NUMERIC,
                                        DefaultTaxPrivatePercent NUMERIC,
                                        DefaultAccountingDepreciationMethod INTEGER,
                                        DefaultAccountingDepreciationPool INTEGER,
                                        DefaultAccountingRate NUMERIC,
                                        FOREIGN KEY(EntityId) REFERENCES Entity(Id) ON DELETE CASCADE ON UPDATE CASCADE
                                    );
                                    CREATE INDEX AssetGroupEntityIndex ON AssetGroups(EntityId);

                                ");
            // The remaining tables come from Creation helpers, called after AssetGroups exists.
            Creation.CreateAssetTable(trans);
            Creation.CreateAdditionsTable(trans);
            Creation.CreateDepreciationGroupTable(trans);
            Creation.CreateDepreciationRecordTable(trans);
            Creation.CreateDepreciationReportTable(trans);
        }
    }
}
