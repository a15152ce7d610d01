/*
 * Builds a temporary Windows folder for each test and points the process-wide windir at it. It
 * seeds a running spooler status and an empty version-3 driver folder, and records each
 * driver-package registry key it writes so that Dispose can remove them along with the folder.
 * Because windir is shared by the whole process, the assembly runs tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CleanupCS.Tests
{
    /// <summary>
    /// A stand-in Windows folder that windir names while a test runs, with the spooler running and
    /// its driver directory, and the driver-package keys the test adds; all of it goes on Dispose.
    /// </summary>
    public class StandInWindows : IDisposable
    {
        public const string SpoolerDir = "system32/spool/drivers/x64";
        /// <summary>
        /// A GUID in N format gives each instance its own folder name.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "cleanupcs-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The key path is read from OrphanCleaner, so the fixture writes where the cleaner looks.
        /// </summary>
        private readonly string _packagesPath = new OrphanCleaner().PkgInstallRegPath;
        private readonly List<string> _packages = new List<string>();

        public StandInWindows()
        {
            // Dispose does not restore windir; the next instance sets it again.
            Environment.SetEnvironmentVariable("windir", Root);
            Write("spool-standin/services/spooler", "Running");
            Directory.CreateDirectory(Path.Combine(Root, SpoolerDir, "3"));
        }

        public string Write(string relativePath, string text)
        {
            string path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public bool Has(string relativePath)
        {
            return File.Exists(Path.Combine(Root, relativePath)) || Directory.Exists(Path.Combine(Root, relativePath));
        }

        public string Read(string relativePath)
        {
            // Trim drops a trailing newline before comparing.
            return File.ReadAllText(Path.Combine(Root, relativePath)).Trim();
        }

        public void Package(string name, string cabPath, string driverStorePath)
        {
            // CreateSubKey also opens an existing key, so writing a name twice just overwrites its
            // values.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(_packagesPath + @"\" + name))
            {
                key.SetValue("CabPath", cabPath);
                key.SetValue("DriverStorePath", driverStorePath);
            }
            _packages.Add(name);
        }

        /// <summary>
        /// The keys that Package added and that are still there, sorted.
        /// </summary>
        public List<string> Packages()
        {
            List<string> names = _packages.FindAll(name => null != Registry.LocalMachine.OpenSubKey(_packagesPath + @"\" + name));
            names.Sort(StringComparer.Ordinal);
            return names;
        }

        public void Dispose()
        {
            // Passing false skips keys the code under test already deleted instead of throwing.
            foreach (string name in _packages)
                Registry.LocalMachine.DeleteSubKeyTree(_packagesPath + @"\" + name, false);
            Directory.Delete(Root, true);
        }
    }
}
