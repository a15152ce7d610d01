/*
 * Tests OrphanCleaner's file matching, its spooler-folder scan and its driver-package pruning,
 * each inside a fresh temporary Windows folder. Each test writes matching files and near misses
 * side by side. Results are compared through Names, so the order the cleaner returns them in does
 * not matter.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Xunit;

namespace CleanupCS.Tests
{
    public class OrphanCleanerTests
    {
        /// <summary>
        /// An ordinal sort puts upper case first: "SSUniA.ini" comes before "vendor.DLL" because
        /// 'S' sorts before 'v'.
        /// </summary>
        private static string[] Names(List<string> paths)
        {
            return paths.Select(Path.GetFileName).OrderBy(name => name, System.StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void GetNorvatroFilesMatchesDllsByCompanyGpdsByTextAndSSUniInis()
        {
            using (StandInWindows windows = new StandInWindows())
            {
                string dir = windows.Root + "/drv";
                Directory.CreateDirectory(dir);
                // The copy of this test assembly is expected to match and the copy of the xunit
                // assembly not, so a DLL is judged by what it holds, not by its name; the
                // upper-case extension must still count as a DLL.
                File.Copy(typeof(OrphanCleanerTests).Assembly.Location, dir + "/vendor.DLL");
                File.Copy(typeof(Assert).Assembly.Location, dir + "/other.dll");
                windows.Write("drv/vendor.gpd", "*Manufacturer: \"Norvatro Software\"");
                windows.Write("drv/other.GPD", "*Manufacturer: \"Other\"");
                windows.Write("drv/SSUniA.ini", "[Files]\nFile1=SSUniA.dll");
                // ssunib.ini and SSUniC.ini are expected to be left out, as is notes.txt even
                // though it holds the company text.
                windows.Write("drv/ssunib.ini", "File1=SSUniB.dll");
                windows.Write("drv/SSUniC.ini", "File1=Other.dll");
                windows.Write("drv/notes.txt", "Norvatro Software");

                // The folder is passed with a trailing backslash; a folder that does not exist
                // must give an empty list, not an exception.
                Assert.Equal(new[] { "SSUniA.ini", "vendor.DLL", "vendor.gpd" }, Names(new OrphanCleaner().GetNorvatroFiles(dir + @"\")));
                Assert.Empty(new OrphanCleaner().GetNorvatroFiles(windows.Root + "/missing"));
            }
        }

        [Fact]
        public void GetHPVayuFilesMatchesTheListedNamesAndBothPatternsIgnoringCase()
        {
            using (StandInWindows windows = new StandInWindows())
            {
                foreach (string name in new[] { "SPSI800.DLL", "si800.ini", "spf3l1y9a.dll", "SPFUI1Y9B.DLL", "spf3l1y9c.dll", "spsi801.dll" })
                    windows.Write("drv/" + name, "");

                // spf3l1y9c.dll and spsi801.dll are the near misses that must not match.
                Assert.Equal(new[] { "SPFUI1Y9B.DLL", "SPSI800.DLL", "si800.ini", "spf3l1y9a.dll" }, Names(new OrphanCleaner().GetHPVayuFiles(windows.Root + "/drv")));
            }
        }

        [Fact]
        public void GetSpoolerOrphansListsStashesWithAMarkerDll()
        {
            using (StandInWindows windows = new StandInWindows())
            {
                windows.Write(StandInWindows.SpoolerDir + "/stash1/SSCommon_v4.dll", "");
                windows.Write(StandInWindows.SpoolerDir + "/stash2/spfst1y9b.dll", "");
                windows.Write(StandInWindows.SpoolerDir + "/plain/unidrv.dll", "");
                windows.Write(StandInWindows.SpoolerDir + "/3/spfst1y9a.dll", "");
                windows.Write(StandInWindows.SpoolerDir + "/ab/SSCommon_v3.dll", "");

                // Only folders holding one of the marker DLLs count; plain, 3 and ab are expected
                // to be skipped.
                Assert.Equal(new[] { "stash1", "stash2" }, Names(new OrphanCleaner().GetSpoolerOrphans()));
            }
        }

        [Fact]
        public void CleanupCabOrphansPrunesKeysWhoseFilesAreGone()
        {
            using (StandInWindows windows = new StandInWindows())
            {
                string missing = windows.Root + "/missing.cab";
                string vendorCab = windows.Write("cabs/ssrena.inf_amd64.cab", "");
                string otherCab = windows.Write("cabs/other.cab", "");
                string store = windows.Write("store/sshasler.inf", "");
                windows.Package("ntprint.inf_amd64", missing, "");
                windows.Package("tsprint.inf_amd64", "", "");
                windows.Package("orphan.inf_amd64", missing, missing);
                windows.Package("ssrena.inf_amd64", vendorCab, missing);
                windows.Package("sshasler.inf_amd64", windows.Write("cabs/sshasler.cab", ""), store);
                windows.Package("other.inf_amd64", otherCab, missing);

                // WorkerReportsProgress is set because BackgroundWorker.ReportProgress throws when
                // it is false; the progress counters go in by reference.
                int numThingsToDo = 1, currentThing = 0;
                new OrphanCleaner().CleanupCabOrphans(new BackgroundWorker { WorkerReportsProgress = true }, ref numThingsToDo, ref currentThing);

                // Of the six keys, orphan (both paths missing) and ssrena (cab present, store
                // missing) are pruned, and ssrena's cab file is deleted; other, in the same state
                // as ssrena, stays along with its cab.
                Assert.Equal(new[] { "ntprint.inf_amd64", "other.inf_amd64", "sshasler.inf_amd64", "tsprint.inf_amd64" }, windows.Packages());
                Assert.False(File.Exists(vendorCab));
                Assert.True(File.Exists(otherCab));
            }
        }
    }
}
