/*
 * Defines a sortable division record with a code and a name, plus its repository. Validation
 * allows at most 5 characters for the code and 23 for the name.
 */
using Dapper;

namespace Melrivex.Common
{
	[Table("Divisions")]
	public class Division : EditableTableBase<Division>, ISortTableBase
	{
		public int Id { get; set; }
		/// <summary>
		/// Maps between the int Id and a nullable form, where 0 means no id. Setting null stores 0.
		/// </summary>
		[Editable(false)]
		public int? NullableId { get { return (Id == 0) ? (int?)null : Id; }
			set
			{
				if (value == null)
					Id = 0;
				else
					Id = (int)value;
			}
		}

		private int _SortOrder;
		public int SortOrder { get { return _SortOrder; }
			set
			{
				_SortOrder = value;
				OnPropertyChanged("SortOrder");
			}
		}

		private string _Code;
		public string Code { get { return _Code; } set { _Code = value; OnPropertyChanged("Code"); } }

		private string _Name;
		public string Name { get { return _Name; } set { _Name = value; OnPropertyChanged("Name"); } }

		private DivisionLocation _DivisionLocation;
		public DivisionLocation DivisionLocation { get { return _DivisionLocation; } set { _DivisionLocation = value; OnPropertyChanged("DivisionLocation"); } }

		public override bool IsValid()
		{
			if (ValidateCode() != string.Empty)
			{
				return false;
			}
			if (ValidateName() != string.Empty)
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
					case "Code":
						result = ValidateCode();
						break;
					case "Name":
						result = ValidateName();
						break;
					default:
						result = string.Empty;
						break;
				}
				return result;
			}
		}

		private string ValidateCode()
		{
			if (string.IsNullOrEmpty(this.Code))
			{
				return "Division code must not be blank";
			}
			// A code of six characters fails here. A code of five passes.
			if (this.Code.Length > 5)
				return "Division code should be five characters or less";
			return string.Empty;
		}

		private string ValidateName()
		{
			if (string.IsNullOrEmpty(this.Name))
			{
				return "Division name must not be blank";
			}
			// A name of 24 characters is rejected, and 23 is the largest length allowed.
			if (this.Name.Length > 23)
				return "Division name must be less than 24 characters long";
			return string.Empty;
		}
	}

	public sealed class DivisionRepository : SortRepository<Division>
	{
		public DivisionRepository() : base("Divisions") { }
	}
}
