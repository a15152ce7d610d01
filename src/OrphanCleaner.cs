/*
 * Locates leftovers of the vendor's print drivers on the local machine: matching files in the
 * version-3 spooler driver directory, stash subdirectories holding marker DLLs, and driver-store
 * package keys whose files are gone. Every path property first calls InitAddressWidth, which
 * queries WMI once per instance and picks x86 or x64 paths. MainForm's manual cleanup calls
 * CleanupCabOrphans, which itself deletes registry keys and cab files. It then calls
 * GetSpoolerDirFiles and GetSpoolerOrphans, whose results the caller deletes while the spooler is
 * stopped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Management;
using Microsoft.Win32;
using norvatro.util.ui.interop;


namespace CleanupCS
{
    public class OrphanCleaner
    {
        /// <summary>
        /// -1 means not yet queried; afterwards this holds the WMI value, or 32 when parsing fails.
        /// </summary>
        private int _addressWidth = -1;
        /// <summary>
        /// Only the parse is inside the try, so an exception from the WMI query itself propagates
        /// to the caller of the path property. A value of 32 selects x86 paths and any other value
        /// selects x64.
        /// </summary>
        private void InitAddressWidth()
        {
            if (-1 == _addressWidth)
            {
                ManagementObject mo = new ManagementObject("Win32_Processor.DeviceID=\"CPU0\"");
                mo.Get();
                try
                {
                    _addressWidth = int.Parse(mo["AddressWidth"].ToString());
                }
                catch (Exception e)
                {
                    // Default to a 32-bit install
                    _addressWidth = 32;
                }
            }
        }

        /// <summary>
        /// With a width of 64, this yields SOFTWARE\Microsoft\Windows
        /// NT\CurrentVersion\Print\PackageInstallation\Windows x64\DriverPackages, the
        /// HKEY_LOCAL_MACHINE key that CleanupCabOrphans walks.
        /// </summary>
        public string PkgInstallRegPath
        {
            get
            {
                InitAddressWidth();
                return string.Format(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Print\PackageInstallation\Windows {0}\DriverPackages", 32 == _addressWidth ? "NT x86" : "x64");
            }
        }

        /// <summary>
        /// The version-3 driver key for the current environment, read by the driver-key scan below.
        /// </summary>
        public string PrntEnvRegPath
        {
            get
            {
                InitAddressWidth();
                return string.Format(@"SYSTEM\CurrentControlSet\Control\Print\Environments\Windows {0}\Drivers\Version-3", 32 == _addressWidth ? "NT x86" : "x64");
            }
        }

        /// <summary>
        /// With a width of 64, this is the Windows directory followed by
        /// system32\spool\drivers\x64, whose subdirectories GetSpoolerOrphans scans;
        /// SpoolerDriverDir is its child directory 3.
        /// </summary>
        public string SpoolerDir
        {
            get
            {
                InitAddressWidth();
                return string.Format(@"{0}\system32\spool\drivers\{1}", Win32.WindowsDirectory, 32 == _addressWidth ? "W32X86" : "x64");
            }
        }

        public string SpoolerDriverDir
        {
            get
            {
                InitAddressWidth();
                return string.Format(@"{0}\system32\spool\drivers\{1}\3", Win32.WindowsDirectory, 32 == _addressWidth ? "W32X86" : "x64");
            }
        }

        /// <summary>
        /// Concatenates the content-based and fixed-name matches from SpoolerDriverDir without
        /// removing duplicates, so a file matching both appears twice.
        /// </summary>
        public List<string> GetSpoolerDirFiles()
        {
            List<string> spoolerDirFiles = GetNorvatroFiles(SpoolerDriverDir);
            spoolerDirFiles.AddRange(GetHPSpoolerDirFiles());
            return spoolerDirFiles;
        }

        public List<string> GetNorvatroSpoolerDirFiles()
        {
            return GetNorvatroFiles(SpoolerDriverDir);
        }

        public List<string> GetHPSpoolerDirFiles()
        {
            return GetHPVayuFiles(SpoolerDriverDir);
        }

        /// <summary>
        /// Returns an empty list when the directory is missing, and extensions are compared
        /// ignoring case. A DLL matches when its version-info company name contains the vendor
        /// string, and a GPD when its full text contains it. An INI matches only when its name
        /// starts with SSUni (case-sensitive) and its text contains File1=SSUni. Files with other
        /// extensions never match.
        /// </summary>
        public List<string> GetNorvatroFiles(string path)
        {
            List<string> files = new List<string>();
            path = path.TrimEnd('\\');
            if (Directory.Exists(path))
            {
                foreach (string file in Directory.GetFiles(path))
                {
                    if (Path.GetExtension(file).ToUpper() == ".DLL")
                    {
                        FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(file);
                        if (null != fvi && null != fvi.CompanyName && fvi.CompanyName.Contains("Norvatro Software"))
                        {
                            files.Add(file);
                        }
                    }
                    else if (Path.GetExtension(file).ToUpper() == ".GPD")
                    {
                        StreamReader sr = new StreamReader(file);
                        if (sr.ReadToEnd().Contains("Norvatro Software"))
                        {
                            files.Add(file);
                        }

                        sr.Close();
                    }
                    else if (Path.GetExtension(file).ToUpper() == ".INI")
                    {
                        string fileName = Path.GetFileName(file);
                        if (fileName.StartsWith("SSUni"))
                        {
                            StreamReader sr = new StreamReader(file);
                            if (sr.ReadToEnd().Contains("File1=SSUni"))
                            {
                                files.Add(file);
                            }
                            sr.Close();
                        }
                    }
                }
            }
            return files;
        }

        /// <summary>
        /// Matches by exact file name, ignoring case: first against the fixed list, then against
        /// each pattern with {0} set to a, then to b. For example, spf3m1y9{0}.gpd matches
        /// spf3m1y9a.gpd or spf3m1y9b.gpd. Each file is added at most once, and a missing directory
        /// gives an empty list.
        /// </summary>
        public List<string> GetHPVayuFiles(string path)
        {
            string[] spsi800Files = new string[] {
                @"si800.ini",
                @"spsi800.dll",
                @"spsi800.xml",
                @"spsi800.cfg",
                @"spsi800.gpd",
                @"spsi800.ini",
                @"spsi800.vdf"};

            string[] spf3FileFormatStrings = new string[] {
                @"spf3m1y9{0}.gpd",
                @"spfsm1y9{0}.gpd",
                @"spf3l1y9{0}.dll",
                @"spf3r1y9{0}.dll",
                @"spfev1y9{0}.dll",
                @"spfie1y9{0}.dll",
                @"spfig1y9{0}.dll",
                @"spfpp1y9{0}.dll",
                @"spfpr1y9{0}.dll",
                @"spfrs1y9{0}.dll",
                @"spfst1y9{0}.dll",
                @"spfui1y9{0}.dll",
                @"spfur1y9{0}.dll",
                @"spfvu1y9{0}.dll",
                @"spfsc1y9{0}.dtd",
                @"spfst1y9{0}.rpo",
                @"spzhl1y9{0}.cab"
            };

            List<string> files = new List<string>();
            path = path.TrimEnd('\\');

            bool addedFile = false;
            if (Directory.Exists(path))
            {
                foreach (string file in Directory.GetFiles(path))
                {
                    addedFile = false;

                    // Check our known files first
                    string fileName = Path.GetFileName(file);
                    foreach (string spsiFile in spsi800Files)
                    {
                        if (fileName.ToUpper() == spsiFile.ToUpper())
                        {
                            files.Add(file);
                            addedFile = true;
                            break;
                        }
                    }

                    if (addedFile)
                        continue;

                    // see if it matches "a" version 
                    foreach (string spfFilePattern in spf3FileFormatStrings)
                    {
                        if (fileName.ToUpper() == string.Format(spfFilePattern, "a").ToUpper())
                        {
                            files.Add(file);
                            addedFile = true;
                            break;
                        }
                    }

                    if (addedFile)
                        continue;

                    // see if it matches "b" version 
                    foreach (string spfFilePattern in spf3FileFormatStrings)
                    {
                        if (fileName.ToUpper() == string.Format(spfFilePattern, "b").ToUpper())
                        {
                            files.Add(file);
                            break;
                        }
                    }
                }
            }
            return files;
        }

        /// <summary>
        /// A directory counts as a stash when it holds any of the four marker DLLs; a missing
        /// directory returns false.
        /// </summary>
        public bool IsNorvatroDriverStash(string path)
        {
            path = path.TrimEnd('\\');
            if (Directory.Exists(path))
            {
                if (File.Exists(path + @"\" + "spfst1y9b.dll"))
                    return true;
                else if (File.Exists(path + @"\" + "spfst1y9a.dll"))
                    return true;
                else if (File.Exists(path + @"\" + "SSCommon_v4.dll"))
                    return true;
                else if (File.Exists(path + @"\" + "SSCommon_v3.dll"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike the file scans, this has no existence check, so Directory.GetDirectories throws
        /// if SpoolerDir is missing. Names of one or two characters are skipped, so the version
        /// directory 3 is never treated as a stash even if it holds marker files.
        /// </summary>
        public List<string> GetSpoolerOrphans()
        {
            List<string> orphans = new List<string>();

            string path = SpoolerDir;
            string dir = "";
            int startName;

            // Traverse through our spool\driver directory, checking each subdirectory
            // (driver stash directories) for ours.
            foreach (string directory in Directory.GetDirectories(path))
            {
                startName = directory.LastIndexOf(Path.DirectorySeparatorChar);
                if (-1 != startName)
                {
                    dir = directory.Substring(++startName);
                    if (dir.Length > 2)
                    {
                        if (IsNorvatroDriverStash(directory))
                        {
                            orphans.Add(directory);
                        }
                    }
                }
            }
            return orphans;
        }

        /// <summary>
        /// Walks a snapshot of package key names from last to first, skipping names that contain
        /// ntprint or tsprint (case-sensitive). A key is deleted when neither CabPath nor
        /// DriverStorePath names an existing file. Otherwise, when either path contains one of the
        /// listed INF names, the cab and its key are deleted only if the cab exists and the store
        /// path does not. Example: an existing CabPath containing ssrena.inf with an empty
        /// DriverStorePath deletes both, while an existing store path keeps them.
        /// </summary>
        public void CleanupCabOrphans(BackgroundWorker worker, ref int numThingsToDo, ref int currentThing)
        {
            RegistryKey rk = null;
            String[] jobFileNames = {
				/*U.S.*/      "ssneopost.inf", "ssneopostuk.inf",  
				/*UK*/		  "ssrena.inf",    "ssrenauk.inf",		  
				/*Taiwan*/    "sshasler.inf",
				/*HK*/		  "ssastro.inf",       
				/*Other*/	  "sssecap.inf",
                /*MS*/ "imagercs.inf"
			};

            worker.ReportProgress(100 * ++currentThing / numThingsToDo, string.Format("Cleaning up driver store orphans"));
            try
            {
                // Open the local machine's root package installation registry key, and walk
                // through the list of installed packages.  We delete the key, and its related files,
                // if the CabPath key is not present.
                rk = Registry.LocalMachine.OpenSubKey(this.PkgInstallRegPath, true);
                if (null != rk)
                {
                    List<string> subkeys = new List<string>(rk.GetSubKeyNames());

                    int i = subkeys.Count;
                    while (i > 0)
                    {
                        if (subkeys[i - 1].Contains("ntprint") || subkeys[i - 1].Contains("tsprint"))
                        {
                            --i;
                            continue;
                        }

                        string path = @"HKEY_LOCAL_MACHINE\" + this.PkgInstallRegPath + @"\" + subkeys[i - 1];
                        // Registry.GetValue returns the given default "" for a missing value, so
                        // the checks below treat an absent value like an empty one.
                        string cabPath = Registry.GetValue(path, "CabPath", "").ToString();
                        string driverStorePath = Registry.GetValue(path, "DriverStorePath", "").ToString();

                        // if CabPath is empty ("") or is not Found OR
                        //  DriverStorePath is empty ("") or is not Found
                        //      then it is ok to prune from reg keys
                        if ((("" == cabPath || !File.Exists(cabPath)) &&
                            ("" == driverStorePath || !File.Exists(driverStorePath))))
                        {
                            try
                            {
                                // DeleteSubKey throws when the key still has child keys; that
                                // failure is caught for this key alone, so the walk continues.
                                rk.DeleteSubKey(subkeys[i - 1]);
                            }
                            catch (Exception e)
                            {
                                string message = string.Format("Unable to delete registry key {0}\r\nReason: {1}", subkeys[i - 1], e.Message);
                            }
                        }
                        else
                        {
                            // See if this is one of our driver cabs...
                            foreach (string file in jobFileNames)
                            {
                                if (cabPath.Contains(file) ||
                                    driverStorePath.Contains(file))
                                {
                                    if (File.Exists(cabPath) &&
                                        !File.Exists(driverStorePath))
                                    {
                                        try
                                        {
                                            // Delete the CAB file
                                            File.Delete(cabPath);
                                        }
                                        catch (Exception e)
                                        {
                                            string message = string.Format("Unable to delete file {0}\r\nReason: {1}", cabPath, e.Message);
                                        }

                                        try
                                        {
                                            // Delete the registry key
                                            rk.DeleteSubKey(subkeys[i - 1]);
                                        }
                                        catch (Exception e)
                                        {
                                            string message = string.Format("Unable to delete registry key {0}\r\nReason: {1}", subkeys[i - 1], e.Message);
                                        }
                                    }
                                }
                            }
                        }

                        --i;
                    }
                }
            }
            catch (Exception e)
            {
                // An error outside the per-key catches stops the walk; its text is reported at the
                // current percentage without advancing currentThing.
                string message = string.Format("An unknown error occured while attempting to clean unused driver store keys.\r\nReason: {0}", e.Message);
                worker.ReportProgress(100 * currentThing / numThingsToDo, message);
            }
            finally
            {
                if (null != rk)
                {
                    try
                    {
                        rk.Close();
                    }
                    catch (Exception e)
                    {
                    }
                }
            }
        }

        private List<DriverListing> FindAllNorvatroPrinters()
        {
            List<DriverListing> norvatroDrivers = new List<DriverListing>();

            return norvatroDrivers;
        }

        /// <summary>
        /// Lists version-3 driver keys. Names containing any of the three fragments become eDriver
        /// entries, and other keys whose InfPath is set but names a missing file become eOrphan
        /// entries. If the key cannot be opened, the exception is swallowed and the list gathered
        /// so far, possibly empty, is returned.
        /// </summary>
        private List<DriverListing> FindAllNorvatroDrivers()
        {
            List<DriverListing> norvatroDrivers = new List<DriverListing>();

            RegistryKey rk = null;
            try
            {
                rk = Registry.LocalMachine.OpenSubKey(this.PrntEnvRegPath);
                List<string> subkeys = new List<string>(rk.GetSubKeyNames());

                // Walk through the list of drivers, looking for Norvatro and orphaned
                // drivers.
                int i = subkeys.Count;
                while (i > 0)
                {
                    if (subkeys[i - 1].Contains("Norvatro Software") || subkeys[i - 1].Contains("Rena") || subkeys[i - 1].Contains("AMC50"))
                    {
                        // norvatro driver
                        norvatroDrivers.Add(new DriverListing(subkeys[i - 1], DriverListingType.eDriver));
                    }
                    else
                    {
                        // Check to make sure that the INF file exists...
                        string infPath = Registry.GetValue(
                            @"HKEY_LOCAL_MACHINE\" + this.PrntEnvRegPath + @"\" + subkeys[i - 1],
                            "InfPath", "").ToString();
                        if ("" != infPath && !File.Exists(infPath))
                        {
                            // This is an orphaned driver...
                            norvatroDrivers.Add(new DriverListing(subkeys[i - 1], DriverListingType.eOrphan));
                        }
                        else
                            subkeys.RemoveAt(i - 1);
                    }
                    --i;
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                if (null != rk)
                {
                    try
                    {
                        rk.Close();
                    }
                    catch (Exception e)
                    {
                    }
                }
            }
            return norvatroDrivers;
        }
    }

    /// <summary>
    /// The parameterless constructor gives an empty name and eUnknown.
    /// </summary>
    public class DriverListing
    {
        public string Name;
        public DriverListingType Type;
        public DriverListing(string name, DriverListingType type)
        {
            Name = name;
            Type = type;
        }
        public DriverListing()
        {
            Name = "";
            Type = DriverListingType.eUnknown;
        }
    }

    public enum DriverListingType
    {
        eUnknown,
        eDriver,
        eOrphan
    }
}
