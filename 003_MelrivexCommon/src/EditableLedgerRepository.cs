using System.Collections.Generic;
using System.Linq;
using static Dapper.SqlMapper;
using System.Data.SQLite;
using System;
using System.Data;
using static Melrivex.Common.Cloud.Licensing;

namespace Melrivex.Common
{
    /// <summary>
    /// Bulk insert, replace and delete of ledger lines, scoped to a data set or a single journal.
    /// </summary>
    public sealed class EditableLedgerRepository : Repository<EditableLedger>
    {
        public EditableLedgerRepository() : base("Ledger") { }

        #region ManageLedgers

        /// <summary>
        /// Only rows with a non-zero balance are written unless includeNulls is set. A journal with
        /// a non-zero Id overrides each row's DataSetsId and JournalId; otherwise JournalId is
        /// stored as null. All inserts share one transaction, so they commit together.
        /// </summary>
        private Boolean InsertList(List<EditableLedger> importList, Journal journal = null, bool includeNulls = false)
        {
            SQLiteConnection con = Database.GetOpenConnection();
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(con))
                {
                    using (IDbTransaction transaction = con.BeginTransaction())
                    {
                        // A data-set import first clears the data set's non-journal lines in the same transaction.
                        if (((journal == null) || (journal.Id == 0)) && !importList.IsEmpty())
                        {
                            DeleteImportedLines(cmd, importList.First().DataSetsId);
                        }
                        foreach (EditableLedger ledger in importList)
                        {
                            if (ledger.Balance != 0 || includeNulls)
                            {
                                int tdatasetsId = ledger.DataSetsId;
                                int? tjournalId = null;
                                if ((journal != null) && (journal.Id != 0))
                                {
                                    tdatasetsId = journal.DataSetsId;
                                    tjournalId = journal.Id;
                                }
                                var classId = ledger.ClassificationId;
                                if (string.IsNullOrEmpty(classId))
                                {
                                    classId = "O";
                                }

                                cmd.CommandText = "INSERT INTO Ledger (DataSetsId, JournalId, ClassificationId, DisplayAccountNo, AccountName, Balance) " +
                                                                "VALUES (@DataSetsId, @JournalId, @ClassificationId, @DisplayAccountNo, @AccountName, @Balance);";
                                cmd.Parameters.AddWithValue("DataSetsId", tdatasetsId);
                                cmd.Parameters.AddWithValue("JournalId", tjournalId);
                                cmd.Parameters.AddWithValue("ClassificationId", classId);
                                cmd.Parameters.AddWithValue("DisplayAccountNo", ledger.DisplayAccountNo);
                                cmd.Parameters.AddWithValue("AccountName", ledger.AccountName);
                                cmd.Parameters.AddWithValue("Balance", ledger.Balance);

                                cmd.ExecuteNonQuery();
                            }
                        }

                        transaction.Commit();
                    }
                }
                // The data set's last-updated stamp is refreshed only for data-set imports, not
                // journal imports, using the first row's DataSetsId.
                if (!importList.IsEmpty())
                {
                    if ((journal == null) || (journal.Id == 0))
                    {
                        RecordUpdatedLedgerDetails(importList.First().DataSetsId, true);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to insert ledger lines. " + ex.Message, ex);
            }

            //generate new accounts as required
            new AccountsRepository().BulkCreateAccounts();
            // Errors from closing are swallowed; the insert has already been committed by this
            // point.
            try
            {
                con.Close();
            }
            catch { }

            return true;
        }

        private void RecordUpdatedLedgerDetails(int datasetId, bool keepCon = false)
        {
            DataSetsRepository datasetsRepository = new DataSetsRepository();
            DataSet ds = datasetsRepository.FindById(datasetId, keepCon);
            ds.LastUpdatedDate = DateTime.Now;
            ds.LastUpdatedBy = Service.UserDisplay;
            datasetsRepository.Save(ds, false);
        }

        /// <summary>
        /// This will replace an entire ledger.
        /// Only works if the sum of the balances = 0 AND can be attributed to one datasets and one journal - otherwise it returns false
        /// </summary>
        /// <param name="importList"></param>
        /// <param name="includeNulls"></param>
        /// <returns></returns>
        public Boolean ReplaceLedger(List<EditableLedger> importList, bool includeNulls = false)
        {
            if (importList.IsEmpty())
            {
                return false;
            }

            decimal sumBalance = importList.Sum(item => item.Balance);
            bool datasetsCondition = importList.Select(i => i.DataSetsId).Distinct().Count() < 2;
            bool jornalsCondition = importList.Select(i => i.JournalId).Distinct().Count() < 2;
            // Check if the sum is 0 and ids match in all objects
            if ((sumBalance == 0) && datasetsCondition && jornalsCondition)
            {
                // Only non-journal rows of the data set are deleted, so journal lines survive the
                // replacement.
                // This delete is performed by InsertList inside its insert transaction.
                // The journal argument is omitted, so every row is stored with a null JournalId
                // even if its JournalId was set.
                return InsertList(importList, includeNulls: includeNulls);
            }
            return false;
        }

        /// <summary>
        /// Deletes every line of the journal and then inserts its OwnedLedgers; if OwnedLedgers is
        /// null, the journal is left empty.
        /// </summary>
        public Boolean ReplaceLedgerFromJournal(Journal journal)
        {
            if (!journal.IsValid())
            {
                return false;
            }
            if (journal.Id != 0)
            {
                DeleteLedgerFromJournal(journal.Id, true);
                if (journal.OwnedLedgers != null)
                {
                    return InsertList(journal.OwnedLedgers.ToList(), journal);
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// A null or zero id deletes nothing. When deleteJournals is false, only rows with a null
        /// or zero JournalId are removed.
        /// </summary>
        public void DeleteLedgerFromDataSet(int? datasetId, bool deleteJournals, bool keepCon = false)
        {
            if (datasetId.HasValue && datasetId != 0)
            {
                if (!deleteJournals)
                {
                    Database.ExecuteQuery("DELETE FROM Ledger WHERE DATASETSID = " + datasetId + " AND (JOURNALID IS NULL OR JOURNALID = 0)", keepCon);
                }
                if (deleteJournals)
                {
                    Database.ExecuteQuery("DELETE FROM Ledger WHERE DATASETSID = " + datasetId, keepCon);
                }
            }
        }
        /// <summary>
        /// Deletes the data set's lines that have a null or zero JournalId through the caller's
        /// command, so the delete shares the transaction of the lines that replace them. A zero id
        /// deletes nothing.
        /// </summary>
        internal static void DeleteImportedLines(SQLiteCommand cmd, int dataSetsId)
        {
            if (dataSetsId == 0) return;
            cmd.CommandText = "DELETE FROM Ledger WHERE DATASETSID = @DataSetsId AND (JOURNALID IS NULL OR JOURNALID = 0);";
            cmd.Parameters.AddWithValue("DataSetsId", dataSetsId);
            cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
        }
        public void DeleteLedgerFromJournal(int? journalId, bool keepCon = false)
        {
            if (journalId.HasValue && journalId != 0)
            {
                Database.ExecuteQuery("DELETE FROM Ledger WHERE JOURNALID = " + journalId, keepCon);
            }
        }
        #endregion ManageLedgers

    }
}
