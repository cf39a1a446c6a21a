/*
 * Deletes a matching rule by removing it from storage first and then from the view model's Rules
 * collection.
 */
using System.Collections.Generic;
using Melrivex.Common;


namespace Melrivex.Views.MatchingRulesView
{
    class DeleteRuleCommand : CommandBase
    {
        readonly MatchingRulesViewModel _viewModel;

        public DeleteRuleCommand(MatchingRulesViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            // The parameter must be a MatchingRule, or the cast throws; if Delete throws, the rule
            // stays in the list.
            MatchingRule r = (MatchingRule)parameter;

            new MatchingRuleRepository().Delete(r);

            _viewModel.Rules.Remove(r);
        }
    }
}
