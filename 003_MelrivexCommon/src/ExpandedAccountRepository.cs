/*
 * Builds a trial balance for a data set as ExpandedAccount objects. ReadTrialBalance takes the
 * accounts from ReadAll, sorted by classification sort order and then account number. It has the
 * accounts repository load their ledgers for the data set. It then resolves each account's Header
 * from its line's COAId and its SystemHeader through the report-line repository.
 */
using Melrivex.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melrivex.Common
{
    public class ExpandedAccountRepository
    {
        private SortingRepository sortingRepository;
        private AccountsRepository accountsRepository;
        private LedgerRepository ledgerRepository;
        private ReportLineRepository reportLineRepository;
        private COARepository coaRepository;

        public ExpandedAccountRepository()
        {
            sortingRepository = new SortingRepository();
            accountsRepository = new AccountsRepository();
            ledgerRepository = new LedgerRepository();
            reportLineRepository = new ReportLineRepository();
            coaRepository = new COARepository();
        }

        public IEnumerable<ExpandedAccount> ReadTrialBalance(int datasetId)
        {
            var accountsTask = accountsRepository.ReadAll().OrderBy(a => a.Classification.SortOrder).ThenBy(a => a.AccountNo);
            // The filter keeps items that have no journal, or whose journal's IsExported is false.
            accountsRepository.GetOwnedLedgers(accountsTask, datasetId, a => a.Journal == null || !a.Journal.IsExported);

            IEnumerable<COA> coas = coaRepository.ReadAll(true);
            List<ExpandedAccount> trialBalance = new List<ExpandedAccount>();

            foreach (var item in accountsTask)
            {
                var expandedAccount = new ExpandedAccount(item);
                expandedAccount.Header = coas.FirstOrDefault(c => c.Id == expandedAccount.Line.COAId);
                expandedAccount.SystemHeader = reportLineRepository.GetSystemHeader(expandedAccount.Header, coas);

                // A single account without a system header aborts the whole read instead of being
                // skipped.
                if (expandedAccount.SystemHeader == null)
                    throw new Exception("Unable to find System Header for " + expandedAccount.ToString());

                trialBalance.Add(expandedAccount);
            }

            return trialBalance;
        }
    }
}
