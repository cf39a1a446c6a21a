/*
 * Builds and runs simple insert, select, update and delete SQL for entity objects by reflection,
 * as extension methods on a connection. TableName, Properties, Columns and Key derive the table,
 * the writable column list and the key from the entity's type. Parameters copies the chosen
 * property values into Dapper parameters named after the properties, so each @Name placeholder
 * matches the column of the same name. Insert reads back the new key with last_insert_rowid(),
 * which ties it to SQLite. Each method takes an optional transaction and passes it to its Dapper
 * calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Dapper
{
    /// <summary>
    /// CRUD helpers on top of Dapper. Table name from [Table] or the class name; the key is the
    /// property named Id; [Editable(false)] and non-simple properties are left out of writes.
    /// </summary>
    public static class DAL
    {
        private static string TableName(Type type)
        {
            // Inherited [Table] attributes count too. For example, Name "Rows" with Schema "main"
            // gives main.Rows, and without a schema it is just Rows.
            var attr = type.GetCustomAttribute<TableAttribute>(true);
            if (attr == null) return type.Name;
            return string.IsNullOrEmpty(attr.Schema) ? attr.Name : attr.Schema + "." + attr.Name;
        }

        private static bool IsSimple(Type type)
        {
            // Nullable types are judged by their underlying type, so int? and DateTime? count as
            // simple columns.
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                || type == typeof(DateTimeOffset) || type == typeof(Guid) || type == typeof(TimeSpan) || type == typeof(byte[]);
        }

        private static IEnumerable<PropertyInfo> Properties(Type type)
        {
            // Indexers are excluded. Grouping by name keeps one property per name when a derived
            // class redeclares a property with new, so no column appears twice.
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .GroupBy(p => p.Name).Select(g => g.First());
        }

        /// <summary>Writable columns: simple types, not [Editable(false)], not the key.</summary>
        private static List<PropertyInfo> Columns(Type type)
        {
            // A property with no [Editable] attribute is writable; only AllowEdit false leaves it
            // out.
            return Properties(type).Where(p => p.Name != "Id" && IsSimple(p.PropertyType)
                && p.GetCustomAttribute<EditableAttribute>(true)?.AllowEdit != false).ToList();
        }

        private static PropertyInfo Key(Type type)
        {
            // The key is looked up by exact name; an entity without an Id fails with
            // ArgumentException before any SQL runs.
            return type.GetProperty("Id") ?? throw new ArgumentException("Entity " + type.Name + " has no Id property");
        }

        private static DynamicParameters Parameters(object entity, IEnumerable<PropertyInfo> props)
        {
            var parameters = new DynamicParameters();
            foreach (var p in props)
                parameters.Add(p.Name, p.GetValue(entity));
            return parameters;
        }

        /// <summary>
        /// Inserts the entity without its key and returns the new key (last_insert_rowid()).
        /// </summary>
        public static TKey Insert<TKey>(this IDbConnection connection, object entity, IDbTransaction transaction = null)
        {
            var type = entity.GetType();
            var cols = Columns(type);
            // With no writable columns, the row is inserted with default values. Both forms end
            // with select last_insert_rowid() in the same command, so the key that is read back
            // belongs to this insert.
            var sql = cols.Count == 0
                ? $"insert into {TableName(type)} default values; select last_insert_rowid()"
                : $"insert into {TableName(type)} ({string.Join(", ", cols.Select(p => p.Name))}) values ({string.Join(", ", cols.Select(p => "@" + p.Name))}); select last_insert_rowid()";
            var id = connection.ExecuteScalar(sql, Parameters(entity, cols), transaction);
            var keyType = Nullable.GetUnderlyingType(typeof(TKey)) ?? typeof(TKey);
            // The scalar is converted to TKey's underlying type because Convert.ChangeType does
            // not accept a Nullable target. For TKey int?, a returned 42 becomes an int 42 and is
            // then wrapped by the cast.
            return (TKey)Convert.ChangeType(id, keyType);
        }

        public static T Get<T>(this IDbConnection connection, object id, IDbTransaction transaction = null)
        {
            var parameters = new DynamicParameters();
            parameters.Add("Id", id);
            // Returns default(T), which is null for a class, when no row has that Id.
            return connection.Query<T>($"select * from {TableName(typeof(T))} where Id = @Id", parameters, transaction).FirstOrDefault();
        }

        public static IEnumerable<T> GetList<T>(this IDbConnection connection)
        {
            return connection.GetList<T>(null, null);
        }

        public static IEnumerable<T> GetList<T>(this IDbConnection connection, IDbTransaction transaction)
        {
            return connection.GetList<T>(null, transaction);
        }

        /// <summary>
        /// Each property of whereConditions is ANDed: equal to its value, IS NULL for null, and
        /// IN (...) for an enumerable value.
        /// </summary>
        public static IEnumerable<T> GetList<T>(this IDbConnection connection, object whereConditions, IDbTransaction transaction = null)
        {
            var sql = "select * from " + TableName(typeof(T));
            var parameters = new DynamicParameters();
            var conditions = new List<string>();
            if (whereConditions != null)
            {
                // For example, new { Status = 1, Code = (string)null, Id = new[] { 3, 4 } } gives
                // where Status = @Status and Code is null and Id in @Id.
                foreach (var p in Properties(whereConditions.GetType()))
                {
                    var value = p.GetValue(whereConditions);
                    if (value == null)
                    {
                        conditions.Add(p.Name + " is null");
                        continue;
                    }
                    // Nulls are left out of a list: "in" never matches them and Dapper refuses a leading null.
                    var list = value is IEnumerable items && !(value is string) && !(value is byte[]) ? items.Cast<object>().Where(i => i != null).ToList() : null;
                    // Strings and byte arrays are enumerable but are compared as single values;
                    // any other enumerable becomes a list that Dapper expands for in.
                    conditions.Add(list != null ? $"{p.Name} in @{p.Name}" : $"{p.Name} = @{p.Name}");
                    parameters.Add(p.Name, list ?? value);
                }
            }
            // With no conditions, the query returns every row of the table.
            if (conditions.Count > 0)
                sql += " where " + string.Join(" and ", conditions);
            return connection.Query<T>(sql, parameters, transaction);
        }

        /// <summary>Updates every writable column of the row with the entity's Id.</summary>
        public static int Update(this IDbConnection connection, object entity, IDbTransaction transaction = null)
        {
            var type = entity.GetType();
            var cols = Columns(type);
            // With nothing to set, no statement is run and 0 rows are reported.
            if (cols.Count == 0) return 0;
            var parameters = Parameters(entity, cols);
            // The key is added after the columns, which never include Id, so the parameter names
            // do not clash.
            parameters.Add("Id", Key(type).GetValue(entity));
            var sql = $"update {TableName(type)} set {string.Join(", ", cols.Select(p => p.Name + " = @" + p.Name))} where Id = @Id";
            // Returns the number of rows changed, which is 0 when no row has the entity's Id.
            return connection.Execute(sql, parameters, transaction);
        }

        public static int Delete<T>(this IDbConnection connection, T entity, IDbTransaction transaction = null)
        {
            var type = entity.GetType();
            var parameters = new DynamicParameters();
            parameters.Add("Id", Key(type).GetValue(entity));
            // Only the key is read from the entity; the row is matched by Id alone.
            return connection.Execute($"delete from {TableName(type)} where Id = @Id", parameters, transaction);
        }
    }
}
