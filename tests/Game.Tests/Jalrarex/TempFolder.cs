using System;
using System.IO;

namespace Game.Tests.Jalrarex
{
    /// <summary>A fresh folder under the system temp folder, deleted on Dispose.</summary>
    sealed class TempFolder : IDisposable
    {
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "jalrarex-test-" + Guid.NewGuid().ToString("N"));

        public TempFolder() { Directory.CreateDirectory(Path); }

        public string File(string name) => System.IO.Path.Combine(Path, name);

        public void Dispose() { try { Directory.Delete(Path, true); } catch (IOException) { } }
    }
}
