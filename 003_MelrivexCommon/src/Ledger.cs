/*
 * Ledger is one account balance row in a dataset: either an original imported value (no journal)
 * or a line of a journal. LedgerRepository loads these rows and attaches their journals, datasets
 * and chart accounts in memory by matching ids. It also writes an import as one transaction, after
 * checking that the lines balance and come from a single dataset and a single journal. Description
 * and Date are worked out from the attached Journal, so a saved row needs AttachJournals or
 * AttachAllRelatedObjects before they return journal values. The consolidated summary sums
 * child-dataset lines for a report line.
 */
using System;
using System.Linq;
using Dapper;

namespace Melrivex.Common
{
    public class Ledger : TableBase, Interfaces.ITableBase
    {
        private decimal _Balance;
        public int Id { get; set; }

        public int DataSetsId { get; set; }

        public int? JournalId { get; set; }

        public string ClassificationId { get; set; }

        public string DisplayAccountNo { get; set; }

        public string AccountNo { get; set; }

        public string AccountName { get; set; }

        /// <summary>
        /// Debit and Credit are views of this one signed value, so each change raises all three
        /// notifications.
        /// </summary>
        public decimal Balance
        {
            get
            {
                return _Balance;
            }
            set
            {
                _Balance = value;
                OnPropertyChanged("Debit");
                OnPropertyChanged("Credit");
                OnPropertyChanged("Balance");
            }
        }

        public int SubPeriod { get; set; }

        [Editable(false)]
        public decimal Debit
        {
            // A positive balance is a debit and a negative one is a credit. For example, Balance
            // -50 gives Debit 0 and Credit 50, and setting Credit to 30 stores Balance -30.
            get { return Math.Max(Balance, decimal.Zero); }
            set
            {
                Balance = value;
            }
        }

        [Editable(false)]
        public decimal Credit
        {
            get { return -Math.Min(Balance, decimal.Zero); }
            set
            {
                Balance = -value;
            }
        }

        [Editable(false)]
        public DataSet DataSet { get; set; }

        [Editable(false)]
        public Journal Journal { get; set; }

        [Editable(false)]
        public int SourceId
        {
            // Returns 0 when no DataSet is attached or the dataset has no source.
            // AttachAllRelatedObjects uses 0 to skip the account lookup.
            get
            {
                if (DataSet != null)
                {
                    if (DataSet.SourceId.HasValue)
                    {
                        return DataSet.SourceId.Value;
                    }
                }
                return 0;
            }
        }

        [Editable(false)]
        public Accounts Account { get; set; }

        [Editable(false)]
        public bool FromAPI { get; set; }

        private string _Description = null;
        [Editable(false)]
        public string Description
        {
            // An unsaved row (Id 0) shows the text it was given. A saved row shows the original
            // import label, a placeholder when no journal is attached, or the journal memo. API
            // rows get a "[API] " prefix in every case.
            get
            {
                string description = string.Empty;
                if (Id == 0)
                {
                    description = _Description;
                }
                else 
                {
                    if (IsOriginalImportValue)
                    {
                        description = "Original Imported Value";
                    }
                    else if (Journal == null)
                    {
                        description = "Journal description not available";
                    }
                    else
                    {
                        description = Journal.Memo;
                    }
                }

                if (FromAPI)
                {
                    return "[API] " + description;
                }

                return description;
            }
            set
            {
                _Description = value;
            }
        }

        private DateTime? _Date;

        [Editable(false)]
        public DateTime? Date 
        {
            // An unsaved row returns the stored date. A saved row takes the date of its attached
            // journal, and null when it is an original import or has no journal attached.
            get
            {
                if (Id == 0)
                {
                    return _Date;
                }

                if (IsOriginalImportValue)
                {
                    return null;
                }
                else if(Journal == null)
                {
                    return null;
                }
                return Journal.Date;
            }
            set
            {
                _Date = value;
            }
        }

        [Editable(false)]
        public bool IsOriginalImportValue
        {
            get
            {
                // An original import has no journal id (null or 0) and has never been given a
                // description.
                return JournalId.IsNullOrZero() && _Description == null;
            }
        }

        public override string ToString()
        {
            var journalNo = Journal == null ? "Org" : Journal.JournalNo;
            return AccountNo + " " + AccountName + " - " + journalNo;
        }

