using System;
using System.IO;
using Xunit;

// The tests change the working folder, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoUpdate.Tests
{
    /// <summary>
    /// A new temporary folder made the working folder; disposing goes back and deletes it.
    /// </summary>
    public sealed class WorkingFolder : IDisposable
    {
        private readonly String previous = Environment.CurrentDirectory;
        public String Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "autoupdate-test-" + Guid.NewGuid().ToString("N"));

        public WorkingFolder()
        {
            Directory.CreateDirectory(Path);
            Environment.CurrentDirectory = Path;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previous;
            Directory.Delete(Path, true);
        }
    }
}
