/*
 * Two commands add and remove contacts in the Contacts collection of a ContactsViewModel, and the
 * ContactsScreen window hosts that view model. The window builds the view model with the entity
 * and contact type, passing itself so that commands can show error dialogs, and sets it as
 * DataContext for the bindings. The add command appends a new contact with the next sort order.
 * The delete command removes the contact through the repository before taking it out of the
 * collection. OK saves the selected contact before closing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls.Dialogs;
using Serilog;
using MahApps.Metro.Controls;
using Melrivex.Common;

namespace Melrivex.Views.ContactsView;

/// <summary>
/// Add command
/// </summary>
internal class AddContactCommand : CommandBase
{
    private readonly ContactsViewModel ViewModel;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="viewModel"></param>
    public AddContactCommand(ContactsViewModel viewModel)
    {
        ViewModel = viewModel;
    }

    /// <summary>
    /// Add contact
    /// </summary>
    /// <param name="parameter"></param>
    public override void Execute(object parameter)
    {

        try
        {
            // The new contact takes the next sort order, one above the current highest: for
            // existing orders 1, 2 and 5 it gets 6, and for an empty list it gets 1.
            Contact contact = new Contact(ViewModel.Entity, ViewModel.ContactType);

            // Get the new sort order
            contact.SortOrder = ViewModel.Contacts.IsEmpty() ? 1 : ViewModel.Contacts.Max(r => r.SortOrder) + 1;
            contact.IsSigning = ViewModel.IsSigning;
            

            // This only adds the contact to the bound collection, and nothing in this method
            // writes it to the repository.
            ViewModel.Contacts.Add(contact);


        }
        catch(Exception ex)
        {
            // The error is reported first. The dialog appears only when the view model has a
            // window, and ShowMessageAsync is not awaited, so Execute returns while the dialog is
            // still open.
            AppState.Report(ex);
            if(ViewModel.Window != null)
                MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to add contact. "+ ex.Message, MessageDialogStyle.Affirmative);
        }
       
    }
}

/// <summary>
/// Delete command
/// </summary>
internal class DeleteContactCommand : CommandBase
{
    private readonly ContactsViewModel ViewModel;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="viewModel"></param>
    public DeleteContactCommand(ContactsViewModel viewModel)
    {
        ViewModel = viewModel;
    }

    /// <summary>
    /// Delete
    /// </summary>
    /// <param name="parameter"></param>
    public override void Execute(object parameter)
    {
        try
        {
            Contact contact = (Contact)parameter;

            // The repository delete runs before the collection removal, so a failed delete throws
            // before Remove and the contact stays visible in the grid.
            new ContactRepository().Delete(contact);

            ViewModel.Contacts.Remove(contact);

        }
        catch(Exception ex)
        {
            AppState.Report(ex);
            if (ViewModel.Window != null)
                MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(ViewModel.Window, "Error", "Failed to delete contact. "+ex.Message, MessageDialogStyle.Affirmative);
        }
        

    }
}
    
/// <summary>
/// Interaction logic for ContactsScreen.xaml
/// </summary>
public partial class ContactsScreen : MetroWindow
{
    ContactsViewModel viewModel;

    public ContactsScreen(Entity entity, ContactType type)
    {
        InitializeComponent();

        viewModel = new ContactsViewModel(entity, type, true, this);
        DataContext = viewModel;
       
    }

    private void OK_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // Only the selected contact is passed to UpdateRecord before the window closes.
        viewModel.UpdateRecord(viewModel.selectedContact);

        Close();
    }

    private void DataGrid_GotFocus(object sender, RoutedEventArgs e)
    {
        // Lookup for the source to be DataGridCell
        if(e.OriginalSource.GetType() == typeof(DataGridCell))
        {
            // The exact-type check skips focus events from inside a cell. For a cell, editing
            // starts and focus moves to the first Control inside it, so typing goes straight into
            // the editor.
            var grid = (DataGrid)sender;
            grid.BeginEdit(e);
            var ctrl = UIHelpers.GetFirstChildByType<Control>(e.OriginalSource as DataGridCell);
            if (ctrl != null)
            {
                ctrl.Focus();
            }
        }
        
    }
}
