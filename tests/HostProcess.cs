/*
 * Runs the host under dotnet as a child process, with the plugin DLLs from the test output folder
 * as arguments and the commands fed through standard input, and returns everything it printed.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the host in its own process and folder, with the plugins and the commands given.
    /// </summary>
    internal static class HostProcess
    {
        public const string Teleporter = "SCTComputer.Teleporter.dll", Reroll = "SCTComputer.Reroll.dll", Example = "SCTLayoutExample.dll";

        public static string NewFolder() => Directory.CreateTempSubdirectory("sct").FullName;

        /// <summary>Commands are separated by ';'.</summary>
        public static string Run(string[] plugins, string commands, string lang = "en_US.UTF-8", string folder = null)
        {
            // A fresh temporary folder is used unless one is given, so PlayerPrefs.txt and
            // BepInEx/config start empty; passing the same folder carries them from one run to the
            // next.
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder ?? NewFolder(), RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
            foreach (string plugin in plugins)
                start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, plugin));
            // LC_ALL sets the child's UI culture, which Application.systemLanguage reads, so lang
            // picks English or French.
            start.Environment["LC_ALL"] = lang;
            using var process = Process.Start(start);
            process.StandardInput.Write(commands.Replace(";", "\n") + "\n");
            // Closing input makes the host's ReadLine return null, which ends its loop and lets
            // the process exit.
            process.StandardInput.Close();
            // Output is read to the end before waiting, so a full pipe cannot stall the child.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            return output;
        }
    }
}
