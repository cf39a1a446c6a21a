using System;
using System.IO;
using Melrivex.Common;

namespace Melrivex.Tests
{
    /// <summary>
    /// Makes a new client file in a temporary folder with the program's own Creation code and opens it.
    /// Database is static, so the tests that use a file run one at a time (see AssemblyInfo.cs).
    /// </summary>
    public sealed class ClientFile : IDisposable
    {
        public string Path { get; }

        public ClientFile()
        {
            var folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "melrivex-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Path = System.IO.Path.Combine(folder, "client.rep");
            Creation.CreateDatabase(Path);
            Database.Setup(Path);
        }

        public void Dispose()
        {
            Database.Dispose();
            try { Directory.Delete(System.IO.Path.GetDirectoryName(Path), true); } catch (IOException) { }
        }
    }
}
