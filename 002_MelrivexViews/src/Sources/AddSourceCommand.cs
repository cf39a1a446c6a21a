/*
 * Opens a modal SourceView for a new Source, but only after AppState.RequireLogin succeeds. If the
 * dialog leaves the source with a nonzero Id, the source is added to the SourcesViewModel list.
 * When the view's dataset has no source yet, the new source is also selected.
 */
using System;
using System.Linq;
using System.Windows;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;

namespace Melrivex.Views.Sources
{
    public class AddSourceCommand : CommandBase
    {
        private readonly SourcesViewModel ViewModel;
        
        public AddSourceCommand(SourcesViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                if (!AppState.RequireLogin())
                {
                    return;
                }

                var source = new Source(true);
                var window = new SourceView(source);
                window.ShowInTaskbar = false;
                window.Owner = Application.Current.MainWindow;
                window.ShowDialog();

                // A nonzero Id after ShowDialog returns is taken as a saved source. For example,
                // with three stored sources plus the direct one (Count 4), the new source goes to
                // index 3 and the direct source stays last.
                if (source.Id != 0)
                {
                    // Insert the newly created source before the "direct" source
                    ViewModel.Sources.Insert(ViewModel.Sources.Count() - 1, source);
                }

                if (source.Id != 0 && ViewModel.Dataset != null && ViewModel.Dataset.SourceId.IsNullOrZero())
                {
                    // The selectedSource setter also writes Dataset.Source and raises
                    // ShowSelectMessage.
                    ViewModel.selectedSource = source;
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
    }
}
