/*
 * Checks the client file's life cycle through the static Database. A new file made by Creation
 * opens with its Version setting at Migrate.DatabaseVersion and includes the Company entity type.
 * Creation refuses a name without the rep extension in any letter case. Migrate.Run brings an
 * older file up to the current layout.
 */
using System.Linq;
using Melrivex.Common;
using Xunit;

namespace Melrivex.Tests
{
    public class ClientFileTests
    {
        [Fact]
        public void NewFileIsCreatedOpenedAndReadBack()
        {
            using (var file = new ClientFile())
            {
                Assert.True(Database.IsActive);
                Assert.Equal(Migrate.DatabaseVersion.ToString(), new SettingsRepository().GetSetting("Version"));
                Assert.Contains(new EntityTypeRepository().ReadAll(), t => t.Name == "Company");
            }
        }

        [Fact]
        public void CreateRejectsAFileWithoutTheRepExtension()
        {
            Assert.Throws<System.ArgumentException>(() => Creation.CreateDatabase(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "client.xlsx")));
            // File > New on "Acme.REP": the extension's case does not matter.
            var upper = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString("N") + ".REP");
            Creation.CreateDatabase(upper);
            // Creating the upper-case file leaves it open in Database, so it is closed before the
            // file is deleted.
            Database.Dispose();
            System.IO.File.Delete(upper);
        }

        [Fact]
        public void OlderFileIsUpgradedToTheCurrentVersion()
        {
            using (var file = new ClientFile())
            {
                // Dropping the column and writing an older version number makes the file look like
                // one from that version, so the upgrade has work to do.
                Database.ExecuteQuery("ALTER TABLE DepreciationRecords DROP COLUMN PreviouslyDisposed");
                new SettingsRepository().SetSetting("Version", "1.7.3.0");
                Assert.True(Migrate.NeedsUpgrading);

                Migrate.Run();

                Assert.False(Migrate.NeedsUpgrading);
                Assert.Equal(1, Database.ExecuteScalar("SELECT COUNT(*) FROM pragma_table_info('DepreciationRecords') WHERE name = 'PreviouslyDisposed'"));
            }
        }
    }
}
