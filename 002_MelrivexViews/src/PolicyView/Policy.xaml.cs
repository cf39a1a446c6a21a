using Melrivex.Common;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Melrivex.Views.PolicyView;

/// <summary>
/// Interaction logic for Policy.xaml
/// </summary>
public partial class PolicyScreen : MahApps.Metro.Controls.MetroWindow
{
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="policyId"></param>
    public PolicyScreen(int? policyId)
    {
        InitializeComponent();
        DataContext = new PolicyViewModel(policyId);
        Loaded += MainWindow_Loaded;
    }

    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        // Move focus to the date input
        var tRequest = new TraversalRequest(FocusNavigationDirection.Next);
        MoveFocus(tRequest);

        // Unhook otherewise window is constantly resetting focus
        Loaded -= MainWindow_Loaded;
    }
}

internal class SaveCommand : CommandBase
{
    private readonly PolicyViewModel _viewModel;

    public SaveCommand(PolicyViewModel viewModel)
    {
        _viewModel = viewModel;
    }

    /// <summary>
    /// Saves the policy and closes the window
    /// </summary>
    /// <param name="parameter"></param>
    public override void Execute(object parameter)
    {
        try
        {
            var repo = new PolicyRepository();
            // Saves before closing. If Save throws, the window stays open with the edits intact.
            repo.Save(_viewModel.Policy, _viewModel.Paragraphs, false);
            _viewModel.CloseWindow();
        }
        catch (Exception ex)
        {
            _viewModel.ShowMessage("Error", "Failed to save. " + ex.Message);
            AppState.Report(ex);
        }
    }

    public override bool CanExecute(object parameter)
    {
        // System notes are read-only, and a custom policy must also be valid before it can be
        // saved.
        return _viewModel.Policy.IsSystemNote == false && _viewModel.Policy.IsValid();
    }
}

internal class CancelCommand : CommandBase
{
    private readonly PolicyViewModel _viewModel;

    public CancelCommand(PolicyViewModel viewModel)
    {
        _viewModel = viewModel;
    }

    /// <summary>
    /// Closes the window
    /// </summary>
    /// <param name="parameter"></param>
    public override void Execute(object parameter)
    {
        _viewModel.CloseWindow();
    }
}

internal class AddParagraphCommand : CommandBase
{
    private readonly PolicyViewModel _viewModel;

    public AddParagraphCommand(PolicyViewModel viewModel)
    {
        _viewModel = viewModel;
    }

    /// <summary>
    /// Adds a new paragraph to the policy
    /// </summary>
    /// <param name="parameter"></param>
    public override void Execute(object parameter)
    {
        _viewModel.Paragraphs.Add(PolicyParagraph.Create(_viewModel.Policy.Id, ""));
    }

    public override bool CanExecute(object parameter)
    {
        return _viewModel.Policy.IsSystemNote == false;
    }
}

internal class DeleteParagraphCommand : CommandBase
{
    private readonly PolicyViewModel _viewModel;

    public DeleteParagraphCommand(PolicyViewModel viewModel)
    {
        _viewModel = viewModel;
    }

    /// <summary>
    /// Deletes a paragraph
    /// </summary>
    /// <param name="parameter"></param>
    public override void Execute(object parameter)
    {
        if (parameter is PolicyParagraph paragraph)
        {
            // Removes the paragraph from the collection only. Nothing is written until SaveCommand
            // passes the list to the repository.
            _viewModel.Paragraphs.Remove(paragraph);
        }
    }

    public override bool CanExecute(object parameter)
    {
        return _viewModel.Policy.IsSystemNote == false && parameter is PolicyParagraph;
    }
}

internal class CopyParagraphCommand : CommandBase
{
    private readonly PolicyViewModel _viewModel;

    public CopyParagraphCommand(PolicyViewModel viewModel)
    {
        _viewModel = viewModel;
    }

    /// <summary>
    /// Copies the master content of a paragraph to the custom content
    /// </summary>
    /// <param name="parameter"></param>
    public override void Execute(object parameter)
    {
        if (parameter is PolicyParagraph paragraph)
        {
            // Overwrites any custom text without asking. Unlike the editing commands, this is not
            // blocked for system notes.
            paragraph.Content = paragraph.MasterContent;
        }
    }

    public override bool CanExecute(object parameter)
    {
        return parameter is PolicyParagraph;
    }
}

internal class CustomiseCommand : CommandBase
{
    private readonly PolicyViewModel _viewModel;

    public CustomiseCommand(PolicyViewModel viewModel)
    {
        _viewModel = viewModel;
    }

    /// <summary>
    /// Converts a system note policy to a custom policy
    /// </summary>
    /// <param name="parameter"></param>
    public override async void Execute(object parameter)
    {
        try
        {
            // Clearing IsSystemNote enables Save, Add, Delete and RevertToMaster, whose CanExecute
            // tests it, and disables this command.
            _viewModel.Policy.IsSystemNote = false;
        }
        catch (Exception ex)
        {
            AppState.Report(ex,
                new[]
                {
                    "PolicyView"
                });
            _viewModel.ShowMessage("Error", "Failed to get master policy paragraph information");
        }
    }

