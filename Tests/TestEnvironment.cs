using System;
using System.IO;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The collector's install folder for the tests: LocalDefinitions.EXE_PATH points at a folder of
    /// its own (under xunit the entry assembly is the runner), set before any class reads it.
    /// </summary>
    public static class TestEnvironment
    {
        public static readonly string ExePath;

        static TestEnvironment()
        {
            ExePath = Path.Combine(Path.GetTempPath(), "zaltetec-tests");
            if (Directory.Exists(ExePath))
                Directory.Delete(ExePath, true);
            Directory.CreateDirectory(ExePath);
            Base.LocalDefinitions.EXE_PATH = ExePath;
        }

        public static string NewFolder(string name)
        {
            string folder = Path.Combine(ExePath, name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
