/*
 * Deletes the Source passed as the command parameter. It asks for confirmation when the view has a
 * window, then purges the source's unused accounts, deletes the source through SourceRepository,
 * removes it from the list and detaches the view's dataset from it. An InvalidOperationException
 * is shown as the source still being linked to a dataset. Any other failure is reported and shown
 * on AppState.MainWindow.
 */
using System;
using System.Windows;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;

namespace Melrivex.Views.Sources
{
    public class DeleteSourceCommand : CommandBase
    {
        private readonly SourcesViewModel ViewModel;
        
        public DeleteSourceCommand(SourcesViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        /// <summary>
        /// async void lets the confirmation dialog be awaited; exceptions thrown after the await
        /// still land in this method's catch blocks.
        /// </summary>
        public async override void Execute(object parameter)
        {
            try
            {
                // Without a window no confirmation is asked, and the deletion goes ahead directly.
                if (ViewModel.Window != null)
                {
                    if (ViewModel.Window != null)
                    {
                        var dialogSettings = new MetroDialogSettings()
                        {
                            AffirmativeButtonText = "Yes",
                            NegativeButtonText = "Cancel"
                        };

                        var confirmResult = await DialogManager.ShowMessageAsync(ViewModel.Window, 
                            "Confirm Delete", 
                            "Are you sure you want to delete this source and all associated data? This action cannot be undone.", 
                            MessageDialogStyle.AffirmativeAndNegative, 
                            dialogSettings);

                        // Any result other than Affirmative, such as the Cancel button, returns
                        // here before anything is changed.
                        if (confirmResult != MessageDialogResult.Affirmative)
                        {
                            return;
                        }
                    }
                }

                var source = parameter as Source;

                // The source's unused accounts are purged before the source itself is deleted.
                var repo = new AccountsRepository();
                repo.PurgeUnusedAccounts(source);

                var sourceRepo = new SourceRepository();
                sourceRepo.Delete(source);

                // Removing the source raises CollectionChanged, which refreshes NoSources and
                // ShowSelectMessage.
                ViewModel.Sources.Remove(source);

                // A dataset on this view that uses this source has SourceId reset to 0. It is
                // written back only when already stored (Id not 0).
                if (ViewModel.Dataset != null && ViewModel.Dataset.SourceId == source.Id)
                {
                    ViewModel.Dataset.SourceId = 0;

                    if (ViewModel.Dataset.Id != 0)
                    {
                        var datasetRepo = new DataSetsRepository();
                        datasetRepo.Update(ViewModel.Dataset);
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // An InvalidOperationException from the steps above is taken to mean the source is
                // still used by a dataset; it is not passed to AppState.Report.
                if (ViewModel.Window != null)
                {
                    DialogManager.ShowMessageAsync(ViewModel.Window, "Source in Use", "This source is linked to a dataset. Please delete all datasets that use this source, or change their source to another, prior to deleting this source.");
                }
                else
                {
                    MessageBox.Show("This source is linked to a dataset. Please delete all datasets that use this source, or change their source to another, prior to deleting this source.", "Can't delete");
                }
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (AppState.MainWindow != null)
                {
                    DialogManager.ShowMessageAsync(AppState.MainWindow, "Error", "Failed to perform action, " + ex.Message);
                }
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Enabled only when the parameter is a Source.
            return parameter as Source != null;
        }
    }
}
