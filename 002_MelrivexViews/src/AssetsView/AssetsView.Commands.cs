/*
 * Commands for the assets screen, each holding the AssetsViewModel it was built with and reading
 * that view model's selected asset group, entity and year. Most Execute methods first pass
 * AppState.RequireLogin, then open a modal window owned by the main window, then update the view
 * model's lists or call RefreshData so the screen shows what the dialog saved. Exceptions go to
 * AppState.Report and, where a main window exists, to a message dialog. Recalculation runs on a
 * worker thread while a progress dialog is fed through Progress<double>, which posts each value
 * back to the thread that created it.
 */
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using Melrivex.Views.AssetsDetail;
using Melrivex.Views.AssetsView;
using Melrivex.Views.DepreciationYearView;
using Melrivex.Views.PoolAllocation;
using Melrivex.Views.PoolManagement;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Melrivex.Views.AssetsView
{
internal class AddAssetCommand : CommandBase
{
AssetsViewModel ViewModel;

public AddAssetCommand(AssetsViewModel viewModel)
{
this.ViewModel = viewModel;
}

public override void Execute(object parameter)
{
if (AppState.RequireLogin())
{
try
{
// The new asset starts in the selected group, and the screen edits this same instance, so its Id
// can be checked after the dialog closes.
Asset asset = new Asset(ViewModel.selectedAssetGroup);
AssetsScreen screen = new AssetsScreen(asset);
screen.ShowInTaskbar = false;
screen.Owner = Application.Current.MainWindow;
screen.ShowDialog();

// A nonzero Id is taken as the sign that the dialog stored the asset; if the Id is still 0, the
// list is left unchanged.
if (asset.Id != 0)
{
ViewModel.Assets.Add(asset);
ViewModel.RefreshData();
}
}
catch (Exception ex)
{
AppState.Report(ex, null);
if (AppState.MainWindow != null)
{
AppState.MainWindow.ShowMessageAsync("Error", "Failed to perform action: " + ex.Message);
}
}
}
}

/// <summary>
/// The add action stays disabled until a group is chosen, because Execute builds the new asset from
/// that group.
/// </summary>
public override bool CanExecute(object parameter)
{
return ViewModel.selectedAssetGroup != null;
}
}
internal class EditAssetCommand : CommandBase
{
AssetsViewModel ViewModel;

public EditAssetCommand(AssetsViewModel viewModel)
{
this.ViewModel = viewModel;
}

public override void Execute(object parameter)
{
if (AppState.RequireLogin())
{
try
{
Asset asset = null;
// A grid row can be a DepreciationRecord or an Asset; either way the asset is fetched again by Id
// instead of editing the bound row object.
if (parameter is DepreciationRecord)
{
asset = new AssetRepository().FindById(((DepreciationRecord)parameter).DepreciationGroup.Asset.Id);
}
else
{
asset = new AssetRepository().FindById(((Asset)parameter).Id);
}
AssetsScreen screen = new AssetsScreen(asset);
screen.ShowInTaskbar = false;
screen.Owner = Application.Current.MainWindow;
screen.ShowDialog();
// The refresh runs however the dialog was closed, since the command cannot tell whether anything
// changed.
ViewModel.RefreshData();
}
catch (Exception ex)
{
AppState.Report(ex, null);
if (AppState.MainWindow != null)
{
AppState.MainWindow.ShowMessageAsync("Error", "Failed to perform action: " + ex.Message);
}
}
}
}

public override bool CanExecute(object parameter)
{
// This accepts exactly the two parameter types that Execute can turn into an asset Id.
return parameter is Asset || parameter is DepreciationRecord;
}
}
internal class DeleteAssetCommand : CommandBase {
AssetsViewModel ViewModel;
public DeleteAssetCommand(AssetsViewModel viewModel) {
this.ViewModel = viewModel;
}
public override async void Execute(object parameter) {
if (!AppState.RequireLogin())
return;

// Confirmation is asked only when a main window exists to show it; with no main window, deletion
// goes ahead without asking.
if (AppState.MainWindow != null) {
var settings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings() {
AffirmativeButtonText = "Yes", NegativeButtonText = "No"
};
var result = await AppState.MainWindow.ShowMessageAsync("Confirm", "Are you sure you want to delete this Asset along with all associated data?",
MahApps.Metro.Controls.Dialogs.MessageDialogStyle.AffirmativeAndNegative, settings);
if (result != MahApps.Metro.Controls.Dialogs.MessageDialogResult.Affirmative)
return;
}

Asset asset = parameter as Asset;
try {
bool result = new AssetRepository().Delete(asset);
// The row is removed from the list only when the repository reports a successful delete.
if (result) ViewModel.Assets.Remove(asset);
} catch (Exception ex) {
AppState.Report(ex, null);
AppState.MainWindow.ShowMessageAsync("Failed to Delete", "Couldn't delete asset: " + ex.Message);
}
}
}
// New Year Creation
internal class CreateFirstYearCommand : CommandBase {
AssetsViewModel ViewModel;
public CreateFirstYearCommand(AssetsViewModel viewModel) {
this.ViewModel = viewModel;
}
public override void Execute(object parameter) {
if (AppState.RequireLogin()) {
try {
// The first year is the financial year before the one containing today, with Year and TaxYear both
// set to it.
FYDates fyDates = new FYDates(DateTime.Today);
DepreciationYear year = new DepreciationYear(ViewModel.selectedEntity) {
Year = fyDates.priorFY, TaxYear = fyDates.priorFY,
StartDate_DateTime = fyDates.priorFYStart, EndDate_DateTime = fyDates.priorFYEnd
};

YearDetail screen = new YearDetail(year, true);
screen.ShowInTaskbar = false;
screen.Owner = Application.Current.MainWindow;
screen.ShowDialog();

// As with adding an asset, a nonzero Id after the dialog means the year was saved; it is then
// added and selected.
if (year.Id != 0) {
ViewModel.Years.Add(year);
ViewModel.SelectedYear = year;
}
} catch (Exception ex) {
AppState.Report(ex, null);
if (AppState.MainWindow != null) {
AppState.MainWindow.ShowMessageAsync("Error", "Failed to perform action: " + ex.Message);
}
}
}
}
public override bool CanExecute(object parameter) {
// Offered only when the selected entity has no loaded years at all, whether Years is null or
// empty.
return (ViewModel.Years == null || ViewModel.Years.Count == 0) && ViewModel.selectedEntity != null;
}
}
// Edit Year(s)
internal class EditYearsCommand : CommandBase {
AssetsViewModel ViewModel;
public EditYearsCommand(AssetsViewModel viewModel) {
this.ViewModel = viewModel;
}
public override void Execute(object parameter) {
if (AppState.RequireLogin()) {
try {
YearScreen screen = new YearScreen(ViewModel.selectedEntity);
screen.ShowInTaskbar = false;
screen.Owner = Application.Current.MainWindow;
screen.ShowDialog();
// The year screen can add, change or remove years, so the whole view model is reloaded afterwards.
ViewModel.RefreshData();
} catch (Exception ex) {
AppState.Report(ex, null);
if (AppState.MainWindow != null) {
AppState.MainWindow.ShowMessageAsync("Error", "Failed to perform action: " + ex.Message);
}
}
}
}
public override bool CanExecute(object parameter) {
return ViewModel.selectedEntity != null;
}
}
// Recalculate Depreciation
internal class RecalculateCommand : CommandBase
{
AssetsViewModel ViewModel;

public RecalculateCommand(AssetsViewModel viewModel)
{
this.ViewModel = viewModel;
}

public override async void Execute(object parameter)
{
// The progress dialog must be open before the worker starts, because the Progress callback writes
// to this controller.
var controller = await AppState.MainWindow.ShowProgressAsync("Please wait...", "Recalculating depreciation records for all assets");
// Created here on the UI thread, so SetProgress calls made from the worker are marshalled back to
// the UI.
var Progress = new Progress<double>(progress => {
controller.SetProgress(progress);
});

try
{
// Execute Depreciation Rollover
await Task.Run(() =>
{
var repo = new AssetGroupRepository();
repo.RecalculateEntity(ViewModel.selectedEntity.Id, Progress);
});

// After the await, execution is back on the UI context, so the view model can be refreshed safely
// here.
ViewModel.RefreshData();
AppState.MainWindow.ShowMessageAsync("Success", "Successfully recalculated depreciation for all records");
}
catch (Exception ex)
{
AppState.MainWindow.ShowMessageAsync("Failure", "There was an error while attempting to roll over: " + ex.Message);
AppState.Report(ex, null);
}
finally
{
// Closing in finally dismisses the progress dialog whether the recalculation succeeded or threw.
controller.CloseAsync();
}
}

public override bool CanExecute(object parameter)
{
return ViewModel.selectedEntity != null;
}
}
// Manage Pooled Balances
internal class ManagePoolBalancesCommand : CommandBase
{
AssetsViewModel ViewModel;

public ManagePoolBalancesCommand(AssetsViewModel viewModel)
{
this.ViewModel = viewModel;
}

public override async void Execute(object parameter)
{
if (!AppState.RequireLogin())
return;
try
{
// Pool balances of a locked year cannot be edited; the user is told and nothing is opened.
if (ViewModel.SelectedYear.IsLocked)
{
AppState.MainWindow.ShowMessageAsync("Locked", "This year is locked, please unlock year before editing pool balances");
return;
}

PoolDetail screen = new PoolDetail(ViewModel.SelectedYear);
screen.ShowInTaskbar = false;
screen.Owner = Application.Current.MainWindow;
screen.ShowDialog();

// Only a dialog closed with a true result triggers the full recalculation for the entity, the same
// work as RecalculateCommand.
if (screen.DialogResult == true)
{
var controller = await AppState.MainWindow.ShowProgressAsync("Please wait...", "Recalculating depreciation records for all assets");

var Progress = new Progress<double>(progress =>
{
controller.SetProgress(progress);
});

// This inner handler reports recalculation errors with its own message; the outer catch covers the
// lock check and the pool dialog.
try
{
// Execute Depreciation Rollover
await Task.Run(() =>
{
var repo = new AssetGroupRepository();
repo.RecalculateEntity(ViewModel.selectedEntity.Id, Progress);
});

ViewModel.RefreshData();
AppState.MainWindow.ShowMessageAsync("Success", "Successfully recalculated depreciation for all records");
}
catch (Exception ex)
{
AppState.Report(ex, null);
AppState.MainWindow.ShowMessageAsync("Failure", "There was an error while attempting to update changes: " + ex.Message);
}
finally
{
controller.CloseAsync();
}
}
}
catch (Exception ex)
{
AppState.Report(ex, null);
if (AppState.MainWindow != null)
{
AppState.MainWindow.ShowMessageAsync("Error", "Failed to perform action: " + ex.Message);
}
}
}
public override bool CanExecute(object parameter)
{
return ViewModel.SelectedYear != null && ViewModel.selectedEntity != null;
}
}
// Pooling - Balance Allocation
internal class AllocateAssetsToPoolCommand : CommandBase
{
AssetsViewModel ViewModel;

public AllocateAssetsToPoolCommand(AssetsViewModel viewModel)
{
this.ViewModel = viewModel;
}

public override async void Execute(object parameter)
{
if (!AppState.RequireLogin())
return;

try
{
if (ViewModel.SelectedYear.IsLocked)
{
AppState.MainWindow.ShowMessageAsync("Locked", "This year is locked, please unlock year before allocating assets to pool");
return;
}

PoolAllocationScreen screen = new PoolAllocationScreen(ViewModel.SelectedYear);
screen.ShowInTaskbar = false;
screen.Owner = Application.Current.MainWindow;
screen.ShowDialog();
// Allocation changes are reloaded only when the dialog reports a true result; a cancel leaves the
// view as it is.
if (screen.DialogResult == true)
{
ViewModel.RefreshData();
}
}
catch (Exception ex)
{
AppState.Report(ex, null);
if (AppState.MainWindow != null)
{
AppState.MainWindow.ShowMessageAsync("Error", "Failed to perform action: " + ex.Message);
}
}
}
public override bool CanExecute(object parameter)
{
return ViewModel.SelectedYear != null && ViewModel.selectedEntity != null && ViewModel.SelectedYear != null;
}
}
internal class AssetImportCommand : CommandBase
{
public AssetImportCommand()
{
}

public override void Execute(object parameter)
{
try
{
// The Excel work runs on a worker thread and is not awaited, so Execute returns at once.
Task.Run(() =>
{
var excel = new ExcelInteractions();
excel.CreateAssetImport();
});
}
catch (Exception ex)
{
AppState.Report(ex, null);
if (AppState.MainWindow != null)
{
AppState.MainWindow.ShowMessageAsync("Error", "Failed to perform action: " + ex.Message);
}
}
}
}
}
