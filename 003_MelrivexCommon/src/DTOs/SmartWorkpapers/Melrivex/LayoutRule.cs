/*
 * One layout rule: its position in SortOrder, its mode, an optional account by id, and a condition
 * that compares the number of child accounts using WhereChildren and NoOfChildren.
 */
using System;
using Melrivex.Common.DTOs.SmartWorkpapers.Enums;

namespace Melrivex.Common.DTOs.SmartWorkpapers.Melrivex
{
    public class LayoutRule
    {
        public int Id { get; set; }
        public int SortOrder { get; set; }
        public LayoutRuleMode Mode { get; set; }
        public Guid? AccountId { get; set; }
        public bool ActOnSubAccounts { get; set; }
        public ComparisonOperator WhereChildren { get; set; }
        public int? NoOfChildren { get; set; }
        public Account Account { get; set; }
        public string RuleDescription { get; set; }

    }
}
