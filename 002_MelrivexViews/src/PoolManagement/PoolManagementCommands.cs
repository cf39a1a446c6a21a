/*
 * Commands for the pool detail dialog. OK saves the view model's taxation and accounting
 * depreciation records through one repository, then closes every open window bound to that view
 * model with a true dialog result. Cancel closes those windows without saving or setting a result.
 * A failure during OK is reported and, when the view model has a window, shown in an error dialog.
 */
using System;
using Melrivex.Common;

using MahApps.Metro.Controls.Dialogs;
using System.Windows;
namespace Melrivex.Views.PoolManagement
{
    #region PoolDetailViews
    class OKCommand : CommandBase
    {
        PoolDetailViewModel ViewModel;

        public OKCommand(PoolDetailViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override async void Execute(object parameter)
        {
            try
            {
                DepreciationRecordRepository repository = new DepreciationRecordRepository();
                repository.BulkUpdate(ViewModel.TaxationRecords, false);
                repository.BulkUpdate(ViewModel.AccountingRecords, false);

                // Windows are matched by DataContext reference, so only windows bound to this
                // exact view model instance are closed.
                foreach (var window in System.Windows.Application.Current.Windows)
                {
                    // Setting DialogResult throws InvalidOperationException on a window not opened
                    // with ShowDialog, and that exception lands in the catch below.
                    if (((Window)window).DataContext == ViewModel)
                    {
                        ((Window)window).DialogResult = true;
                        ((Window)window).Close();
                    }
                }
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (ViewModel.Window != null)
                {
                    DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to perform action: " + ex.Message);
                }
            }
        }
    }

    class CancelCommand : CommandBase
    {
        PoolDetailViewModel ViewModel;

        public CancelCommand(PoolDetailViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public async override void Execute(object parameter)
        {
            foreach (var window in System.Windows.Application.Current.Windows)
            {
                if (((Window)window).DataContext == ViewModel)
                {
                    ((Window)window).Close();
                }
            }
        }
    }
    #endregion
}
