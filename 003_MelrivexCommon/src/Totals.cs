/*
 * Builds total report lines and wraps each one in a new ReportLine. Subtotals take their balances
 * and attributes from a linked account line, or from caller values for an isolated subtotal with a
 * synthetic header. Major totals compute each column by summing RawData balances of chosen
 * classifications, some adding the Totals of specific account ids, and set visibility from whether
 * certain account lines are empty. Net profit uses CalculateCurrentYearEarnings, which sums every
 * profit-and-loss line per column.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melrivex.Common
{
    public static class Totals
    {
        public static ReportLine CreateSubTotal(ReportLine reportLine, EntityType entityType, string nameOverride = null, string formatOverride = null)
        {
            if (reportLine == null)
            {
                throw new Exception("Cannot create a subtotal for a null ReportLine");
            }

            // only create subtotals for COA lines
            if (!reportLine.HasCOAId)
            {
                // Returns null instead of a line when the source has no COA id, so callers must
                // check the result.
                return null;
            }

            var tl = new TotalLine(reportLine.ReportData);
            // This default name is replaced below only by a non-empty nameOverride; null and empty
            // both keep it.
            tl.Name = "Total " + reportLine.GetAccountName(entityType);
            tl.Balances = reportLine.Totals;
            // An empty source line yields a hidden subtotal.
            tl.IsVisible = !reportLine.IsEmpty;

            if (!string.IsNullOrEmpty(nameOverride))
            {
                tl.Name = nameOverride;
            }

            tl.FormatOverride = formatOverride;
            tl.TotalType = TotalType.SubTotal;

            // be sure to seed the new line with the natural value of the linked reportline
            AccountAttributes aa = ImportUtils.AttributesFromClass(reportLine.SystemHeader.ClassificationId);
            aa.natural = reportLine.SystemHeader.Natural;
            tl.AccountAttributes = aa;
            tl.LinkedHeader = reportLine;

            return new ReportLine(reportLine.ReportData, tl);
        }

        /// <summary>
        /// Nothing is derived from account data: the caller supplies attributes, name and format,
        /// and the line is always visible. The linked header is a new Total-type line built from an
        /// empty Sorting.
        /// </summary>
        public static ReportLine CreateIsolatedSubTotal(ReportData reportData, AccountAttributes accountAttributes, string name, string format)
        {
            if (reportData == null)
            {
                throw new Exception("Cannot create an isolated subtotal where the ReportData object provided is null");
            }

            var tl = new TotalLine(reportData);
            tl.IsVisible = true;
            tl.Name = name;
            tl.FormatOverride = format;
            tl.TotalType = TotalType.SubTotal;
            tl.AccountAttributes = accountAttributes;
            tl.LinkedHeader = new ReportLine(reportData, new Sorting());
            tl.LinkedHeader.ReportData = reportData; // cannot rely on constructor because this line only accepts IReportSource
            tl.LinkedHeader.Type = LineType.Total;
            // The same accountAttributes value is given to both the total and its header.
            tl.LinkedHeader.AccountAttributes = accountAttributes;

            return new ReportLine(reportData, tl);
        }

        /// <summary>
        /// Each case builds totalValues one column at a time; Sum runs inside the loop, so every
        /// lambda reads the current i. An enum value the switch does not handle leaves Balances
        /// unset (zeros on first read) and the line hidden, as IsVisible keeps its default false.
        /// </summary>
        public static ReportLine CreateMajorTotal(MajorTotals totalType, ReportLine parent)
        {
            // parent is dereferenced at once, and its ReportData supplies the column count for
            // every case.
            var tl = new TotalLine(parent.ReportData);
            tl.ReportData = parent.ReportData;
            tl.TotalType = TotalType.MajorTotal;
            tl.LinkedHeader = parent;


            var totalValues = new decimal[tl.ReportData.ColumnsCount];

            tl.Name = totalType.GetDescription();

            switch (totalType)
            {
                case MajorTotals.NetAssets:

                    // Example: with two columns and raw lines A {100, 80} and L {-30, -20}, the
                    // result is {70, 60}.
                    for (int i = 0; i < tl.ReportData.ColumnsCount; i++)
                    {
                        totalValues[i] =
                            tl.ReportData.RawData.Where(sa => sa.SystemHeader.ClassificationId == "A" || sa.SystemHeader.ClassificationId == "L")
                              .Sum(sa => sa.Balances[i]);
                    }

                    tl.Balances = totalValues;
                    tl.IsVisible = true;
                    // Each case fixes its own attributes; natural is 1 here and -1 for every
                    // profit-and-loss total below.
                    tl.AccountAttributes = new AccountAttributes { classification = "L", location = Location.BalanceSheet, natural = 1 };
                    break;

                case MajorTotals.GrossProfit:

                    for (int i = 0; i < tl.ReportData.ColumnsCount; i++)
                    {
                        totalValues[i] =
                            tl.ReportData.RawData.Where(sa => sa.SystemHeader.ClassificationId == "R" || sa.SystemHeader.ClassificationId == "C")
                              .Sum(sa => sa.Balances[i]);
                    }

                    tl.Balances = totalValues;
                    // Hidden when account 50000 is empty; shown if no raw line has that id.
                    tl.IsVisible = !(tl.ReportData.RawData.Where(sa => sa.COAId == 50000).FirstOrDefault()?.IsEmpty ?? false);
                    tl.AccountAttributes = new AccountAttributes { classification = "C", location = Location.ProfitAndLoss, natural = -1 };
                    break;

                case MajorTotals.ProfitFromOperations:

                    for (int i = 0; i < tl.ReportData.ColumnsCount; i++)
                    {
                        // Same sum as gross profit, plus classification X.
                        totalValues[i] =
                            tl.ReportData.RawData.Where(sa => sa.SystemHeader.ClassificationId == "R" || sa.SystemHeader.ClassificationId == "C" || sa.SystemHeader.ClassificationId == "X")
                              .Sum(sa => sa.Balances[i]);
                    }

                    tl.Balances = totalValues;
                    // Hidden when both the 71000 and 72000 lines are present and empty, or when
                    // every column totals zero. Example: balances {0, 0} hide the line even if
                    // those accounts hold data.
                    tl.IsVisible = tl.ReportData.RawData.Count(sa => (sa.COAId == 71000 || sa.COAId == 72000) && sa.IsEmpty) != 2 &&
                                   tl.Balances.Any(b => b != 0);
                    tl.AccountAttributes = new AccountAttributes { classification = "X", location = Location.ProfitAndLoss, natural = -1 };
                    break;

                case MajorTotals.EBITDA:

                    for (int i = 0; i < tl.ReportData.ColumnsCount; i++)
                    {
                        decimal value =
                            tl.ReportData.RawData.Where(sa => sa.SystemHeader.ClassificationId == "R" || sa.SystemHeader.ClassificationId == "C" || sa.SystemHeader.ClassificationId == "X")
                              .Sum(sa => sa.Balances[i]);

                        // Adds Totals, not Balances, of accounts 71000 and 72000 to the
                        // classification sum.
                        value +=
                            tl.ReportData.RawData.Where(sa => sa.COAId == 71000 || sa.COAId == 72000)
                              .Sum(sa => sa.Totals[i]);

                        totalValues[i] = value;
                    }

                    tl.Balances = totalValues;
                    // Shown unless exactly one empty 73000 line exists; no 73000 line, or a
                    // non-empty one, keeps it visible.
                    tl.IsVisible = tl.ReportData.RawData.Count(sa => sa.COAId == 73000 && sa.IsEmpty) != 1;
                    tl.AccountAttributes = new AccountAttributes { classification = "O", location = Location.ProfitAndLoss, natural = -1 };
                    break;

                case MajorTotals.EBIT:
                    for (int i = 0; i < tl.ReportData.ColumnsCount; i++)
                    {
                        decimal value =
                            tl.ReportData.RawData.Where(sa => sa.SystemHeader.ClassificationId == "R" || sa.SystemHeader.ClassificationId == "C" || sa.SystemHeader.ClassificationId == "X")
                              .Sum(sa => sa.Balances[i]);

                        // Adds the totals of accounts 71000, 72000 and 73000, as in the other
                        // cases.
                        value +=
                            tl.ReportData.RawData.Where(sa => sa.COAId == 71000 || sa.COAId == 72000 || sa.COAId == 73000)
                              .Sum(sa => sa.Totals[i]);

                        totalValues[i] = value;
                    }

                    tl.Balances = totalValues;
                    // Same visibility rule as EBITDA, keyed on account 74000.
                    tl.IsVisible = tl.ReportData.RawData.Count(sa => sa.COAId == 74000 && sa.IsEmpty) != 1;
                    tl.AccountAttributes = new AccountAttributes { classification = "O", location = Location.ProfitAndLoss, natural = -1 };
                    break;

                case MajorTotals.EarningsBeforeTax:

                    for (int i = 0; i < tl.ReportData.ColumnsCount; i++)
                    {
                        decimal value =
                            tl.ReportData.RawData.Where(sa => sa.SystemHeader.ClassificationId == "R" || sa.SystemHeader.ClassificationId == "C" || sa.SystemHeader.ClassificationId == "X")
                              .Sum(sa => sa.Balances[i]);

                        // Adds one more account, 74000, to the set used for EBIT.
                        value +=
                            tl.ReportData.RawData.Where(sa => sa.COAId == 71000 || sa.COAId == 72000 || sa.COAId == 73000 || sa.COAId == 74000)
                              .Sum(sa => sa.Totals[i]);

                        totalValues[i] = value;
                    }

                    tl.Balances = totalValues;
                    // Same visibility rule, keyed on account 76000.
                    tl.IsVisible = tl.ReportData.RawData.Count(sa => sa.COAId == 76000 && sa.IsEmpty) != 1;
                    tl.AccountAttributes = new AccountAttributes { classification = "O", location = Location.ProfitAndLoss, natural = -1 };
                    break;

                case MajorTotals.NetProfit:
                    // Computed from RawData, so only lines with ProfitAndLoss location count.
                    tl.Balances = CalculateCurrentYearEarnings(tl.ReportData, tl.ReportData.RawData);

                    // if every amount is a loss, display Loss
                    if (tl.Balances.All(b => b > 0))
                    {
                        // Also runs when there are no columns, since All is true on an empty
                        // array; only the word Profit in the description changes.
                        tl.Name = tl.Name.Replace("Profit", "Loss");
                    }
                    // if only some amounts are a loss, display Profit/(Loss)
                    else if (tl.Balances.Any(b => b > 0))
                    {
                        // Example: balances {5, -3} append /(Loss); {-5, -3} match neither branch
                        // and keep the description.
                        tl.Name += "/(Loss)";
                    }

                    tl.IsVisible = true;
                    tl.AccountAttributes = new AccountAttributes { classification = "O", location = Location.ProfitAndLoss, natural = -1 };
                    break;
            }

            return new ReportLine(parent.ReportData, tl);
        }

        /// <summary>Returns the total of all PL items for all years.
        /// Note this is calculated from the data reports pass in, in case certain lines (mainly header lines) discarded from the report previous to calling this function.
        /// </summary>
        /// <param name="reportData">A pointer to the ReportData</param>
        /// <param name="reportLines">A list of all the reportlines</param>
        /// <returns>An array of decimal totals. The array will be the length of the ColumnsCount property in the ReportData object.</returns>
        public static decimal[] CalculateCurrentYearEarnings(IReportSource reportData, IEnumerable<ReportLine> reportLines)
        {
            if (reportData == null)
            {
                throw new ArgumentException("Require report data object when calculating current year earnings");
            }

            if (reportLines == null)
            {
                throw new ArgumentException("Require a list of report lines to calculate current year earnings");
            }

            // Both arguments throw ArgumentException when null; the result has one entry per
            // column, in column order.
            var currentYearEarnings = new decimal[reportData.ColumnsCount];

            // calculate this year's earnings (P&L total) for each column
            for (int i = 0; i < reportData.ColumnsCount; i++)
            {
                // Each line's Balances needs at least ColumnsCount entries for this indexing.
                // Example: P&L lines {-500, -300} and {200, 100} give {-300, -200}.
                currentYearEarnings[i] =
                    reportLines.Where(sa => sa.AccountAttributes.location == Location.ProfitAndLoss)
                               .Sum(sa => sa.Balances[i]);
            }
            return currentYearEarnings;
        }
    }
}
