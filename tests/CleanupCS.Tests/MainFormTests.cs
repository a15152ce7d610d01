/*
 * Tests the removal window against a temporary Windows folder that windir points to, laid out as
 * files: each printer file holds its driver's name, each driver file holds its INF name, and a
 * services file holds the spooler status. The first test runs the built program under mono, so
 * Program's own discovery feeds the window. The others call Run, which builds the window with
 * hand-made lists on one shared STA thread and answers each message box. Run returns the log and
 * the box texts once the window closes itself. Each test then checks what is left on disk, in the
 * registry and in the spooler status.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using norvatro.util.ui.interop;
using Xunit;

namespace CleanupCS.Tests
{
    public class MainFormTests
    {
        private const string Driver = "Norvatro Software PS1";

        [Fact]
        public void StartRemovesTheVendorsPrintersDriversInfsAndLeftovers()
        {
            // Front Desk and Back Office use drivers matched by "Norvatro Software" and "Rena",
            // and oem3.inf contains "Norvatro Software"; Plain's Generic Text driver and oem4.inf
            // match neither and are expected to survive.
            using (StandInWindows windows = new StandInWindows())
            {
                windows.Write("spool-standin/printers/Front Desk", Driver);
                windows.Write("spool-standin/printers/Back Office", "Rena 2000");
                windows.Write("spool-standin/printers/Plain", "Generic Text");
                windows.Write("spool-standin/drivers/" + Driver, "oem3.inf");
                windows.Write("spool-standin/drivers/Rena 2000", "");
                windows.Write("spool-standin/drivers/Generic Text", "oem4.inf");
                windows.Write("inf/oem3.inf", "Provider=Norvatro Software");
                windows.Write("inf/oem4.inf", "Provider=Generic");
                // SSUniA.ini names SSUniA.dll and is expected gone while unidrv.dll beside it
                // stays; stash1 holds spfst1y9a.dll and is expected gone as a whole folder.
                windows.Write(StandInWindows.SpoolerDir + "/3/SSUniA.ini", "File1=SSUniA.dll");
                windows.Write(StandInWindows.SpoolerDir + "/3/unidrv.dll", "");
                windows.Write(StandInWindows.SpoolerDir + "/stash1/spfst1y9a.dll", "");
                // The ssrena key points at a cab that does not exist and is expected to be pruned;
                // ntprint, with empty paths, is expected to stay.
                windows.Package("ssrena.inf_amd64", windows.Root + "/missing.cab", "");
                windows.Package("ntprint.inf_amd64", "", "");

                // The test assembly may run from a shadow copy; the program runs from the build folder.
                Process start = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CleanupCS.exe") + "\"") { UseShellExecute = false });
                Assert.True(start.WaitForExit(60000), "the window did not close by itself");
                Assert.Equal(0, start.ExitCode);

                Assert.Equal(new[] { "Plain" }, Directory.GetFiles(windows.Root + "/spool-standin/printers").Select(Path.GetFileName));
                Assert.Equal(new[] { "Generic Text" }, Directory.GetFiles(windows.Root + "/spool-standin/drivers").Select(Path.GetFileName));
                Assert.Equal(new[] { "oem4.inf" }, Directory.GetFiles(windows.Root + "/inf").Select(Path.GetFileName));
                Assert.Equal(new[] { "unidrv.dll" }, Directory.GetFiles(windows.Root + "/" + StandInWindows.SpoolerDir + "/3").Select(Path.GetFileName));
                Assert.False(windows.Has(StandInWindows.SpoolerDir + "/stash1"));
                Assert.Equal(new[] { "ntprint.inf_amd64" }, windows.Packages());
                // Whatever the run did to it, the spooler must end up Running.
                Assert.Equal("Running", windows.Read("spool-standin/services/spooler"));
            }
        }

        [Fact]
        public void DriverInUseIsRetriedOnceAndLeavesTheLeftoversAlone()
        {
            using (StandInWindows windows = new StandInWindows())
            {
                // No printer is handed to the window, so Unlisted still uses the driver; the test
                // expects the driver delete to fail, the spooler to be stopped and the second
                // attempt to fail too.
                windows.Write("spool-standin/printers/Unlisted", Driver);
                windows.Write("spool-standin/drivers/" + Driver, "oem5.inf");
                string inf = windows.Write("inf/oem5.inf", "Provider=Norvatro Software");
                windows.Write(StandInWindows.SpoolerDir + "/3/spsi800.dll", "");

                List<string> log = Run(new List<NorvatroPrinterInfo>(), Driver, inf);

                Assert.Contains("Stopping the windows spooler", log);
                Assert.Contains("2nd attempt to uninstall " + Driver + " failed", log);
                Assert.True(windows.Has("spool-standin/drivers/" + Driver));
                // The INF is deleted by its path even though its uninstall failed twice.
                Assert.False(File.Exists(inf));
                // After the driver removal fails, leftovers such as spsi800.dll must not be
                // touched.
                Assert.True(windows.Has(StandInWindows.SpoolerDir + "/3/spsi800.dll"));
                Assert.Equal("Running", windows.Read("spool-standin/services/spooler"));
            }
        }

        [Fact]
        public void StoppedSpoolerIsStartedBeforeTheRemoval()
        {
            using (StandInWindows windows = new StandInWindows())
            {
                // Starts with the spooler stopped and expects it running again, with the printer
                // and driver gone.
                windows.Write("spool-standin/services/spooler", "Stopped");
                windows.Write("spool-standin/printers/Front Desk", Driver);
                windows.Write("spool-standin/drivers/" + Driver, "");

                Run(new List<NorvatroPrinterInfo> { new NorvatroPrinterInfo("Front Desk", Driver, "3") }, Driver);

                Assert.False(windows.Has("spool-standin/printers/Front Desk"));
                Assert.False(windows.Has("spool-standin/drivers/" + Driver));
                Assert.Equal("Running", windows.Read("spool-standin/services/spooler"));
            }
        }

        [Fact]
        public void SpoolerThatCannotBeStoppedDoesNotHoldUpTheRetry()
        {
            using (StandInWindows windows = new StandInWindows())
            {
                windows.Write("spool-standin/printers/Unlisted", Driver);
                windows.Write("spool-standin/drivers/" + Driver, "");
                // A read-only status file makes ServiceController refuse Stop; the retry must
                // still happen and be logged.
                File.SetAttributes(windows.Write("spool-standin/services/spooler", "Running"), FileAttributes.ReadOnly);

                List<string> log = Run(new List<NorvatroPrinterInfo>(), Driver);

                Assert.Contains("2nd attempt to uninstall " + Driver + " failed", log);
            }
        }

        [Fact]
        public void FailureThatEndsTheWorkIsShownBeforeTheWindowCloses()
        {
            using (StandInWindows windows = new StandInWindows())
            {
                windows.Write("spool-standin/printers/Front Desk", Driver);
                windows.Write("spool-standin/drivers/" + Driver, "");
                // Stopped and read-only, so Start is refused; the failure text must reach the log
                // or a message box, and the printer must stay.
                File.SetAttributes(windows.Write("spool-standin/services/spooler", "Stopped"), FileAttributes.ReadOnly);

                List<string> log = Run(new List<NorvatroPrinterInfo> { new NorvatroPrinterInfo("Front Desk", Driver, "3") }, Driver);

                Assert.Contains(log, message => message.StartsWith("Unable to finish removing the drivers."));
                Assert.True(windows.Has("spool-standin/printers/Front Desk"));
            }
        }

        /// <summary>
        /// Mono's Windows Forms posts the worker's events to the first thread that made a control,
        /// so every window of the tests runs on this one thread.
        /// </summary>
        private static readonly BlockingCollection<Action> UiThread = StartUiThread();

        /// <summary>
        /// One background STA thread runs the queued actions in order for the life of the process;
        /// being background, it does not keep the test process alive, and its single loop means one
        /// window finishes before the next begins.
        /// </summary>
        private static BlockingCollection<Action> StartUiThread()
        {
            BlockingCollection<Action> work = new BlockingCollection<Action>();
            Thread ui = new Thread(delegate()
            {
                foreach (Action action in work.GetConsumingEnumerable())
                    action();
            });
            ui.IsBackground = true;
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            return work;
        }

        /// <summary>
        /// Runs the window until it closes itself and returns its log's messages, and the text of
        /// each message box, which is answered. The spooler cycle count is reset so each test may
        /// cycle the spooler once.
        /// </summary>
        private static List<string> Run(List<NorvatroPrinterInfo> printers, string driverName, params string[] oemInfFiles)
        {
            // The name must match MainForm's private static field exactly, or GetField returns
            // null and SetValue throws NullReferenceException.
            typeof(MainForm).GetField("_spoolerCycleCount", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
            // Only cVersion and pName are set; this list takes the place of the enumerated
            // drivers.
            List<DRIVER_INFO_2> drivers = new List<DRIVER_INFO_2> { new DRIVER_INFO_2 { cVersion = 3, pName = driverName } };
            List<string> log = new List<string>();
            ManualResetEvent closed = new ManualResetEvent(false);
            UiThread.Add(delegate()
            {
                MainForm form = new MainForm(printers, drivers, new List<string>(oemInfFiles));
                // FormClosing reads the list view, found by its Name, before its controls go away;
                // SubItems[1] holds the message text the asserts match.
                form.FormClosing += delegate
                {
                    foreach (ListViewItem item in ((ListView)form.Controls["_logListView"]).Items)
                        log.Add(item.SubItems[1].Text);
                };
                // A Windows Forms timer ticks on this thread every 100 ms, also inside a message
                // box's modal loop, so boxes are answered without another thread.
                System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 100 };
                answer.Tick += delegate
                {
                    // Mono's message box keeps its text in this field.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(open => open != form).ToList())
                    {
                        log.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                        box.Close();
                    }
                };
                answer.Start();
                Application.Run(form);
                answer.Dispose();
                // Set only after Application.Run returns and the timer is disposed, so the caller
                // reads a complete log.
                closed.Set();
            });
            Assert.True(closed.WaitOne(60000), "the window did not close by itself");
            return log;
        }
    }
}
