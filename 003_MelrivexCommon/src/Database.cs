using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Windows;
using Newtonsoft.Json;
using Serilog;

namespace Melrivex.Common
{
    /// <summary>
    /// Holds one shared SQLite connection for the whole process; every caller works against the
    /// same file.
    /// </summary>
    public static class Database
    {

        #region Properties

        private static SQLiteConnection _SQLcon;

        /// <summary>
        /// The filepath for the database used in the add-in.
        /// Also used to remember the last connected filepath
        /// in the case of a sql crash
        /// </summary>
        public static string ConnectionString { get; set; }

        /// <summary>
        /// The full connection string, includes information such as writing access,
        /// and fail or pass if the database does not exist
        /// </summary>
        private static string FullConnectionString { get; set; }

        /// <summary>
        /// The sqlite connection object that is controlled by an
        /// sql disposed event
        /// </summary>
        private static SQLiteConnection SQLcon
        {
            get => _SQLcon;
            set
            {
                // Moving the Disposed handler to the new connection means only disposal of the
                // current connection sets ConnectionDisposed; an old one disposed later has no
                // effect.
                if (_SQLcon != value)
                {
                    if (_SQLcon != null)
                        _SQLcon.Disposed -= SQLDisposedTrigger;
                    _SQLcon = value;
                    _SQLcon.Disposed += SQLDisposedTrigger;
                }
            }
        }

        /// <summary>
        /// When the connection object is disposed
        /// make sure to set the disposed to true, so it knows
        /// to create a new database connection.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void SQLDisposedTrigger(object sender, EventArgs e) => ConnectionDisposed = true;

        /// <summary>
        /// The state of the add-in
        /// true - active mode can be viewed or edited
        /// false - add-in is in standby mode and no connections or editing should be allowed
        /// </summary>
        public static bool IsActive { get; set; }

        /// <summary>
        /// Boolean variable representing whether there is a database connection
        /// </summary>
        public static bool HasActiveConnection => GetOpenConnection() != null;

        /// <summary>
        /// Reading the connection string from app.config will return the connection,
        /// but if there is an error in the process, then the error will be stored in
        /// this variable to display in the options pane
        /// </summary>
        public static string ConnectionErrorString { get; private set; }

        /// <summary>
        /// A boolean variable to control the state of the sqlconnection being created or not
        /// </summary>
        private static bool ConnectionDisposed { get; set; }

        #endregion




        /// <summary>
        /// Sets up the database connection based on a filepath string
        /// </summary>
        /// <returns>
        /// true - connection to the file was established
        /// false - no filepath given or the connection failed
        /// </returns>
        public static bool Setup(string file, bool performOnlineSync = false)
        {
            // Clear the connection if set to false
            IsActive = false;

            // IsActive was cleared above, so an empty path or a failed open leaves the add-in in
            // standby.
            if (string.IsNullOrEmpty(file))
            {
                IsActive = false;
                return false;
            }

            // Add connection string parameters
            FullConnectionString = $"Data Source={file};Version=3;foreign keys=true; FailIfMissing=True";


            // Test to see if the connection opens or closes
            try
            {
                // Test connection by opening it and then closing it (try/finally block doesn't allow finally to execute if return statement is encountered)
                SQLcon = GetOpenConnection();
                // GetOpenConnection sets IsActive true on success and throws on failure, so
                // reaching this line means the file opened; it is closed again at once and later
                // queries reopen it.
                CloseOpenConnection();
                // Stored only after the test open succeeds.
                ConnectionString = file;

                // CloseOpenConnection does not clear IsActive, so it is still true here. Wait()
                // blocks until the policy sync finishes, and an exception from it lands in the
                // catch below.
                if (IsActive)
                {
                    if (performOnlineSync)
                    {
                        var repo = new PolicyRepository();
                        repo.UpdatePoliciesToMaster().Wait();
                    }
                }
                Log.Information("Established connection to File: {isactive}", IsActive);
                return IsActive;
            }
            catch (Exception e)
            {
                // Any failure, including the sync, clears both connection strings and drops to
                // standby.
                Dispose();
                ConnectionErrorString = e.Message;        // Show any errors in connection to the active pane
                return false;
            }
        }

