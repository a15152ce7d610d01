/*
 * Shows a fixed progress window that removes caller-supplied printers, printer drivers and OEM INF
 * packages on a BackgroundWorker started from the constructor. backgroundWorker_DoWork runs the
 * passes in order: printers, drivers, INF files. If a fresh query then finds no matching drivers,
 * it runs the manual cleanup, which stops the spooler and deletes leftovers found by
 * OrphanCleaner, and finally restarts the spooler. Every pass shares currentThing and
 * numThingsToDo by reference, so a helper that adds work can grow the total. Progress text goes
 * through ReportProgress to the log list, and RunWorkerCompleted shows any error and closes the
 * form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Management;
using System.Windows.Forms;
using System.ServiceProcess;
using norvatro.util.ui.interop;

namespace CleanupCS
{
    public class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// The three lists come from the constructor and are read on the worker thread; the driver
        /// list field is reassigned there after the uninstall passes.
        /// </summary>
        private List<NorvatroPrinterInfo> _norvatroPrinterInfoList;
        private List<DRIVER_INFO_2> _norvatroDriverInfoList;
        private List<string> _oemInfFiles;
        private System.Windows.Forms.Label progressInfoLabel;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.ComponentModel.BackgroundWorker _backgroundWorker;
        private ListView _logListView;
        private ColumnHeader _dateTimeColumnHeader;
        private ColumnHeader _messageColumnHeader;
        private Label _statusLogLabel;
        private ImageList _imageList;
        private IContainer components = null;

        /// <summary>
        /// The worker is started inside the constructor, so the work begins before the form is
        /// shown. The call to Form_SizeChanged sets the first 30/70 column split.
        /// </summary>
        public MainForm(List<NorvatroPrinterInfo> printerInfoList, List<DRIVER_INFO_2> driverInfoList, List<string> oemInfFiles)
        {
            _norvatroPrinterInfoList = printerInfoList;
            _norvatroDriverInfoList = driverInfoList;
            _oemInfFiles = oemInfFiles;
            InitializeComponent();

            _backgroundWorker.WorkerReportsProgress = true;
            _backgroundWorker.WorkerSupportsCancellation = false;
            _backgroundWorker.RunWorkerAsync();

            Form_SizeChanged(null, null);
        }

        /// <summary>
        /// Splits the log list's client width 30/70 between the time and message columns,
        /// truncating each part; a width of 434 gives columns of 130 and 303. Called from the
        /// constructor and after each log row is added.
        /// </summary>
        private void Form_SizeChanged(object sender, EventArgs e)
        {
            int listWidth = _logListView.ClientSize.Width;
            int col0Width = (int)(listWidth * .30);
            int col1Width = (int)(listWidth * .70);

            _logListView.Columns[0].Width = col0Width;
            _logListView.Columns[1].Width = col1Width;
        }

        private string WindowsDirectory
        {
            get
            {
                return Win32.WindowsDirectory;
            }
        }

        /// <summary>
        /// Static, so it counts cycle requests across every form in the process. HandleCycleSpooler
        /// stops and restarts the spooler only while this is 0, so at most one cycle happens per
        /// process.
        /// </summary>
        private static int _spoolerCycleCount = 0;

        /// <summary>
        /// How long each wait for the spooler to stop or start may take.
        /// </summary>
        private static readonly TimeSpan _spoolerTimeout = TimeSpan.FromSeconds(30);

        private void DbgOut(string str)
        {
        }

        /// <summary>
        /// Formats a message from the innermost exception's type, the caller's action phrase and
        /// the outer exception's message.
        /// </summary>
        private void ReportException(Exception exception, string doing)
        {
            string message = string.Format("An exception of type {0} occured while attempting to {1}.\r\nThe error was \"{2}\"",
                exception.GetBaseException().GetType().ToString(),
                doing,
                exception.Message);
        }

        /// <summary>
        /// Returns at once for 0, so callers can pass any result code; for other codes the system
        /// text comes from Win32Exception.
        /// </summary>
        private void ReportError(int lastError, string doing)
        {
            if (0 == lastError)
                return;

            Win32Exception e = new Win32Exception(lastError);
            string message = string.Format("Error {0} occured while attempting to {1}.\r\nThe error was \"{2}\"",
                lastError,
                doing,
                e.Message);
        }

        /// <summary>
        /// On the first call, this adds 2 to numThingsToDo for the stop and start steps and reports
        /// each one. It then stops and restarts the spooler, waiting up to _spoolerTimeout for each
        /// state. Failures are reported rather than thrown, so the caller's retry still runs, and
        /// later calls only bump the counter. Example: with 10 steps and currentThing at 3, the
        /// reports show 100*4/12 = 33 and 100*5/12 = 41.
        /// </summary>
        private void HandleCycleSpooler(BackgroundWorker worker, ref int numThingsToDo, ref int currentThing)
        {
            if (0 == _spoolerCycleCount)
            {
                System.ServiceProcess.ServiceController spoolerService = new ServiceController("spooler");
                ++numThingsToDo;
                ++numThingsToDo;

                try
                {
                    worker.ReportProgress((100 * ++currentThing) / numThingsToDo, string.Format("Stopping the windows spooler"));
                    spoolerService.Stop();
                }
                catch (Exception stopException)
                {
                    ReportException(stopException, "stopping the windows spooler");
                }
                finally
                {
                    // Waits also when Stop threw, so Start is not attempted while the service is
                    // still stopping, unless the wait times out.
                    WaitForSpooler(spoolerService, System.ServiceProcess.ServiceControllerStatus.Stopped, "stopping the windows spooler");
                }

                try
                {
                    worker.ReportProgress((100 * ++currentThing) / numThingsToDo, string.Format("Starting the windows spooler"));
                    spoolerService.Start();
                }
                catch (Exception startException)
                {
                    ReportException(startException, "starting the windows spooler");
                }
                finally
                {
                    // Returns once the spooler reports Running, so the caller's retry meets a live
                    // service, or once the wait has timed out.
                    WaitForSpooler(spoolerService, System.ServiceProcess.ServiceControllerStatus.Running, "starting the windows spooler");
                }
            }

            ++_spoolerCycleCount;
        }

        /// <summary>
        /// A spooler that does not reach the status in time is reported, and the caller goes on.
        /// </summary>
        private void WaitForSpooler(ServiceController spoolerService, ServiceControllerStatus status, string doing)
        {
            try
            {
                spoolerService.WaitForStatus(status, _spoolerTimeout);
            }
            catch (System.ServiceProcess.TimeoutException timeoutException)
            {
                ReportException(timeoutException, doing);
            }
        }

        /// <summary>
        /// BackgroundWorker raises ProgressChanged on the thread that owns the form, so this can
        /// touch controls. Percentages are clamped to 100, the ProgressBar's maximum.
        /// </summary>
        private void backgroundWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // Update the progress bar and visual count display
            progressBar.Value = (e.ProgressPercentage > 100 ? 100 : e.ProgressPercentage);
            if (null != e.UserState)
            {
                progressInfoLabel.Text = e.UserState.ToString();
                // An empty message, such as the first report from DoWork, clears the label but
                // adds no log row. Otherwise the previous last row switches to image 0 and the new
                // row gets image 1, so only the newest row shows image 1.
                if (e.UserState.ToString().Length > 0)
                {
                    if (_logListView.Items.Count > 0)
                    {
                        _logListView.Items[_logListView.Items.Count - 1].ImageIndex = 0;
                    }
                    ListViewItem item = new ListViewItem(new string[] { DateTime.Now.ToString("HH:mm:ss"), e.UserState.ToString() }, 1);
                    _logListView.SelectedItems.Clear();
                    _logListView.Items.Add(item);
                    _logListView.EnsureVisible(item.Index);
                    Form_SizeChanged(sender, e);
                    item.Selected = true;
                    item.Focused = true;
                }
            }
        }

        /// <summary>
        /// Marks the last log row with image 0 before closing; the form has no control box, so it
        /// closes here.
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // All done.  Close the progress form.
            if (_logListView.Items.Count > 0)
            {
                _logListView.Items[_logListView.Items.Count - 1].ImageIndex = 0;
            }
            // A failure that ended the work early is shown before the form closes.
            if (null != e.Error)
                MessageBox.Show(string.Format("Unable to finish removing the drivers.  The reason was:\r\n{0}", e.Error.Message));
            Close();
        }

        /// <summary>
        /// Exceptions not caught here, such as a spooler that cannot start within the timeout at
        /// the top, end the work and reach RunWorkerCompleted as e.Error. numThingsToDo starts as
        /// the sum of the three list counts plus 4, one for each fixed report: stopping and
        /// starting the spooler, the driver-store cleanup and the spooler-directory cleanup.
        /// Example: 2 printers, 3 drivers and 1 INF give 10, so the first report shows 100*1/10 =
        /// 10 percent.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            int lastError = 0;
            System.ServiceProcess.ServiceController spoolerService = new ServiceController("Spooler");
            // The empty message clears the label's initial text without adding a log row.
            _backgroundWorker.ReportProgress(0, "");

            // Make sure the spooler is running
            if (System.ServiceProcess.ServiceControllerStatus.Running != spoolerService.Status)
            {
                spoolerService.Start();
                spoolerService.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, _spoolerTimeout);
            }

            // Lists to hold files that need cabbed & put into driver store
            List<string> spoolerDirFiles = new List<string>();
            List<string> spoolerDirDirs = new List<string>();

            // Our passed lists
            List<NorvatroPrinterInfo> norvatroPrinterInfoList = _norvatroPrinterInfoList;
            List<DRIVER_INFO_2> norvatroDriverInfoList = _norvatroDriverInfoList;
            List<string> norvatroOemInfFiles = _oemInfFiles;

            OrphanCleaner oc = new OrphanCleaner();

            int currentThing = 0;
            int numThingsToDo = _norvatroDriverInfoList.Count + norvatroPrinterInfoList.Count + norvatroOemInfFiles.Count + 4;

            // Delete the listed printers using MS API calls
            UninstallPrinters(ref lastError, norvatroPrinterInfoList, ref currentThing, ref numThingsToDo);
            UninstallPrinterDrivers(ref lastError, norvatroDriverInfoList, ref currentThing, ref numThingsToDo);
            UninstallOEMInfFiles(ref lastError, ref currentThing, ref numThingsToDo);

            // Get a list of installled Norvatro bases drivers because they aren't removed above (looks like a Microsoft bug)
            _norvatroDriverInfoList = Win32.GetInstalledPrinterDrivers(new string[] { "Norvatro Software", "Rena", "AMC50" });
            norvatroDriverInfoList = _norvatroDriverInfoList;

            // Manual steps to clean up leftovers once no drivers remain installed
            if (null == norvatroDriverInfoList ||
                0 == norvatroDriverInfoList.Count)
            {
                UninstallManualSteps(spoolerService, ref spoolerDirFiles, ref spoolerDirDirs, oc, ref currentThing, ref numThingsToDo);
            }

            // When the manual steps are skipped, this last fixed report stays below 100 percent;
            // with 6 items and a total of 10, it shows 100*7/10 = 70.
            _backgroundWorker.ReportProgress(100 * ++currentThing / numThingsToDo, string.Format("Starting the windows spooler"));
            // Refresh is needed because ServiceController caches Status, and the manual steps may
            // have stopped the spooler since it was last read.
            spoolerService.Refresh();
            if (System.ServiceProcess.ServiceControllerStatus.Running != spoolerService.Status)
            {
                try
                {
                    spoolerService.Start();
                }
                catch (Exception startException)
                {
                    MessageBox.Show(string.Format("Unable to start the windows spooler service.  The reason was:\r\n{0}", startException.Message));
                }
            }

            // Keeps the worker running two more seconds, so the final log rows are on screen for
            // that long before RunWorkerCompleted closes the form.
            System.Threading.Thread.Sleep(2000);
        }

        /// <summary>
        /// Receives the caller's spooler controller and stops the spooler. It then has
        /// OrphanCleaner clear driver-store entries and deletes the spooler-directory files and
        /// stash directories that OrphanCleaner returns. numThingsToDo grows by the found file and
        /// directory counts only after the cleanup report, so later percentages stay at or below
        /// 100.
        /// </summary>
        private void UninstallManualSteps(ServiceController spoolerService, ref List<string> spoolerDirFiles, ref List<string> spoolerDirDirs, OrphanCleaner orphanCleaner, ref int currentThing, ref int numThingsToDo)
        {
            _backgroundWorker.ReportProgress(100 * ++currentThing / numThingsToDo, string.Format("Stopping the windows spooler"));
            try
            {
                // ServiceController.Stop throws on a service that is already stopped, so it is
                // called only when the status differs.
                // The wait lets the spooler release the driver files before they are deleted.
                if (System.ServiceProcess.ServiceControllerStatus.Stopped != spoolerService.Status)
                {
                    spoolerService.Stop();
                    spoolerService.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, _spoolerTimeout);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(string.Format("Unable to stop to windows spooler service.  The reason was:\r\n{0}", e.Message));
            }

            orphanCleaner.CleanupCabOrphans(this._backgroundWorker, ref numThingsToDo, ref currentThing);

            _backgroundWorker.ReportProgress(100 * ++currentThing / numThingsToDo, string.Format("Cleaning up Norvatro spooler directory orphans"));
            spoolerDirFiles = orphanCleaner.GetSpoolerDirFiles();
            spoolerDirDirs = orphanCleaner.GetSpoolerOrphans();
            numThingsToDo += spoolerDirFiles.Count + spoolerDirDirs.Count;

            // Delete the left-over files in the directory
            foreach (string file in spoolerDirFiles)
            {
                // A failed delete is tried once more after 100 ms; a second failure is ignored and
                // the loop goes on.
                _backgroundWorker.ReportProgress(100 * ++currentThing / numThingsToDo, string.Format("Removing orphaned driver file \"{0}\"", Path.GetFileName(file)));
                try
                {
                    File.Delete(file);
                }
                catch (Exception e)
                {
                    try
                    {
                        System.Threading.Thread.Sleep(100);
                        // Try file delete again in case d/l was still having a go at it
                        File.Delete(file);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // Delete the left-over directories in the directory
            foreach (string dir in spoolerDirDirs)
            {
                _backgroundWorker.ReportProgress(100 * ++currentThing / numThingsToDo, string.Format("Removing orphaned driver directory \"{0}\"", Path.GetFileName(dir)));
                // Only a directory without subdirectories is removed, recursively with its files;
                // any other directory is left in place with no report.
                if (0 == Directory.GetDirectories(dir).Length)
                {
                    try
                    {
                        Directory.Delete(dir, true);
                    }
                    catch (Exception e)
                    {
                        ReportException(e, string.Format("attempting to remove directory {0}", dir));
                    }
                }
            }
        }

        /// <summary>
        /// Iterates the _oemInfFiles field rather than a parameter and uninstalls each INF by file
        /// name. Error codes 3001 or 32 trigger the per-process spooler cycle and a second attempt,
        /// after which the file is passed to Win32.DeleteFile whatever the retry returned.
        /// lastError ends as the last result seen.
        /// </summary>
        private void UninstallOEMInfFiles(ref int lastError, ref int currentThing, ref int numThingsToDo)
        {
            foreach (string oemInfFile in _oemInfFiles)
            {
                _backgroundWorker.ReportProgress(100 * ++currentThing / numThingsToDo, string.Format("Uninstalling driver {0}", oemInfFile));
                lastError = Win32.UninstallOEMInf(Path.GetFileName(oemInfFile));
                ReportError(lastError, string.Format("attempting to uninstall {0}", Path.GetFileName(oemInfFile)));

                if (3001 == lastError || 32 == lastError)
                {
                    // We retry after stopping and starting the print spooler
                    HandleCycleSpooler(_backgroundWorker, ref numThingsToDo, ref currentThing);

                    lastError = Win32.UninstallOEMInf(Path.GetFileName(oemInfFile));
                    ReportError(lastError, string.Format("attempting to uninstall {0}", Path.GetFileName(oemInfFile)));

                    Win32.DeleteFile(oemInfFile, true);
                }
            }
        }

        /// <summary>
        /// Only code 3001 triggers the spooler cycle and retry. The follow-up report reuses
        /// currentThing without incrementing, so it adds a log row at the same percentage.
        /// </summary>
        private void UninstallPrinterDrivers(ref int lastError, List<DRIVER_INFO_2> norvatroDriverInfoList, ref int currentThing, ref int numThingsToDo)
        {
            foreach (DRIVER_INFO_2 di in norvatroDriverInfoList)
            {
                _backgroundWorker.ReportProgress(100 * ++currentThing / numThingsToDo, string.Format("Uninstalling print driver {0}", di.pName));
                lastError = Win32.DeletePrintDriver(di.pName);
                if (0 != lastError)
                {
                    ReportError(lastError, string.Format("attempting to uninstall {0}", di.pName));
                }

                if (3001 == lastError)
                {
                    // We retry after stopping and starting the print spooler
                    HandleCycleSpooler(_backgroundWorker, ref numThingsToDo, ref currentThing);

                    lastError = Win32.DeletePrintDriver(di.pName);

                    if (0 != lastError)
                    {
                        ReportError(lastError, string.Format("attempting to uninstall {0}", di.pName));
                    }

                    _backgroundWorker.ReportProgress(100 * currentThing / numThingsToDo, string.Format("2nd attempt to uninstall {0} {1}", di.pName, 0 == lastError ? "succeeded" : "failed"));
                }
            }
        }

        /// <summary>
        /// Unlike the driver pass, a first-attempt result other than 3001 is not passed to
        /// ReportError. Only 3001 leads to a spooler cycle and retry, whose outcome is logged.
        /// </summary>
        private void UninstallPrinters(ref int lastError, List<NorvatroPrinterInfo> norvatroPrinterInfoList, ref int currentThing, ref int numThingsToDo)
        {
            foreach (NorvatroPrinterInfo printerInfo in norvatroPrinterInfoList)
            {
                _backgroundWorker.ReportProgress(100 * ++currentThing / numThingsToDo, string.Format("Uninstalling printer {0}", printerInfo.printerName));
                lastError = Win32.UninstallPrinter(printerInfo.printerName);
                if (3001 == lastError)
                {
                    // We retry after stopping and starting the print spooler
                    HandleCycleSpooler(_backgroundWorker, ref numThingsToDo, ref currentThing);

                    lastError = Win32.UninstallPrinter(printerInfo.printerName);
                    if (0 != lastError)
                    {
                        ReportError(lastError, string.Format("attempting to uninstall {0}", printerInfo.printerName));
                    }

                    _backgroundWorker.ReportProgress(100 * currentThing / numThingsToDo, string.Format("2nd attempt to uninstall {0} {1}", printerInfo.printerName, 0 == lastError ? "succeeded" : "failed"));
                }
            }
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region InitializeComponent
        /// <summary>
        /// The log uses image index 0, keyed eSuccess.ico, and index 1, keyed check.ico. The column
        /// widths set here are replaced by Form_SizeChanged.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
            this.progressInfoLabel = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this._backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this._logListView = new System.Windows.Forms.ListView();
            this._dateTimeColumnHeader = new System.Windows.Forms.ColumnHeader();
            this._messageColumnHeader = new System.Windows.Forms.ColumnHeader();
            this._imageList = new System.Windows.Forms.ImageList(this.components);
            this._statusLogLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // progressInfoLabel
            // 
            this.progressInfoLabel.Location = new System.Drawing.Point(12, 18);
            this.progressInfoLabel.Name = "progressInfoLabel";
            this.progressInfoLabel.Size = new System.Drawing.Size(438, 17);
            this.progressInfoLabel.TabIndex = 0;
            this.progressInfoLabel.Text = "Searching your system for older drivers, please wait...";
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(15, 38);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(438, 23);
            this.progressBar.Step = 1;
            this.progressBar.TabIndex = 1;
            // 
            // _backgroundWorker
            // 
            this._backgroundWorker.WorkerReportsProgress = true;
            this._backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
            this._backgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker_ProgressChanged);
            this._backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);
            // 
            // _logListView
            // 
            this._logListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this._dateTimeColumnHeader,
            this._messageColumnHeader});
            this._logListView.Location = new System.Drawing.Point(15, 103);
            this._logListView.MultiSelect = false;
            this._logListView.Name = "_logListView";
            this._logListView.Size = new System.Drawing.Size(438, 117);
            this._logListView.TabIndex = 2;
            this._logListView.UseCompatibleStateImageBehavior = false;
            this._logListView.View = System.Windows.Forms.View.Details;
            this._logListView.SmallImageList = this._imageList;
            // 
            // _dateTimeColumnHeader
            // 
            this._dateTimeColumnHeader.Text = "Time";
            // 
            // _messageColumnHeader
            // 
            this._messageColumnHeader.Text = "Message";
            // 
            // _imageList
            // 
            this._imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_imageList.ImageStream")));
            this._imageList.TransparentColor = System.Drawing.Color.Transparent;
            this._imageList.Images.SetKeyName(0, "eSuccess.ico");
            this._imageList.Images.SetKeyName(1, "check.ico");
            this._imageList.Images.SetKeyName(2, "eInfo.ico");
            this._imageList.Images.SetKeyName(3, "eError.ico");
            // 
            // _statusLogLabel
            // 
            this._statusLogLabel.Location = new System.Drawing.Point(12, 84);
            this._statusLogLabel.Name = "_statusLogLabel";
            this._statusLogLabel.Size = new System.Drawing.Size(438, 23);
            this._statusLogLabel.TabIndex = 3;
            this._statusLogLabel.Text = "Log";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(470, 240);
            this.ControlBox = false;
            this.Controls.Add(this._statusLogLabel);
            this.Controls.Add(this._logListView);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.progressInfoLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Norvatro Driver Removal Tool";
            this.ResumeLayout(false);
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Pairs a progress percentage with a message; the parameterless constructor leaves Message
    /// null and ProgressValue 0.
    /// </summary>
    public class WorkerMessage
    {
        public int ProgressValue;
        public string Message;

        public WorkerMessage()
        {
        }

        public WorkerMessage(int progressValue, string message)
        {
            ProgressValue = progressValue;
            Message = message;
        }
    }

    /// <summary>
    /// Holds one printer entry, whose printerName UninstallPrinters passes to the uninstall call;
    /// selected starts false.
    /// </summary>
    public class NorvatroPrinterInfo
    {
        public string printerName;
        public string driverName;
        public string versionNumber;
        public bool selected;

        public NorvatroPrinterInfo(string prnName, string drvName, string verNumber)
        {
            printerName = prnName;
            driverName = drvName;
            versionNumber = verNumber;
            selected = false;
        }
    }
}
