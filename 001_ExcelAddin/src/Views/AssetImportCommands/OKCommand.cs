/*
 * Closes the asset import window held by the AssetImportViewModel when executed, and leaves
 * CanExecute to CommandBase.
 */
namespace ExcelAddin.Views.AssetImportCommands
{
    class OKCommand : CommandBase
    {
        private readonly AssetImportViewModel ViewModel;
        public OKCommand(AssetImportViewModel viewModel)
        {
            this.ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            this.ViewModel.window.Close();
        }
    }
}
