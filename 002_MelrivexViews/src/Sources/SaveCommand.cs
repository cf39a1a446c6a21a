/*
 * Commits the source's pending edits with EndEdit, stores the source through SourceRepository and
 * closes the SourceView bound to this view model. The command is enabled only while Source.IsValid
 * returns true.
 */
using System;
using System.Windows;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;

namespace Melrivex.Views.Sources
{
    public class SaveCommand : CommandBase
    {
        private readonly SourceViewModel ViewModel;

        public SaveCommand(SourceViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                ViewModel.Source.EndEdit();

                var sourceRepository = new SourceRepository();
                sourceRepository.Save(ViewModel.Source);

                // Closing the window raises SourceView's Closing event, so OnWindowClosing calls
                // Source.CancelEdit after the EndEdit and Save above.
                foreach (Window window in Application.Current.Windows)
                {
                    if (window.DataContext == ViewModel)
                    {
                        window.Close();
                    }
                }

            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (ViewModel.Window != null)
                {
                    DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to perform action: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// SourceViewModel calls CommandManager.InvalidateRequerySuggested when FileName,
        /// AccountSystem or Name changes, so this check is re-run then.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            return ViewModel.Source.IsValid();
        }
    }
}
