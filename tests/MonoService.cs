using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// A part's Windows service started from its build folder under mono-service, as the README does, and
    /// stopped through its lock file.
    /// </summary>
    public class MonoService : IDisposable
    {
        public readonly string ProgramDir;
        readonly string lockFile = Path.Combine(Path.GetTempPath(), "service-" + Guid.NewGuid().ToString("N") + ".lock");
        readonly Process process;

        public MonoService(string part, string exe)
        {
            ProgramDir = PartOutput(part);
            process = Process.Start(new ProcessStartInfo("mono-service",
                "--no-daemon -l:\"" + lockFile + "\" -d:\"" + ProgramDir + "\" \"" + Path.Combine(ProgramDir, exe) + "\"")
            { UseShellExecute = false });
        }

        /// <summary>A part's build folder in the tests' configuration, e.g. 004_LanreNex/bin/Debug/net48.</summary>
        public static string PartOutput(string part)
        {
            string outDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            string config = Path.GetFileName(Path.GetDirectoryName(outDir));
            return Path.GetFullPath(Path.Combine(outDir, "..", "..", "..", "..", part, "bin", config, "net48"));
        }

        /// <summary>Repeats the call every half second until the service answers, for at most `seconds`.</summary>
        public void WaitUntilAnswering(Action call, int seconds)
        {
            for (int i = 0; ; i++)
            {
                try { call(); return; }
                catch (Exception) when (i < seconds * 2 && !process.HasExited) { Thread.Sleep(500); }
            }
        }

        public void Dispose()
        {
            if (File.Exists(lockFile))
                Process.Start("kill", File.ReadAllText(lockFile).Trim()).WaitForExit();
            if (!process.WaitForExit(30000)) process.Kill();
            File.Delete(lockFile);
        }
    }
}
