/*
 * Lists the stored policies in SortOrder and opens a modal policy screen to add or edit one. Two
 * OpenPolicyCommand instances share the view model, one for add and one for edit. Each command
 * reloads the whole list after the screen closes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Melrivex.Common;
using Melrivex.Views.PolicyView;

namespace Melrivex.Views.PoliciesView
{
    /// <summary>
    /// Lists the file's accounting policies and opens each in PolicyScreen.
    /// </summary>
    class PoliciesViewModel : ViewModelBase
    {
        private ObservableCollection<Policy> _Policies;
        public ObservableCollection<Policy> Policies
        {
            get { return _Policies; }
            set { _Policies = value; OnPropertyChanged(nameof(Policies)); }
        }

        private Policy _SelectedPolicy;
        public Policy SelectedPolicy
        {
            get { return _SelectedPolicy; }
            set { _SelectedPolicy = value; OnPropertyChanged(nameof(SelectedPolicy)); }
        }

        public ICommand AddPolicyCommand { get; }
        public ICommand EditPolicyCommand { get; }

        public PoliciesViewModel()
        {
            LoadData();
            AddPolicyCommand = new OpenPolicyCommand(this, false);
            EditPolicyCommand = new OpenPolicyCommand(this, true);
        }

        public void LoadData()
        {
            // Replacing the collection through the setter raises the Policies change notification,
            // so the bound list shows the reloaded rows.
            Policies = new ObservableCollection<Policy>(new PolicyRepository().ReadAll().OrderBy(p => p.SortOrder));
        }
    }

    /// <summary>
    /// Opens PolicyScreen for the given policy (edit) or a new one (add), then reloads the list.
    /// </summary>
    class OpenPolicyCommand : CommandBase
    {
        private readonly PoliciesViewModel _viewModel;
        private readonly bool _edit;

        public OpenPolicyCommand(PoliciesViewModel viewModel, bool edit)
        {
            _viewModel = viewModel;
            _edit = edit;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // A policy passed as the command parameter takes precedence over the current
                // selection.
                var policy = parameter as Policy ?? _viewModel.SelectedPolicy;
                // Edit passes the policy's Id; add passes null for a new policy. The main window
                // is the owner, so the dialog stays above it.
                var screen = new PolicyScreen(_edit ? policy?.Id : null) { ShowInTaskbar = false, Owner = Application.Current.MainWindow };
                // ShowDialog blocks until the screen closes; the list is then reloaded whether or
                // not anything was saved.
                screen.ShowDialog();
                _viewModel.LoadData();
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                _viewModel.ShowMessage("Error", "Failed to open policy. " + ex.Message);
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Add is always enabled; edit needs a policy from either the parameter or the
            // selection.
            return !_edit || parameter is Policy || _viewModel.SelectedPolicy != null;
        }
    }
}
