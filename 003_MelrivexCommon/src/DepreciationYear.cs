/*
 * Models an entity's depreciation year in the DepreciationYears table: its calendar Year, TaxYear,
 * start and end dates and lock flag. Dates are stored as strings and exposed through non-editable
 * DateTime and display-text views that convert with DateConv. Setting a stored string raises
 * change notifications for all three of its views, so bound fields refresh together. Nullable
 * wrappers map 0 to null for Id and Year. Validation feeds both IsValid and the column indexer
 * from the same private checks.
 */
using Melrivex.Common;
using System;

namespace Melrivex.Common
{[Dapper.TableAttribute("DepreciationYears")]
    public class DepreciationYear : EditableTableBase<DepreciationYear>, ITableBase
    {
        public int Id { get; set; }

        /// <summary>
        /// Maps Id 0 to null and null back to 0, so a binding can show a blank instead of 0.
        /// </summary>
        [Dapper.Editable(false)]
        public int? NullableId
        {
            get
            {
                return Id == 0 ? null : (int?)Id;
            }
            set
            {
                if (value.HasValue)
                    Id = value.Value;
                else
                    Id = 0;
            }
        }

        public int EntityId { get; set; }

        public int Year { get; set; }

        /// <summary>
        /// Same 0-to-null mapping for Year. A null Year then fails ValidateYear, because 0 is below
        /// 2000.
        /// </summary>
        [Dapper.Editable(false)]
        public int? NullableYear
        {
            get
            {
                return Year == 0 ? null : (int?)Year;
            }
            set
            {
                if (value.HasValue)
                    Year = value.Value;
                else
                    Year = 0;
            }
        }

        private int _TaxYear;
        public int TaxYear
        {
            get { return _TaxYear; }
            set
            {
                _TaxYear = value;
                OnPropertyChanged("TaxYear");
            }
        }

        private bool _UseSmallBusinessDepreciation;
        public bool UseSmallBusinessDepreciation
        {
            get { return _UseSmallBusinessDepreciation; }
            set
            {
                _UseSmallBusinessDepreciation = value;
                OnPropertyChanged("UseSmallBusinessDepreciation");
            }
        }

        private string _StartDate;
        public string StartDate
        {
            get { return _StartDate; }
            set
            {
                _StartDate = value;
                OnPropertyChanged("StartDate");
                // The derived views read from StartDate, so they must be notified whenever it
                // changes.
                OnPropertyChanged("StartDate_DateTime");
                OnPropertyChanged("StartDate_Display");
            }
        }

        [Dapper.Editable(false)]
        public DateTime StartDate_DateTime
        {
            get
            {
                return DateConv.SQLToDate(StartDate);
            }
            set
            {
                StartDate = DateConv.DateToSQL(value);
            }
        }

        [Dapper.Editable(false)]
        public string StartDate_Display
        {
            get
            {
                // When DateConv.SQLToDisplay returns null, the raw stored string is shown instead,
                // so an entry it cannot format stays visible.
                return DateConv.SQLToDisplay(StartDate) ?? StartDate;
            }
            set
            {
                // Text that DateTime.TryParse accepts under the current culture is turned into the
                // SQL string form; anything else is stored exactly as typed.
                if (DateTime.TryParse(value, out DateTime asDateTime))
                    StartDate = DateConv.DateToSQL(asDateTime);
                else
                    StartDate = value;
            }
        }

        private string _EndDate;
        public string EndDate
        {
            get { return _EndDate; }
            set
            {
                _EndDate = value;
                OnPropertyChanged("EndDate");
                OnPropertyChanged("EndDate_DateTime");
                OnPropertyChanged("EndDate_Display");
            }
        }

        [Dapper.Editable(false)]
        public DateTime EndDate_DateTime
        {
            get
            {
                return DateConv.SQLToDate(EndDate);
            }
            set
            {
                EndDate = DateConv.DateToSQL(value);
            }
        }

