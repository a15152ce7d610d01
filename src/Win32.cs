/*
 * Wraps the print spooler and SetupAPI calls that list and remove printers, drivers and OEM INF
 * files. Both listing methods hand a delegate over one native enumerator to Enumerate, which runs
 * a two-call protocol: one call for the size, one to fill the buffer. It then copies each level-2
 * record into the matching struct. The removal methods turn a false result into the thread's last
 * Win32 error. WindowsDirectory follows the windir environment variable, so changing windir moves
 * every path built from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace norvatro.util.ui.interop
{
    /// <summary>
    /// Field order and types must mirror the native level-2 driver record, since Enumerate reads
    /// records by this layout and Marshal.SizeOf of this struct sets the stride between them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct DRIVER_INFO_2
    {
        public int cVersion;
        public string pName;
        public string pEnvironment;
        public string pDriverPath;
        public string pDataFile;
        public string pConfigFile;
    }

    /// <summary>
    /// Mirrors the native level-2 printer record; pDevMode and pSecurityDescriptor are kept as raw
    /// pointers but must be present so that Attributes and the later fields land at their native
    /// offsets.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct PRINTER_INFO_2
    {
        public string pServerName;
        public string pPrinterName;
        public string pShareName;
        public string pPortName;
        public string pDriverName;
        public string pComment;
        public string pLocation;
        public IntPtr pDevMode;
        public string pSepFile;
        public string pPrintProcessor;
        public string pDatatype;
        public string pParameters;
        public IntPtr pSecurityDescriptor;
        public int Attributes;
        public int Priority;
        public int DefaultPriority;
        public int StartTime;
        public int UntilTime;
        public int Status;
        public int cJobs;
        public int AveragePPM;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PRINTER_DEFAULTS
    {
        public IntPtr pDatatype;
        public IntPtr pDevMode;
        public int DesiredAccess;
    }

    /// <summary>
    /// Print spooler and SetupAPI calls. The int results are 0 on success, else the Win32 error.
    /// </summary>
    public static class Win32
    {
        private const int PRINTER_ALL_ACCESS = 0x000F000C;
        private const int PRINTER_ENUM_LOCAL = 0x00000002;
        private const int PRINTER_ENUM_CONNECTIONS = 0x00000004;

        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EnumPrinterDrivers(string pName, string pEnvironment, int Level, IntPtr pDriverInfo, int cbBuf, out int pcbNeeded, out int pcReturned);

        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EnumPrinters(int Flags, string Name, int Level, IntPtr pPrinterEnum, int cbBuf, out int pcbNeeded, out int pcReturned);

        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool DeletePrinterDriver(string pName, string pEnvironment, string pDriverName);

        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, ref PRINTER_DEFAULTS pDefault);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool DeletePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetupUninstallOEMInf(string InfFileName, int Flags, IntPtr Reserved);

        public static string WindowsDirectory
        {
            get
            {
                return Environment.GetEnvironmentVariable("windir");
            }
        }

        /// <summary>
        /// The local machine's drivers whose names contain one of the given names.
        /// </summary>
        public static List<DRIVER_INFO_2> GetInstalledPrinterDrivers(string[] names)
        {
            List<DRIVER_INFO_2> drivers = new List<DRIVER_INFO_2>();
            foreach (DRIVER_INFO_2 driver in Enumerate<DRIVER_INFO_2>(delegate(IntPtr buffer, int size, out int needed, out int returned)
                { return EnumPrinterDrivers(null, null, 2, buffer, size, out needed, out returned); }))
            {
                // The break adds a driver once even when several names match; String.Contains is a
                // case-sensitive substring test, so "Rena 2000" is kept through "Rena" while "rena
                // 2000" would not be.
                foreach (string name in names)
                {
                    if (driver.pName.Contains(name))
                    {
                        drivers.Add(driver);
                        break;
                    }
                }
            }
            return drivers;
        }

        public static List<PRINTER_INFO_2> GetInstalledPrinters()
        {
            return Enumerate<PRINTER_INFO_2>(delegate(IntPtr buffer, int size, out int needed, out int returned)
                { return EnumPrinters(PRINTER_ENUM_LOCAL | PRINTER_ENUM_CONNECTIONS, null, 2, buffer, size, out needed, out returned); });
        }

        private delegate bool EnumCall(IntPtr buffer, int size, out int needed, out int returned);

        /// <summary>
        /// One call for the size, one to fill the buffer; an empty list when either fails.
        /// </summary>
        private static List<T> Enumerate<T>(EnumCall call)
        {
            List<T> items = new List<T>();
            int needed, returned;
            // The sizing call's own result is ignored and only needed is checked; a needed of zero
            // means there is nothing to read, and the list comes back empty.
            call(IntPtr.Zero, 0, out needed, out returned);
            if (0 == needed)
                return items;

            // The buffer is exactly needed bytes and is freed in finally, after every record has
            // been read out of it.
            IntPtr buffer = Marshal.AllocHGlobal(needed);
            try
            {
                if (call(buffer, needed, out needed, out returned))
                {
                    // Records lie back to back from the start of the buffer, so record i starts i
                    // times Marshal.SizeOf(T) bytes in: with a 48-byte record, the third starts at
                    // offset 96. ToInt64 keeps the address whole in a 64-bit process.
                    for (int i = 0; i < returned; ++i)
                        items.Add((T)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + i * Marshal.SizeOf(typeof(T))), typeof(T)));
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return items;
        }

        /// <summary>
        /// Opens with PRINTER_ALL_ACCESS so the handle may delete the printer, then closes it
        /// whether or not the delete worked; a failed open leaves no handle to close.
        /// </summary>
        public static int UninstallPrinter(string printerName)
        {
            IntPtr hPrinter;
            PRINTER_DEFAULTS defaults = new PRINTER_DEFAULTS();
            defaults.DesiredAccess = PRINTER_ALL_ACCESS;
            if (!OpenPrinter(printerName, out hPrinter, ref defaults))
                return Marshal.GetLastWin32Error();

            // The error is taken before ClosePrinter, whose own call could otherwise replace the
            // thread's last error.
            int lastError = DeletePrinter(hPrinter) ? 0 : Marshal.GetLastWin32Error();
            ClosePrinter(hPrinter);
            return lastError;
        }

        public static int DeletePrintDriver(string driverName)
        {
            return DeletePrinterDriver(null, null, driverName) ? 0 : Marshal.GetLastWin32Error();
        }

        public static int UninstallOEMInf(string infFileName)
        {
            // Flags of 0 ask for no forced removal.
            return SetupUninstallOEMInf(infFileName, 0, IntPtr.Zero) ? 0 : Marshal.GetLastWin32Error();
        }

        /// <summary>
        /// With force, a read-only attribute is cleared first. False when the file stays.
        /// </summary>
        public static bool DeleteFile(string path, bool force)
        {
            // Force clears only the read-only bit and keeps the others, so ReadOnly|Archive
            // becomes Archive. Any exception gives false: with force, a missing file makes
            // GetAttributes throw, while without force File.Delete skips a missing file and true
            // comes back.
            try
            {
                if (force)
                    File.SetAttributes(path, File.GetAttributes(path) & ~FileAttributes.ReadOnly);
                File.Delete(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
