/*
 * Declares the attributes the models use for table mapping: a table name with optional schema, a
 * key marker, and an edit flag. Here Editable(false) marks computed or navigation properties such
 * as Date_DateTime and Asset.
 */
using System;

namespace Dapper
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public TableAttribute(string tableName)
        {
            Name = tableName;
        }

        public string Name { get; private set; }

        public string Schema { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class KeyAttribute : Attribute
    {
        public KeyAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class EditableAttribute : Attribute
    {
        public EditableAttribute(bool iseditable)
        {
            AllowEdit = iseditable;
        }

        public bool AllowEdit { get; private set; }
    }
}
