using System;
using System.Data.SQLite;

namespace Melrivex.Common.Migrations
{
    public class Version_1_5_0_0 : VersionBase
    {
        public override Version UpgradeVersion => new Version("1.5.0.0");

        public override void Upgrade(ManagedTransaction trans)
        {
            // As with the earlier source types, the Id is set explicitly.
            trans.AddCommand(
                @"
                                INSERT INTO SourceTypes (Id, Name, IsCloudEnabled, ImageFile) VALUES (5, 'Quickbooks Online', 1,'/Melrivex;component/Resources/Images/Icons/Icon_QBO.png');
                            ");
        }
    }
}
