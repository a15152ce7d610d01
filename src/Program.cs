using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using norvatro.util.ui.interop;

namespace CleanupCS
{
    static class Program
    {
        /// <summary>
        /// Finds the vendor's drivers, the printers that use them and the OEM INF files that name
        /// the vendor, and hands all three to the removal window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            List<DRIVER_INFO_2> driverInfoList = Win32.GetInstalledPrinterDrivers(new string[] { "Norvatro Software", "Rena", "AMC50" });

            List<NorvatroPrinterInfo> printerInfoList = new List<NorvatroPrinterInfo>();
            foreach (PRINTER_INFO_2 printer in Win32.GetInstalledPrinters())
            {
                foreach (DRIVER_INFO_2 driver in driverInfoList)
                {
                    if (driver.pName == printer.pDriverName)
                        printerInfoList.Add(new NorvatroPrinterInfo(printer.pPrinterName, driver.pName, driver.cVersion.ToString()));
                }
            }

            List<string> oemInfFiles = new List<string>();
            foreach (string infFile in Directory.GetFiles(Win32.WindowsDirectory + @"\inf", "oem*.inf"))
            {
                if (File.ReadAllText(infFile).Contains("Norvatro Software"))
                    oemInfFiles.Add(infFile);
            }

            Application.Run(new MainForm(printerInfoList, driverInfoList, oemInfFiles));
        }
    }
}
