using System;
using System.Collections.Generic;
using System.ComponentModel;
using Dapper;

namespace Melrivex.Common
{
	public abstract class TableBase : INotifyPropertyChanged, IDataErrorInfo
	{
		#region Property Changed
		private event PropertyChangedEventHandler _PropertyChanged;

		private List<PropertyChangedEventHandler> _PropertyChangedSubscribers = new List<PropertyChangedEventHandler>();

		/// <summary>
		/// Each handler is subscribed at most once, so a repeated add cannot raise the event twice
		/// for one change.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				if (!_PropertyChangedSubscribers.Contains(value))
				{
					_PropertyChanged += value;

					_PropertyChangedSubscribers.Add(value);
				}
			}

			// Removing a handler that was never added leaves both the event and the list
			// unchanged.
			remove
			{
				_PropertyChanged -= value;

				_PropertyChangedSubscribers.Remove(value);
			}
		}

		public virtual void OnPropertyChanged(String PropertyName)
		{
			if (_PropertyChanged != null)
				_PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
		}

		/// <summary>
		/// The expression is not read, so listeners always receive an empty property name.
		/// </summary>
		public virtual void OnPropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> propertyExpression)
		{
			var Name = "";
			OnPropertyChanged(Name);
		}
		public virtual bool IsValid()
		{
			return true;
		}
		/// <summary>
		/// Joins the indexer's message for every public property, skipping empty ones; no errors
		/// gives an empty string.
		/// </summary>
		public virtual string ValidationErrors()
		{
			var Properties = GetType().GetProperties();
			var Errors = new List<string>();

			foreach (var Property in Properties)
			{
				// Every subclass used here must override the indexer, because the base one throws.
				var Error = this[Property.Name];

				if (Error != string.Empty)
					Errors.Add(Error);
			}

			return string.Join(", ", Errors.ToArray());
		}
		#endregion
		#region Validation
		/// <summary>
		/// Gets a message that describes any validation errors for this object.
		/// </summary>
		/// <returns>The error message for the object.</returns>
		[Editable(false)]
		public virtual string Error { get { return this[string.Empty]; } }

		/// <summary>
		/// Gets the error message for the property with the given name.
		/// </summary>
		/// <param name="columnName">Name of the column.</param>
		/// <returns>The error message for the property. </returns>
		[Editable(false)]
		public virtual string this[string columnName]
		{
			get { throw new NotImplementedException(); }
		}
		#endregion
	}
}
