/*
 * Saves the dataset held by a detail view model and lets journal creation go ahead only for a
 * dataset that has a source, is valid and has been saved. Save checks for a source change, ends
 * editing and saves the dataset. For a group dataset it also updates the child group links.
 * SaveBeforeProceedingWithJournals shows a message and stops when a check fails, offers to save a
 * new dataset, and reopens editing after saving.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using Task = System.Threading.Tasks.Task;

namespace Melrivex.Views.DataSetsDetail
{
    public class CommonDataSetsDetailCommands
    {
        private readonly DataSetsDetailViewModel _viewModel;

        public CommonDataSetsDetailCommands(DataSetsDetailViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public async Task Save()
        {
            // Save returns without saving when TestForChangeSource returns false.
            if (!await _viewModel.TestForChangeSource())
                return;

            var dataset = _viewModel.DataSet;
            dataset.EndEdit();

            var sucess = new DataSetsRepository().Save(dataset, true, null);

            if (dataset.IsGroupDataSet)
            {
                var groupRepo = new DataSetGroupRepository();
                // The child group list is written even when the dataset save failed, because the
                // failure is thrown only afterwards.
                groupRepo.BulkUpdateChildDataSetsList(
                    _viewModel.ChildDataSetGroups, 
                    dataset.Id, false);
            }

            if (!sucess)
                throw new Exception("Failed to save dataset");
        }

        public async Task<bool> SaveBeforeProceedingWithJournals()
        {
            if (_viewModel.DataSet.SourceId.IsNullOrZero())
            {
                // With no Window the check still returns false, but no message is shown.
                if (_viewModel.Window != null)
                    await _viewModel.Window.ShowMessageAsync("Select Source",
                        "You must select a source for this dataset prior to creating a new journal");

                return false;
            }

            if (!_viewModel.validationItem.IsValid())
            {
                if (_viewModel.Window != null)
                    await _viewModel.Window.ShowMessageAsync("Invalid dataset",
                        "The dataset is not valid, please fix the following errors before trying to add a journal. " +
                        _viewModel.validationItem.ValidationErrors());

                return false;
            }

            // An Id of 0 marks an unsaved dataset; with no Window this falls through and returns
            // true without saving.
            if (_viewModel.DataSet.Id == 0 && _viewModel.Window != null)
            {
                var saveResult = await _viewModel.Window.ShowMessageAsync("Save Dataset",
                    "You must save this dataset before creating journals, would you like to save now?",
                    MessageDialogStyle.AffirmativeAndNegative);

                if (saveResult == MessageDialogResult.Affirmative)
                {
                    await Save();
                    // Reopens the editing that Save ended with EndEdit; if Save throws, the
                    // exception propagates and this is skipped.
                    _viewModel.DataSet.BeginEdit();
                    return true;
                }
                else return false;
            }
            return true;
        }
    }
}
