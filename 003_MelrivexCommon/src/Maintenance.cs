/*
 * Runs housekeeping on the open database. It purges generated COA rows, makes sure the Current
 * Year Earnings line exists, then asks several repositories to create missing records. Each SQL
 * step commits in its own ManagedTransaction, so a later failure does not undo earlier steps.
 */
namespace Melrivex.Common
{
    public static class Maintenance
    {
        public static void Run()
        {
            PurgeHeaders();
            CreateCurrentYearEarnings();
            new AccountsRepository().BulkCreateAccounts();
            new LayoutRecordsRepository().CreateMissingRecords();
            new ReportPoliciesRepository().CreateMissingRecords();
            new ReportSubReportRepository().CreateMissingRecords();
        }

        public static void PurgeHeaders()
        {
            var trans = new ManagedTransaction();
            trans.AddCommand("DELETE FROM COA WHERE Id > 99999 AND IsUserCreated = 0");
            trans.Commit();
            trans.Dispose();
        }

        private static void CreateCurrentYearEarnings()
        {
            var trans = new ManagedTransaction();
            // INSERT OR IGNORE leaves an existing line with Id 1 untouched, so running this again
            // adds nothing.
            trans.AddCommand("INSERT OR IGNORE INTO Lines(Id,AccountNo,AccountName,ClassificationId,COAId) VALUES (1,'Current Year Earnings', 'Current Year Earnings', 'E', 33200);");
            trans.Commit();
            trans.Dispose();
        }
    }
}
