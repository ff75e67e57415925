/*
 * Derives repository paths from the test run's base directory. Configuration is the name of the
 * directory above net48, and BuildOutput rebuilds the same bin/Configuration/net48 layout under
 * another project.
 */
using System;
using System.IO;

namespace Resto.Front.Api.PellaDex.Tests
{
    /// <summary>
    /// Where the tests run from: tests/Resto.Front.Api.PellaDex.Tests/bin/{Configuration}/net48.
    /// </summary>
    internal static class SourceTree
    {
        public static readonly string OutputDirectory = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);

        public static readonly string Configuration = Path.GetFileName(Path.GetDirectoryName(OutputDirectory));

        /// <summary>
        /// From root/tests/X.Tests/bin/Debug/net48, five levels up reach root.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(OutputDirectory, "..", "..", "..", "..", ".."));

        public static string BuildOutput(string project)
        {
            return Path.Combine(Root, project, "bin", Configuration, "net48");
        }
    }
}