        [Dapper.Editable(false)]
        public string EndDate_Display
        {
            get
            {
                return DateConv.SQLToDisplay(EndDate) ?? EndDate;
            }
            set
            {
                if (DateTime.TryParse(value, out DateTime asDateTime))
                    EndDate = DateConv.DateToSQL(asDateTime);
                else
                    EndDate = value;

            }
        }

        private bool _IsLocked;
        public bool IsLocked
        {
            get { return _IsLocked; }
            set
            {
                _IsLocked = value;
                OnPropertyChanged("IsLocked");
            }
        }

        /// <summary>
        /// Inclusive day count. A year that starts and ends on the same day gives 1, and a start on
        /// the 1st with an end on the 10th of the same month gives 9 + 1 = 10. Returns 0 when
        /// either date converts to DateTime.MinValue.
        /// </summary>
        [Dapper.Editable(false)]
        public int Days
        {
            get
            {
                if (StartDate_DateTime != DateTime.MinValue && EndDate_DateTime != DateTime.MinValue)
                    return (EndDate_DateTime - StartDate_DateTime).Days + 1;
                return 0;
            }
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure. IsLocked and
        /// UseSmallBusinessDepreciation are not validated.
        /// </summary>
        public override bool IsValid()
        {
            if (ValidateEntityId() != string.Empty)
                return false;
            if (ValidateYear() != string.Empty)
                return false;
            if (ValidateTaxYear() != string.Empty)
                return false;
            if (ValidateStartDate() != string.Empty)
                return false;
            if (ValidateEndDate() != string.Empty)
                return false;

            return true;
        }

        /// <summary>
        /// Maps the five validated column names to their checks and returns an empty string for any
        /// other name.
        /// </summary>
        [Dapper.Editable(false)]
        public override string this[string columnName]
        {
            get
            {
                string result = null;
                switch (columnName)
                {
                    case "EntityId":
                        result = ValidateEntityId();
                        break;
                    case "Year":
                        result = ValidateYear();
                        break;
                    case "TaxYear":
                        result = ValidateTaxYear();
                        break;
                    case "StartDate":
                        result = ValidateStartDate();
                        break;
                    case "EndDate":
                        result = ValidateEndDate();
                        break;
                    default:
                        result = string.Empty;
                        break;
                }
                return result;
            }
        }

        private string ValidateEntityId()
        {
            if (EntityId == 0)
                return "Yaer object must be linked to an entity";
            return string.Empty;
        }

        /// <summary>
        /// Accepts 2000 through ten years past today's year, so the upper bound moves with the
        /// system clock. TaxYear uses the same range.
        /// </summary>
        private string ValidateYear()
        {
            if (Year < 2000 || Year > DateTime.Today.Year + 10)
                return "Not a valid Year";
            return string.Empty;
        }

        private string ValidateTaxYear()
        {
            if (TaxYear < 2000 || TaxYear > DateTime.Today.Year + 10)
                return "Not a valid Tax Year";
            return string.Empty;
        }

        private string ValidateStartDate()
        {
            if (StartDate_DateTime == DateTime.MinValue)
                return "Must have a starting date";
            return string.Empty;
        }

        /// <summary>
        /// Equal start and end dates pass, because only a start strictly after the end is rejected.
        /// A single-day year is therefore valid.
        /// </summary>
        private string ValidateEndDate()
        {
            if (EndDate_DateTime == DateTime.MinValue)
                return "Must have an end date";
            if (StartDate_DateTime > EndDate_DateTime)
                return "End Date must be after Start Date";
            return string.Empty;
        }

        public DepreciationYear() { }

        /// <summary>
        /// Sets only EntityId. Year, TaxYear and the dates stay at their defaults, so a new year
        /// fails IsValid until they are filled in.
        /// </summary>
        public DepreciationYear(Entity entity)
        {
            this.EntityId = entity.Id;
        }
    }
}
