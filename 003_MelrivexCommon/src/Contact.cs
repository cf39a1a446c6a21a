/*
 * Represents a contact row in the Contacts table. Each contact is linked to an entity by EntityId
 * and tagged with a ContactType. The editable name, title, sort and signing fields raise
 * property-change notifications through the base class. Validation is offered two ways: IsValid
 * checks the whole object, and the column indexer gives per-field messages. Both are built on the
 * same private Validate methods.
 */
using Melrivex.Common;

namespace Melrivex.Common
{[Dapper.TableAttribute("Contacts")]
    public class Contact : EditableTableBase<Contact>, ISortTableBase, ITableBase
    {
        public int Id { get; set; }

        private int _SortOrder;
        public int SortOrder
        {
            get { return _SortOrder; }
            set
            {
                _SortOrder = value;
                OnPropertyChanged("SortOrder");
            }
        }

        private string _Title;
        public string Title
        {
            get { return _Title; }
            set
            {
                _Title = value;
                OnPropertyChanged("Title");
            }
        }

        private string _FirstName;
        public string FirstName
        {
            get { return _FirstName; }
            set
            {
                _FirstName = value;
                OnPropertyChanged("FirstName");
            }
        }

        private string _LastName;
        public string LastName
        {
            get { return _LastName; }
            set
            {
                _LastName = value;
                OnPropertyChanged("LastName");
            }
        }

        public int EntityId { get; set; }

        public ContactType ContactType { get; set; }

        private bool _IsSigning;
        public bool IsSigning
        {
            get { return _IsSigning; }
            set
            {
                _IsSigning = value;
                OnPropertyChanged("IsSigning");
            }
        }

        /// <summary>
        /// Computed from FirstName and LastName and marked non-editable for Dapper, because it has
        /// no column of its own. A null part becomes empty in the concatenation, so a contact with
        /// only a last name gets a leading space.
        /// </summary>
        [Dapper.Editable(false)]
        public string SigningName
        {
            get
            {
                return FirstName + " " + LastName;
            }
        }

        /// <summary>
        /// Returns false as soon as either check gives a message. Only LastName and EntityId are
        /// checked, so Title and FirstName may be blank on a valid contact.
        /// </summary>
        public override bool IsValid()
        {
            if (ValidateLastName() != string.Empty)
                return false;
            if (ValidateEntityId() != string.Empty)
                return false;

            return true;
        }

        /// <summary>
        /// Per-column error lookup. It returns the message for LastName or EntityId, and an empty
        /// string for every other column name, which callers read as no error.
        /// </summary>
        [Dapper.Editable(false)]
        public override string this[string columnName]
        {
            get
            {
                string result = null;
                switch (columnName)
                {
                    case "LastName":
                        result = ValidateLastName();
                        break;
                    case "EntityId":
                        result = ValidateEntityId();
                        break;
                    default:
                        result = string.Empty;
                        break;
                }
                return result;
            }
        }

        private string ValidateLastName()
        {
            if (string.IsNullOrEmpty(LastName))
                return "Contact name must not be blank";
            return string.Empty;
        }

        private string ValidateEntityId()
        {
            if (EntityId.IsNullOrZero())
                return "Contact must be associated with an entity";
            return string.Empty;
        }

        public Contact() { }
        /// <summary>
        /// Copies the Id of the given entity rather than keeping the entity itself. ContactType
        /// defaults to Responsible when it is not passed.
        /// </summary>
        public Contact(Entity entity, ContactType contactType = ContactType.Responsible)
        {
            this.EntityId = entity.Id;
            this.ContactType = contactType;
        }
    }
}
