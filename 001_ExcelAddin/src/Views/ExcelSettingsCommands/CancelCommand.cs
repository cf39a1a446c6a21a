/*
 * Closes the workpaper settings window without saving anything; the view model's window is cast to
 * a WPF Window and closed, and any exception this throws is silently discarded.
 */
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using System.Windows;
using System.Windows.Controls;

namespace ExcelAddin.Views.ExcelSettingsCommands
{
    class CancelCommand : CommandBase
    {
        private readonly WorkpaperSettingsViewModel viewModel;

        public CancelCommand(WorkpaperSettingsViewModel _viewModel)
        {
            viewModel = _viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                ((Window)viewModel.window).Close();
            }
            catch
            {

            }
        }
    }
}