        /// <summary>
        /// Description is read through its getter, so the copy stores the computed text, including
        /// any "[API] " prefix, as its own description. Journal, Account and FromAPI are not
        /// copied.
        /// </summary>
        public Ledger ShallowCopy()
        {
            var curr = this;
            return new Ledger
            {
                Id = curr.Id,
                DataSetsId = curr.DataSetsId,
                JournalId = curr.JournalId,
                ClassificationId = curr.ClassificationId,
                DisplayAccountNo = curr.DisplayAccountNo,
                AccountNo = curr.AccountNo,
                AccountName = curr.AccountName,
                Balance = curr.Balance,
                DataSet = curr.DataSet,
                SubPeriod = curr.SubPeriod,
                Description = curr.Description
            };
        }
    }

    public sealed class LedgerRepository: Repository<Ledger>
    {
        public LedgerRepository() : base("Ledger") { }


        /// <summary>
        /// Attaches the associated journals and datasets to these ledgers.
        /// This performs reading of all journals, better to use attach 
        /// journals and datasets seperately if required.
        /// 
        /// The dataSetsId is used to read a subset of data if required. If
        /// unknown can use FindById(ledger.DataSetId) for each ledger, which
        /// is slower.
        /// </summary>
        public void AttachAllRelatedObjects(System.Collections.Generic.IEnumerable<Ledger> ledgers, int dataSetsId = 0)
        {
            //attach journal for this dataset only
            System.Collections.Generic.IEnumerable<Journal> journals = null;
            // A dataSetsId of 0 loads every journal. Otherwise only that dataset's journals are
            // loaded, so a ledger whose journal belongs to another dataset finds no match.
            if (dataSetsId == 0)
            {
                journals = new JournalRepository().ReadAll();
            }
            else
            {
                journals = new JournalRepository().Find(new { DataSetsId = dataSetsId });
            }

            System.Collections.Generic.IEnumerable<DataSet> datasets = new DataSetsRepository().ReadAll();

            System.Collections.Generic.IEnumerable<Accounts> accounts = new AccountsRepository().ReadAll();

            foreach (var ledger in ledgers)
            {
                if (ledger.JournalId != null && ledger.JournalId != 0)
                {
                    ledger.Journal = journals.FirstOrDefault(j => j.Id == ledger.JournalId.Value);
                    // The journal is given the ledger's dataset, not a dataset looked up from the
                    // journal's own DataSetsId.
                    ledger.Journal.DataSet = datasets.FirstOrDefault(d => d.Id == ledger.DataSetsId);
                }

                if (ledger.DataSetsId != 0)
                {
                    ledger.DataSet = datasets.FirstOrDefault(d => d.Id == ledger.DataSetsId);
                }

                // Accounts are matched on both account number and the dataset's source. A ledger
                // without a source is left without an account. A ledger with a source but no
                // matching chart entry stops the whole attach with a HandledException.
                if (ledger.SourceId != 0)
                {
                    ledger.Account = accounts.FirstOrDefault(a => a.AccountNo == ledger.AccountNo && a.SourceId == ledger.SourceId);
                    if (ledger.Account == null)
                    {
                        throw new HandledException(ledger.AccountNo + " " + ledger.AccountName + " ledger account doesn't have an associated account in the chart, in Melrivex select 'Data', 'Maintain Database' to generate before proceeding." );
                    }
                }
            }
        }


        /// <summary>
        /// Attaches the associated journals to these ledgers
        /// 
        /// The dataSetsId is used to read a subset of data if required.
        /// </summary>
        public void AttachJournals(System.Collections.Generic.IEnumerable<Ledger> ledgers, int dataSetsId = 0)
        {
            //attach journal for this dataset only
            System.Collections.Generic.IEnumerable<Journal> journals = null;
            if (dataSetsId == 0)
            {
                journals = new JournalRepository().ReadAll();
            }
            else
            {
                journals = new JournalRepository().Find(new { DataSetsId = dataSetsId });
            }
            
            // Ledgers with a null or 0 JournalId keep whatever Journal they already had.
            foreach (var ledger in ledgers)
            {
                if (ledger.JournalId != null && ledger.JournalId != 0)
                {
                    ledger.Journal = journals.FirstOrDefault(j => j.Id == ledger.JournalId.Value);
                }
            }
        }

