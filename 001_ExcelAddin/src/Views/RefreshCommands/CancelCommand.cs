/*
 * Closes the refresh window held by its RefreshViewModel without reloading any data; CanExecute
 * comes from CommandBase.
 */
using ExcelAddin.Common;

namespace ExcelAddin.Views.RefreshCommands
{
    class CancelCommand : CommandBase
    {
        private readonly RefreshViewModel viewModel;
        public CancelCommand(RefreshViewModel _viewModel)
        {
            this.viewModel = _viewModel;
        }

        public override void Execute(object parameter)
        {
            viewModel.window.Close();
        }
    }
}
