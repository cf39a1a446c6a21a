/*
 * Discards the source's pending edits with CancelEdit, then closes every open window whose
 * DataContext is this SourceViewModel. Failures are reported, and shown in a dialog when a window
 * is set.
 */
using System;
using System.Windows;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;

namespace Melrivex.Views.Sources
{
    public class CancelCommand : CommandBase
    {
        private readonly SourceViewModel ViewModel;

        public CancelCommand(SourceViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                ViewModel.Source.CancelEdit();

                foreach (Window window in Application.Current.Windows)
                {
                    // Reference comparison: SourceView sets its DataContext to the SourceViewModel
                    // it creates, so this finds that window.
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
    }
}
