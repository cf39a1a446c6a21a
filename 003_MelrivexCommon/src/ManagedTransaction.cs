/*
 * Wraps one SQLite transaction on the connection from Database.GetOpenConnection and runs each
 * statement immediately through a single reused command. Callers create it, call AddCommand for
 * each statement, then call Commit. A failing statement rolls back and disposes before rethrowing,
 * so the instance cannot be used afterwards.
 */
using System;
using System.Data.SQLite;

namespace Melrivex.Common
{
    public class ManagedTransaction : IDisposable
    {
        private SQLiteConnection con;
        private SQLiteCommand command;


        public SQLiteTransaction Transaction { get; set; }

        public ManagedTransaction()
        {
            con = Database.GetOpenConnection();
            Transaction = con.BeginTransaction();
            command = new SQLiteCommand(con);
            command.Transaction = Transaction;
        }

        public void AddCommand(string cmdText, params SQLiteParameter[] parameters)
        {
            try
            {
                command.CommandText = cmdText;
                // Parameters from the previous statement are cleared because the command object is
                // shared across calls.
                command.Parameters.Clear();
                if (parameters != null)
                {
                    foreach (var p in parameters)
                    {
                        command.Parameters.Add(p);
                    }
                }
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Rollback();
                Dispose();
                throw new Exception($"Failed to execute query {cmdText}. {ex.Message}", ex);
            }
        }

        public void Commit(bool keepCon = false)
        {
            try
            {
                Transaction.Commit();
                // The command and transaction are released before the connection closes. keepCon
                // leaves the shared connection open for further work.
                Dispose();               

                if (!keepCon)
                {
                    con.Close();
                    con.Dispose();
                }

            }
            catch (Exception)
            {
                Transaction.Rollback();
                Dispose();
                throw;
            }
        }

        private void Rollback()
        {
            try
            {
                Transaction.Rollback();
            }
            catch
            {
            }
        }



        /// <summary>
        /// Errors are swallowed, so calling Dispose again after Commit or after a failed AddCommand
        /// does not throw.
        /// </summary>
        public void Dispose()
        {
            try
            {
                command.Dispose();
                Transaction.Dispose();
            }
            catch
            {
            }
        }
    }
}
