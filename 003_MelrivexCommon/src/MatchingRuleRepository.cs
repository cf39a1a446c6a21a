/*
 * Applies the stored matching rules to the sorting rows of lines in "Auto" mode. Each matched line
 * gets its rule's COA code, and its row moves after the last child of its parent row. The new
 * order is saved in one BulkReorder call. Rules run in ascending SortOrder over the same line
 * objects, so a later rule that matches a line overrides an earlier one.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;

namespace Melrivex.Common
{
    public sealed class MatchingRuleRepository : SortRepository<MatchingRule>
    {
        public MatchingRuleRepository() : base("MatchingRules") { }

        #region Linkage Functions

        public void ApplyMatching()
        {
            // Run all new lines through the matching process with all rules

            // Object Load
            SortingRepository sortRep = new SortingRepository();
            var tmpRules = base.ReadAll(true).OrderBy(s => s.SortOrder).ToList();
            var tmpRows = new SortingRepository().ReadAll().OrderBy(s => s.SortOrder).ToList();
            var tmpLines = tmpRows.Where(s => s.Line != null).OrderBy(s => s.SortOrder).ToList();
            if (tmpLines != null)
            {
                tmpLines = tmpLines.Where(s => s.Line.MatchMode == "Auto").ToList();
            }

            // Object iteration
            Sorting sAfter;
            if (tmpLines == null) return;
            foreach (MatchingRule rule in tmpRules)
            {
                IEnumerable<Sorting> tmpMatches = null;
                if (rule.CompareString == "*")
                {
                    // A "*" rule matches every Auto line of its classification; like the other
                    // modes, it skips lines already coded to the rule's COAId.
                    tmpMatches = tmpLines.Where(l => l.Line.ClassificationId == rule.ClassificationId && l.Line.COAId != rule.COAId);
                }
                else
                {
                    // An unrecognised MatchMode leaves tmpMatches null, so the rule changes
                    // nothing. Comparisons ignore case: "Begins With" with "rent" matches the name
                    // "Rental Income".
                    switch(rule.MatchMode) 
                    {
                        case "Anywhere":
                            tmpMatches = tmpLines.Where(l => GetMatchValue(l.Line,rule).Contains(rule.CompareString.ToLowerInvariant()) && l.Line.ClassificationId == rule.ClassificationId && l.Line.COAId != rule.COAId);
                            break;
                        case "Begins With":
                            tmpMatches = tmpLines.Where(l => GetMatchValue(l.Line,rule).ToLower().StartsWith(rule.CompareString.ToLowerInvariant()) && l.Line.ClassificationId == rule.ClassificationId && l.Line.COAId != rule.COAId);
                            break;
                        case "Ends With":
                            tmpMatches = tmpLines.Where(l => GetMatchValue(l.Line,rule).ToLower().EndsWith(rule.CompareString.ToLowerInvariant()) && l.Line.ClassificationId == rule.ClassificationId && l.Line.COAId != rule.COAId);
                            break;
                    }
                }
                if (tmpMatches != null && tmpMatches.Count() != 0)
                {
                    foreach (Sorting line in tmpMatches)
                    {
                        // MatchRuleId records which rule set the COA code.
                        line.Line.COAId = rule.COAId;
                        line.Line.MatchRuleId = rule.Id;
                        line.SortOrder = 0;
                        // sAfter is the last child of the row whose COAId equals this row's
                        // MemberOf; the row takes the next SortOrder and moves to just after
                        // sAfter in tmpRows.
                        sAfter = sortRep.ReadAllChildren(tmpRows.FirstOrDefault(s => s.COAId == line.MemberOf)).LastOrDefault();
                        line.SortOrder = sAfter.SortOrder + 1;
                        tmpRows.Remove(line);
                        tmpRows.Insert(tmpRows.IndexOf(sAfter) + 1, line);
                    }
                }
            }
            // Object save
            sortRep.BulkReorder(tmpRows);
        }

        /// <summary>
        /// Lowercases with the invariant culture so the callers can compare it against lowercased
        /// compare text.
        /// </summary>
        private string GetMatchValue(Line line, MatchingRule rule)
        {
            if(rule.MatchType == MatchType.AccountName)
            {
                return line.AccountName.ToLowerInvariant();
            }
            else
            {
                return line.AccountNo.ToLowerInvariant();
            }
        }
        #endregion Linkage Functions
    }
}
