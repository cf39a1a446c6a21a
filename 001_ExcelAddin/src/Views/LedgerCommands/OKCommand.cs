/*
 * Closes the ledger window held by its LedgerViewModel; CanExecute comes from CommandBase.
 */
namespace ExcelAddin.Views.LedgerCommands
{
    class OKCommand : CommandBase
    {
        private readonly LedgerViewModel viewModel;
        public OKCommand(LedgerViewModel _viewModel)
        {
            this.viewModel = _viewModel;
        }

        public override void Execute(object parameter)
        {
            viewModel.window.Close();

        }
    }
}
