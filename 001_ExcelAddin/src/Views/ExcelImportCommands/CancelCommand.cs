/*
 * Closes the Excel import window held by its ExcelImportViewModel without touching the ledgers or
 * dataset; CanExecute comes from CommandBase.
 */
namespace ExcelAddin.Views.ExcelImportCommands
{
    //Excel Import Screen
    class CancelCommand : CommandBase
    {
        private readonly ExcelImportViewModel viewModel;
        public CancelCommand(ExcelImportViewModel _viewModel)
        {
            this.viewModel = _viewModel;
        }

        public override void Execute(object parameter)
        {
            this.viewModel.window.Close();
        }
    }
}
