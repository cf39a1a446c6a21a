using System;
using System.Data.SQLite;

namespace Melrivex.Common.Migrations
{
    public class Version_1_3_3_0 : VersionBase
    {
        public override Version UpgradeVersion => new Version("1.3.3.0");

        public override void Upgrade(ManagedTransaction trans)
        {
            // The Id is given explicitly rather than generated.
            trans.AddCommand(
                @"
                                INSERT INTO SourceTypes (Id, Name, IsCloudEnabled, ImageFile) VALUES (4, 'MYOB Essentials', 1,'/Melrivex;component/Resources/Images/Icons/Icon_MYOBEssentials.png');
                            ");
        }
    }
}
