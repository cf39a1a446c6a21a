using System;
using System.Data.SQLite;
using System.IO;
using Melrivex.Common;

namespace Melrivex.Tests
{
    /// <summary>
    /// Makes a new client file in a temporary folder with the program's own Creation code and opens it.
    /// Database is static, so the tests that use a file run one at a time (see AssemblyInfo.cs).
    /// The client file's connection string asks for foreign keys; the provider leaves them to its own native
    /// library, which turns them on, so with the machine's SQLite here they are turned on as each connection opens.
    /// </summary>
    public sealed class ClientFile : IDisposable
    {
        public string Path { get; }

        public ClientFile()
        {
            SQLiteConnection.Changed += Opened;
            var folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "melrivex-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Path = System.IO.Path.Combine(folder, "client.rep");
            Creation.CreateDatabase(Path);
            Database.Setup(Path);
        }

        private static void Opened(object sender, ConnectionEventArgs e)
        {
            if (e.EventType == SQLiteConnectionEventType.Opened)
                using (var command = ((SQLiteConnection)sender).CreateCommand()) { command.CommandText = "PRAGMA foreign_keys = ON"; command.ExecuteNonQuery(); }
        }

        public void Dispose()
        {
            Database.Dispose();
            SQLiteConnection.Changed -= Opened;
            try { Directory.Delete(System.IO.Path.GetDirectoryName(Path), true); } catch (IOException) { }
        }
    }
}
