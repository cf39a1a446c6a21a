/*
 * Holds one saved depreciation report setting: the entity and year it covers, start and end dates
 * inside that year, the report type, and optional asset group and pool filters. Each stored id
 * sits beside an object property whose setter copies the object's Id into it. Every setter raises
 * change notifications for itself and for the derived properties that read it. Dates are kept as
 * strings in the form DateConv produces, and the DateTime and display views convert them on each
 * read. Private checks return an empty string when a field is fine, and both IsValid and the
 * column-name indexer use them.
 */
using System;
using Dapper;

namespace Melrivex.Common
{
    [Table("DepreciationReports")]
    public class DepreciationReport : EditableTableBase<DepreciationReport>, ISortTableBase
    {
        #region ITableBase Members

        public int Id { get; set; }

        #endregion

        #region ISortTableBase Members

        public int SortOrder { get; set; }

        #endregion

        public int? ReportTemplateId { get; set; }

        #region ../Entity
        private int _EntityId;
        public int EntityId
        {
            get { return _EntityId; }
            set
            {
                _EntityId = value;
                OnPropertyChanged("EntityId");
            }
        }

        /// <summary>
        /// Setting Entity also sets EntityId, to 0 when null, so after this setter the two always
        /// agree.
        /// </summary>
        private Entity _Entity;
        [Editable(false)]
        public Entity Entity
        {
            get { return _Entity; }
            set
            {
                _Entity = value;
                if (_Entity != null)
                {
                    EntityId = _Entity.Id;
                }
                else
                {
                    EntityId = 0;
                }
                OnPropertyChanged("Entity");
            }
        }
        #endregion

        #region Year
        private int _YearId;
        public int YearId
        {
            get { return _YearId; }
            set
            {
                _YearId = value;
                OnPropertyChanged("YearId");
            }
        }

        /// <summary>
        /// Unlike Entity, a null Year leaves YearId at its last value; only a non-null year
        /// overwrites it.
        /// </summary>
        private DepreciationYear _Year;
        [Editable(false)]
        public DepreciationYear Year
        {
            get { return _Year; }
            set
            {
                _Year = value;
                if (_Year != null)
                {
                    YearId = _Year.Id;
                }
                OnPropertyChanged("Year");
            }
        }
        #endregion

        #region start/end date
        private string _StartDate;

