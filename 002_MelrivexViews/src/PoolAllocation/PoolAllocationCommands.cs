/*
 * Holds the commands bound to the pool-allocation view model. AllocateCommand asks for
 * confirmation and then, on a background task, moves each selected asset's taxation and/or
 * accounting depreciation group into the chosen pool, recalculates its records and bulk-saves the
 * assets. After that it refreshes the view model's assets and sets IsAllocated. OKCommand reads
 * IsAllocated to decide the dialog result as it closes the window. The select and unselect
 * commands set IsSelected on every asset.
 */
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Melrivex.Views.PoolAllocation
{
    class OKCommand : CommandBase
    {
        private readonly PoolAllocationViewModel ViewModel;

        public OKCommand(PoolAllocationViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override async void Execute(object parameter)
        {
            // Scans all open application windows and closes only those whose DataContext is this
            // view model.
            foreach (Window window in Application.Current.Windows)
            {
                if (window.DataContext == ViewModel)
                {
                    // A true DialogResult is reported only after a completed allocation. Otherwise
                    // the window just closes.
                    if (ViewModel.IsAllocated)
                        window.DialogResult = true;
                    window.Close();
                }
            }
        }
    }

    class AllocateCommand : CommandBase
    {
        private readonly PoolAllocationViewModel ViewModel;

        public AllocateCommand(PoolAllocationViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override async void Execute(object parameter)
        {
            ProgressDialogController controller = null;
            try
            {
                // This is a deferred query, so the IsSelected filter runs when UpdateAssetsToPool
                // enumerates it on the background task, not at this point.
                var assets = ViewModel.Assets.Where(a => a.IsSelected);

                var result = await DialogManager.ShowMessageAsync(
                    ViewModel.Window, "Confirm",
                    "Are you sure you want to allocate the selected assets to the " +
                    ViewModel.Pool.GetDescription() +
                    " in the " + ViewModel.Year.Year.ToString() + " financial year?",
                    MessageDialogStyle.AffirmativeAndNegative);

                // Any answer other than Affirmative ends the command with nothing changed and
                // IsAllocated untouched.
                if (result == MessageDialogResult.Affirmative)
                {
                    controller = await DialogManager.ShowProgressAsync(ViewModel.Window, "Please wait...", "Allocating assets to pool",
                        false, null);

                    // Progress<double> is built here on the UI thread, so its callbacks are posted
                    // back to that thread and can update the dialog safely.
                    var Progress = new Progress<double>(progress =>
                    {
                        controller.SetProgress(progress);
                    });

                    // The weight of 0.8 makes the bar reach 80% when the last asset is processed.
                    // For example, with 4 assets the second one reports 2/4 × 0.8 = 0.4.
                    await Task.Run(() => { UpdateAssetsToPool(assets, Progress, 0.8); });

                    ViewModel.RefreshAssets();
                    ViewModel.IsAllocated = true;

                    await controller.CloseAsync();
                }

            }
            catch (Exception ex)
            {
                // On failure the exception is reported, any open progress dialog is closed and an
                // error message is shown. IsAllocated keeps its earlier value.
                AppState.Report(ex);
                if (controller != null && controller.IsOpen)
                    await controller.CloseAsync();
                if (ViewModel.Window != null)
                    DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to allocate assets to pool: " + ex.Message);
            }
        }

        private void UpdateAssetsToPool(IEnumerable<Asset> assets, IProgress<double> progress = null, double weightedProgress = 1)
        {
            // The list gives each asset its position for progress reporting, and count is the
            // denominator.
            var assetList = assets.ToList();
            var count = assets.Count();

            foreach (Asset asset in assets)
            {
                // Either flag, both or neither may apply, so a group is only touched when its
                // depreciation type was chosen.
                if (ViewModel.AllocateTaxation)
                    AssignPool(asset.Taxation);
                if (ViewModel.AllocateAccounting)
                    AssignPool(asset.Accounting);

                if (progress != null)
                    progress.Report((assetList.IndexOf(asset) + 1) / (double)count * weightedProgress);
            }

            // The assets are saved in one bulk call, only after every group has been changed.
            new AssetRepository().BulkUpdate(assets);
        }

        /// <summary>
        /// An unassigned group always takes the pool. A pooled group is moved only if it joined in
        /// this year, judged by CommenceCalculationYear for the Pool method and by
        /// YearEnteredPool otherwise.
        /// </summary>
        private void AssignPool(DepreciationGroup group)
        {
            DepreciationGroupRepository repository = new DepreciationGroupRepository();

            // A group already in a pool from an earlier year is left where it is. For example,
            // with YearEnteredPool at a prior year's Id and a method other than
            // WrittenOffImmediately, the method returns early.
            if (group.DepreciationPool != DepreciationPool.NotAssigned)
            {
                if (group.DepreciationMethod == DepreciationMethod.WrittenOffImmediately)
                {
                    if (group.CommenceCalculationYear != ViewModel.Year.Id)
                        return;
                }
                else
                {
                    if (group.YearEnteredPool != ViewModel.Year.Id)
                        return;
                }
            }


            group.DepreciationPool = ViewModel.Pool;
            // In the group's first year the group is pooled from the start (the Pool method). In a
            // later year the group records this year as its year of entry instead.
            if (group.FirstYear.Id == ViewModel.Year.Id)
                group.DepreciationMethod = DepreciationMethod.WrittenOffImmediately;
            else
                group.YearEnteredPool = ViewModel.Year.NullableId;

            // Depreciation records are recalculated after the pool and the method or entry year
            // change, so that they reflect the new assignment.
            repository.RecalculateDepreciationRecords(group);
        }

        public override bool CanExecute(object parameter)
        {
            // Enabled only when a pool is chosen and at least one asset is selected. The
            // GeneralPool also needs a year using small-business depreciation, while LowValuePool
            // needs no such year.
            if (ViewModel.Pool != DepreciationPool.NotAssigned)
                if (!ViewModel.Assets.Where(a => a.IsSelected).IsEmpty())
                    return ViewModel.Year.UseSmallBusinessDepreciation || ViewModel.Pool != DepreciationPool.GeneralPool;
            return false;
        }

    }


    class SelectAllCommand : CommandBase
    {
        private readonly PoolAllocationViewModel ViewModel;

        public SelectAllCommand(PoolAllocationViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            // Selecting every asset also enables AllocateCommand once a pool is chosen.
            ViewModel.Assets.ForEach(a => { a.IsSelected = true; });
        }

        public override bool CanExecute(object parameter)
        {
            return true;
        }
    }

    class UnselectAllCommand : CommandBase
    {
        private readonly PoolAllocationViewModel ViewModel;

        public UnselectAllCommand(PoolAllocationViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            ViewModel.Assets.ForEach(a => { a.IsSelected = false; });
        }

        public override bool CanExecute(object parameter)
        {
            return true;
        }
    }

}
