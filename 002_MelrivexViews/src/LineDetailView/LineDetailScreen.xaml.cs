/*
 * Implements the line detail window, where one Sorting's Line and the accounts it owns are edited.
 * LineDetail creates LineDetailViewModel, binds it and hooks its closing handler. The view model
 * opens an edit on the line, lists its accounts, divisions and classifications, and describes the
 * matching rule when one is found. OK saves the line, recomputes its division code, bulk-updates
 * the accounts and commits; Cancel rolls the edit back; Unlink splits an account off the line and
 * refreshes the parent matching view. Failures are reported through AppState and, when the window
 * is known, shown in a MahApps message dialog.
 */
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using Melrivex.Views.MatchingView;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Linq;
using System.Data;
using MahApps.Metro.Controls;
using Serilog;

namespace Melrivex.Views.LineDetailView
{
    class OKCommand : CommandBase
    {
        readonly LineDetailViewModel ViewModel;
        public OKCommand(LineDetailViewModel viewModel) { this.ViewModel = viewModel; }

        /// <summary>
        /// Only a successful Save moves on to the division code, the account update, EndEdit and
        /// the close; a false result keeps the window open and shows an error dialog.
        /// </summary>
        public override void Execute(object parameter)
        {
            bool saved = false;

            try
            {
                var repo = new LineRepository();
                saved = repo.Save(ViewModel.line, false);
                if (saved)
                {
                    // DivisionCode is recomputed from the owned accounts and the division list
                    // before EndEdit, so it becomes part of the committed state.
                    ViewModel.line.DivisionCode = repo.LineDivision(ViewModel.line.OwnedAccounts, ViewModel.divisions);

                    // Writes back division changes that the DivisionId setter made to the accounts
                    // collection.
                    new AccountsRepository().BulkUpdate(ViewModel.accounts, false);
                    ViewModel.line.EndEdit();

                    foreach (Window w in Application.Current.Windows)
                    {
                        if (w.DataContext == ViewModel)
                        {
                            w.Close();
                        }
                    }
                }
                else
                {
                    // The dialog task is discarded, so Execute returns without waiting for the
                    // user to dismiss the message.
                    if (ViewModel.Window != null) _ = DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to save changes");
                }
            }
            catch (Exception e)
            {
                AppState.Report(e);
                if (ViewModel.Window != null) _ = DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to save changes: " + e.Message);
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Uses the line's own validation; the base class validationItem refers to the same
            // line.
            return ViewModel.line.IsValid();
        }
    }

    class CancelCommand : CommandBase
    {
        readonly LineDetailViewModel ViewModel;
        public CancelCommand(LineDetailViewModel viewModel) { this.ViewModel = viewModel; }

        public override void Execute(object parameter)
        {
            try
            {
                ViewModel.line.CancelEdit();

                foreach (Window w in Application.Current.Windows)
                {
                    if (w.DataContext == ViewModel)
                    {
                        w.Close();
                    }
                }
            }
            catch (Exception e)
            {
                AppState.Report(e);
                if (ViewModel.Window != null) _ = DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to save changes: " + e.Message);
            }
        }
    }

    class UnlinkCommand : CommandBase
    {
        readonly LineDetailViewModel ViewModel;
        public UnlinkCommand(LineDetailViewModel viewModel) { this.ViewModel = viewModel; }

        public override void Execute(object parameter)
        {
            var mViewModel = ViewModel.parentViewModel;

            try
            {
                // The parameter is the Accounts row to detach. SplitLine gets the current sorting
                // and the parent's sorting collection, and the row is then removed from this
                // window's list.
                var sortObj = (Accounts)parameter;

                new LineRepository().SplitLine(sortObj, ViewModel.sorting, mViewModel.sortingCollection, false);

                ViewModel.accounts.Remove(sortObj);
            }
            catch (Exception e)
            {
                AppState.Report(e);
                if (ViewModel.Window != null) _ = DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to save changes: " + e.Message);
            }
            finally
            {
                // Parent views are refreshed whether the split succeeded or failed.
                mViewModel.RefreshViews();
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Disabled for the last remaining account, for non-Accounts parameters and when no
            // parent view model was supplied, so a line keeps at least one account here.
            return (ViewModel.accounts.Count() > 1 && parameter is Accounts && ViewModel.parentViewModel != null);
        }
    }


    public partial class LineDetail : MahApps.Metro.Controls.MetroWindow
    {
        private LineDetailViewModel viewModel;

        public LineDetail(Sorting sortObj, MatchingViewModel parentViewModel)
        {
            InitializeComponent();

            viewModel = new LineDetailViewModel(sortObj, parentViewModel, this);
            DataContext = viewModel;
            // Attaching the view model's closing handler means any close, including one made by
            // OK, ends in CancelEdit.
            Closing += viewModel.OnWindowClosing;

            Loaded += MainWindow_Loaded;
        }

        /// <summary>
        /// Moves keyboard focus to the first focusable element once, then unhooks itself so later
        /// Loaded events do nothing.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
            MoveFocus(tRequest);

            Loaded -= MainWindow_Loaded;
        }

