/*
 * Holds account rows keyed by source and account number, and a repository that loads their
 * classification, line and source, attaches ledgers, reconciles imported ledgers, and builds or
 * prunes accounts with SQL. An account's AccountNo comes from DisplayAccountNo when that is
 * non-empty and otherwise from AccountName. The property setters and the bulk SQL on both the
 * Ledger and Accounts tables apply this same rule. Ledgers belong to an account when both
 * AccountNo and SourceId match, and Balance, Debit and Credit are computed from whatever ledgers
 * GetOwnedLedgers attached. BulkCreateAccounts expects ledger rows to be in the database already,
 * and it finishes by building lines.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Melrivex.Common
{
    public class Accounts : EditableTableBase<Accounts>, ITableBase
    {
        #region OnlineDB Fields
        public int Id { get; set; }
        public int SourceId { get; set; }
        public string ClassificationId { get; set; }
        private string _DisplayAccountNo;
        /// <summary>
        /// Setting a non-empty value overwrites AccountNo. Setting null or empty leaves AccountNo
        /// as it was, so clearing the display number does not fall back to AccountName.
        /// </summary>
        public string DisplayAccountNo
        {
            get { return _DisplayAccountNo; }
            set
            {
                _DisplayAccountNo = value;
                if (!string.IsNullOrEmpty(_DisplayAccountNo))
                {
                    AccountNo = _DisplayAccountNo;
                    OnPropertyChanged("AccountNo");
                }
                OnPropertyChanged("DisplayAccountNo");
            }
        }
        public string AccountNo { get; set; }
        private string _AccountName;

        /// <summary>
        /// AccountName only feeds AccountNo while DisplayAccountNo is empty, so the result depends
        /// on set order. Name "Rent" followed by display "6100" gives AccountNo "6100", and display
        /// "6100" followed by name "Rent" also keeps "6100". With no display number, AccountNo is
        /// "Rent".
        /// </summary>
        public string AccountName
        {
            get { return _AccountName; }
            set
            {
                _AccountName = value;
                if (string.IsNullOrEmpty(_DisplayAccountNo))
                {
                    AccountNo = _AccountName;
                    OnPropertyChanged("AccountNo");
                }
                OnPropertyChanged("AccountName");
            }
        }
        public int? LineId { get; set; }
        private int? _DivisionId;

        public int? DivisionId
        {
            get { return _DivisionId; }
            set { _DivisionId = value; OnPropertyChanged("DivisionId"); }
        }

        private Source _Source;

        [Editable(false)]
        public Source Source
        {
            get { return _Source; }
            set { _Source = value; OnPropertyChanged("Source"); }
        }
        #endregion

        #region UI BOUND
        [Editable(false)]
        public string SearchString
        {
            get { return AccountNo + " " + AccountName; }
        }
        [Editable(false)]
        public string DisplayName
        {
            get
            {
                // For example, name "Rent" with display "6100" gives "Rent (6100)", and with no
                // display number gives just "Rent".
                if (String.IsNullOrEmpty(DisplayAccountNo))
                {
                    return AccountName;
                }
                else
                {
                    return AccountName + " (" + DisplayAccountNo + ")";
                }
            }
        }
        [Editable(false)]
        public IEnumerable<Ledger> OwnedLedgers { get; set; }

        /// <summary>
        /// Sum of the balances of the owned ledgers; zero when no ledgers have been attached.
        /// </summary>
        [Editable(false)]
        public decimal Balance
        {
            get
            {
                if (OwnedLedgers != null) {
                    // Adds up every attached ledger's balance; for example, balances 100 and -30
                    // give 70.
                    return (from l in OwnedLedgers select l.Balance).Sum();
                } else
                {
                    return 0.0M;
                }
            }
        }

        [Editable(false)]
        public decimal Debit
        {
            // A positive balance is the debit and anything else gives 0, so a balance of 70 shows
            // Debit 70 and Credit 0.
            get { return Math.Max(Balance, 0M); }
        }

        [Editable(false)]
        public decimal Credit
        {
            // Negates a negative balance, so -50 gives Credit 50 and Debit 0; at most one of Debit
            // and Credit is ever nonzero.
            get { return -Math.Min(Balance, 0M); }
        }
        [Editable(false)]
        public decimal TotalRowDebit { get; set; }
        [Editable(false)]
        public decimal TotalRowCredit { get; set; }
        [Editable(false)]
        public Classification Classification { get; set; }
        [Editable(false)]
        public Line Line { get; set; }
        #endregion

        public override bool IsValid()
        {
            return true;
        }

        [Editable(false)]
        public override string this[string columnName]
        {
            get
            {
                string result = null;
                // Every column lookup yields an empty string, and together with IsValid returning
                // true this means no account input is rejected here.
                result = string.Empty; // All Accounts are always valid
                return result;
            }
        }

        public override string ToString()
        {
            return "Account " + DisplayAccountNo + " " + AccountName;
        }

    }

    public sealed class AccountsRepository : RelationshipRepository<Accounts>
    {
        public AccountsRepository(): base("Accounts")
        { }

        public override Accounts Create(bool keepCon = false)
        {
            return null;
        }

        /// <summary>
        /// Loads related objects only when ClassificationId is set; without it, Line and Source
        /// also stay unassigned. The classification and line lookups pass true for keepCon, while
        /// the source lookup uses the caller's value.
        /// </summary>
        public override void AttachRelatedObjects(Accounts item, bool keepCon = false)
        {
            if(item != null && !string.IsNullOrEmpty(item.ClassificationId))
            {
                item.Classification = new ClassificationRepository().FindById(item.ClassificationId, true);
                // A LineId of null or 0 means the account has no line, so no lookup is made.
                if( item.LineId != null && item.LineId != 0)
                {
                    item.Line = new LineRepository().FindById( item.LineId.Value, true );
                }
                item.Source = new SourceRepository().FindById( item.SourceId, keepCon );
            }
        }
        /// <summary>
        /// Reads every classification, line and source once and matches them in memory, rather than
        /// running one query per account as the single-item overload does. An id with no match
        /// leaves the property null through FirstOrDefault.
        /// </summary>
        public override void AttachRelatedObjects(IEnumerable<Accounts> items, bool keepCon = false)
        {
            IEnumerable<Classification> classifications = new ClassificationRepository().ReadAll(true);
            IEnumerable<Line> lines = new LineRepository().ReadAllPOCO(true);
            IEnumerable<Source> sources = new SourceRepository().ReadAll(keepCon);

            foreach ( var account in items)
            {
                if( !string.IsNullOrEmpty(account.ClassificationId))
                {
                    account.Classification = classifications.FirstOrDefault(c => c.Id == account.ClassificationId);
                }

                // Lookups are skipped for ids that IsNullOrZero reports, which leaves those
                // properties as they were.
                if (!account.LineId.IsNullOrZero())
                {
                    account.Line = lines.FirstOrDefault(c => c.Id == account.LineId.Value);
                }

                if (!account.SourceId.IsNullOrZero())
                {
                    account.Source = sources.FirstOrDefault(s => s.Id == account.SourceId);
                }
            }
        }

        /// <summary>
        /// Loads the ledgers for one dataset, or all ledgers when dataSetId is 0, and attaches
        /// their related objects. It then applies the optional filter and gives each account the
        /// ledgers whose AccountNo and SourceId both match its own.
        /// </summary>
        public void GetOwnedLedgers(IEnumerable<Accounts> accounts, int dataSetId = 0, Func<Ledger, bool> lambda = null)
        {
            IEnumerable<Ledger> ledgers = null;
            LedgerRepository ledgerRepo = new LedgerRepository();

            if (dataSetId == 0)
            {
                ledgers = ledgerRepo.ReadAll();
                ledgerRepo.AttachAllRelatedObjects(ledgers);
            }
            else
            {
                ledgers = ledgerRepo.Find( new { DataSetsId = dataSetId } );
                ledgerRepo.AttachAllRelatedObjects(ledgers, dataSetId);
            }
    
            // The filter is deferred, so it runs again on every enumeration: once for Count and
            // once per account in the loop below.
            if(lambda != null) ledgers = ledgers.Where(lambda);

            // Accounts are only assigned when more than one ledger remains. With zero or one,
            // every OwnedLedgers keeps its earlier value, and Balance reads 0 where it was never
            // set.
            if( ledgers != null && ledgers.Count() > 1)
            {
                foreach (var account in accounts)
                {
                    account.OwnedLedgers = (from l
                                            in ledgers
                                            where l.AccountNo == account.AccountNo && l.SourceId == account.SourceId
                                            select l).ToList();
                }
            }
        }
        /// <summary>
        /// Imports an account's ledgers for a dataset. When their total differs from
        /// importedBalance, it appends one balancing ledger so the returned list sums to
        /// importedBalance, and it sorts the result by Date.
        /// </summary>
        public async Task<List<Ledger>> GetAPILedgers(
                                                        DataSet dataset, 
                                                        Accounts account, 
                                                        decimal importedBalance, 
                                                        IProgress<double> progress = null, 
                                                        CancellationToken cancellationToken = default(CancellationToken))
        {
            if(dataset == null)
            {
                throw new ArgumentException("Must supply dataset to import account ledger");
            }
            List<Ledger> importedLedgers = await Import.GetImportRepository(dataset).ImportAccountLedger(dataset, account, progress, cancellationToken);
            // A null import result is passed straight through, with no balancing ledger and no
            // sorting.
            if (importedLedgers == null)
                return null;
            // If the balance doesn't reconcile create a balancing Ledger
            decimal difference = 0;
            decimal balance = importedLedgers.Sum(l => l.Balance);
            if (importedBalance != balance)
            {
                // For example, an importedBalance of 500 against imported ledgers summing to 480
                // gives a difference of 20. A zero importedBalance against a sum of -20 also gives
                // 20.
                difference = importedBalance - balance;

                // Copies the account's number and name fields so the extra ledger matches the
                // account by AccountNo, and dates it at the dataset's end date so it sorts last or
                // ties with the final entries.
                Ledger balancingLedger = new Ledger()
                {
                    DataSetsId = dataset.Id,
                    DataSet = dataset,
                    ClassificationId = account.ClassificationId,
                    DisplayAccountNo = account.DisplayAccountNo,
                    AccountNo = account.AccountNo,
                    AccountName = account.AccountName,
                    Description = "Difference between current file balance and imported balance.",
                    Date = dataset.DateTimeEndDate,
                    Account = account,
                    Balance = difference
                };
                importedLedgers.Add(balancingLedger);
            }
            return importedLedgers.OrderBy(l => l.Date).ToList();
        }

        /// <summary>
        /// Deletes this source's accounts whose AccountNo appears in no ledger from the source's
        /// datasets. It then deletes lines that no remaining account references, except the line
        /// with Id 1.
        /// </summary>
        public void PurgeUnusedAccounts(Source source)
        {
            if(source == null)
            {
                throw new ArgumentException("Source cannot be null when purging unused accounts");
            }
            // For each account in Accounts, check that it is used by a ledger from this source.  If not, delete it.
            LedgerRepository ledgerRepo = new LedgerRepository();
            AccountsRepository accountRepo = new AccountsRepository();
            LineRepository lineRepo = new LineRepository();
            IEnumerable<int> datasetIds = new DataSetsRepository().Find( new { SourceId = source.Id } ).Select(d => d.Id);
            IEnumerable<Ledger> ledgers = ledgerRepo.Find( new { DataSetsId = datasetIds } );
            // This Where is deferred, so the ledger scan reruns each time unusedAccounts is
            // enumerated, first by IsEmpty and again by ForEach. The cost grows with the number of
            // accounts times the number of ledgers.
            IEnumerable<Accounts> unusedAccounts = accountRepo.Find(new { SourceId = source.Id }).Where(a => !ledgers.Any(l => l.AccountNo == a.AccountNo));

            // When every account is still used, nothing is deleted, including the line cleanup.
            if( ! unusedAccounts.IsEmpty())
            {
                ManagedTransaction mtrans = new ManagedTransaction();
                // The account deletes and the line cleanup share one transaction, so they commit
                // together.
                unusedAccounts.ForEach(a => accountRepo.Delete(a, true, mtrans.Transaction));
                // The subquery excludes NULL LineIds because, in SQL, NOT IN against a list that
                // contains NULL matches no rows and would delete nothing.
                string sql = @"DELETE FROM " + lineRepo.TableName + " WHERE Id NOT IN (SELECT DISTINCT LineId From " + accountRepo.TableName + " WHERE LineId IS NOT NULL) AND Id <> 1 ";
                mtrans.AddCommand(sql);
                mtrans.Commit(false);
            }
        }

        /// <summary>
        /// Function assumes data has been imported into the Ledger table in the database before being called
        /// </summary>
        /// <returns></returns>
        public bool BulkCreateAccounts()
        {
            // The queued commands run in order when the commit below runs, and each step relies on
            // columns set by the steps before it.
            ManagedTransaction mtrans = new ManagedTransaction();
            Console.WriteLine("Clean ledger AccountNo");
            // Normalises Ledger.AccountNo with the same display-number-or-name rule as the
            // properties, before the insert groups by it.
            mtrans.AddCommand(@"UPDATE Ledger
                                    SET AccountNo = AccountName
                                    WHERE (DisplayAccountNo Is Null) OR (DisplayAccountNo = '')");
            mtrans.AddCommand(@"UPDATE Ledger
                                    SET AccountNo = DisplayAccountNo
                                    WHERE (DisplayAccountNo Is Not Null) AND (DisplayAccountNo <> '')");
            Console.WriteLine("Insert New Accounts into Accounts table");
            // Inserts one account for each source and AccountNo not already present; two ledgers
            // with AccountNo "6100" in one source yield a single row. Ledgers whose dataset has no
            // SourceId are skipped, and DivisionId is taken from the source's default.
            mtrans.AddCommand(@"INSERT INTO Accounts (SourceId, DisplayAccountNo, AccountNo, DivisionId)
                                    SELECT DataSets.SourceId, DisplayAccountNo, AccountNo, Sources.DefaultDivisionId
                                    FROM Ledger
                                    INNER JOIN DataSets ON Ledger.DataSetsId = DataSets.Id
                                    LEFT JOIN Sources ON DataSets.SourceId = Sources.Id
                                    WHERE NOT EXISTS
                                    (Select 1 FROM Accounts WHERE Accounts.SourceId = DataSets.SourceId AND Accounts.AccountNo = Ledger.AccountNo)
                                    AND DataSets.SourceId IS NOT NULL
                                    GROUP BY SourceId, AccountNo;");
            Console.WriteLine("Update Account Names in the Accounts Table");
            // Takes the name from the matching ledger with the highest Id. The WHERE repeats the
            // subquery so that accounts without a non-null ledger name keep their current name
            // instead of being set to NULL.
            mtrans.AddCommand(@"UPDATE Accounts
                                    SET AccountName = (
                                        SELECT AccountName 
                                        FROM Ledger
                                        INNER JOIN DataSets ON Ledger.DataSetsId = DataSets.Id
                                        WHERE Accounts.SourceId = DataSets.SourceId 
                                        AND Ledger.AccountNo = Accounts.AccountNo ORDER BY Ledger.Id DESC LIMIT 1)
                                    WHERE (
                                        SELECT AccountName 
                                        FROM Ledger
                                        INNER JOIN DataSets ON Ledger.DataSetsId = DataSets.Id
                                        WHERE Accounts.SourceId = DataSets.SourceId 
                                        AND Ledger.AccountNo = Accounts.AccountNo ORDER BY Ledger.Id DESC LIMIT 1) IS NOT NULL ");
            Console.WriteLine("Update AccountNo in Accounts Table");
            // Recomputes AccountNo, because the step above may have filled in names that are
            // needed when there is no display number.
            mtrans.AddCommand(@"UPDATE Accounts 
                                    SET AccountNo = AccountName
                                    WHERE (DisplayAccountNo Is Null) OR (DisplayAccountNo = '')");
            mtrans.AddCommand(@"UPDATE Accounts 
                                    SET AccountNo = DisplayAccountNo
                                    WHERE (DisplayAccountNo Is Not Null) AND (DisplayAccountNo <> '')");
            try
            {
                Console.WriteLine("Update Ledger Account Name so it is consistent with Accounts Table");
                // Copies each account's name onto its ledgers so the classification step below,
                // which matches on both AccountNo and AccountName, finds them. A ledger with no
                // matching account gets a NULL name from the empty scalar subquery.
                mtrans.AddCommand(@"UPDATE Ledger
                                        SET AccountName = 
                                        (SELECT Accounts.AccountName FROM Accounts WHERE Accounts.AccountNo = Ledger.AccountNo AND Accounts.SourceId = 
                                            (SELECT DataSets.SourceId FROM Ledger AS Ledger2 INNER JOIN DataSets ON Ledger2.DataSetsId = DataSets.Id WHERE Ledger2.Id = Ledger.Id))");
            }
            catch
            {
                throw new HandledException("There is a dataset with ledger data but no source. Please rectify this by adding a source to the dataset prior " +
                    "to trying again.");
            }
            
            Console.WriteLine("Add Account classification to Accounts Table");
            // This update has no WHERE clause, so every account's classification is recomputed
            // from its latest matching ledger. Accounts with no match become NULL and are handled
            // next.
            mtrans.AddCommand(@"UPDATE Accounts
                                    SET ClassificationId = 
                                        (
                                            SELECT ClassificationId 
                                            FROM Ledger
                                            INNER JOIN DataSets ON DataSets.Id = Ledger.DataSetsId 
                                            WHERE Ledger.AccountNo = Accounts.AccountNo AND
                                            Ledger.AccountName = Accounts.AccountName AND
                                            DataSets.SourceId = Accounts.SourceId  
                                            ORDER BY Ledger.Id DESC LIMIT 1) ");
            Console.WriteLine("Update empty classifications in Accounts Table to 'O'");
            mtrans.AddCommand(@"UPDATE Accounts
                                    SET ClassificationId = 'O' WHERE ClassificationId IS NULL");
            // Runs every queued command, then disposes the transaction. The method's result is
            // whatever BulkCreateLines returns.
            mtrans.Commit(false);
            mtrans.Dispose();
            return new LineRepository().BulkCreateLines();
        }

        /// <summary>
        /// Relinks the accounts in the Account tables to a new line.
        /// This function is performed after the lines are merged to make sure
        /// the newely created lines are assigned to the accounts.  This is usefull
        /// so the lines are merge means that an account is no longer unclassified and
        /// will show more correct information.
        /// Example: 200 income lines,198 gets assigned on rev2.  Now there are 199 income lines.
        /// The accounts from line 200 need to go into line 199 so it shows more intuitive information.
        /// Also the user wont know that someone still has line 200 in their accounts.
        /// </summary>
        /// <param name="oldLine">The Line to be replaced in the Account table</param>
        /// <param name="newLine">The Line to replace the old line (can not be null)</param>
        public void linkToNewLine(Line oldLine, Line newLine) {
            // If either line is null, the method does nothing.
            if(oldLine == null || newLine == null) {
                return;
            }

            using(SQLiteCommand cmd = new SQLiteCommand(Database.GetOpenConnection())) {
                // Should change the division of the account
                if(!newLine.DivisionId.IsNullOrZero()) {
                    cmd.CommandText = @"UPDATE Accounts SET DivisionId = @newDivisionId WHERE LineId = @oldId AND (DivisionId IS NULL OR DivisionId = 0)";
                    cmd.Parameters.AddWithValue("newDivisionId", newLine.DivisionId);
                    cmd.Parameters.AddWithValue("oldId", oldLine.Id);
                    cmd.ExecuteNonQuery();
                }
            
                // Update the line id of the account
                cmd.CommandText = @"UPDATE Accounts SET LineID = @newId WHERE LineId = @oldId";
                cmd.Parameters.AddWithValue("newId", newLine.Id);
                cmd.Parameters.AddWithValue("oldId", oldLine.Id);
                cmd.ExecuteNonQuery();
            }
        }

    }
}