        /// <summary>
        /// This is the main function for opening a connection with the database.
        /// 
        /// There is no longer considering of database connectivity being over a
        /// network. Network connectivity caused introduced latency on local
        /// machines.
        /// 
        /// </summary>
        /// <returns></returns>
        public static SQLiteConnection GetOpenConnection()
        {
            // Make sure connection has been setup
            if (string.IsNullOrEmpty(FullConnectionString))
                return null;

            // Returns null, without throwing, when Setup hasn't stored a connection string.
            try
            {
                // (Re)Create the connection if flag is true
                if (SQLcon == null || ConnectionDisposed)
                {
                    // Closing disposes the connection and sets ConnectionDisposed, so after
                    // CloseOpenConnection the next call builds a new connection object rather than
                    // reopening the old one.
                    SQLcon = new SQLiteConnection(FullConnectionString, true);
                    SQLcon.Open();
                }
                // Reopen if not open
                else if (SQLcon != null && SQLcon.State != ConnectionState.Open)
                    SQLcon.Open();
            }
            // Relaunch if pre-closed
            catch (ObjectDisposedException)
            {
                // Covers a connection disposed without the flag being set; one retry is made
                // before giving up.
                try
                {
                    SQLcon = new SQLiteConnection(FullConnectionString, true);
                    SQLcon.Open();
                }
                catch (Exception e)
                {
                    // Failure drops to standby and forces a new connection on the next call; the
                    // cause is kept as InnerException.
                    IsActive = false;
                    ConnectionDisposed = true;
                    throw new DataException("Attempting to establish a connection with the database resulted in the following error: ", e);
                }
            }
            // General problems
            catch (Exception e)
            {
                IsActive = false;
                ConnectionDisposed = true;
                throw new DataException("Attempting to establish a connection with the database resulted in the following error: ", e);
            }

            // Reaching here means the connection is open, so any successful call also reactivates
            // the add-in.
            ConnectionDisposed = false;
            IsActive = true;
            return SQLcon;
        }

        /// <summary>
        /// Closes an open connection, call this function after a successful
        /// GetOpenConnection() and perform your query
        /// </summary>
        public static void CloseOpenConnection()
        {
            try
            {
                // Skipped when already disposed; the flag is set either way, so the next
                // GetOpenConnection creates a new connection.
                if (SQLcon != null && !ConnectionDisposed)
                {
                    SQLcon.Close();
                    SQLcon.Dispose();
                }
                ConnectionDisposed = true;
                Log.Information("Closed open connection to File");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Unlike CloseOpenConnection, this clears the connection string, so GetOpenConnection
        /// returns null until Setup runs again.
        /// </summary>
        public static void Dispose()
        {
            CloseOpenConnection();
            FullConnectionString = null;
            ConnectionString = null;
            IsActive = false;
            Log.Information("Permanently disposed of connection to File");
        }

        /// <summary>
        /// Errors surface only as a message box and are not rethrown. keepCon true leaves the
        /// shared connection open for the next call.
        /// </summary>
        public static void ExecuteQuery(string txtQuery, bool keepCon = false)
        {
            try
            {
                SQLiteConnection con = GetOpenConnection();
                DbCommand sqlCmd;
                sqlCmd = con.CreateCommand();
                sqlCmd.CommandText = txtQuery;
                sqlCmd.ExecuteNonQuery();
                Console.WriteLine($"Executed a direct query: {txtQuery}");
                if (!keepCon)
                {
                    // con is the shared connection, so disposing it also sets ConnectionDisposed
                    // through the handler.
                    con.Close();
                    con.Dispose();
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Failure executing SQL query");
            }
        }

        /// <summary>
        /// The first column of the first row must read as a whole number; a null or non-numeric
        /// value throws, and errors reach the caller.
        /// </summary>
        public static int ExecuteScalar(string txtQuery, bool keepCon = false)
        {
            SQLiteConnection con = GetOpenConnection();
            DbCommand sqlCmd;
            sqlCmd = con.CreateCommand();
            sqlCmd.CommandText = txtQuery;
            var result = int.Parse(sqlCmd.ExecuteScalar().ToString());

            Console.WriteLine($"Executed a direct scalar query: {txtQuery}");
            if (!keepCon)
            {
                con.Close();
                con.Dispose();
            }
            return result;
        }
    }
}