        /// <summary>
        /// Attaches the associated datasets to these ledgers
        /// </summary>
        public void AttachDataSets(System.Collections.Generic.IEnumerable<Ledger> ledgers)
        {
            System.Collections.Generic.IEnumerable<DataSet> datasets = new DataSetsRepository().ReadAll();

            foreach (var ledger in ledgers)
            {
                if (ledger.DataSetsId != 0)
                {
                    ledger.DataSet = datasets.FirstOrDefault(d => d.Id == ledger.DataSetsId);
                }
            }
        }

        /// <summary>
        /// For internal (and import) use only. Inserts all ledger into the database.
        /// </summary>
        private bool InsertList(System.Collections.Generic.List<Ledger> importList, Journal journal = null, bool includeNulls = false)
        {
            // Every insert shares one command and one transaction. A failure before Commit leaves
            // the earlier deletes and inserts uncommitted.
            System.Data.SQLite.SQLiteConnection con = Database.GetOpenConnection();

            try
            {
                using (System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand(con))
                {
                    using (System.Data.SQLite.SQLiteTransaction trans = con.BeginTransaction())
                    {
                        // Without a saved journal, the dataset's imported lines are deleted first,
                        // in this transaction, so a failed insert leaves them in place.
                        if ((journal == null || journal.Id == 0) && importList.Count != 0)
                        {
                            EditableLedgerRepository.DeleteImportedLines(command, importList[0].DataSetsId);
                        }
                        foreach (var item in importList)
                        {
                            // Zero balances are skipped unless includeNulls is set. The
                            // non-short-circuit | evaluates both sides but gives the same result
                            // as ||.
                            if (item.Balance != decimal.Zero | includeNulls)
                            {
                                int datasetsId = item.DataSetsId;
                                int? journalId = null;
                                // Only a saved journal (Id not 0) overrides the item's dataset and
                                // sets JournalId. Otherwise the row is stored as an imported line
                                // with a null JournalId.
                                if (journal != null)
                                {
                                    if (journal.Id != 0)
                                    {
                                        datasetsId = journal.DataSetsId;
                                        journalId = journal.Id;
                                    }
                                }

                                string classification = item.ClassificationId;
                                // Lines with no classification are stored as "O".
                                if (string.IsNullOrEmpty(classification)) { classification = "O"; }

                                command.CommandText = @"INSERT INTO Ledger (DataSetsId, JournalId, ClassificationId, DisplayAccountNo, AccountName, Balance) 
                                        VALUES (@DataSetsId, @JournalId, @ClassificationId, @DisplayAccountNo, @AccountName, @Balance);";

                                command.Parameters.AddWithValue("DataSetsId", datasetsId);
                                command.Parameters.AddWithValue("JournalId", journalId);
                                command.Parameters.AddWithValue("ClassificationId", classification);
                                command.Parameters.AddWithValue("DisplayAccountNo", item.DisplayAccountNo);
                                command.Parameters.AddWithValue("AccountName", item.AccountName);
                                command.Parameters.AddWithValue("Balance", item.Balance);
                                command.ExecuteNonQuery();
                            }
                        }

                        trans.Commit();
                    }
                }
                // The dataset's last-updated stamp is set only for a non-empty import that has no
                // saved journal.
                if (!importList.IsEmpty())
                {
                    if (journal == null || journal.Id == 0)
                    {
                        RecordUpdatedLedgerDetails(importList.First().DataSetsId, true);
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure is rethrown with a "Failed to insert ledgers" prefix, and the
                // original exception is kept as the inner exception.
                throw new Exception("Failed to insert ledgers: " + ex.Message, ex);
            }

            // Runs after the ledger rows are committed, and before the connection is closed.
            new AccountsRepository().BulkCreateAccounts();

            //since this is an internal method we need to close connection after success
            try
            {
                // Errors on close are ignored, so a successful insert still returns true.
                con.Close();
            }
            catch { }

            return true;
        }

        /// <summary>
        /// Stamps the dataset with the current time and the licensed user's display name, then
        /// saves it.
        /// </summary>
        private void RecordUpdatedLedgerDetails(int datasetId, bool keepCon = false)
        {
            DataSetsRepository dataSets = new DataSetsRepository();
            var dataSet = dataSets.FindById(datasetId, keepCon);
            dataSet.LastUpdatedDate = DateTime.Now;
            dataSet.LastUpdatedBy = Cloud.Licensing.Service.UserDisplay;
            dataSets.Save(dataSet);
        }

        public bool ReplaceLedger(System.Collections.Generic.List<Ledger> importList)
        {
            if (importList == null || importList.Count == 0)
            {
                return false;
            }

            // Distinct counts below 2 allow one value or none, so a journal id of null on every
            // line counts as a single journal. For example, balances 100, -60 and -40 sum to zero
            // and pass. 100 and -50 fail as out by 50.
            var delta = importList.Sum(item => item.Balance);
            var isSingleDataset = importList.Select(i => i.DataSetsId).Distinct().Count() < 2;
            var isSingleJournal = importList.Select(i => i.JournalId).Distinct().Count() < 2;

            if (delta == decimal.Zero && isSingleDataset && isSingleJournal)
            {
                // InsertList deletes the dataset's imported lines in the transaction of its inserts.
                return InsertList(importList);

            }
            else if (delta != decimal.Zero)
            {
                throw new ArgumentException("The imported ledgers do not balance, out by " + string.Format("{0:C}", delta));
            }
            else if (!isSingleDataset)
            {
                throw new ArgumentException("The ledgers belong to different datasets, can only import one dataset at a time");
            }
            else if (!isSingleJournal)
            {
                throw new ArgumentException("The ledgers belong to different journals, can only import one journal at a time");
            }

            return false;
        }

        public bool DeleteLedgerFromDataSet(int? datasetId, bool deleteJournals, bool keepCon = false)
        {
            // A null or zero dataset id deletes nothing but still returns true.
            if (datasetId.HasValue)
            {
                if(datasetId != 0)
                {
                    // Without deleteJournals, only imported lines (JournalId null or 0) are
                    // removed. With it, every line of the dataset is removed.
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

            return true;
        }

        public System.Collections.Generic.IEnumerable<Ledger> GetConsolidatedSummary(DataSet dataset, Line line)
        {
            // Only group datasets have a summary. Any other dataset gets an empty list.
            if (!dataset.IsGroupDataSet)
            {
                return new System.Collections.Generic.List<Ledger>();
            }

            DataSetsRepository dsRepo = new DataSetsRepository();

            var datasets = dsRepo.GetChildDataSets(dataset).ToList();
            // Lines from exported journals are left out, so the summary counts only original
            // imports and journals not yet exported. Find leaves Journal null, so the journals
            // are attached first.
            var ledgers = this.Find(new { DataSetsId = datasets.Select(d => d.Id).ToList(), AccountNo = line.OwnedAccounts.Select(a => a.AccountNo).ToArray() }).ToList();
            AttachJournals(ledgers);
            ledgers = ledgers.Where(l => l.Journal == null ? true : !l.Journal.IsExported).ToList();

            System.Collections.Generic.List<Ledger> result = new System.Collections.Generic.List<Ledger>();

            foreach (var d in datasets)
            {
                // Each child dataset is paired only with the line's accounts from the same source.
                // Its lines for that account number are summed, and sums of zero are dropped. For
                // example, child lines of 100 and -20 on one account give a single summary of 80.
                foreach (var account in line.OwnedAccounts.Where(a => a.SourceId == d.SourceId))
                {
                    Ledger dsAccountSummary = new Ledger
                    {
                        DataSetsId = d.Id,
                        DataSet = d,
                        AccountNo = account.AccountNo,
                        AccountName = account.AccountName,
                        Account = account,
                        Balance = ledgers.Where(l => l.DataSetsId == d.Id && l.AccountNo == account.AccountNo).Sum(l => l.Balance),
                        ClassificationId = account.ClassificationId,
                        Description = d.Entity.Name + " " + d.Name
                    };

                    if(dsAccountSummary.Balance != decimal.Zero)
                    {
                        result.Add(dsAccountSummary);
                    }
                }
            }

            return result;
        }
    }
}
