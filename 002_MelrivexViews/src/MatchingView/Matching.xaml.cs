/*
 * Code-behind for a matching screen user control, plus command classes built around a
 * MatchingViewModel. The control creates its own view model and sets it as DataContext. Its event
 * handlers commit text box edits on Return, open context menus on left click, fill division menus
 * and save a chosen division to a line and its accounts. Each command keeps the view model it was
 * given and casts its parameter to Sorting where it needs one. It then runs a repository call or
 * opens a modal dialog owned by the main window, and most then call RefreshViews. Most commands
 * catch failures, report them through AppState and show an async error message when a main window
 * exists.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using Melrivex.Views.LineDetailView;
using Melrivex.Views.MatchingRulesView;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Melrivex.Views.MatchingView
{
    /// <summary>
    /// Interaction logic for Matching.xaml
    /// </summary>
    public partial class Matching : UserControl
    {

        /// <summary>
        /// Shared by the handlers below; DivisionMenu_OnLoaded and DivisionSet_Click both read its
        /// Divisions list.
        /// </summary>
        MatchingViewModel viewModel;

        public Matching()
        {
            InitializeComponent();
            // Created before DataContext is assigned so the XAML bindings resolve against this
            // instance.
            viewModel = new MatchingViewModel();

            DataContext = viewModel;
        }

        /// <summary>
        /// Pushes the bound Text value to its source when Return is pressed, so an edit is
        /// committed without moving focus away from the box.
        /// </summary>
        private void UIElement_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox txt = (TextBox)sender;
                DependencyProperty prop = TextBox.TextProperty;
                var binding = BindingOperations.GetBindingExpression(txt, prop);
                // The binding expression is null when the Text property has no binding, in which
                // case nothing is pushed.
                if (binding != null) { binding.UpdateSource(); }
            }
        }

        /// <summary>
        /// Lets a left click open the TextBlock's context menu, which WPF otherwise opens only on
        /// right click. PlacementTarget is set before IsOpen so the menu opens at the block.
        /// Handled stops the click routing further.
        /// </summary>
        private void UIElement_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                var textBlock = sender as TextBlock;
                var menu = textBlock.ContextMenu;
                menu.PlacementTarget = textBlock;
                menu.IsOpen = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Rebuilds the menu from the current Divisions each time it loads. Clearing first stops
        /// items piling up when the menu is loaded again. A division with Id 0 is shown as "None";
        /// a division named North with code N1 is shown as "North (N1)".
        /// </summary>
        private void DivisionMenu_OnLoaded(object sender, RoutedEventArgs e)
        {
            var menu = sender as ContextMenu;
            if (menu == null) { return; }
            menu.Items.Clear();

            foreach (var division in viewModel.Divisions)
            {
                var item = new MenuItem();
                item.Header = division.Id == 0 ? "None" : division.Name + " (" + division.Code + ")";
                item.Click += DivisionSet_Click;
                item.DataContext = division;
                menu.Items.Add(item);
            }
        }

        /// <summary>
        /// Menu items carry a Division as DataContext, while the parent menu's DataContext is
        /// expected to be a Sorting. Only RegularHeader lines are changed, and the views are not
        /// refreshed afterwards.
        /// </summary>
        private void DivisionSet_Click(object sender, RoutedEventArgs e)
        {
            var item = e.Source as MenuItem;
            if (item == null) { return; }

            var menu = item.Parent as ContextMenu;
            if (menu == null) { return; }

            var sort = menu.DataContext as Sorting;
            var division = item.DataContext as Division;
            // A null sort also returns here, because null?.Type compares unequal to RegularHeader.
            if (sort?.Type != LineType.RegularHeader) { return; }
            if (division == null) { return; }

            var line = sort.Line;
            // Choosing the "None" item (Id 0) clears the division by storing null instead of 0.
            var id = division.Id == 0 ? (int?)null : division.Id;
            line.DivisionId = id;

            // Every owned account gets the same division id as the line.
            line.OwnedAccounts.ForEach(a => { a.DivisionId = id; });
            var lineRepo = new LineRepository();
            // The code is recomputed only after the accounts are updated, so LineDivision sees the
            // new ids. The line is saved before the accounts are bulk updated.
            line.DivisionCode = lineRepo.LineDivision(line.OwnedAccounts, viewModel.Divisions);

            lineRepo.Save(line);
            var accountRepo = new AccountsRepository();
            accountRepo.BulkUpdate(line.OwnedAccounts);
        }
    }

    #region Line
    /// <summary>
    /// Opens the LineDetail dialog modally for the given sorting, passing the view model so the
    /// dialog can work with it.
    /// </summary>
    class EditLineCommand : CommandBase
    {
        private readonly MatchingViewModel _viewModel;

        public EditLineCommand(MatchingViewModel viewModel)
        {
            this._viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                var sorting = (Sorting)parameter;
                var window = new LineDetail(sorting, _viewModel) { ShowInTaskbar = false, Owner = Application.Current.MainWindow };
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                // The error is reported first. The message is only shown when a main window
                // exists, and it is not awaited, so Execute returns before the dialog closes.
                AppState.Report(ex);
                if (AppState.MainWindow != null) { AppState.MainWindow.ShowMessageAsync("Error", "Failed to perform action: " + ex.Message); }
            }
        }

        public override bool CanExecute(object parameter)
        {
            if (!(parameter is Sorting)) { return false; }
            var sorting = (Sorting)parameter;
            // A sorting with LineId 0 has no line to edit, so the command is disabled for it.
            return sorting?.LineId != 0;
        }
    }
    #endregion

    #region Headers
    /// <summary>
    /// Builds a new COA from the selected sorting and opens HeaderDetail for it.
    /// </summary>
    class CreateCustomHeaderCommand : CommandBase
    {
        private readonly MatchingViewModel _viewModel;

        public CreateCustomHeaderCommand(MatchingViewModel viewModel)
        {
            this._viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                var sorting = (Sorting)parameter;
                var coa = new COA(sorting);
                var window = new HeaderDetail(coa) { ShowInTaskbar = false, Owner = Application.Current.MainWindow };
                var result = window.ShowDialog();
                // ShowDialog returns a nullable bool. The views are refreshed only on true, so a
                // cancelled or closed dialog leaves them as they were.
                if (result.HasValue && result.Value) { _viewModel.RefreshViews(); }
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (AppState.MainWindow != null) { AppState.MainWindow.ShowMessageAsync("Error", "Failed to perform action: " + ex.Message); }
            }
        }

        public override bool CanExecute(object parameter)
        {
            return parameter is Sorting;
        }
    }

    /// <summary>
    /// Opens the sorting's existing COA in HeaderDetail. The dialog result is ignored and no
    /// refresh follows.
    /// </summary>
    class EditHeaderCommand : CommandBase
    {
        private readonly MatchingViewModel _viewModel;

        public EditHeaderCommand(MatchingViewModel viewModel)
        {
            this._viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                var sorting = (Sorting)parameter;
                var window = new HeaderDetail(sorting.COA) { ShowInTaskbar = false, Owner = Application.Current.MainWindow };
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (AppState.MainWindow != null) { AppState.MainWindow.ShowMessageAsync("Error", "Failed to perform action: " + ex.Message); }
            }
        }

        public override bool CanExecute(object parameter)
        {
            if (!(parameter is Sorting)) { return false; }
            var sorting = (Sorting)parameter;
            // Enabled only when the sorting already has a COA to edit.
            return sorting?.COA != null;
        }
    }

    /// <summary>
    /// Deletes the sorting through the repository and then refreshes the views.
    /// </summary>
    class DeleteHeaderCommand : CommandBase
    {
        private readonly MatchingViewModel _viewModel;

        public DeleteHeaderCommand(MatchingViewModel viewModel)
        {
            this._viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                var sorting = (Sorting)parameter;
                var sortingRepo = new SortingRepository();
                sortingRepo.Delete(sorting);
                _viewModel.RefreshViews();
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (AppState.MainWindow != null) { AppState.MainWindow.ShowMessageAsync("Error", "Failed to perform action: " + ex.Message); }
            }
        }

        public override bool CanExecute(object parameter)
        {
            var sorting = parameter as Sorting;
            if (sorting == null) { return false; }
            // Deletion is allowed only for a header with a COA and no child accounts. Count()
            // enumerates ChildAccounts each time the command state is queried.
            return sorting.ChildAccounts.Count() == 0 && sorting.COA != null;
        }
    }
    #endregion

    #region Rules

    /// <summary>
    /// Opens the matching rule screen modally. Unlike the other commands, Execute has no try/catch,
    /// so failures propagate to the caller. CanExecute is not overridden, so CommandBase decides
    /// it.
    /// </summary>
    class EditRulesCommand : CommandBase
    {
        private readonly MatchingViewModel _viewModel;

        public EditRulesCommand(MatchingViewModel viewModel)
        {
            this._viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            var window = new MatchingRuleScreen { ShowInTaskbar = false, Owner = Application.Current.MainWindow };
            window.ShowDialog();
        }
    }

    #endregion

    #region Sorting

    /// <summary>
    /// Asks the repository to reorder the sorting's entries with the "Name" key, then refreshes.
    /// </summary>
    class SortByNameCommand : CommandBase
    {
        private readonly MatchingViewModel _viewModel;

        public SortByNameCommand(MatchingViewModel viewModel)
        {
            this._viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                var sorting = (Sorting)parameter;
                var sortingRepo = new SortingRepository();
                sortingRepo.AutomatedReorder(sorting, "Name");
                _viewModel.RefreshViews();
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (AppState.MainWindow != null) { AppState.MainWindow.ShowMessageAsync("Error", "Failed to perform action: " + ex.Message); }
            }
        }

        public override bool CanExecute(object parameter)
        {
            return parameter is Sorting;
        }
    }

    /// <summary>
    /// Same flow as SortByNameCommand but passes the "Number" key to AutomatedReorder.
    /// </summary>
    class SortByNumberCommand : CommandBase
    {
        private readonly MatchingViewModel _viewModel;

        public SortByNumberCommand(MatchingViewModel viewModel)
        {
            this._viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                var sorting = (Sorting)parameter;
                var sortingRepo = new SortingRepository();
                sortingRepo.AutomatedReorder(sorting, "Number");
                _viewModel.RefreshViews();
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (AppState.MainWindow != null) { AppState.MainWindow.ShowMessageAsync("Error", "Failed to perform action: " + ex.Message); }
            }
        }

        public override bool CanExecute(object parameter)
        {
            return parameter is Sorting;
        }
    }

    #endregion

    #region Matching Screen Buttons

    /// <summary>
    /// Ignores the parameter and applies the matching rules through MatchingRuleRepository, then
    /// refreshes so the results appear.
    /// </summary>
    class AutoAllocateCommand : CommandBase
    {
        private readonly MatchingViewModel _viewModel;

        public AutoAllocateCommand(MatchingViewModel viewModel)
        {
            this._viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                var matchingInstance = new MatchingRuleRepository();
                matchingInstance.ApplyMatching();
                _viewModel.RefreshViews();
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (AppState.MainWindow != null) { AppState.MainWindow.ShowMessageAsync("Error", "Failed to perform action: " + ex.Message); }
            }
        }
    }

    /// <summary>
    /// Passes true to ExpandCollapseAll and refreshes the views.
    /// </summary>
    class ExpandAllCommand : CommandBase
    {
        private readonly MatchingViewModel _viewModel;

        public ExpandAllCommand(MatchingViewModel viewModel)
        {
            this._viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                var sortingRepo = new SortingRepository();
                sortingRepo.ExpandCollapseAll(true);
                _viewModel.RefreshViews();
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (AppState.MainWindow != null) { AppState.MainWindow.ShowMessageAsync("Error", "Failed to perform action: " + ex.Message); }
            }
        }
    }

    /// <summary>
    /// Passes false to ExpandCollapseAll; otherwise it matches ExpandAllCommand.
    /// </summary>
    class CollapseAllCommand : CommandBase
    {
        private readonly MatchingViewModel _viewModel;

        public CollapseAllCommand(MatchingViewModel viewModel)
        {
            this._viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                var sortingRepo = new SortingRepository();
                sortingRepo.ExpandCollapseAll(false);
                _viewModel.RefreshViews();
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (AppState.MainWindow != null) { AppState.MainWindow.ShowMessageAsync("Error", "Failed to perform action: " + ex.Message); }
            }
        }
    }
    #endregion

    #region Error

    /// <summary>
    /// Sets OverrideHideMessage on the view model; the parameter is not used.
    /// </summary>
    class CloseMessageCommand : CommandBase
    {
        private readonly MatchingViewModel ViewModel;

        public CloseMessageCommand(MatchingViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                ViewModel.OverrideHideMessage = true;
            }
            catch (Exception ex)
            {
                AppState.Report(ex);
                if (AppState.MainWindow != null) { AppState.MainWindow.ShowMessageAsync("Error", "Failed to perform action: " + ex.Message); }
            }
        }
    }

    #endregion
}
