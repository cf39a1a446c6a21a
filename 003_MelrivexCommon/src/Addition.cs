/*
 * Holds one cost addition against an asset, storing its date as text and exposing it again as a
 * DateTime and as display text. Setting any of the three date views funnels into the Date setter,
 * which raises change notices for all three so bound views refresh together. IsValid, the column
 * indexer and IsValidButAssetNotSaved are all built from the same private checks, which return an
 * empty string on success.
 */
using Dapper;
using System;

namespace Melrivex.Common
{
    [Table("Additions")]
    public class Addition : EditableTableBase<Addition>, ITableBase
    {
        #region Properties

        /// <summary>
        /// Cost and Description raise a change notice only when the value actually changes; Date
        /// notifies on every set.
        /// </summary>
        private decimal _Cost;
        private string _Date;
        private string _Description;

        public int Id { get; set; }

        public int AssetId { get; set; }

        public decimal Cost
        {
            get => _Cost;
            set
            {
                if (_Cost != value)
                {
                    _Cost = value;
                    OnPropertyChanged("Cost");
                }
            }
        }

        public string Date
        {
            get => _Date;
            set
            {
                _Date = value;
                
                // The two derived views are notified too, because their getters compute from Date
                // and would otherwise show stale values.
                OnPropertyChanged("Date");
                OnPropertyChanged("Date_DateTime");
                OnPropertyChanged("Date_Display");
            }
        }

        [Editable(false)]
        public DateTime Date_DateTime
        {
            get => DateConv.SQLToDate(Date);
            set
            {
                Date = DateConv.DateToSQL(value);
            }
        }

        [Editable(false)]
        public string Date_Display 
        { 
            // If SQLToDisplay gives null, the raw stored text is shown so an unconvertible entry
            // can still be seen and corrected.
            get => DateConv.SQLToDisplay(Date)??Date; 
            set
            {
                DateTime parsed;
                // Text that parses is stored in the SQL form; anything else is kept as typed, and
                // ValidateDate decides whether it is acceptable.
                if (DateTime.TryParse(value, out parsed))
                {
                    Date = DateConv.DateToSQL(parsed);
                }
                else
                {
                    Date = value;
                }
            }
        }

        public string Description
        {
            get => _Description;
            set
            {
                if (_Description != value)
                {
                    _Description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        [Editable(false)] public Asset Asset { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Only AssetId and Date are checked, so any Cost or Description passes.
        /// </summary>
        public override bool IsValid()
        {
            // Validate each property to pass
            if(ValidateAssetId() != string.Empty)
                return false;
            if(ValidateDate() != string.Empty)
                return false;

            // If we got here, everything validated, return true
            return true;
        }

        public bool IsValidButAssetNotSaved()
        {
            // Asset will not validate if in different transaction to addition (i.e., won't find the Foreign Key until
            // transaction committed, so only check date which is only field in asset that isn't a FK
            if (ValidateDate() != string.Empty)
                return false;

            return true;
        }

        [Editable(false)]
        public override string this[string columnName]
        {
            get
            {
                string result = null;
                // All three views of the date map to the same check, so a control bound to any of
                // them shows the same message; unlisted columns report no error.
                switch (columnName)
                {
                    case "AssetId":
                        result = ValidateAssetId();
                        break;
                    case "Date":
                        result = ValidateDate();
                        break;

                    case "Date_DateTime":
                        result = ValidateDate();
                        break;

                    case "Date_Display":
                        result = ValidateDate();
                        break;
                    
                    default:
                        result = string.Empty;
                        break;
                }
                return result;
            }
        }

        private string ValidateAssetId()
        {
            if(AssetId == 0)
                return "Addition must belong to an asset";
            return string.Empty;
        }

        private string ValidateDate()
        {
            // Any Date whose conversion yields DateTime.MinValue counts as missing or invalid.
            if (Date_DateTime == DateTime.MinValue)
                return "Must have a valid date";
            return string.Empty;
        }

        #endregion

        #region Constructors

        public Addition()
        {

        }

        /// <summary>
        /// asset must not be null. Its Id is copied at this moment, so an Id of 0 here later fails
        /// ValidateAssetId.
        /// </summary>
        public Addition(Asset asset)
        {
            this.Asset = asset;
            this.AssetId = asset.Id;
        }

        #endregion
    }
}
