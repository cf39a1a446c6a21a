using System;
using System.Data.SQLite;

namespace Melrivex.Common.Migrations
{
    public class Version_1_5_6_0 : VersionBase
    {
        public override Version UpgradeVersion => new Version("1.5.6.0");

        public override void Upgrade(ManagedTransaction trans)
        {
            // Matching on the old value leaves rows with any other plural untouched.
            trans.AddCommand(
                @" 
                                UPDATE EntityTypes
                                SET ResponsiblePlural = 'Trustees'
                                WHERE ResponsiblePlural = 'Trustee'
                            ");

            // Type 5 is chosen by Id, so it is overwritten whatever its current labels are.
            trans.AddCommand(
                @" 
                                UPDATE EntityTypes
                                SET 
                                    ResponsibleSingular = 'Proprietor',
                                    ResponsiblePlural = 'Proprietor',
                                    OwnerSingular = 'Proprietor',
                                    OwnerPlural = 'Proprietor'
                                WHERE Id = 5
                            ");
        }
    }
}
