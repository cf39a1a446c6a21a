/*
 * ReportsView is the editor control for one template, and its ReportsViewModel keeps a reference
 * to the ReportsTemplateViewModel that created it. Each command class below takes a view model in
 * its constructor and acts on that model's collections. Copy and delete work on the template list,
 * while save, save as, create report, column, depreciation report and default layout commands work
 * on the editor. Most commands wrap their repository or dialog work in try/catch. An
 * ObjectDisposedException shows a "Busy" message, and any other exception is reported and its
 * message shown. Changing the parent's selected template makes the parent build a new ReportsView.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using Melrivex.Common;
using Melrivex.Common.Cloud.Repositories;
using Melrivex.Common.Model.Reports;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Melrivex.Views.ReportsView
{
    public partial class ReportsView : UserControl
    {
        public ReportsViewModel viewModel;
        

        public ReportsView(ReportTemplate reportTemplate, ReportsTemplateViewModel reportsTemplateViewModel)
        {
            InitializeComponent();
            viewModel = new ReportsViewModel(reportTemplate, reportsTemplateViewModel);
            DataContext = viewModel;
           
        }

        /// <summary>
        /// The async void handler awaits the cloud template load once the control is loaded, which
        /// keeps the UI thread free meanwhile.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            await viewModel.LoadCloudReportTemplates();
        }
    }

    class CopyTemplateCommand : CommandBase
    {
        private readonly ReportsTemplateViewModel viewModel;

        public CopyTemplateCommand(ReportsTemplateViewModel _viewModel)
        {
            viewModel = _viewModel;
        }

        public override async void Execute(object parameter)
        {
            // A null result means the input dialog was cancelled, and then nothing is copied.
            string name = await DialogManager.ShowInputAsync(AppState.MainWindow, "Name", "Provide a name for the new report template", null);

            if (name != null)
            {
                try
                {
                    // Duplicate copies the currently selected template under the new name. The
                    // copy is added to the list and then selected, which makes the view model
                    // build a new ReportsView for it.
                    var r = new ReportTemplatesRepository().Duplicate(viewModel.ReportTemplate, name);
                    viewModel.reportTemplates.Add(r);

                    viewModel.ReportTemplate = r;
                }
                catch (ObjectDisposedException)
                {
                    // The message is shown only when a main window exists, and it is not awaited.
                    if (AppState.MainWindow != null)
                        DialogManager.ShowMessageAsync(AppState.MainWindow, "Busy", "The database is in use by another process, please wait and try again later.");
                }
                catch (Exception ex)
                {
                    AppState.Report(ex);
                    if (AppState.MainWindow != null)
                        DialogManager.ShowMessageAsync(AppState.MainWindow, "Error", "Failed to perform action: " + ex.Message);
                }
            }
        }
    }

    class DeleteTemplateCommand : CommandBase
    {
        private readonly ReportsTemplateViewModel viewModel;

        public DeleteTemplateCommand(ReportsTemplateViewModel _viewModel)
        {
            viewModel = _viewModel;
        }

        public override async void Execute(object parameter)
        {
            ReportTemplate report = (ReportTemplate)parameter;

            // A null parameter ends the command before any prompt is shown.
            if (report == null)
                return;

            try
            {
                var r = await DialogManager.ShowMessageAsync(AppState.MainWindow, "Confirm", "Are you sure you want to delete the " + report.Name + " report template?", MessageDialogStyle.AffirmativeAndNegative);

                if (r != MessageDialogResult.Affirmative)
                    return;

                // The template is deleted in the repository first and then removed from the list,
                // and the list's first element becomes the selection. If the list is empty after
                // the removal, ElementAt(0) throws and the general handler below reports it.
                new ReportTemplatesRepository().Delete(report);

                viewModel.reportTemplates.Remove(report);
                viewModel.ReportTemplate = viewModel.reportTemplates.ElementAt(0);
            }
            catch (ObjectDisposedException)
            {
                if (AppState.MainWindow != null)
                    DialogManager.ShowMessageAsync(AppState.MainWindow, "Busy", "The database is in use by another process, please wait and try again later.");
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (AppState.MainWindow != null)
                    DialogManager.ShowMessageAsync(AppState.MainWindow, "Error", "Failed to perform action: " + ex.Message);
            }
        }

        /// <summary>
        /// Default templates cannot be deleted. CanExecute is false for them and for any parameter
        /// that is not a ReportTemplate.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            return parameter is ReportTemplate && !((ReportTemplate)parameter).IsDefault;
        }
    }

    class SaveTemplateCommand : CommandBase
    {
        private readonly ReportsViewModel viewModel;

        public SaveTemplateCommand(ReportsViewModel _viewModel)
        {
            viewModel = _viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // One repository call saves the template together with its columns, layout
                // records, sub-reports, policies and depreciation report columns.
                new ReportTemplatesRepository().Save(viewModel.ReportTemplate, viewModel.reportColumns, viewModel.layoutRecords, viewModel.subReports, viewModel.ReportPolicies, viewModel.DepreciationReportColumns);
            }
            catch (ObjectDisposedException)
            {
                if (AppState.MainWindow != null)
                    DialogManager.ShowMessageAsync(AppState.MainWindow, "Busy", "The database is in use by another process, please wait and try again later.");
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (AppState.MainWindow != null)
                    DialogManager.ShowMessageAsync(AppState.MainWindow, "Error", "Failed to perform action: " + ex.Message);
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Saving is allowed only while every column's IsValid returns true. An empty column
            // list also passes, because All is true for an empty sequence.
            return viewModel.reportColumns.All(c => c.IsValid());
        }
    }

    class SaveTemplateAsCommand : CommandBase
    {
        private readonly ReportsViewModel viewModel;

        public SaveTemplateAsCommand(ReportsViewModel _viewModel)
        {
            viewModel = _viewModel;
        }

        public override async void Execute(object parameter)
        {
            string name = await DialogManager.ShowInputAsync(AppState.MainWindow, "Name", "Provide a name for the new report template", null);

            if (name != null)
            {
                try
                {
                    // The clone gets Id 0 and IsDefault false before Create stores it with the
                    // editor's current collections.
                    var r = viewModel.ReportTemplate.Clone() as ReportTemplate;
                    r.Id = 0;
                    r.Name = name;
                    r.IsDefault = false;

                    new ReportTemplatesRepository().Create(r, viewModel.reportColumns, viewModel.layoutRecords, viewModel.subReports, viewModel.ReportPolicies, viewModel.DepreciationReportColumns);

                    // The parent is updated only when it is set. Selecting the copy there builds a
                    // new ReportsView, and this view model also switches to the copy.
                    if (viewModel.ReportsTemplateViewModel != null)
                    {
                        viewModel.ReportsTemplateViewModel.reportTemplates.Add(r);
                        viewModel.ReportsTemplateViewModel.ReportTemplate = r;
                    }

                    viewModel.ReportTemplate = r;
                }
                catch (ObjectDisposedException)
                {
                    if (AppState.MainWindow != null)
                        DialogManager.ShowMessageAsync(AppState.MainWindow, "Busy", "The database is in use by another process, please wait and try again later.");
                }
                catch (Exception ex)
                {
                    AppState.Report(ex);
                    if (AppState.MainWindow != null)
                        DialogManager.ShowMessageAsync(AppState.MainWindow, "Error", "Failed to perform action: " + ex.Message);
                }
            }
        }

        public override bool CanExecute(object parameter)
        {
            return viewModel.reportColumns.All(c => c.IsValid());
        }
    }

    class CreateReportCommand : CommandBase
    {
        private readonly ReportsViewModel viewModel;

        public CreateReportCommand(ReportsViewModel _viewModel)
        {
            viewModel = _viewModel;
        }

        public override async void Execute(object parameter)
        {

            // A report needs a login and a chosen cloud template. Without either, the command
            // returns without a message.
            if (!AppState.RequireLogin())
                return;

            if (viewModel.CloudReportTemplate == null)
                return;

            try
            {


                // SortOrder is renumbered to each column's current position starting at 1. For
                // example, three columns in list order get 1, 2 and 3.
                foreach (var c in viewModel.reportColumns)
                    c.SortOrder = viewModel.reportColumns.IndexOf(c) + 1;

                string excelPath = null;

                // An empty Guid id selects a local Excel template that the user picks (.xltx or
                // .xltm). Cancelling the dialog returns before IsLoading is set.
                if (viewModel.CloudReportTemplate.Id == Guid.Empty)
                {
                    // use Excel template
                    var openFileDialog = new OpenFileDialog();
                    openFileDialog.Title = "Select a Report Template";
                    openFileDialog.Filter = "Excel Template files (*.xltx, *.xltm)|*.xltx;*.xltm";
                    openFileDialog.Multiselect = false;

                    if (openFileDialog.ShowDialog() == true)
                    {
                        excelPath = openFileDialog.FileName;
                    }
                    else
                    {
                        return;
                    }
                    viewModel.IsLoading = true;
                }
                else
                {


                    viewModel.IsLoading = true;


                    // For any other id, the cloud repository returns the path of the chosen
                    // template.
                    var cloudRepo = new ReportTemplatesCloudRepository();
                    excelPath = await cloudRepo.GetTemplate(viewModel.CloudReportTemplate);
                }

                // Report generation runs on a thread-pool thread with the view model and the
                // template path. IsLoading is cleared after it finishes and in both catch blocks.
                await Task.Run(async () =>
                {
                    var excelInt = new ExcelInteractions();
                    await excelInt.CreateReport(viewModel, excelPath);
                });

                viewModel.IsLoading = false;
            }
            catch (ObjectDisposedException)
            {
                viewModel.IsLoading = false;
                if (AppState.MainWindow != null)
                    DialogManager.ShowMessageAsync(AppState.MainWindow, "Busy", "The database is in use by another process, please wait and try again later.");

            }
            catch (Exception ex)
            {
                viewModel.IsLoading = false;
                AppState.Report(ex);
                if (AppState.MainWindow != null)
                    DialogManager.ShowMessageAsync(AppState.MainWindow, "Error", "Failed to perform action: " + ex.Message);
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Matches the early return in Execute: the command needs valid columns and a selected
            // cloud template.
            return viewModel.reportColumns.All(c => c.IsValid()) && viewModel.CloudReportTemplate != null;
        }
    }

    class AddColumnCommand : CommandBase
    {
        private readonly ReportsViewModel viewModel;

        public AddColumnCommand(ReportsViewModel _viewModel)
        {
            viewModel = _viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {

                // The new column is created for the current template's Id and appended at the end
                // of the list.
                var newColumn = ReportColumn.Create(viewModel.ReportTemplate.Id);
                viewModel.reportColumns.Add(newColumn);
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (AppState.MainWindow != null)
                    DialogManager.ShowMessageAsync(AppState.MainWindow, "Error", "Failed to perform action: " + ex.Message);
            }
        }
    }

    class AddCalculationColumnCommand : CommandBase
    {
        private readonly ReportsViewModel viewModel;

        public AddCalculationColumnCommand(ReportsViewModel _viewModel)
        {
            viewModel = _viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {

                // Works like AddColumnCommand but calls the Create overload with false and
                // "Variance".
                var newColumn = ReportColumn.Create(viewModel.ReportTemplate.Id, false, "Variance");
                viewModel.reportColumns.Add(newColumn);
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (AppState.MainWindow != null)
                    DialogManager.ShowMessageAsync(AppState.MainWindow, "Error", "Failed to perform action: " + ex.Message);
            }
        }
    }

    class DeleteColumnCommand : CommandBase
    {
        private readonly ReportsViewModel viewModel;

        public DeleteColumnCommand(ReportsViewModel _viewModel)
        {
            viewModel = _viewModel;
        }

        public override void Execute(object parameter)
        {
            viewModel.reportColumns.Remove((ReportColumn)parameter);
        }

        public override bool CanExecute(object parameter)
        {
            // At least one column always remains. With two columns, delete is allowed and leaves
            // one, and with one column CanExecute is false.
            return viewModel.reportColumns.Count() > 1 && parameter is ReportColumn;
        }
    }

    class AddDepreciationReportCommand : CommandBase
    {
        private readonly ReportsViewModel viewModel;

        public AddDepreciationReportCommand(ReportsViewModel _viewModel)
        {
            viewModel = _viewModel;
        }

        public override void Execute(object parameter)
        {
            if (AppState.RequireLogin())
            {
                try
                {
                    // entity, depreciationYear, templateId
                    var newReport = new DepreciationReport(viewModel.entity, null, viewModel.ReportTemplate.Id);

                    // The start date defaults to today and is replaced by the first column's
                    // DataSet end date. Any exception there, such as one from an empty column
                    // list, is swallowed and today is kept.
                    var startDate = DateTime.Today;
                    try
                    {
                        startDate = viewModel.reportColumns.First().DataSet.DateTimeEndDate;
                    }
                    catch { }


                    // The detail window is modal and owned by the main window. The new report is
                    // added to DepreciationReportColumns only when the dialog returns true.
                    var detailWindow = new DepreciationReportDetail(newReport, startDate, true);
                    detailWindow.ShowInTaskbar = false;
                    detailWindow.Owner = Application.Current.MainWindow;
                    var dialogResult = detailWindow.ShowDialog();

                    if ((dialogResult.HasValue) && (dialogResult.Value == true))
                    {
                        viewModel.DepreciationReportColumns.Add(newReport);
                    }
                }
                catch (ObjectDisposedException)
                {
                    if (AppState.MainWindow != null)
                        DialogManager.ShowMessageAsync(AppState.MainWindow, "Busy", "The database is in use by another process, please wait and try again later.");
                }
                catch (Exception ex)
                {
                    AppState.Report(ex);
                    if (AppState.MainWindow != null)
                        DialogManager.ShowMessageAsync(AppState.MainWindow, "Error", "Failed to perform action: " + ex.Message);
                }


            }
        }
    }

    class EditDepreciationReportCommand : CommandBase
    {
        private readonly ReportsViewModel viewModel;

        public EditDepreciationReportCommand(ReportsViewModel _viewModel)
        {
            viewModel = _viewModel;
        }

        public override void Execute(object parameter)
        {
            if (AppState.RequireLogin())
            {
                try
                {
                    var report = parameter as DepreciationReport;
                    // The report is edited in a modal dialog that starts from its own end date.
                    // This command does not change the collection.
                    var detailWindow = new DepreciationReportDetail(report, report.EndDate_DateTime, false);
                    detailWindow.ShowInTaskbar = false;
                    detailWindow.Owner = Application.Current.MainWindow;
                    var dialogResult = detailWindow.ShowDialog();
                }
                catch (ObjectDisposedException)
                {
                    if (AppState.MainWindow != null)
                        DialogManager.ShowMessageAsync(AppState.MainWindow, "Busy", "The database is in use by another process, please wait and try again later.");
                }
                catch (Exception ex)
                {
                    AppState.Report(ex);
                    if (AppState.MainWindow != null)
                        DialogManager.ShowMessageAsync(AppState.MainWindow, "Error", "Failed to perform action: " + ex.Message);
                }

            }
        }

        public override bool CanExecute(object parameter)
        {
            // Enabled only when the parameter is a DepreciationReport, as in
            // DeleteDepreciationReportCommand.
            return parameter is DepreciationReport;
        }
    }

    class DeleteDepreciationReportCommand : CommandBase
    {
        private readonly ReportsViewModel viewModel;

        public DeleteDepreciationReportCommand(ReportsViewModel _viewModel)
        {
            viewModel = _viewModel;
        }

        public override void Execute(object parameter)
        {
            if (AppState.RequireLogin())
            {
                try
                {
                    // The report is removed from the in-memory collection only, and this command
                    // calls no repository.
                    viewModel.DepreciationReportColumns.Remove((DepreciationReport)parameter);
                }
                catch (ObjectDisposedException)
                {
                    if (AppState.MainWindow != null)
                        DialogManager.ShowMessageAsync(AppState.MainWindow, "Busy", "The database is in use by another process, please wait and try again later.");
                }
                catch (Exception ex)
                {
                    AppState.Report(ex);
                    if (AppState.MainWindow != null)
                        DialogManager.ShowMessageAsync(AppState.MainWindow, "Error", "Failed to perform action: " + ex.Message);
                }
            }
        }

        public override bool CanExecute(object parameter)
        {
            return parameter is DepreciationReport;
        }
    }

    class DefaultLayoutCommand : CommandBase
    {
        private readonly ReportsViewModel viewModel;

        public DefaultLayoutCommand(ReportsViewModel _viewModel)
        {
            viewModel = _viewModel;
        }

        public override async void Execute(object parameter)
        {
            // IsLoading is set before ApplyLayoutRules runs on the sorting data. It is cleared
            // afterwards even when that call throws, because the catch does not rethrow.
            viewModel.IsLoading = true;

            try
            {
                var service = new ReportLayoutService();
                await service.ApplyLayoutRules(viewModel.sorting);
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (AppState.MainWindow != null)
                    DialogManager.ShowMessageAsync(AppState.MainWindow, "Error", "Failed to perform action: " + ex.Message);
            }

            viewModel.IsLoading = false;
        }
    }
}
