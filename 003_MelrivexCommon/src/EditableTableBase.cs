/*
 * Implements the IEditableObject edit cycle by copying the object's readable and writable public
 * properties into a new T on BeginEdit and writing them back on CancelEdit. A PropertyChanged
 * handler, wired in the constructor, sets ChangesMade whenever a property changes while an edit is
 * open.
 */
using System;
using System.ComponentModel;
using Dapper;

namespace Melrivex.Common
{
	public abstract class EditableTableBase<T> : TableBase, IEditableObject
	{
		#region Fields
		private bool _IsEditing;
		#endregion
		#region Properties
		/// <summary>
		/// Snapshot taken by BeginEdit. T needs a public parameterless constructor, and values are
		/// matched to its properties by name.
		/// </summary>
		private T Cache { get; set; }

		[Editable(false)]
		public bool IsEditing
		{
			get { return _IsEditing; }
			set { _IsEditing = value; OnPropertyChanged("IsEditing"); }
		}

		[Editable(false)]
		public bool ChangesMade { get; set; }

		private object CurrentModel { get { return this; } }
		#endregion
		public EditableTableBase()
		{
			PropertyChanged += EditableTableBase_PropertyChanged;
		}

		private void EditableTableBase_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Skips the IsEditing notification so that opening an edit does not count as a change.
			if (IsEditing && e.PropertyName != "IsEditing")
			{
				ChangesMade = true;
			}
		}
		public void BeginEdit()
		{
			ChangesMade = false;
			Cache = Activator.CreateInstance<T>();

			foreach (var Property in CurrentModel.GetType().GetProperties())
			{
				//If it has get and set accessor
				if (Property.CanRead && Property.CanWrite)
				{
					var CurrentValue = Property.GetValue(CurrentModel, null);
					Cache.GetType().GetProperty(Property.Name).SetValue(Cache, CurrentValue, null);
				}
			}

			IsEditing = true;
		}
		public void EndEdit()
		{
			ChangesMade = false;
			IsEditing = false;
			Cache = default(T);
		}
		public virtual void CancelEdit()
		{
			ChangesMade = false;

			if (IsEditing)
			{
				foreach (var Property in CurrentModel.GetType().GetProperties())
				{
					//If it has get and set accessor
					if (Property.CanRead && Property.CanWrite)
					{
						// Values are copied by reference, so objects changed in place during the
						// edit are not rolled back.
						var CachedValue = Property.GetValue(Cache, null);

						CurrentModel.GetType().GetProperty(Property.Name).SetValue(CurrentModel, CachedValue, null);
					}
				}

				IsEditing = false;
			}
		}
	}
}