        /// <summary>
        /// When a cell gets focus, the grid enters edit mode and focus moves to the first Control
        /// inside the cell, so one click starts editing.
        /// </summary>
        private void DataGrid_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (e.OriginalSource.GetType() == typeof(System.Windows.Controls.DataGridCell))
            {
                System.Windows.Controls.DataGrid dataGrid = (System.Windows.Controls.DataGrid)sender;
                dataGrid.BeginEdit(e);
                var control = UIHelpers.GetFirstChildByType<Control>(e.OriginalSource as DataGridCell);
                control?.Focus();
            }
        }
    }

    /// <summary>
    /// Binds one Line and its accounts; setters write through to the line and raise
    /// PropertyChanged.
    /// </summary>
    class LineDetailViewModel : ValidationViewModelBase<Line>
    {
        public readonly MahApps.Metro.Controls.MetroWindow Window;

        private readonly System.Windows.Threading.Dispatcher _currentDispatcher;

        public Sorting sorting { get; set; }
        public Line line { get; set; }

        public MatchingViewModel parentViewModel;

        public string DisplayAccountNo
        {
            get { return line.DisplayAccountNo; }
            set
            {
                line.DisplayAccountNo = value;
                // A null or empty display number makes AccountNo fall back to AccountName: display
                // "" with name "Cash" gives AccountNo "Cash".
                if (line.DisplayAccountNo == null || line.DisplayAccountNo == "")
                {
                    line.AccountNo = line.AccountName;
                }
                else
                {
                    line.AccountNo = line.DisplayAccountNo;
                }

                OnPropertyChanged("DisplayAccountNo");
            }
        }

        public string AccountName
        {
            get { return line.AccountName; }
            set
            {
                line.AccountName = value;
                OnPropertyChanged("AccountName");
            }
        }

        public string ClassificationId
        {
            get { return line.ClassificationId; }
            set
            {
                line.ClassificationId = value;
                OnPropertyChanged("ClassificationId");
            }
        }

        public int? DivisionId
        {
            get { return line.DivisionId; }
            set
            {
                // Accounts that shared the line's old division follow it to the new one. Changing
                // 3 to 7 moves accounts on 3 to 7 and leaves those on 5, and a null old value
                // moves the accounts that have no division.
                var currentDivId = line.DivisionId;
                line.DivisionId = value;
                foreach (var account in accounts)
                {
                    if (account.DivisionId == currentDivId)
                    {
                        account.DivisionId = value;
                    }
                }

                OnPropertyChanged("DivisionId");
            }
        }

        public int? OverrideCOAId
        {
            get { return line.OverrideCOAId; }
            set
            {
                line.OverrideCOAId = value;
                OnPropertyChanged("OverrideCOAId");
            }
        }

        public string MatchMode
        {
            get { return line.MatchMode; }
            set
            {
                line.MatchMode = value;
                OnPropertyChanged("MatchMode");
            }
        }

        public bool IsConsolidated
        {
            get { return line.IsConsolidated; }
            set
            {
                line.IsConsolidated = value;
                OnPropertyChanged("IsConsolidated");
            }
        }


        public IEnumerable<Classification> classifications { get; set; }
        public ObservableCollection<Accounts> accounts { get; set; }

        public ObservableCollection<Division> divisions { get; set; }


        public ICommand OKCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand UnlinkCommand { get; set; }

        public string MatchingRuleDescription { get; set; }

        private readonly AccountsRepository accountsRepository;

        public LineDetailViewModel(Sorting Sorting, MatchingViewModel ParentViewModel, MahApps.Metro.Controls.MetroWindow window)
        {
            Window = window;
            parentViewModel = ParentViewModel;
            sorting = Sorting;

            line = sorting.Line;
            validationItem = line;

            _currentDispatcher = Dispatcher.CurrentDispatcher;
            accountsRepository = new AccountsRepository();
            classifications = new ClassificationRepository().ReadAll(true).OrderBy(c => c.SortOrder);

            // Convert accounts to observer collection
            accounts = new ObservableCollection<Accounts>(line.OwnedAccounts);

            divisions = new ObservableCollection<Division>(new DivisionRepository().ReadAll(false));
            // Puts an entry with a null NullableId first, giving the division list a choice with
            // no id.
            divisions.Insert(0, new Division { NullableId = null });

            // The description is set only when a rule with MatchRuleId is found. SortOrder 3,
            // MatchMode "M", CompareString "abc" and ClassificationId "C1" give "Matched by rule
            // no 3 M - abc (C1)"; without a rule it stays null.
            if (new MatchingRuleRepository().FindById(line.MatchRuleId) is MatchingRule rule)
            {
                MatchingRuleDescription = "Matched by rule no " + rule.SortOrder + " " + rule.MatchMode + " - " + rule.CompareString
                                               + " (" + rule.ClassificationId + ")";
            }

            OKCommand = new OKCommand(this);
            CancelCommand = new CancelCommand(this);
            UnlinkCommand = new UnlinkCommand(this);

            // The edit opens last, after all lookups. It ends in OK's EndEdit or in the CancelEdit
            // calls made by Cancel and OnWindowClosing.
            line.BeginEdit();
        }

        public void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            line.CancelEdit();
            // Recomputes DivisionCode after the rollback, so the code matches the owned accounts
            // as they now stand.
            line.DivisionCode = new LineRepository().LineDivision(line.OwnedAccounts, divisions);
        }
        
    }
}
