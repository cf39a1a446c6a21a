/*
 * Lets the user add and remove matching rules: new rules are appended to the view model's Rules
 * list with the next sort order, and deleted rules are removed from the repository and the list.
 */
using Melrivex.Common;
using System.Linq;

namespace Melrivex.Views.MatchingRulesView
{
    class AddRuleCommand : CommandBase
    {
        readonly MatchingRulesViewModel ViewModel;

        public AddRuleCommand(MatchingRulesViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            MatchingRule r = new MatchingRule { IsUserCreated = true };
            // Next order is one past the current maximum, not the count: orders 3 and 7 give 8,
            // and an empty list gives 1.
            r.SortOrder = ViewModel.Rules.Count == 0 ? 1 : ViewModel.Rules.Max(sr => sr.SortOrder) + 1;
            ViewModel.Rules.Add(r);
            ViewModel.thisScreen.RulesDataGrid.ScrollIntoView(r);
        }
    }
}
