/*
 * Holds one client entity as a bindable record, with validation available through IsValid and a
 * per-column indexer. The setters for SortOrder, Name, TradingName and IsSelected raise change
 * notifications. Name is required. ABN and ACN may be empty, but when present each must match a
 * fixed spaced-digit layout. Owned data sets are fetched on demand through EntityRepository using
 * this entity's Id.
 */
namespace Melrivex.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Dapper;

    // NOTE: These properties require the [Editable(false)] attribute, even though normally they're automatically ignored, 
    // because ISortTableRepository requires this.
    public class Entity : EditableTableBase<Entity>, ISortTableBase
    {
        /// <summary>
        /// Backing fields for the properties whose setters raise OnPropertyChanged; the
        /// auto-implemented properties raise no notification.
        /// </summary>
        private int _SortOrder;
        private string _Name;
        private string _TradingName;
        private bool _isSelected;
        private Lazy<IEnumerable<DataSet>> _OwnedDataSets;

        // User Entered Data Fields

        public int Id { get; set; }

        public int SortOrder
        {
            get
            {
                return _SortOrder;
            }

            set
            {
                _SortOrder = value;
                this.OnPropertyChanged("SortOrder");
            }
        }

        public string ClientCode { get; set; }

        public string Name
        {
            get
            {
                return _Name;
            }

            set
            {
                _Name = value;
                this.OnPropertyChanged("Name");
            }
        }

        public string TradingName
        {
            get
            {
                return _TradingName;
            }

            set
            {
                _TradingName = value;
                this.OnPropertyChanged("TradingName");
            }
        }

        public int EntityTypeId { get; set; }

        public string ABN { get; set; }

        public string ACN { get; set; }

        public string Description { get; set; }

        public string ResponsiblePersons { get; set; }

        public string Owners { get; set; }

        public bool IsConsolidatedGroup { get; set; }

        public string Partner { get; set; }

        // This property is to faciliate multiple selection.
        // In Orders window it assists with the filtering of data
        [Editable(false)]
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                _isSelected = value;
                this.OnPropertyChanged("IsSelected");
            }
        }

        [Editable(false)]
        public Lazy<IEnumerable<DataSet>> OwnedDataSets
        {
            get
            {
                // Each read of this property builds a new Lazy, so the repository query runs again
                // on the first Value of every returned instance and nothing is cached between
                // reads. Id is read when Value is taken, not when the Lazy is created.
                _OwnedDataSets = new Lazy<IEnumerable<DataSet>>(() => new EntityRepository().GetOwnedDataSets(this.Id));
                return _OwnedDataSets;
            }
        }

        public override bool IsValid()
        {
            // The checks run in the order Name, ABN, ACN and stop at the first non-empty message.
            // Each validator returns string.Empty when its value passes.
            if (this.ValidateName() != string.Empty)
            {
                return false;
            }
            if (this.ValidateABN() != string.Empty)
            {
                return false;
            } 
            if (this.ValidateACN() != string.Empty)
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
                string errorMessage = null;
                switch (columnName)
                {
                    case "Name":
                        errorMessage = this.ValidateName();
                        break;
                    case "ABN":
                        errorMessage = this.ValidateABN();
                        break;
                    case "ACN":
                        errorMessage = this.ValidateACN();
                        break;
                    // Columns other than Name, ABN and ACN carry no rules, so they always report
                    // no error.
                    default:
                        errorMessage = string.Empty;
                        break;
                }
                // Asking for any single column's error also raises a notification for IsValid, so
                // listeners re-read overall validity each time one field is validated.
                this.OnPropertyChanged("IsValid");
                return errorMessage;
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

        private string ValidateABN()
        {
            // A null or empty ABN passes; only a supplied value is checked.
            if (!string.IsNullOrEmpty(this.ABN))
            {
                // A passing ABN is 14 characters with exactly three spaces, leaving 11 digits,
                // e.g. "12 345 678 901". An unspaced 11-digit value fails the space count and gets
                // this length message.
                if ((this.ABN.Length != 14 && this.ABN.Length != 0) || this.ABN.Count(c => c == ' ') != 3)
                {
                    return "ABN should be 11 digits";
                }
                foreach (var c in this.ABN)
                {
                    // Only digits and spaces get past this loop. Where the three spaces sit is not
                    // checked, only how many there are.
                    if ((c < '0' || c > '9') && c != ' ')
                    {
                        return "ABN should contain only numbers";
                    }
                }
            }
            return string.Empty;
        }
        private string ValidateACN()
        {
            if (!string.IsNullOrEmpty(this.ACN))
            {
                // Same pattern as the ABN: 11 characters with exactly two spaces, leaving 9
                // digits, e.g. "123 456 789".
                if ((this.ACN.Length != 11 && this.ACN.Length != 0) || this.ACN.Count(c => c == ' ') != 2)
                {
                    return "ACN should be 9 digits";
                }
                foreach (var c in this.ACN)
                {
                    if ((c < '0' || c > '9') && c != ' ')
                    {
                        return "ACN should contain only numbers";
                    }
                }
            }
            return string.Empty;
        }
        

     

        public Entity()
        {
        }

        /// <summary>
        /// The autoAssign value is ignored; this constructor only sets the default entity type id.
        /// </summary>
        public Entity(bool autoAssign)
        {
            this.EntityTypeId = 8;
        }
    }
}
