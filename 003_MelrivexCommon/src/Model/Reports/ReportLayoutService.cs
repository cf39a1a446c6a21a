/*
 * Applies layout rules fetched from the cloud repository to report sorting rows. Each
 * chart-of-accounts layout record is set to expanded, rolled up, or rolled up with a note. For
 * each rule, in the order returned, the service picks the rows in scope, checks each row's child
 * count against the rule, and updates the layout record in place. A later rule that reaches the
 * same row overwrites what an earlier one set.
 */
using Melrivex.Common.Cloud.Repositories;
using Melrivex.Common.DTOs.SmartWorkpapers.Enums;
using Melrivex.Common.DTOs.SmartWorkpapers.Melrivex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melrivex.Common.Model.Reports
{
    public class ReportLayoutService
    {
        private readonly LayoutRulesCloudRepository _rulesCloudRepository;

        public ReportLayoutService()
        {
            _rulesCloudRepository = new LayoutRulesCloudRepository();
        }

        public async Task ApplyLayoutRules(IEnumerable<Sorting> sorting)
        {
            // The rows are materialized once, so every rule selects from and changes the same
            // objects.
            sorting = sorting.ToList();

            var rules = await _rulesCloudRepository.GetRules();

            foreach (var rule in rules)
            {
                // A rule without an account applies to every chart row except the level-1 header.
                var accountsInScope = rule.Account == null ? GetAll(sorting) : GetForAccount(sorting, rule.Account.AccountNo, rule.ActOnSubAccounts);

                foreach (var account in accountsInScope)
                {
                    // A row whose ChildAccounts is null counts as having 0 children. For example,
                    // GreaterThan with NoOfChildren 0 matches a row with 3 children.
                    if (CompliesWithChildCriteria(rule.WhereChildren, account.ChildAccounts == null ? 0 : account.ChildAccounts.Count(), rule.NoOfChildren))
                    {
                        Action(account, rule.Mode);
                    }
                }
            }
        }

        /// <summary>
        /// Rows without a chart entry or layout record are left unchanged, and any mode other than
        /// the three listed changes nothing. Exceptions are swallowed, so a failure on one row does
        /// not stop the others.
        /// </summary>
        private void Action(Sorting sorting, LayoutRuleMode mode)
        {
            try
            {
                if (sorting.COA == null || sorting.COA.LayoutRecord == null)
                {
                    return;
                }

                switch (mode)
                {
                    case LayoutRuleMode.Expand:
                        sorting.COA.LayoutRecord.IsExpanded = true;
                        sorting.COA.LayoutRecord.IncludeNote = false;
                        break;
                    case LayoutRuleMode.RollUp:
                        sorting.COA.LayoutRecord.IsExpanded = false;
                        sorting.COA.LayoutRecord.IncludeNote = false;
                        break;
                    case LayoutRuleMode.RollUpWithNote:
                        sorting.COA.LayoutRecord.IsExpanded = false;
                        sorting.COA.LayoutRecord.IncludeNote = true;
                        break;
                }
            }      
            catch
            {
                // Do nothing, there might not be a layout record
            }
        }

        private IEnumerable<Sorting> GetAll(IEnumerable<Sorting> sorting)
        {
            return sorting.Where(s => s.Type == LineType.COA && s.COA != null && s.COA.Level != 1); // Skip the main header 
        }

        private IEnumerable<Sorting> GetForAccount(IEnumerable<Sorting> sorting, int id, bool includeSubAccounts)
        {
            // The rule's account number is matched against COAId, and an unknown account yields no
            // rows. When includeSubAccounts is set, the rows come from GetChildren, limited to
            // chart rows.
            var account = sorting.FirstOrDefault(s => s.COAId == id);
            if (account == null)
            {
                return Enumerable.Empty<Sorting>();
            }

            if (includeSubAccounts)
            {
                return account.GetChildren().Where(s => s.Type == LineType.COA && s.COA != null);
            }

            return new List<Sorting> { account };
        }

        /// <summary>
        /// Comparisons on int? are lifted, so a null value2 makes every operator false except
        /// Unspecified. Unknown operators also return false.
        /// </summary>
        private bool CompliesWithChildCriteria(ComparisonOperator comparison, int? value1, int? value2)
        {
            switch (comparison)
            {
                case ComparisonOperator.LessThan:
                    return value1 < value2;
                case ComparisonOperator.LessThanOrEqualTo:
                    return value1 <= value2;
                case ComparisonOperator.EqualTo:
                    return value1 == value2;
                case ComparisonOperator.GreaterThanOrEqualTo:
                    return value1 >= value2;
                case ComparisonOperator.GreaterThan:
                    return value1 > value2;
                case ComparisonOperator.Unspecified:
                    return true;
                default:
                    return false;
            }
        }
    }
}