    public override bool CanExecute(object parameter)
    {
        return _viewModel.Policy.IsSystemNote;
    }
}

internal class RevertToMasterCommand : CommandBase
{
    private readonly PolicyViewModel _viewModel;

    public RevertToMasterCommand(PolicyViewModel viewModel)
    {
        _viewModel = viewModel;
    }

    /// <summary>
    /// Revert back to the system master paragraphs
    /// </summary>
    /// <param name="parameter"></param>
    public async override void Execute(object parameter)
    {
        try
        {
            // Ask for confirmation
            var window = _viewModel.GetWindow();
            // Without a window no confirmation is asked, and the revert goes ahead.
            if (window != null)
            {
                var result = await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(window, "Confirm", "This will remove all customisations for this accounting policy and reset it to follow your firm master policy. Are you sure you want to proceed?", MahApps.Metro.Controls.Dialogs.MessageDialogStyle.AffirmativeAndNegative);
                if (result != MahApps.Metro.Controls.Dialogs.MessageDialogResult.Affirmative)
                {
                    return;
                }
            }
            
            // Revert to master paragraphs for saving
            // from MP to policy paragraphs, resetting customisation
            var repo = new PolicyRepository();
            // Awaited so Policy.Paragraphs is read only after the revert has finished.
            await repo.RevertToMaster(_viewModel.Policy);

            // Set the changes to show in UI and save
            _viewModel.Paragraphs = new ObservableCollection<PolicyParagraph>(_viewModel.Policy.Paragraphs);
            var repo1 = new PolicyRepository();
            // Saved straight away rather than through SaveCommand, so the revert is kept even if
            // the user then cancels.
            repo1.Save(_viewModel.Policy, _viewModel.Paragraphs, false);
        }
        catch (Exception ex)
        {
            AppState.Report(ex,
                new[]
                {
                    "PolicyView"
                });
            _viewModel.ShowMessage("Error", "Failed to get master policy paragraph information");
        }
    }

    public override bool CanExecute(object parameter)
    {
        return _viewModel.Policy.IsSystemNote == false;
    }
}

/// <summary>
/// Enables showing the comparison view between target master paragraph and custom paragraph
/// </summary>
internal class ShowComparisonCommand : CommandBase
{
    private readonly PolicyViewModel _viewModel;

    /// <summary>
    /// Constructor 
    /// </summary>
    /// <param name="viewModel"></param>
    public ShowComparisonCommand(PolicyViewModel viewModel)
    {
        _viewModel = viewModel;
    }

    /// <summary>
    /// Toggle comparison between master and custom paragraphs
    /// </summary>
    /// <param name="parameter"></param>
    public async override void Execute(object parameter)
    {
        try
        {
            // Get the master paragraphs if switch on
            if (_viewModel.ShowComparison == false)
            {
                // Replaces the whole collection with the repository result, so the view rebinds to
                // the new list.
                _viewModel.Paragraphs = new ObservableCollection<PolicyParagraph>(await new PolicyRepository().GetParagraphsWithMasters(_viewModel.Policy.Id, _viewModel.Policy.MasterPolicyId));
            }

            // Toggle the comparison display
            _viewModel.ShowComparison = !_viewModel.ShowComparison;
        }
        catch (Exception ex)
        {
            AppState.Report(ex,
                new[]
                {
                    "PolicyView"
                });
            _viewModel.ShowMessage ("Error", "Failed to get master policy paragraph information");
        }
    }

    /// <summary>
    /// Allow when no current comparison and the control is visible to the user (indicates master policy has been linked to the policy)
    /// </summary>
    /// <param name="parameter"></param>
    /// <returns></returns>
    public override bool CanExecute(object parameter)
    {
        // Comparison needs a linked master policy, and system notes have no custom paragraphs to
        // compare.
        return _viewModel.Policy.IsSystemNote == false && string.IsNullOrEmpty(_viewModel.Policy.MasterPolicyId) == false;
    }
}

internal class ConfirmChangesCommand : CommandBase
{
    private readonly PolicyViewModel _viewModel;

    public ConfirmChangesCommand(PolicyViewModel viewModel)
    {
        _viewModel = viewModel;
    }

    /// <summary>
    /// Confirm title and content
    /// </summary>
    /// <param name="parameter"></param>
    public async override void Execute(object parameter)
    {
        try
        {
            // Records the current master version as the one the user has accepted.
            _viewModel.Policy.MasterPolicyVersionConfirmed = _viewModel.Policy.MasterPolicyVersion;
        }
        catch (Exception ex)
        {
            AppState.Report(ex,
                new[]
                {
                    "PolicyView"
                });
        }
    }

    public override bool CanExecute(object parameter)
    {
        return _viewModel.Policy.IsSystemNote == false && string.IsNullOrEmpty(_viewModel.Policy.MasterPolicyId) == false;
    }
}

