/*
 * Opens a modal SourceView, owned by the main window, for the Source passed as the parameter. The
 * dialog edits that same object, so nothing is added to the list here. Errors are reported and
 * shown on the view's window.
 */
using System;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using System.Windows;

namespace Melrivex.Views.Sources
{
    public class EditSourceCommand : CommandBase
    {
        private readonly SourcesViewModel ViewModel;
        
        public EditSourceCommand(SourcesViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                var source = parameter as Source;
                // A parameter that is not a Source does nothing; CanExecute already disables the
                // command in that case.
                if (source != null)
                {
                    var window = new SourceView(source);
                    window.ShowInTaskbar = false;
                    window.Owner = Application.Current.MainWindow;
                    window.ShowDialog();
                }


            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (ViewModel.Window != null)
                {
                    DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to perform action, " + ex.Message);
                }
            }
        }

        public override bool CanExecute(object parameter)
        {
            return parameter as Source != null;
        }
    }
}
