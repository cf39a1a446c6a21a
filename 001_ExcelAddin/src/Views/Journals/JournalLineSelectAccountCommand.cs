/*
 * Command that keeps a reference to the JournalViewModel passed to its constructor and inherits
 * CanExecute from CommandBase.
 */
using Melrivex.Common;

namespace ExcelAddin.Views.Journals
{
    class JournalLineSelectAccountCommand : CommandBase
    {
        private readonly JournalViewModel _viewModel;
        public JournalLineSelectAccountCommand(JournalViewModel viewModel)
        {
            this._viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
        }


    }
}
