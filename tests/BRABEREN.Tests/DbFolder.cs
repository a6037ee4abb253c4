using System;
using System.IO;

namespace BRABEREN.Tests
{
    /// <summary>A database folder of its own for one test, deleted afterwards.</summary>
    public sealed class DbFolder : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "braberen-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(Path)) Directory.Delete(Path, true);
        }
    }
}
