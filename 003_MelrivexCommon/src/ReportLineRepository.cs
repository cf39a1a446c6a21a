/*
 * Builds a report's row tree and fills in its numbers. ReadAll loads sortings, account lines and
 * chart-of-accounts headers, and filters ledger entries into one list per report column. It then
 * links each row to its Line or COA, its Header and its system header, and fills subaccounts,
 * optional trading account total rows and per-column balances for account lines. It finishes with
 * percent-of-sales columns and a natural adjustment under the COAId 74000 row, both of which need
 * subaccounts in place, and returns the rows in SortOrder. ReadAllFlat later turns those rows into
 * a display sequence by walking down from the level-1 headers.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melrivex.Common
{
    public class ReportLineRepository
    {
        private SortingRepository sortingRepository;
        private AccountsRepository accountsRepository;
        private LedgerRepository ledgerRepository;
        private LineRepository linesRepository;
        private COARepository coaRepository;

        public ReportLineRepository()
        {
            sortingRepository = new SortingRepository();
            accountsRepository = new AccountsRepository();
            ledgerRepository = new LedgerRepository();
            linesRepository = new LineRepository();
            coaRepository = new COARepository();
        }

        public IEnumerable<ReportLine> ReadAll(ReportData report, bool useTradingAccounts = false, TradingAccount tradingAccountFilter = null, bool keepCon = false)
        {
            // A report with no columns yields no rows and skips all loading.
            if (report.ReportColumns == null || report.ReportColumns.Count() < 1)
            {
                return new List<ReportLine>();
            }
            // A trading account filter always switches useTradingAccounts off. The checks below
            // therefore run only when trading totals are requested without a filter, and they
            // require an ExcelReportData with UseTradingAccounts set and TradingAccounts already
            // filled.
            if (tradingAccountFilter != null)
            {
                useTradingAccounts = false;
            }
            if (useTradingAccounts == true)
            {
                if (tradingAccountFilter != null)
                {
                    throw new ArgumentException("Can't calculate trading accounts where the ReportLines are already filtered by a trading account!");
                }
                if (!(report is ExcelReportData))
                {
                    throw new ArgumentException("Can't calculate trading accounts as report object is not of type ExcelReportData");
                }
                ExcelReportData excelReport = report as ExcelReportData;
                if (!excelReport.UseTradingAccounts)
                {
                    throw new ArgumentException("Can't calculate trading accounts where ExcelReportData object does not use trading accounts");
                }
                if (excelReport.TradingAccounts.IsEmpty())
                {
                    throw new ArgumentException("Can't calculate trading account totals as the trading accounts have not been calculated first in the ExcleReportData object");
                }
            }

            List<ReportLine> reportLines = new List<ReportLine>();
            var sortings = sortingRepository.ReadAllBasic();
            // Holds one ledger sequence per report column in column order, so ledgers.ElementAt(i)
            // later matches ReportColumns.ElementAt(i).
            var ledgers = new List<IEnumerable<Ledger>>();
            var lines = linesRepository.ReadAll();
            var coas = coaRepository.ReadAll();

            foreach (var reportColumn in report.ReportColumns) // Get ledger with relevant transactions for each used column in the report
            {
                if (!reportColumn.IsData)
                {
                    // Non-data columns still get an empty entry to keep that index alignment.
                    ledgers.Add(new List<Ledger>());
                    continue;
                }

                IEnumerable<int> ids = reportColumn.GetDataSetIds();
                IEnumerable<Ledger> columnLedgers = null;
                // A column with no dataset ids gets no entries, so its balances stay zero.
                if (ids != null)
                {
                    var parameters = new { DataSetsId = ids};
                    columnLedgers = ledgerRepository.Find(parameters, keepCon);
                }
                else
                {
                    columnLedgers = new List<Ledger>();
                }

                // Related objects are attached first because the filters below read Journal,
                // Account and Account.Line.
                ledgerRepository.AttachAllRelatedObjects(columnLedgers);

                // Remove exported journals from dataset
                columnLedgers = columnLedgers.Where(l => l.Journal == null || !l.Journal.IsExported);

                if (reportColumn.DataSet.IsGroupDataSet) // Apply Consolidations and Eliminations for group datasets
                {
                    // ConsolidatedBalances keeps only entries whose line is not consolidated.
                    // EliminationEntries keeps only consolidated ones and negates them, so an
                    // entry of 500 contributes -500. Any other mode keeps every entry.
                    switch (reportColumn.ConsolidationMode)
                    {
                        case ConsolidationMode.ConsolidatedBalances:
                            columnLedgers = columnLedgers.Where(l => l.Account.Line != null && !l.Account.Line.IsConsolidated);
                            break;
                        case ConsolidationMode.EliminationEntries:
                            columnLedgers = columnLedgers.Where(l => l.Account.Line != null && l.Account.Line.IsConsolidated);
                            columnLedgers.ForEach(l => l.Balance = -l.Balance);
                            break;
                        default:
                            // Do nothing
                            break;
                    }
                }


                // Filter for division if reportColumn specifies one
                if (reportColumn.DivisionId != null && reportColumn.DivisionId != 0)
                {
                    // Only this column drops entries from other divisions; other columns keep
                    // their own filtering.
                    columnLedgers = columnLedgers.Where(l => l.Account.DivisionId == reportColumn.DivisionId);
                }

                // Filter for trading account if a trading account is specified
                try
                {
                    if (tradingAccountFilter != null)
                    {
                        // A trading account filter narrows every data column to entries in that
                        // account's division.
                        columnLedgers = columnLedgers.Where(l => l.Account.DivisionId == tradingAccountFilter.Division.Id);
                    }
                }
                catch (Exception e)
                {
                    throw new ArgumentException("Trading Accounts not correctly set, unable to generate report", e);
                }

                ledgers.Add(columnLedgers);
            }

            foreach (var sorting in sortings)
            {
                // One row is made per sorting entry; trading account rows are created later and
                // kept apart until the end.
                var reportLine = new ReportLine(report, sorting);
                reportLines.Add(reportLine);
            }

            foreach (var reportLine in reportLines)
            {
                // A row with a line id links only to its Line, even if it also has a COA id. An
                // unmatched id leaves the link null.
                if (reportLine.HasLineId)
                {
                    reportLine.Line = lines.FirstOrDefault(s => s.Id == reportLine.LineId);
                }
                else if (reportLine.HasCOAId)
                {
                    reportLine.COA = coas.FirstOrDefault(s => s.Id == reportLine.COAId);
                }
            }
            foreach (var reportLine in reportLines)
            {
                // The Header is the first row whose COAId equals this row's MemberOf; no match
                // leaves it null.
                reportLine.Header = reportLines.FirstOrDefault(c => c.COAId == reportLine.MemberOf);
                // A built-in COA is its own system header and shares the same object. A
                // user-created COA or an account line climbs from its header's COA to the nearest
                // built-in one.
                if (reportLine.COA != null && !reportLine.COA.IsUserCreated)
                {
                    reportLine.SystemHeader = reportLine.COA;
                }
                else
                {
                    reportLine.SystemHeader = GetSystemHeader(reportLine.Header?.COA, coas);
                }
                if (reportLine.SystemHeader == null)
                {
                    throw new Exception("Unable to find System Header for " + reportLine.ToString());
                }
            }

            List<ReportLine> tradingLines = new List<ReportLine>();
            foreach (var reportLine in reportLines)
            {
                if (reportLine.TradingAccount == null) // Do not calculate subaccounts and balances if the line is a trading account
                {
                    try
                    {
                        // Calculate subaccounts
                        if (reportLine.COA != null)
                        {
                            // Subaccounts are every row whose MemberOf equals this row's COAId,
                            // ordered by SortOrder. Totals, IsNotEmpty and UpdateNatural all walk
                            // this list.
                            reportLine.SubAccounts = reportLines.Where(x => x.MemberOf == reportLine.COAId).OrderBy(x => x.SortOrder).ToList();
                        }

                        if (useTradingAccounts && reportLine.Type == LineType.COA) // Add in total lines for the trading accounts
                        {
                            if (reportLine.COA.Id == 40000 || reportLine.COA.Id == 71000) // If this is sales or other income, add in the trading account totals.
                            {
                                List<ReportLine> tradingAccounts = new List<ReportLine>();
                                foreach (TradingAccount t in ((ExcelReportData)report).TradingAccounts)
                                {
                                    // Income divisions go under COA 40000 and OtherIncome
                                    // divisions under 71000; trading accounts in any other
                                    // location get no row.
                                    if ((reportLine.COA.Id == 40000 && t.Division.DivisionLocation == DivisionLocation.Income) || ((reportLine.COA.Id == 71000 && t.Division.DivisionLocation == DivisionLocation.OtherIncome))) // If this is the right trading account type to add
                                    {
                                        // Each matching trading account becomes a synthetic
                                        // account line with an empty Sorting. It is named after
                                        // its sheet, balanced from that account's own current year
                                        // earnings, and given a Header and system header the same
                                        // way as other rows.
                                        var tradingLine = new ReportLine(report, new Sorting());
                                        try
                                        {
                                            tradingLine.TradingAccount = t;
                                            tradingLine.Line = new Line();
                                            tradingLine.Line.AccountName = t.SheetName + " Total";
                                            tradingLine.Line.COAId = t.Division.DivisionLocation == DivisionLocation.Income ? 40000 : 71000;
                                            tradingLine.Line.ClassificationId = t.Division.DivisionLocation == DivisionLocation.Income ? "R" : "O";
                                            tradingLine.Balances = Totals.CalculateCurrentYearEarnings(report, t.RawDataMain);                                        
                                            tradingLine.Header = reportLines.FirstOrDefault(c => c.COAId == tradingLine.MemberOf);
                                            tradingLine.SystemHeader = GetSystemHeader(tradingLine.Header.COA, coas);
                                            tradingAccounts.Add(tradingLine);
                                        }
                                        catch (Exception e)
                                        {
                                            throw new Exception("Unable to create and calculate current year earnings total for " + tradingLine.ToString(), e);
                                        }
                                    }
                                }
                                // Trading rows are placed first among the header's subaccounts.
                                // This loop only walks reportLines, so their balances stay as
                                // calculated above.
                                tradingLines.AddRange(tradingAccounts);
                                reportLine.SubAccounts.InsertRange(0, tradingAccounts);
                            }
                        }

                        // Calculate balances
                        if (reportLine.Type == LineType.Line)
                        {
                            // Columns are filled from left to right, so a variance column can read
                            // data columns to its left that are already filled in this array.
                            decimal[] balances = new decimal[report.ColumnsCount];

                            for (int i = 0; i < report.ColumnsCount; i++)
                            {
                                var reportColumn = report.ReportColumns.ElementAt(i);
                                decimal balance = decimal.Zero;
                                if (!(reportColumn.IsData)) // Handle variance columns
                                {
                                    if (reportColumn.CalculationType == "Variance" || reportColumn.CalculationType == "% Variance")
                                    {
                                        string classification = reportLine.AccountAttributes.classification;
                                        List<int> DataColumns = new List<int>();
                                        // Scanning from i down to 0 collects data column indexes
                                        // nearest first. DataColumns[0] is therefore the closest
                                        // data column to the left and DataColumns[1] the one
                                        // before it; with fewer than two, the variance stays 0.
                                        for (int j = i; j >= 0; j--)
                                        {
                                            if (report.ReportColumns.ElementAt(j).IsData)
                                            {
                                                DataColumns.Add(j);
                                            }
                                        }
                                        if (DataColumns.Count >= 2)
                                        {
                                            decimal var = decimal.Zero;
                                            decimal latest = balances[DataColumns[0]];
                                            decimal previous = balances[DataColumns[1]];
                                            // The two negations give latest minus previous, which
                                            // is flipped back to previous minus latest for
                                            // classifications A and L. For example, latest 120 and
                                            // previous 100 give 20, or -20 for A or L.
                                            var = previous - latest;
                                            var = -var;
                                            if (classification == "A" || classification == "L")
                                            {
                                                var = -var;
                                            }
                                            // The percentage divides by the latest value and
                                            // forces the result to share var's sign: 20 over 120
                                            // gives about 0.1667, and 20 over -120 also gives
                                            // about 0.1667. A zero latest value gives 1 or -1 by
                                            // the sign of var.
                                            if (reportColumn.CalculationType.StartsWith("%"))
                                            {
                                                if (var == decimal.Zero)
                                                {
                                                    balance = decimal.Zero;
                                                }
                                                else if (latest == decimal.Zero)
                                                {
                                                    balance = var > decimal.Zero ? 1 : -1;
                                                }
                                                else
                                                {
                                                    balance = var / latest;
                                                    if ((balance > decimal.Zero && var < decimal.Zero) || (balance < decimal.Zero && var > decimal.Zero))
                                                    {
                                                        balance = -balance;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                balance = var;
                                            }
                                        }
                                    }
                                }
                                else // Handle regular curent data columns
                                {
                                    // In trading account mode, profit and loss lines sum only
                                    // entries whose division is not one of the report's divisions.
                                    if (useTradingAccounts && reportLine.AccountAttributes.location == Location.ProfitAndLoss)
                                    {
                                        balance = ledgers.ElementAt(i).Where(l => l.Account.LineId == reportLine.LineId && report.Divisions.All(d => d.Id != l.Account.DivisionId)).Sum(l => l.Balance); // Balance is just the main trading
                                    }
                                    else if (useTradingAccounts && reportLine.AccountAttributes.location == Location.ProfitAndLoss)
                                    {
                                        balance = ledgers.ElementAt(i).Where(l => l.Account.LineId == reportLine.LineId && l.Account.DivisionId == tradingAccountFilter.Division.Id).Sum(l => l.Balance); // Balance is just this trading account
                                    }
                                    else
                                    {
                                        // Otherwise the balance is the sum of this column's
                                        // filtered entries posted to accounts on this line.
                                        balance = ledgers.ElementAt(i).Where(l => l.Account.LineId == reportLine.LineId).Sum(l => l.Balance);
                                    }
                                }
                                balances[i] = balance;
                            }
                            reportLine.Balances = balances;
                        }
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Unable to calculate balances for " + reportLine.ToString(), e);
                    }
                }
            }

            // Trading rows are appended only now, so they join the percent-of-sales pass and the
            // final ordering.
            reportLines = reportLines.Concat(tradingLines).ToList();

            // Percent of sales reads the Totals of the COAId 40000 row, so it must run after
            // subaccounts are set.
            CalculatePercentOfSales(report, reportLines);

            OptimiseInterestHeaderAppearance(reportLines);

            return reportLines.OrderBy(s => s.SortOrder);
        }

        public void CalculatePercentOfSales(ReportData report, List<ReportLine> reportLines)
        {
            // A row with COAId 40000 is required and serves as salesAccount; without it nothing is
            // calculated and an exception is thrown.
            ReportLine salesAccount = reportLines.FirstOrDefault(x => x.COAId == 40000);
            if (salesAccount == null)
            {
                throw new ArgumentException("Unable to find sales account");
            }
            int i = 0;
            Dictionary<int, decimal> salesCols = new Dictionary<int, decimal>();
            // Each "% of Sales" calculation column at index i above 0 is paired with
            // salesAccount's total in column i-1. Such a column in first position is skipped, and
            // a report with no such column returns early.
            report.ReportColumns.ForEach(c =>
            {
                if (c.IsCalculation && c.CalculationType == "% of Sales" && i > 0)
                {
                    salesCols.Add(i, salesAccount.Totals.ElementAt(i - 1));
                }
                i++;
            });

            if (salesCols.Count == 0)
            {
                // No percent of sales to calculate
                return;
            }

            foreach (var reportLine in reportLines)
            {
                try
                {
                    // Only account lines receive percentages; header and total rows are left
                    // unchanged.
                    if (reportLine.Type == LineType.Line)
                    {
                        foreach (var salesCol in salesCols)
                        {
                            decimal percentOfSales;
                            // The row's value comes from the column just left of the percentage
                            // column, and the result overwrites the percentage column in place.
                            decimal rowValue = reportLine.Balances.ElementAt(salesCol.Key - 1);
                            // A zero sales total or zero row value gives 0. Otherwise the ratio's
                            // sign is forced to match the row value, so 50 against sales of -200
                            // gives 0.25 rather than -0.25.
                            if (salesCol.Value == decimal.Zero || rowValue == decimal.Zero)
                            {
                                percentOfSales = decimal.Zero;
                            }
                            else
                            {
                                percentOfSales = rowValue / salesCol.Value;
                            }

                            if (rowValue > decimal.Zero && percentOfSales < decimal.Zero)
                            {
                                percentOfSales = -percentOfSales;
                            }
                            if (rowValue < decimal.Zero && percentOfSales > decimal.Zero)
                            {
                                percentOfSales = -percentOfSales;
                            }

                            reportLine.Balances[salesCol.Key] = percentOfSales;
                        }
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("Unable to calculate % of sales for " + reportLine, e);
                }
            }
        }

        private void OptimiseInterestHeaderAppearance(List<ReportLine> reportLines)
        {
            // When the COAId 74100 row is missing or empty, the COAId 74000 row and every COA row
            // under it get Natural 1. Built-in COA rows share their COA object as SystemHeader, so
            // this changes the natural value that AccountAttributes reports for them and for rows
            // whose system header is one of them.
            ReportLine headerA = reportLines.FirstOrDefault(h => h.COAId == 74000);
            ReportLine headerB = reportLines.FirstOrDefault(h => h.COAId == 74100);
            if (headerB == null || headerB.IsEmpty)
            {
                if (headerA != null)
                {
                    UpdateNatural(1, headerA);
                }
            }
        }

        private void UpdateNatural(int natural, ReportLine line)
        {
            // Recurses depth first through SubAccounts. Non-COA rows are not changed but their
            // subaccounts are still visited, and a null list ends that branch.
            if (line.Type == LineType.COA)
            {
                line.COA.Natural = natural;
            }

            if (line.SubAccounts == null)
            {
                return;
            }

            foreach (var l in line.SubAccounts)
            {
                UpdateNatural(natural, l);
            }
        }

        public IEnumerable<ReportLine> ReadAllFlat(IEnumerable<ReportLine> reportLines, ReportData report, bool showSubtotals = false, bool keepCon = false, bool editable = false)
        {
            // Expects rows from ReadAll. The showSubtotals, keepCon and editable arguments are not
            // read here.
            EntityType entityType = report.EntityType;

            try
            {
                // The first row with LineId 1 receives current year earnings from the report's
                // RawDataMain. A missing row and a failed calculation both end in the same
                // exception.
                reportLines.Where(l => l.LineId == 1).First().Balances = Totals.CalculateCurrentYearEarnings(report, report.RawDataMain);
            }
            catch
            {
                throw new Exception("Unable to calculate current year earnings. In Melrivex, please select 'Data', 'Maintain Database' prior to trying again.");
            }

            // The ultimate parent headers will be added and it's children will be recursively added
            IEnumerable<ReportLine> headers = reportLines.Where(r => r.COA != null && r.COA.Level == 1);

            // Each level-1 header contributes its GetChildren sequence in header order, and the
            // combined sequence is built lazily with Concat.
            IEnumerable<ReportLine> flatChildren = new List<ReportLine>();
            foreach (ReportLine header in headers)
            {
                flatChildren = flatChildren.Concat(header.GetChildren(entityType));
            }

            // Account lines with MemberOf 0 sit under no header, so they are added after all
            // header subtrees.
            flatChildren = flatChildren.Concat(reportLines.Where(s => s.HasLineId && s.MemberOf == 0));

            return flatChildren;
        }

        public COA GetSystemHeader(COA parent, IEnumerable<COA> coas)
        {
            // Climbs from parent through HeaderId while the COA is user-created and returns the
            // first built-in COA. A null parent or an unmatched HeaderId returns null. For
            // example, user COA 5 with HeaderId 3 returns COA 3 if that one is built-in.
            if (parent == null)
            {
                return null;
            }
            if (parent.IsUserCreated)
            {
                var newParent = coas.Where(c => c.Id == parent.HeaderId).FirstOrDefault();
                return GetSystemHeader(newParent, coas);
            }
            return parent;
        }
    }
}
