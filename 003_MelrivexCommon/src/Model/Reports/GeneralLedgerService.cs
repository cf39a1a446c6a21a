/*
 * Loads general ledger entries for one dataset, or for the child datasets of a group dataset, with
 * their account, line and journal attached in a single query. It then shapes them for reports.
 * MelrivexBalances rolls the ledgers up to lines, ClientBalances rolls them up to client accounts,
 * and Ledgers returns the entries themselves. Each of the three loads the ledgers, filters them
 * with the optional predicate and then links the objects in memory. BuildLedgerExport turns a list
 * of ledgers into an eight-column export table of spacer, group-header, content and grand-total
 * rows.
 */
using Dapper;
using Melrivex.Common.DTOs;
using Melrivex.Common.DTOs.Mappers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melrivex.Common.Model.Reports
{
    public class GeneralLedgerService
    {
        private readonly DataSetsRepository _datasetRepository;
        private readonly LedgerRepository _ledgerRepository;
        private readonly AccountsRepository _accountRepository;
        private readonly LineRepository _lineRepository;
        private readonly JournalRepository _journalRepository;
        private readonly AccountsToAccountBalanceMapper _accountMapper;
        private readonly LineToAccountBalanceMapper _lineMapper;

        public GeneralLedgerService()
        {
            _datasetRepository = new DataSetsRepository();
            _ledgerRepository = new LedgerRepository();
            _accountRepository = new AccountsRepository();
            _lineRepository = new LineRepository();
            _journalRepository = new JournalRepository();

            _accountMapper = new AccountsToAccountBalanceMapper();
            _lineMapper = new LineToAccountBalanceMapper();
        }

        /// <summary>
        /// Ledgers are attached to accounts, and accounts to lines, before each line is mapped.
        /// Lines whose mapped balance is exactly 0 are left out. The result is a lazy query, so the
        /// mapping runs again each time it is enumerated.
        /// </summary>
        public IEnumerable<AccountBalance> MelrivexBalances(int datasetId, Func<Ledger, bool> whereCondition = null)
        {
            // Get our ledgers
            var ledgers = GetLedgersFromDatabase(datasetId).ToList();
            // The predicate runs in memory, after every ledger of the dataset has been loaded.
            if (whereCondition != null)
            {
                ledgers = ledgers.Where(whereCondition).ToList();
            }
            
            // Extract the accounts
            var accounts = GetAccountsFromLedgers(ledgers);

            // Match ledgers to accounts
            accounts.ForEach(a => a.OwnedLedgers = ledgers.Where(l => l.Account.Id == a.Id));

            // Extract the lines
            var lines = GetLinesFromLedgers(ledgers);

            // Match accounts to lines
            lines.ForEach(l => l.OwnedAccounts = accounts.Where(a => a.LineId == l.Id));

            return lines.Select(l => _lineMapper.Map(l)).Where(l => l.Balance != 0.0M);
        }
        
        public IEnumerable<AccountBalance> ClientBalances(int datasetId, ConsolidationMode mode)
        {
            return ClientBalances(datasetId, null, mode);
        }

        /// <summary>
        /// The mode selects accounts by their line's IsConsolidated flag. ConsolidatedBalances
        /// keeps accounts whose line is not consolidated, EliminationEntries keeps accounts whose
        /// line is, and None keeps all of them.
        /// </summary>
        public IEnumerable<AccountBalance> ClientBalances(int datasetId, Func<Ledger, bool> whereCondition = null, ConsolidationMode mode = ConsolidationMode.None)
        {
            var ledgers = GetLedgersFromDatabase(datasetId).ToList();

            // Handle filtering the ledgers first
            if (whereCondition != null)
            {
                ledgers = ledgers.Where(whereCondition).ToList();
            }

            // Extract the accounts
            var accounts = GetAccountsFromLedgers(ledgers);

            // Match ledgers to accounts
            accounts.ForEach(a => a.OwnedLedgers = ledgers.Where(l => l.Account.Id == a.Id));
            
            // Mode filtering runs after OwnedLedgers is assigned, so it removes whole accounts
            // rather than single ledgers.
            if (mode == ConsolidationMode.ConsolidatedBalances)
            {
                accounts = accounts.Where(a => a.Line.IsConsolidated == false).ToList();
            }

            if (mode == ConsolidationMode.EliminationEntries)
            {
                accounts = accounts.Where(a => a.Line.IsConsolidated == true).ToList();
            }

            // Accounts with a zero balance are dropped before mapping, and the mapping is deferred
            // until the result is enumerated.
            return accounts.Where(a => a.Balance != 0.0M).Select(a => _accountMapper.Map(a));
        }

        public IEnumerable<Ledger> Ledgers(int datasetId, ConsolidationMode mode)
        {
            return Ledgers(datasetId, null, mode);
        }

        /// <summary>
        /// Applies the same mode rule as ClientBalances, but per ledger through its account's line.
        /// The ledgers keep the order the query returned them in.
        /// </summary>
        public IEnumerable<Ledger> Ledgers(int datasetId, Func<Ledger, bool> whereCondition = null, ConsolidationMode mode = ConsolidationMode.None)
        {
            var ledgers = GetLedgersFromDatabase(datasetId).ToList();
            if (whereCondition != null)
            {
                ledgers = ledgers.Where(whereCondition).ToList();
            }

            if (mode == ConsolidationMode.ConsolidatedBalances)
            {
                ledgers = ledgers.Where(l => l.Account.Line.IsConsolidated == false).ToList();
            }

            if (mode == ConsolidationMode.EliminationEntries)
            {
                ledgers = ledgers.Where(l => l.Account.Line.IsConsolidated == true).ToList();
            }

            return ledgers;
        }

        /// <summary>
        /// When byClientAccount is false, ledgers are sorted by line account number. OrderBy is
        /// stable, so the incoming order holds within each line. When byClientAccount is true, the
        /// incoming order is used as it is.
        /// </summary>
        public ExportInfo BuildLedgerExport(List<Ledger> ledgers, bool byClientAccount = true)
        {
            if (!byClientAccount)
            {
                // Order by line first
                ledgers = ledgers.OrderBy(l => l.Account.Line.AccountNo).ToList();
            }

            // By default, we are splitting by client account
            var output = new ExportInfo();

            output.FirstColumnContainsRowFormatting = true;
            // There is one header row of eight titles. ColumnNumberFormats, ColumnWidths and the
            // To2DArray selectors each list the same eight columns in the same order, so all four
            // must change together.
            output.Headers = new string[,]
            {
                {
                    "Header",
                    "Class",
                    "Account No",
                    "Account Name",
                    "Jrnl No",
                    "Memo",
                    "Debit",
                    "Credit"
                }
            };

            output.ColumnNumberFormats = new List<string>()
            {
                ExportConstants.String,
                ExportConstants.String,
                ExportConstants.String,
                ExportConstants.String,
                ExportConstants.String,
                ExportConstants.String,
                ExportConstants.NumberFormat2,
                ExportConstants.NumberFormat2
            };

            output.ColumnWidths = new List<double>()
            {
                10, 10, 15, 40, 13, 40, 13, 13
            };

            var data = new List<LedgerReportRow>();

            foreach (var ledger in ledgers)
            {
                // A ledger opens a group when it is the first ledger in the list with its key,
                // which is the account number, or the line id when grouping by line. The header
                // balance sums the whole group. For example, ledgers of 100 and -30 on one account
                // give a header Debit of 70 ahead of both content rows.
                if (byClientAccount ? ledger == ledgers.First(l => l.AccountNo == ledger.AccountNo) : ledger == ledgers.First(l => l.Account.LineId == ledger.Account.LineId))
                {
                    data.Add(LedgerReportRow.CreateSpacer());
                    data.Add(LedgerReportRow.CreateHeader(ledger, byClientAccount, byClientAccount ? ledgers.Where(l => l.AccountNo == ledger.AccountNo).Sum(l => l.Balance) : ledgers.Where(l => l.Account.LineId == ledger.Account.LineId).Sum(l => l.Balance)));
                }

                // Content rows show the account only when grouping by line, because the header
                // then names the line rather than the account.
                data.Add(new LedgerReportRow(ledger, !byClientAccount));
            }

            // The grand total sums the debit and credit columns of all ledgers separately instead
            // of netting them.
            data.Add(LedgerReportRow.CreateGrandTotal(ledgers.Sum(l => l.Debit), ledgers.Sum(l => l.Credit)));

            output.Content = data.To2DArray(
                l => l.Header,
                l => l.ClassificationId,
                l => l.AccountNo,
                l => l.AccountName,
                l => l.JournalNo,
                l => l.Memo,
                l => l.Debit,
                l => l.Credit);

            return output;
        }

        /// <summary>
        /// Throws if the dataset id is not found. For a group dataset, only the children's ids are
        /// queried, not the group's own id.
        /// </summary>
        private IEnumerable<Ledger> GetLedgersFromDatabase(int datasetId)
        {
            // Fetch our requested dataset
            var requested = _datasetRepository.FindById(datasetId);
            if (requested == null)
            {
                throw new Exception("Unable to find dataset with that id");
            }

            // Get our child datasets if need be
            var datasets = new[] { requested.Id };
            if (requested.IsGroupDataSet)
            {
                datasets = _datasetRepository.GetChildDataSets(requested).Select(d => d.Id).ToArray();
            }

            // Accounts are matched on account number and the dataset's source. Classification is
            // joined only for the ordering. The left join keeps ledgers without a journal, while
            // ledgers whose journal has IsExported set are excluded. The column order l, a, r, j
            // must match the type order in the Query call, because Dapper splits each row at its
            // Id columns by default.
            var sql = $@"
                    SELECT
                    l.*,
                    a.*,
                    r.*,
                    j.*
                    
                    FROM {_ledgerRepository._tableName} l
					INNER JOIN {_datasetRepository._tableName} d ON d.Id = l.DataSetsId
                    INNER JOIN {_accountRepository._tableName} a ON a.AccountNo = l.AccountNo AND a.SourceId = d.SourceId
                    INNER JOIN Classification c ON c.Id = a.ClassificationId
                    INNER JOIN {_lineRepository._tableName} r ON r.Id = a.LineId
                    LEFT JOIN {_journalRepository._tableName} j ON j.Id = l.JournalId    
                   
                    WHERE l.DataSetsId IN ({string.Join(",", datasets)})
                    AND (j.IsExported is null OR j.IsExported = 0)
                    
                    ORDER BY c.SortOrder, a.AccountNo, j.SortOrder";

            using (var conn = Database.GetOpenConnection())
            {
                // Query buffers its results by default, so all rows are read before the connection
                // is disposed. The journal is null for any ledger without one.
                return conn.Query<Ledger, Accounts, Line, Journal, Ledger>(sql, (l, a, r, j) =>
                {
                    l.Account = a;
                    l.Account.Line = r;
                    l.Journal = j;

                    return l;
                });
            }
        }

        /// <summary>
        /// Ledgers of the same account may each hold their own Account instance. The first instance
        /// seen for each Id is kept, in ledger order.
        /// </summary>
        private IEnumerable<Accounts> GetAccountsFromLedgers(IEnumerable<Ledger> ledgers)
        {
            var accounts = new List<Accounts>();
            foreach (var ledger in ledgers)
            {
                if (!accounts.Any(a => a.Id == ledger.Account.Id))
                {
                    accounts.Add(ledger.Account);
                }
            }

            return accounts;
        }

        /// <summary>
        /// Applies the same de-duplication on line Id, taking the Line object from the account of
        /// the first ledger that has it.
        /// </summary>
        private IEnumerable<Line> GetLinesFromLedgers(IEnumerable<Ledger> ledgers)
        {
            var lines = new List<Line>();
            foreach (var ledger in ledgers)
            {
                if (!lines.Any(a => a.Id == ledger.Account.Line.Id))
                {
                    lines.Add(ledger.Account.Line);
                }
            }

            return lines;
        }
    }
}
