// Stand-in for the Windows service control manager's client (System.ServiceProcess.ServiceController),
// written for this project; used only when Base is not built on Windows (Mono's own throws on Linux).
// The service table is a folder (environment variable SERVICE_TABLE, default /tmp/servicetable) with one
// file per service name that holds the service's status (Running, Stopped, ...). Start and Stop only
// change that status: the services themselves are not run.
using System.IO;
using System.Linq;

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

    public class ServiceController : IDisposable
    {
        public static string TableFolder
        {
            get { return Environment.GetEnvironmentVariable("SERVICE_TABLE") ?? "/tmp/servicetable"; }
        }

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; private set; }

        public string DisplayName
        {
            get { return ServiceName; }
        }

        private string ExistingFileName
        {
            get
            {
                string fileName = Path.Combine(TableFolder, ServiceName);
                if (!File.Exists(fileName))
                    throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '.'.");
                return fileName;
            }
        }

        public ServiceControllerStatus Status
        {
            get { return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllText(ExistingFileName).Trim()); }
        }

        public static ServiceController[] GetServices()
        {
            if (!Directory.Exists(TableFolder))
                return new ServiceController[0];
            return Directory.GetFiles(TableFolder).Select(f => new ServiceController(Path.GetFileName(f))).ToArray();
        }

        public void Start()
        {
            SetStatus(ServiceControllerStatus.Running);
        }

        public void Stop()
        {
            SetStatus(ServiceControllerStatus.Stopped);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                Threading.Thread.Sleep(250);
            }
        }

        // The status is read from the table file on every access, so there is nothing to refresh.
        public void Refresh()
        {
        }

        private void SetStatus(ServiceControllerStatus status)
        {
            File.WriteAllText(ExistingFileName, status.ToString());
        }

        public void Dispose()
        {
        }
    }
}