        /// <summary>
        /// Also raises changes for the DateTime and Display views, since both are computed from
        /// this string.
        /// </summary>
        public string StartDate
        {
            get { return _StartDate; }
            set
            {
                _StartDate = value;
                OnPropertyChanged("StartDate");
                OnPropertyChanged("StartDate_DateTime");
                OnPropertyChanged("StartDate_Display");
            }
        }
        /// <summary>
        /// Converts through DateConv on every get and set; nothing is cached.
        /// </summary>
        [Editable(false)]
        public DateTime StartDate_DateTime
        {
            get { return DateConv.SQLToDate(StartDate); }
            set { StartDate = DateConv.DateToSQL(value); }
        }
        [Editable(false)]
        public string StartDate_Display
        {
            // Falls back to the raw string when DateConv gives null, so text that could not be
            // converted still shows instead of going blank.
            get { return DateConv.SQLToDisplay(StartDate) ?? StartDate; }
            set
            {
                DateTime result;
                // Text that DateTime.TryParse accepts under the current culture is stored in SQL
                // form; anything else is stored as typed, so ValidateStartDate can report it.
                if (DateTime.TryParse(value, out result))
                {
                    StartDate = DateConv.DateToSQL(result);
                }
                else
                {
                    StartDate = value;
                }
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
        [Editable(false)]
        public DateTime EndDate_DateTime
        {
            get { return DateConv.SQLToDate(EndDate); }
            set { EndDate = DateConv.DateToSQL(value); }
        }
        [Editable(false)]
        public string EndDate_Display
        {
            get { return DateConv.SQLToDisplay(EndDate) ?? EndDate; }
            // Same rules as StartDate_Display, applied to EndDate.
            set
            {
                DateTime result;
                if (DateTime.TryParse(value, out result))
                {
                    EndDate = DateConv.DateToSQL(result);
                }
                else
                {
                    EndDate = value;
                }
            }
        }

        #endregion

        #region Report Type
        private DepreciationReportType _ReportType;

        /// <summary>
        /// Also raises ReportTypeDescription and CanExport, so bindings re-read both after the type
        /// changes.
        /// </summary>
        public DepreciationReportType ReportType
        {
            get { return _ReportType; }
            set
            {
                _ReportType = value;
                OnPropertyChanged("ReportTypeDescription");
                OnPropertyChanged("ReportType");
                OnPropertyChanged("CanExport");
            }
        }
        [Editable(false)]
        public string ReportTypeDescription
        {
            get { return ReportType.GetDescription(); }
        }
        #endregion

        #region Asset Group Filter
        private int? _AssetGroupFilterId;

        public int? AssetGroupFilterId
        {
            get { return _AssetGroupFilterId; }
            set
            {
                _AssetGroupFilterId = value;
                OnPropertyChanged("AssetGroupFilterId");
            }
        }

        /// <summary>
        /// The filter id comes from NullableId, so both a null group and a group with a null
        /// NullableId leave AssetGroupFilterId null.
        /// </summary>
        private AssetGroup _AssetGroupFilter;
        [Editable(false)]
        public AssetGroup AssetGroupFilter
        {
            get { return _AssetGroupFilter; }
            set
            {
                _AssetGroupFilter = value;
                if (_AssetGroupFilter == null)
                {
                    AssetGroupFilterId = null;
                }
                else
                {
                    AssetGroupFilterId = _AssetGroupFilter.NullableId;
                }
                OnPropertyChanged("AssetGroupFilter");
            }
        }
        #endregion

        /// <summary>
        /// Plain property: unlike the others here it raises no change notification when set.
        /// </summary>
        public DepreciationPool PoolFilter { get; set; }

        [Editable(false)]
        public bool CanExport
        {
            get { return new DepreciationReportRepository().CanExport(this); }
        }

        /// <summary>
        /// Stops at the first failing check, in the order entity, year, type, start date, end date.
        /// </summary>
        public override bool IsValid()
        {
            if (ValidateEntityId() != string.Empty) { return false; }
            if (ValidateYearId() != string.Empty) { return false; }
            if (ValidateReportType() != string.Empty) { return false; }
            if (ValidateStartDate() != string.Empty) { return false; }
            if (ValidateEndDate() != string.Empty) { return false; }

            return true;
        }

        [Editable(false)]
        public override string this[string columnName]
        {
            get
            {
                string ret = null;
                switch (columnName)
                {
                    case ("EntityId"):
                        ret = ValidateEntityId();
                        break;
                    case ("YearId"):
                        ret = ValidateYearId();
                        break;
                    case ("ReportType"):
                        ret = ValidateReportType();
                        break;
                    case ("StartDate"):
                    case ("StartDate_Display"):
                    case ("StartDate_DateTime"):
                        ret = ValidateStartDate();
                        break;
                    case ("EndDate"):
                    case ("EndDate_Display"):
                    case ("EndDate_DateTime"):
                        ret = ValidateEndDate();
                        break;
                    default:
                        ret = string.Empty;
                        break;
                }
                OnPropertyChanged("IsValid");
                return ret;
            }
        }

        private string ValidateEntityId()
        {
            if (EntityId == 0)
            {
                return "Must specify an entity for this report";
            }
            return string.Empty;
        }

        private string ValidateYearId()
        {
            if (YearId == 0)
            {
                return "Must specify a year for this report";
            }
            return string.Empty;
        }

        private string ValidateReportType()
        {
            if (ReportType == DepreciationReportType.None)
            {
                return "Must specify a report type";
            }
            return string.Empty;
        }

        private string ValidateStartDate()
        {
            // DateTime.MinValue from the conversion is treated as no usable date.
            if (StartDate_DateTime == DateTime.MinValue)
            {
                return "Must specify a valid start date";
            }
            // The year check is skipped while Year is null, for example when only YearId has been
            // set.
            if (Year != null && !Year.DateFallsInYear(StartDate_DateTime))
            {
                return "Start date must fall inside the relevant year";
            }
            return string.Empty;
        }

        private string ValidateEndDate()
        {
            if (EndDate_DateTime == DateTime.MinValue)
            {
                return "Must specify a valid end date";
            }
            if (Year != null && !Year.DateFallsInYear(EndDate_DateTime))
            {
                return "End date must fall inside the relevant year";
            }
            // Skipped when StartDate is null; an end on the same day as the start passes, and only
            // an earlier end fails.
            if (StartDate != null && EndDate_DateTime < StartDate_DateTime)
            {
                return "End date must be after start date";
            }
            return string.Empty;
        }

        #region Constructors
        /// <summary>
        /// Leaves EntityId and YearId at 0, so IsValid stays false until they are set.
        /// </summary>
        public DepreciationReport()
        {
        }

        public DepreciationReport(Entity entity, DepreciationYear year, int? reportTemplateId = null)
        {
            ResetDefaults(entity, year, reportTemplateId);
        }

        public DepreciationReport(int entityId, DepreciationYear year, int? reportTemplateId = null)
        {
            ResetDefaults(entityId, year, reportTemplateId);
        }
        #endregion
        /// <summary>
        /// Always sets the template id and the FullSummary type, then fills in as far as the
        /// arguments allow. Entity 0 stops before anything else, and a null year stops after
        /// EntityId; fields that are skipped keep their earlier values. With a year, the dates are
        /// copied from the year's own start and end.
        /// </summary>
        public void ResetDefaults(int entityId, DepreciationYear year, int? reportTemplateId = null)
        {
            ReportTemplateId = reportTemplateId;
            ReportType = DepreciationReportType.FullSummary;
            if (entityId == 0)
            {
                return;
            }

            EntityId = entityId;

            if (year == null)
            {
                return;
            }

            Year = year;
            StartDate = Year.StartDate;
            EndDate = Year.EndDate;
        }

        /// <summary>
        /// Same steps as the id overload, but assigns Entity, whose setter also sets EntityId.
        /// </summary>
        public void ResetDefaults(Entity entity, DepreciationYear year, int? reportTemplateId = null)
        {
            ReportTemplateId = reportTemplateId;
            ReportType = DepreciationReportType.FullSummary;
            if (entity == null)
            {
                return;
            }

            Entity = entity;

            if (year == null)
            {
                return;
            }

            Year = year;
            StartDate = Year.StartDate;
            EndDate = Year.EndDate;
        }
    }
}
