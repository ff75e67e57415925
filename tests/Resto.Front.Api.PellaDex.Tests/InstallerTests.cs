/*
 * Runs the built plugin installer under mono in an empty temporary working directory, then checks
 * that the plugin folder it wrote holds exactly the DLLs of the plugin's build output, byte for
 * byte. The finally block removes the directory even when an assertion fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Resto.Front.Api.PellaDex.Tests
{
    public class InstallerTests
    {
        [Fact]
        public void InstallerWritesEveryPluginFileAsBuilt()
        {
            var workingDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(workingDirectory);
            try
            {
                var installer = Path.Combine(SourceTree.BuildOutput("002_PellaDexPluginInstaller"), "PellaDexPluginInstaller.exe");
                // Standard output is redirected and read to the end before WaitForExit, so the
                // child cannot block on a full pipe while the test waits for it.
                using (var process = Process.Start(new ProcessStartInfo("mono", $"\"{installer}\"")
                       { WorkingDirectory = workingDirectory, UseShellExecute = false, RedirectStandardOutput = true }))
                {
                    process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    Assert.Equal(0, process.ExitCode);
                }

                // On Linux the Windows path is one folder of that literal name.
                var installed = Path.Combine(workingDirectory, @"C:\Program Files\iiko\iikoRMS\Front.Net\Plugins\Resto.Front.Api.PellaDex");
                var built = Directory.GetFiles(SourceTree.BuildOutput("001_RestoFrontApiPellaDex"), "*.dll");
                // Both name lists are sorted, so only the set of files counts and not the order of
                // the directory listing; an extra or missing DLL fails here before any bytes are
                // compared.
                Assert.Equal(built.Select(Path.GetFileName).OrderBy(x => x), Directory.GetFiles(installed).Select(Path.GetFileName).OrderBy(x => x));
                foreach (var file in built)
                    Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(installed, Path.GetFileName(file))));
            }
            finally
            {
                Directory.Delete(workingDirectory, true);
            }
        }
    }
}
