/*
 * Holds three commands for the depreciation report screens. GenerateReportCommand picks a report
 * control for the wrapper's report type and stores it as ReportContent. For controls implementing
 * IDepreciationReport, it then refreshes that control's data on a background thread while
 * IsLoading is set. ExportExcelCommand reads export info from the repository, then starts the
 * Excel export on a background task and does not wait. EditAssetCommand resolves an asset from
 * whichever row type it receives, opens it in a modal asset screen and refreshes the report
 * afterwards.
 */
using Melrivex.Common;
using Melrivex.Common.Model.Assets.ReportDtos;
using System;
using System.Windows;
using MahApps.Metro.Controls.Dialogs;
using System.Threading.Tasks;

namespace Melrivex.Views.DepreciationReports
{
    public class GenerateReportCommand : CommandBase
    {
        private readonly WrapperViewModel ViewModel;
        public GenerateReportCommand(WrapperViewModel viewModel) { ViewModel = viewModel; }

        public override async void Execute(object parameter)
        {
            try
            {
                // Set before the control is created so the loading state covers both steps. The
                // finally block clears it even on error.
                ViewModel.IsLoading = true;
                // Runs on the calling thread because it constructs WPF controls, which must be
                // created on the dispatcher thread.
                GenerateReportContent();
                // The default case leaves ReportContent null, so the pattern fails and no refresh
                // runs.
                if (ViewModel.ReportContent is IDepreciationReport report)
                {
                    await Task.Run(() =>
                    {
                        // The refresh runs on a thread-pool thread so the window stays responsive.
                        // The await resumes on the caller's context before finally clears
                        // IsLoading.
                        report.ViewModel.RefreshData(false);
                    });
                }
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (ViewModel.Window != null)
                {
                    var _ = DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to generate report: " + ex.Message);
                }
            }
            finally
            {
                ViewModel.IsLoading = false;
            }
        }

        private void GenerateReportContent()
        {
            // CostSummary and CompleteSummary share the Detailed control, and DefinedPools and
            // IndividualPools share Pooling.
            switch (ViewModel.Report.ReportType)
            {
                case DepreciationReportType.FullSummary:
                    ViewModel.ReportContent = new FullSummary(ViewModel.Report);
                    break;
                case DepreciationReportType.CostSummary:
                    ViewModel.ReportContent = new Detailed(ViewModel.Report);
                    break;
                case DepreciationReportType.CompleteSummary:
                    ViewModel.ReportContent = new Detailed(ViewModel.Report);
                    break;
                case DepreciationReportType.DefinedPools:
                    ViewModel.ReportContent = new Pooling(ViewModel.Report);
                    break;
                case DepreciationReportType.IndividualPools:
                    ViewModel.ReportContent = new Pooling(ViewModel.Report);
                    break;
                case DepreciationReportType.TaxReturn:
                    ViewModel.ReportContent = new TaxReturn(ViewModel.Report);
                    break;
                default:
                    // Unrecognised types clear any previously shown report.
                    ViewModel.ReportContent = null;
                    break;

            }
        }

        public override bool CanExecute(object parameter)
        {
            // Generation is enabled only while the report passes its own validation.
            return ViewModel.Report.IsValid();
        }
    }

    public class ExportExcelCommand : CommandBase
    {
        private readonly WrapperViewModel ViewModel;
        public ExportExcelCommand(WrapperViewModel viewModel) { ViewModel = viewModel; }

        public override void Execute(object parameter)
        {
            try
            {
                var info = new DepreciationReportRepository().GetExportInfo(ViewModel.Report);
                // Only GetExportInfo runs inside this try. Execute returns as soon as the task
                // starts, and the task's result is discarded.
                Task.Run(() => { return new ExcelInteractions().CreateExport(info); });
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (ViewModel.Window != null)
                {
                    var _ = DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to perform action: " + ex.Message);
                }
            }
        }

        public override bool CanExecute(object parameter)
        {
            return ViewModel.Report.CanExport;
        }
    }

    public class EditAssetCommand : CommandBase
    {
        private readonly DepreciationReportViewModel ViewModel;
        public EditAssetCommand(DepreciationReportViewModel viewModel) { ViewModel = viewModel; }

        public override void Execute(object parameter)
        {
            // When RequireLogin returns false, nothing happens.
            if (AppState.RequireLogin())
            {
                try
                {
                    Asset asset = null;

                    // Row types are tested in this order. Any other parameter is cast to Asset, so
                    // another type throws and is only reported by the catch.
                    if (parameter is DepreciationRecord row)
                    {
                        // Every branch re-reads the asset from the repository by id instead of
                        // using the row's data.
                        asset = new AssetRepository().FindById(row.DepreciationGroup.AssetId);
                    }
                    else if (parameter is DepreciationReportRow row2)
                    {
                        asset = new AssetRepository().FindById(row2.AssetId.Value);
                    }
                    else if (parameter is DepreciationReportAssetRow row3)
                    {
                        asset = new AssetRepository().FindById(row3.AssetId.Value);
                    }
                    else
                    {
                        asset = new AssetRepository().FindById(((Asset)parameter).Id);
                    }

                    var detailWindow = new AssetsDetail.AssetsScreen(asset) { ShowInTaskbar = false, Owner = Application.Current.MainWindow };
                    detailWindow.ShowDialog();
                    // Refreshes after the dialog closes so edits appear in the report. This is
                    // skipped if anything above throws.
                    ViewModel.RefreshData(false);
                }
                catch (Exception ex)
                {
                    // Unlike the other commands, failures here are reported without a message
                    // dialog.
                    AppState.Report(ex);
                }
            }
        }

        /// <summary>
        /// Returns true for an Asset with a nonzero Id, a DepreciationRecord whose group AssetId is
        /// nonzero, or either row type with a non-null, nonzero AssetId. Example: an Asset with Id
        /// 0 fails every later type test and returns false.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            var asset = parameter as Asset;
            if (asset == null || asset.Id == 0)
            {
                var record = parameter as DepreciationRecord;
                if (record == null || record.DepreciationGroup.AssetId == 0)
                {
                    if (parameter is DepreciationReportRow row && row.AssetId.HasValue && row.AssetId != 0)
                    {
                        return true;
                    }

                    if (parameter is DepreciationReportAssetRow row2 && row2.AssetId.HasValue)
                    {
                        return row2.AssetId != 0;
                    }

                    return false;
                }
            }
            return true;
        }
    }
}
