/*
 * Defines the dataset record for the DataSets table and its repository. Setting either SourceId or
 * Source keeps the other in step, and OpeningDataSet does the same for OpeningDataSetId. Column
 * validation lazily loads the Source by id before checking the name, entity and period dates, and
 * it passes parsed dates on to the import repository for further checks. The repository sorts
 * reads by period end, newest first, and fills in the Entity and Source links, either one record
 * at a time or in a batch from a single read of each table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;

namespace Melrivex.Common
{
    [Table("DataSets")]
    public class DataSet : EditableTableBase<DataSet>, ITableBase
	{
		private string _Name;
		public int Id { get; set; }
		public string Name { get { return _Name; } set { if (_Name != value) { _Name = value; OnPropertyChanged("Name"); } } }

		private string _DataType;
		public string DataType { get { return _DataType; } set { if (_DataType != value) { _DataType = value; OnPropertyChanged("DataType"); } } }

		public int EntityId { get; set; }
        private int? _SourceId;
		public int? SourceId
		{
			get { return _SourceId; }
			set
			{
				// A value of 0 is treated like null. Either one clears both the id and the cached
				// Source, so setting 0 leaves SourceId null. The backing field is cleared
				// directly, so no "Source" change notification is raised.
				if (_SourceId != value)
				{
					if ((value == 0) || (value == null))
					{
						_SourceId = null;
						_Source = null;
					}
					else _SourceId = value;
					OnPropertyChanged("SourceId");
				}
			}
		}
		public string SubPeriods { get; set; }

		private string _PeriodStartDate;
		public string PeriodStartDate { get { return _PeriodStartDate; } set { if (_PeriodStartDate != value) { _PeriodStartDate = value; OnPropertyChanged("PeriodStartDate"); } } }

		private string _PeriodEndDate;
		public string PeriodEndDate { get { return _PeriodEndDate; } set { if (_PeriodEndDate != value) { _PeriodEndDate = value; OnPropertyChanged("PeriodEndDate"); } } }

		public bool IsGroupDataSet { get; set; }

		private DateTime? _LastUpdatedDate;
		public DateTime? LastUpdatedDate { get { return _LastUpdatedDate; } set { _LastUpdatedDate = value; OnPropertyChanged("LastUpdatedDate"); } }

		private string _LastUpdatedBy;
		public string LastUpdatedBy { get { return _LastUpdatedBy; } set { _LastUpdatedBy = value; OnPropertyChanged("LastUpdatedBy"); } }

		private int? _OpeningDataSetId;
		/// <summary>
		/// This setter has no equality check, so every assignment raises a change notification, and
		/// 0 is stored as null.
		/// </summary>
		public int? OpeningDataSetId
		{
			get { return _OpeningDataSetId; }
			set
			{
				if ((value != null) && (value == 0))
				{
					_OpeningDataSetId = null;
				}
				else _OpeningDataSetId = value;
				OnPropertyChanged("OpeningDataSetId");
			}
		}

		private DataSet _OpeningDataSet;
		[Editable(false)]
		public DataSet OpeningDataSet { get { return _OpeningDataSet; }
			// OpeningDataSetId is set through its own setter, so an opening dataset whose Id is 0
			// leaves OpeningDataSetId null while OpeningDataSet still holds the object.
			set
			{
				_OpeningDataSet = value;
				if (value == null)
				    OpeningDataSetId = null;
                else
                    OpeningDataSetId = value.Id;
                OnPropertyChanged("OpeningDataSet");
            }
        }

		[Editable(false)]
		public bool UseMovementJournals { get { return !OpeningDataSetId.IsNullOrZero(); } }

        [Editable(false)]
		public Entity Entity { get; set; }

		[Editable(false)]
		public bool IsAutoCalculate { get; set; }

		[Editable(false)]
		public bool IsSplitIntoAnnexures { get; set; }

		private Source _Source;

		[Editable(false)]
		public Source Source { get { return _Source; }
			// SourceId is set through its own setter. If the assigned Source has Id 0, that setter
			// clears _Source again, so the property reads back as null.
			set
			{
				if (!ReferenceEquals(_Source, value))
				{
					_Source = value;
					if (_Source == null)
						SourceId = null;
                    else
                        SourceId = _Source.Id;
                    OnPropertyChanged("Source");
				}
			}
		}

		[Editable(false)]
		public string DisplayStartDate { get { return DateConv.SQLToDisplay(PeriodStartDate); } }

		[Editable(false)]
		public string DisplayEndDate { get { return DateConv.SQLToDisplay(PeriodEndDate); } }

		[Editable(false)]
		public DateTime DateTimeStartDate { get { return DateConv.SQLToDate(PeriodStartDate); } }

		[Editable(false)]
		public DateTime DateTimeEndDate { get { return DateConv.SQLToDate(PeriodEndDate); } }

		/// <summary>
		/// The checks run in a fixed order and stop at the first one that returns a non-empty
		/// message.
		/// </summary>
		public override bool IsValid()
		{
			if (ValidateName() != string.Empty)
			{
				return false;
			}
			if (ValidateEntityId() != string.Empty)
			{
				return false;
			}
			if (ValidatePeriodStartDate() != string.Empty)
			{
				return false;
			}
			if (ValidatePeriodEndDate() != string.Empty)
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
                // Attaches the source when only its id has been set.
			    if ((Source == null) && (SourceId != null) && (SourceId > 0))
			        new DataSetsRepository().AttachRelatedObjects(this);
				string result = null;
				switch (columnName)
				{
					case "Name":
						result = ValidateName();
						break;
					case "EntityId":
						result = ValidateEntityId();
						break;
					case "PeriodStartDate":
						result = ValidatePeriodStartDate();
						break;
					case "PeriodEndDate":
						result = ValidatePeriodEndDate();
						break;
					default:
						result = string.Empty;
						break;
				}
				return result;
			}
		}

		private string ValidateName()
		{
			if (string.IsNullOrEmpty(this.Name))
			{
				return "Dataset name must not be blank";
			}
			return string.Empty;
		}

		private string ValidateEntityId()
		{
			if (this.EntityId == 0)
			{
				return "Dataset must be linked to an Entity";
			}
			return string.Empty;
		}

		private string ValidatePeriodStartDate()
		{
			if (string.IsNullOrEmpty(this.PeriodStartDate))
			{
				return "Start date must not be empty";
			}
			var objDate = DateConv.SQLToDate(this.PeriodStartDate);
			if (objDate == DateTime.MinValue)
			{
				return "Start date is not a valid date";
			}
			// Once the basic checks pass, the import repository chosen for this dataset has the
			// last word: an empty string means the date is valid, and anything else is the error
			// text.
			return Import.GetImportRepository(this).ValidateStartDate(objDate);
		}

		private string ValidatePeriodEndDate()
		{
			if (string.IsNullOrEmpty(this.PeriodEndDate))
			{
				return "End date must not be emtpy";
			}
			var objDate = DateConv.SQLToDate(this.PeriodEndDate);
			if (objDate == DateTime.MinValue)
			{
				return "End date is not a valid date";
			}

			// The start date is parsed again here, so an invalid start compares as whatever
			// SQLToDate returns for it. An end that falls one day before the start gives the
			// ordering error.
			if (DateConv.SQLToDate(PeriodStartDate) > objDate)
			{
				return "Start date must not be greater than end date";
			}
			return Import.GetImportRepository(this).ValidateEndDate(objDate);
		}

		public DataSet() { }

		public DataSet(Entity objEntity, bool isGroupDataSet = false)
		{
			// A new dataset defaults to the prior financial year of today's date, stored in SQL
			// date text form.
			FYDates objFY = new FYDates(DateTime.Today);
			this.EntityId = objEntity.Id;
            this.Entity = objEntity;
			this.PeriodStartDate = DateConv.DateToSQL(objFY.priorFYStart);
			this.PeriodEndDate = DateConv.DateToSQL(objFY.priorFYEnd);
			this.IsGroupDataSet = isGroupDataSet;
			// Entity is reloaded from the repository by EntityId, which replaces the objEntity
			// passed in.
			new DataSetsRepository().AttachRelatedObjects(this);
		}
	}

	public sealed class DataSetsRepository : RelationshipRepository<DataSet>
	{
		public DataSetsRepository() : base("DataSets") { }

		public override DataSet Create(bool keepCon = false)
		{
			new NotImplementedException("Cannot create a dataset directly in database, must use save method"); return null;
		}

		public override IEnumerable<DataSet> ReadAll(bool keepCon = false, System.Data.IDbTransaction transaction = null)
		{
			// The sort key is the stored date string, so the order follows text comparison, not
			// parsed dates.
			return base.ReadAll(keepCon, transaction).OrderByDescending(d => d.PeriodEndDate);
		}

		public override IEnumerable<DataSet> Find(object searchCriteria, bool keepCon = false)
		{
			return base.Find(searchCriteria, keepCon).OrderByDescending(d => d.PeriodEndDate);
		}

        public IEnumerable<DataSet> ReadAllNormal(bool keepCon = false)
		{
			// Builds on the overridden ReadAll, so the results stay ordered by end date with group
			// datasets removed.
			return ReadAll(keepCon).Where(d => !d.IsGroupDataSet);
		}

		public IEnumerable<DataSet> GetChildDataSets(DataSet dataset)
		{
			// Child datasets come from the group link rows for this dataset's Id, projected to
			// each row's ChildDataSet.
			IEnumerable<DataSet> databaseChildDataSets = new DataSetGroupRepository().ReadAllForDataSet(dataset.Id).Select(g => g.ChildDataSet);
			return databaseChildDataSets;
		}

		public override void AttachRelatedObjects(IEnumerable<DataSet> datasets, bool keepCon = false)
		{
			// Entities and sources are each read once and matched in memory. A missing match sets
			// the link to null.
			var Entities = new EntityRepository().ReadAll(true);
			var Sources = new SourceRepository().ReadAll(true);
			foreach (var dataset in datasets)
			{
				dataset.Entity = Entities.FirstOrDefault(e => e.Id == dataset.EntityId);
				dataset.Source = Sources.FirstOrDefault(s => s.Id == dataset.SourceId);

			}
		}

		public override void AttachRelatedObjects(DataSet dataset, bool keepCon = false)
		{
			// Entity is always looked up. Source is looked up only when SourceId is set and
			// non-zero.
			dataset.Entity = new EntityRepository().FindById(dataset.EntityId, keepCon);
			if (dataset.SourceId != null && dataset.SourceId != 0)
				dataset.Source = new SourceRepository().FindById(dataset.SourceId.Value, keepCon);
		}
	}
}
