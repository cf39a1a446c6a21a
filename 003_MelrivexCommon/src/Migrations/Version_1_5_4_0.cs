using System;
using System.Data.SQLite;

namespace Melrivex.Common.Migrations
{
    public class Version_1_5_4_0 : VersionBase
    {
        public override Version UpgradeVersion => new Version("1.5.4.0");

        public override void Upgrade(ManagedTransaction trans)
        {
            // Both new columns start as null on existing rows.
            trans.AddCommand(
                @"
                                ALTER TABLE Entity ADD COLUMN Partner TEXT;
                                ALTER TABLE AssetGroups ADD COLUMN SortOrder INTEGER;
                            ");
            // A contact needs a last name, entity, type and sort order; IsSigning defaults to 0,
            // and deleting an entity cascades to its contacts.
            trans.AddCommand(
                @" CREATE TABLE Contacts (
                                    Id INTEGER PRIMARY KEY, 
                                    SortOrder INTEGER NOT NULL,
                                    Title TEXT,
                                    FirstName TEXT,
                                    LastName TEXT NOT NULL,
                                    EntityId INTEGER NOT NULL,
                                    ContactType INTEGER NOT NULL,
                                    IsSigning BOOLEAN DEFAULT 0,
                                    FOREIGN KEY(EntityId) REFERENCES Entity(Id) ON DELETE CASCADE ON UPDATE CASCADE
                                );
                                CREATE INDEX ContactsEntityIndex ON Contacts(EntityId);
                                ");
        }
    }
}
