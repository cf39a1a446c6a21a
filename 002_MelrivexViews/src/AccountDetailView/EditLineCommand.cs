/*
 * Opens a modal line detail editor for the line linked to the displayed account. It finds the
 * line's sorting record by line id, attaches the view model's line to it and shows the dialog
 * owned by the application main window. Any failure is reported, and if a main window exists it is
 * also shown as an error message over the account detail window.
 */
using Melrivex.Common;
using System;
using System.Linq;
using Melrivex.Views.LineDetailView;
using System.Windows;
using MahApps.Metro.Controls.Dialogs;

namespace Melrivex.Views.AccountDetailView
{
    internal class EditLineCommand : CommandBase
    {
        private readonly AccountDetailViewModel _viewModel;
        public EditLineCommand(AccountDetailViewModel viewModel) { _viewModel = viewModel; }
        
        public override void Execute(object parameter)
        {
            try
            {
                var line = _viewModel.Line;
                var sortingrepo = new SortingRepository();
                var sorting = sortingrepo.Find(new { LineId = line.Id }).FirstOrDefault();
                // The exception goes to the catch below, so the user sees this text in the error
                // dialog.
                if (sorting == null)
                {
                    throw new ArgumentException("Line does not have a Sorting object");
                }
                sorting.Line = line;
                var detailWindow = new LineDetail(sorting, null) { ShowInTaskbar = false, Owner = Application.Current.MainWindow };
                detailWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (AppState.MainWindow != null)
                {
                    // The discard lets the message dialog run without being awaited.
                    var _ = DialogManager.ShowMessageAsync(_viewModel.Window, "Error", "Failed to perform action: " + ex.Message);
                }
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Enabled only when the account has a linked line.
            return _viewModel.Line != null;
        }
    }
}