/// <summary>
/// Policy View Model
/// </summary>
class PolicyViewModel : ViewModelBase, GongSolutions.Wpf.DragDrop.IDropTarget
{
    private ObservableCollection<PolicyParagraph> _paragraphs;
    private bool _showComparison;

    public Policy Policy { get; set; }
    public ObservableCollection<PolicyParagraph> Paragraphs 
    { 
        get => _paragraphs;
        set 
        {
            _paragraphs = value;
            OnPropertyChanged("Paragraphs");
        }
    }
    public Melrivex.Common.DTOs.SmartWorkpapers.Melrivex.Policy MasterPolicy { get; set; }

    public bool ShowComparisonButton { get; set; }
    public string ShowComparisonButtonText
    {
        get
        {
            if (ShowComparison == true)
            {
                return "Hide Master Paragraphs";
            }
            else
            {
                return "Show Master Paragraphs";
            }
        }
    }
    public bool ShowComparison
    {
        get => _showComparison;
        set
        {
            _showComparison = value;
            OnPropertyChanged("ShowComparison");
            // The button text is derived from ShowComparison, so both notifications must be raised
            // together.
            OnPropertyChanged("ShowComparisonButtonText");
        }
    }

    public ICommand SaveCommand { get; set; }
    public ICommand CancelCommand { get; set; }
    public ICommand AddParagraphCommand { get; set; }
    public ICommand DeleteParagraphCommand { get; set; }
    public ICommand CopyParagraphCommand { get; set; }
    public ICommand ShowComparisonCommand { get; set; }
    public ICommand RevertToMasterCommand { get; set; }
    public ICommand CustomiseCommand { get; set; }
    public ICommand ConfirmChangesCommand { get; set; }
    

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="policyId"></param>
    public PolicyViewModel(int? policyId)
    {
        PolicyRepository repo = new PolicyRepository();
        
        if (policyId == null)
        {
            Policy = Policy.Create();
            Paragraphs = new ObservableCollection<PolicyParagraph>();
        }
        else
        {
            Policy = repo.FindById(policyId.Value, false);
            Paragraphs = new ObservableCollection<PolicyParagraph>(repo.GetParagraphs(policyId.Value));
        }

        ShowComparisonButton = !string.IsNullOrEmpty(Policy.MasterPolicyId) && !Policy.IsSystemNote;
        
        SaveCommand = new SaveCommand(this);
        CancelCommand = new CancelCommand(this);
        AddParagraphCommand = new AddParagraphCommand(this);
        DeleteParagraphCommand = new DeleteParagraphCommand(this);
        CopyParagraphCommand = new CopyParagraphCommand(this);
        ShowComparisonCommand = new ShowComparisonCommand(this);
        RevertToMasterCommand = new RevertToMasterCommand(this);
        CustomiseCommand = new CustomiseCommand(this);
        ConfirmChangesCommand = new ConfirmChangesCommand(this);
        
        // Immediately show smart paragraphs if at that version (begin work on those paragraphs immediately)
        if (Policy.HasUpdatesToConfirm && !Policy.IsSystemNote)
        {
            // With ShowComparison false this loads the master paragraphs. Execute is async void,
            // so the constructor returns before the fetch completes and Paragraphs is replaced
            // later.
            ShowComparisonCommand.Execute(null);
        }
    }

    void GongSolutions.Wpf.DragDrop.IDropTarget.DragOver(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
    {
        try
        {
            // Only for custom notes
            dropInfo.Effects = System.Windows.DragDropEffects.None;
            if (Policy.IsSystemNote == false && dropInfo.TargetItem != null)
            {
                dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Insert;
                dropInfo.Effects = System.Windows.DragDropEffects.Move;
            }
        }
        catch
        {
            // ignore unless window is shut
        }
    }

    void GongSolutions.Wpf.DragDrop.IDropTarget.Drop(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
    {
        try
        {
            if (dropInfo.DragInfo.SourceItem is PolicyParagraph paragraph)
            {
                // Do nothing if the source and target are the same
                if (dropInfo.DragInfo.SourceItem == dropInfo.TargetItem)
                {
                    return;
                }
                Paragraphs.Remove(paragraph);
                // InsertIndex counts positions before the removal. Moving down from 0 to
                // InsertIndex 3 gives 2, because removing item 0 shifts later slots up by one.
                // Moving up from 3 to InsertIndex 1 stays 1, because the removal happens after
                // that slot. Dropping 1 at InsertIndex 1 (below the item above) stays 1.
                int insertIndex = dropInfo.InsertIndex - (dropInfo.DragInfo.SourceIndex >= dropInfo.InsertIndex ? 0 : 1);
                // An index equal to Count means the paragraph was dropped after the last item.
                if (insertIndex == Paragraphs.Count)
                {
                    Paragraphs.Add(paragraph);
                }
                else
                {
                    Paragraphs.Insert(insertIndex, paragraph);
                }
            }
        }
        catch (NullReferenceException)
        {
            // Do nothing - this is seen when target item is null - do nothing
        }
        catch (Exception e)
        {
            System.Windows.MessageBox.Show("Unable to move item: " + e.Message);
        }
    }
}
