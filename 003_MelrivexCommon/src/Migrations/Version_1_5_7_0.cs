using System;
using System.Data.SQLite;

namespace Melrivex.Common.Migrations
{
    public class Version_1_5_7_0 : VersionBase
    {
        public override Version UpgradeVersion => new Version("1.5.7.0");

        public override void Upgrade(ManagedTransaction trans)
        {
            // SortOrder is set here because the column exists since 1.5.3.0.
            trans.AddCommand(
                @"
                                INSERT INTO SourceTypes (Id, SortOrder, Name, IsCloudEnabled, ImageFile) VALUES (7, 7, 'Class', 1,'/Melrivex;component/Resources/Images/Icons/Icon_Class.png');
                            ");
        }
    }
}
