/*
 * Defines a policy record for the Policies table. It tracks a master version against the version
 * the user has confirmed, validates that the name and title are not blank, and offers a factory
 * with default values.
 */
using System.Collections.Generic;
using Dapper;

namespace Melrivex.Common
{
    [Table ("Policies")]
    public class Policy : EditableTableBase<Policy>, ISortTableBase
    {
        public int Id { get; set; }
        public int SortOrder { get; set; }
        public string MasterPolicyId { get; set; }
        public int MasterPolicyVersion { get; set; }
        private int _masterPolicyVersionConfirmed;
        public int MasterPolicyVersionConfirmed { get { return _masterPolicyVersionConfirmed; }
            // Only HasUpdatesToConfirm is notified here, so views bound to this property itself
            // are not refreshed.
            set { _masterPolicyVersionConfirmed = value; OnPropertyChanged(nameof(HasUpdatesToConfirm)); } }

        [Editable(false)]
        public bool HasUpdatesToConfirm { get { return MasterPolicyVersion != MasterPolicyVersionConfirmed && !IsSystemNote; } }

        private string _Name;
        public string Name { get { return _Name; } set { _Name = value; OnPropertyChanged(nameof(Name)); } }
        private string _Title;
        public string Title { get { return _Title; } set { _Title = value; OnPropertyChanged(nameof(Title)); } }
        private bool _isSystemNote;
        public bool IsSystemNote { get { return _isSystemNote; } set { _isSystemNote = value; OnPropertyChanged(nameof(IsSystemNote)); } }
        public bool DefaultInclude { get; set; }

        [Editable(false)]
        public IEnumerable<PolicyParagraph> Paragraphs { get; set; }

        public override bool IsValid()
        {
            if (ValidateName() != string.Empty)
            {
                return false;
            }
            if (ValidateTitle() != string.Empty)
            {
                return false;
            }
            return true;
        }

        [Editable(false)]
        public override string this[string columnName]
        {
            get
            {
                string result = null;
                switch (columnName)
                {
                    case "Name":
                        result = ValidateName();
                        break;
                    case "Title":
                        result = ValidateTitle();
                        break;
                    default:
                        result = string.Empty;
                        break;
                }
                // Raising "IsValid" on every column lookup lets bound views re-read validity after
                // each field is checked.
                OnPropertyChanged("IsValid");
                return result;
            }
        }

        private string ValidateName()
        {
            if (string.IsNullOrEmpty(this.Name))
            {
                return "Name must not be blank";
            }

            return string.Empty;
        }

        private string ValidateTitle()
        {
            if (string.IsNullOrEmpty(this.Title))
            {
                return "Title must not be blank";
            }
            return string.Empty;
        }

        public static Policy Create()
        {
            // New policies are not system notes, are included by default, and start with an empty
            // paragraph list.
            return new Policy()
            {
                IsSystemNote = false,
                DefaultInclude = true,
                Paragraphs = new List<PolicyParagraph>()
            };
        }
    }
}
