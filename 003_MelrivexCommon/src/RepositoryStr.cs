/*
 * Base repository for tables with string ids, reading rows through Dapper on a connection from
 * Database.GetOpenConnection. Each read closes and disposes that connection unless keepCon is
 * true, which lets a caller run several calls on one open connection and close it afterwards.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using Dapper;

namespace Melrivex.Common
{
    public abstract class RepositoryStr<T> where T : ITableBaseStr
    {
        private readonly string _tableName;

        internal SQLiteConnection GetConnection()
        {
            return Database.GetOpenConnection();
        }

        public RepositoryStr(string tableName)
        {
            _tableName = tableName;
        }

        public virtual T FindById(string id, bool keepCon = false)
        {
            SQLiteConnection conn = GetConnection();

            T item = conn.Get<T>(id);

            if (!keepCon)
            {
                conn.Close();
                conn.Dispose();
            }
            return item;
        }

        public virtual IEnumerable<T> ReadAll(bool keepCon = false)
        {
            SQLiteConnection conn = GetConnection();
            IEnumerable<T> enumerable = conn.GetList<T>();

            if (!keepCon)
            {
                conn.Close();
                conn.Dispose();
            }

            return enumerable;
        }
    }
}
