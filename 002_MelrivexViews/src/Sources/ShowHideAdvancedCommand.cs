/*
 * Toggles ShowAdvanced; its setter also raises AdvancedButtonText, so the button label switches
 * between show and hide.
 */
namespace Melrivex.Views.Sources
{
    public class ShowHideAdvancedCommand : CommandBase
    {
        private readonly SourceViewModel ViewModel;
        
        public ShowHideAdvancedCommand(SourceViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            ViewModel.ShowAdvanced = !ViewModel.ShowAdvanced;
        }
    }
}
