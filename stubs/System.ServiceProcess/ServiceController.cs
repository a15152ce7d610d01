// Stand-in for the Windows Service Control Manager behind System.ServiceProcess.ServiceController.
// A service's status is the text of <windir>\spool-standin\services\<name in lower case>,
// "Running" or "Stopped"; with no such file the service does not exist. A read-only file is a
// service that this user may not control: Start and Stop are refused.
using System;
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message)
        {
        }
    }

    public class ServiceController
    {
        private readonly string _name;
        private readonly string _statusFile;
        private ServiceControllerStatus? _status;

        public ServiceController(string name)
        {
            _name = name;
            _statusFile = Path.Combine(Environment.GetEnvironmentVariable("windir"), "spool-standin", "services", name.ToLowerInvariant());
        }

        /// <summary>
        /// Read on first use and kept until Refresh, as the framework's class does.
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                if (null == _status)
                    _status = Query();
                return _status.Value;
            }
        }

        public void Refresh()
        {
            _status = null;
        }

        public void Start()
        {
            Change(ServiceControllerStatus.Stopped, ServiceControllerStatus.Running, "is already running");
        }

        public void Stop()
        {
            Change(ServiceControllerStatus.Running, ServiceControllerStatus.Stopped, "is not started");
        }

        /// <summary>
        /// Leaves Status at the last status read, as the framework's class does.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime start = DateTime.UtcNow;
            Refresh();
            while (desiredStatus != Status)
            {
                if (DateTime.UtcNow - start > timeout)
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                Thread.Sleep(250);
                Refresh();
            }
        }

        private void Change(ServiceControllerStatus from, ServiceControllerStatus to, string refusal)
        {
            if (from != Query())
                throw new InvalidOperationException(string.Format("Service {0} {1}.", _name, refusal));
            if (FileAttributes.ReadOnly == (File.GetAttributes(_statusFile) & FileAttributes.ReadOnly))
                throw new InvalidOperationException(string.Format("Cannot open {0} service on computer '.'.", _name));
            File.WriteAllText(_statusFile, to.ToString());
        }

        private ServiceControllerStatus Query()
        {
            if (!File.Exists(_statusFile))
                throw new InvalidOperationException(string.Format("Service {0} was not found on computer '.'.", _name));
            return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllText(_statusFile).Trim());
        }
    }
}
