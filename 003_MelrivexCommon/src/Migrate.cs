/*
 * Brings the database schema up to DatabaseVersion by running each upgrade step in ascending order
 * inside one ManagedTransaction. The stored version is read from the Settings table, advanced step
 * by step through a ref variable, and written back before a single commit at the end.
 */
using System;
using System.Data.SQLite;
using Melrivex.Common.Migrations;

namespace Melrivex.Common
{
    public static class Migrate
    {
        public static Version DatabaseVersion = new Version("1.7.4.0");

        /// <summary>
        /// Read from Settings on every access, so it reflects the stored value at that moment.
        /// </summary>
        private static Version CurrentVersion => new Version(new SettingsRepository().GetSetting("Version"));

        public static bool NeedsUpgrading => CurrentVersion != null && CurrentVersion < DatabaseVersion;

        public static void Run()
        {
            var version = CurrentVersion;
            var trans = new ManagedTransaction();
            try
            {
                // Order matters: each step compares against the version left by the previous one,
                // so new steps must be appended in ascending order.
                RunVersionUpgrade<Version_1_2_0_0>(trans, ref version);
                RunVersionUpgrade<Version_1_3_0_0>(trans, ref version);
                RunVersionUpgrade<Version_1_3_3_0>(trans, ref version);
                RunVersionUpgrade<Version_1_4_0_0>(trans, ref version);
                RunVersionUpgrade<Version_1_5_0_0>(trans, ref version);
                RunVersionUpgrade<Version_1_5_1_0>(trans, ref version);
                RunVersionUpgrade<Version_1_5_3_0>(trans, ref version);
                RunVersionUpgrade<Version_1_5_4_0>(trans, ref version);
                RunVersionUpgrade<Version_1_5_4_1>(trans, ref version);
                RunVersionUpgrade<Version_1_5_6_0>(trans, ref version);
                RunVersionUpgrade<Version_1_5_7_0>(trans, ref version);
                RunVersionUpgrade<Version_1_6_0_0>(trans, ref version);
                RunVersionUpgrade<Version_1_6_0_1>(trans, ref version);
                RunVersionUpgrade<Version_1_6_1_0>(trans, ref version);
                RunVersionUpgrade<Version_1_7_0_0>(trans, ref version);
                RunVersionUpgrade<Version_1_7_1_0>(trans, ref version);
                RunVersionUpgrade<Version_1_7_2_0>(trans, ref version);
                RunVersionUpgrade<Version_1_7_3_0>(trans, ref version);
                RunVersionUpgrade<Version_1_7_4_0>(trans, ref version);
                // The final version is written in the same transaction as the upgrades, so it is
                // stored only if the commit succeeds.
                SetToVersion(version, trans);
                trans.Commit();
                Console.WriteLine($"Successfully upgraded database from Version {CurrentVersion} to Version {version}");
            }
            catch (Exception e)
            {
                // Only the message of the underlying error is carried into the new exception.
                throw new Exception($"Failed to upgrade database file from Version {CurrentVersion} to Version {DatabaseVersion}, please contact support. Detailed error: {e.Message}");
            }
            finally
            {
                trans.Dispose();
            }
        }

        private static void SetToVersion(Version version, ManagedTransaction trans)
        {
            trans.AddCommand("UPDATE Settings SET Value = @Version WHERE Id = 1", new SQLiteParameter("@Version", version.ToString()));
        }

        private static void RunVersionUpgrade<T>(ManagedTransaction trans, ref Version version) where T : VersionBase, new()
        {
            var upgrade = new T();
            if (version < upgrade.UpgradeVersion && version < DatabaseVersion)
            {
                upgrade.Upgrade(trans);
                version = upgrade.UpgradeVersion;
            }
        }
    }
}
