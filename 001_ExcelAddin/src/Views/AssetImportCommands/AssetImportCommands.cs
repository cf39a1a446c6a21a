/*
 * WPF commands behind the asset import view, each holding the view model it acts on. SelectCommand
 * lets the user pick one .rep file, stores its path as the connection string and starts a
 * connection attempt on a background thread. ImportCommand runs the import off the UI thread with
 * an optional progress dialog, appends the returned message to the log and reports success or
 * failure; it is enabled only while AssetImport validates. CopyLogCommand puts the log text on the
 * clipboard. Dialogs appear only when the view model has a window.
 */
using Excel = Microsoft.Office.Interop.Excel;
using System;
using System.Windows.Forms;
using System.Threading.Tasks;
using ExcelAddin.Common;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;

namespace ExcelAddin.Views.AssetImportCommands
{
    class SelectCommand : CommandBase
    {
        private readonly AssetImportViewModel viewModel;

        public SelectCommand(AssetImportViewModel _viewModel)
        {
            viewModel = _viewModel;
        }

        public override void Execute(object parameter)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".rep";
            dlg.Filter = "Melrivex files (*.rep)|*.rep";
            dlg.Multiselect = false;

            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                viewModel.ConnectionString = dlg.FileName;
                // The connection attempt is not awaited, so Execute returns at once and its
                // outcome has to surface through the view model.
                Task.Run(() => viewModel.AttemptConnection());
            }
        }
    }

    class ImportCommand : CommandBase
    {
        private readonly AssetImportViewModel ViewModel;

        public ImportCommand(AssetImportViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override async void Execute(object parameter)
        {
            ProgressDialogController Controller = null;
            IProgress<double> Progress = null;

            // Without a window there is no progress dialog, so Progress stays null and the
            // importer receives null.
            if (ViewModel.window != null)
            {
                Controller = await ViewModel.window.ShowProgressAsync("Please wait...", "Importing asset records", false);
                // Progress<T> captures the synchronization context it is created on, so
                // SetProgress calls made by the background import are posted back to the UI
                // thread.
                Progress = new Progress<double>(progress => Controller.SetProgress(progress));
            }

            try
            {
                var msg = await Task.Run(() =>
                {
                    var importer = new AssetImportRepository();
                    return importer.ImportAssets(ViewModel.AssetImport, Progress);
                });
                ViewModel.LogBuilder.Append(msg);
                ViewModel.RefreshLog();
            }
            catch (Exception ex)
            {
                Utils.ReportError(ex);
                if (ViewModel.window != null)
                {
                    ViewModel.window.ShowMessageAsync("Failure", $"Failed to import assets: {ex.Message}");
                }
                // The return skips the success message, while the finally block below still closes
                // the progress dialog on both success and failure.
                return;
            }
            finally
            {
                if (Controller != null)
                {
                    Controller.CloseAsync();
                }
            }

            if (ViewModel.window != null)
            {
                ViewModel.window.ShowMessageAsync("Success", $"Successfully imported assets, refer to the import log for details");
            }
        }

        public override bool CanExecute(object parameter)
        {
            return ViewModel.AssetImport.IsValid();
        }
    }

    class CopyLogCommand : CommandBase
    {
        private readonly AssetImportViewModel ViewModel;

        public CopyLogCommand(AssetImportViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // Windows Forms Clipboard.SetText throws on a null or empty string, so an empty
                // log lands in the catch and shows the failure dialog.
                Clipboard.SetText(ViewModel.Log);
                if (ViewModel.window != null)
                {
                    ViewModel.window.ShowMessageAsync("Copied", "Contents of the log copied to the clipboard");
                }
            }
            catch (Exception ex)
            {
                Utils.ReportError(ex);
                if (ViewModel.window != null)
                {
                    ViewModel.window.ShowMessageAsync("Failure", $"Failed to import assets: {ex.Message}");
                }
            }
        }
    }
}
