using System.Collections.ObjectModel;
using MahApps.Metro.Controls;
using Melrivex.Common;

namespace Melrivex.Views.ContactsView
{
    /// <summary>
    /// The contacts of one type for an entity. A contact is written when the selection moves off
    /// it and, through OK, when it is still selected.
    /// </summary>
    internal class ContactsViewModel : ViewModelBase
    {
        public Entity Entity { get; }
        public ContactType ContactType { get; }
        public bool IsSigning { get; }
        public MetroWindow Window { get; }
        public ObservableCollection<Contact> Contacts { get; }

        private Contact _selectedContact;
        public Contact selectedContact
        {
            get { return _selectedContact; }
            set
            {
                if (_selectedContact == value) return;
                UpdateRecord(_selectedContact);
                _selectedContact = value;
                OnPropertyChanged(nameof(selectedContact));
            }
        }

        public System.Windows.Input.ICommand AddContactCommand { get; }
        public System.Windows.Input.ICommand DeleteContactCommand { get; }

        public ContactsViewModel(Entity entity, ContactType contactType, bool isSigning, MetroWindow window)
        {
            Entity = entity;
            ContactType = contactType;
            IsSigning = isSigning;
            Window = window;
            Contacts = new ObservableCollection<Contact>(new ContactRepository().Find(entity, contactType));
            AddContactCommand = new AddContactCommand(this);
            DeleteContactCommand = new DeleteContactCommand(this);
        }

        /// <summary>
        /// Saves a valid contact that is still in the list; a deleted or invalid one is skipped.
        /// </summary>
        public void UpdateRecord(Contact contact)
        {
            if (contact != null && Contacts.Contains(contact) && contact.IsValid())
            {
                new ContactRepository().Save(contact);
            }
        }
    }
}
