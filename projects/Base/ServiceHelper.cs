/*
 * Controls Windows services through ServiceController and the sc.exe tool: existence checks,
 * status queries, start, stop, install and uninstall. The by-name status, start and stop methods
 * open a ServiceController, hand it to the overload that takes a controller, and dispose it
 * afterwards. Start and stop wait up to 30 seconds for the target state, and the sc.exe calls wait
 * just as long for the tool to exit. Errors are logged and reported as false instead of being
 * thrown.
 */
namespace Base
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.ServiceProcess;
    using System.Threading;

    public class ServiceHelper
    {
        public static bool doesServiceExist(string serviceName)
        {
            // Enumerates all installed services and compares names with ordinal, case-sensitive
            // equality, so a name that differs only in case is reported as missing.
            return (ServiceController.GetServices().FirstOrDefault<ServiceController>(s => (s.ServiceName == serviceName)) != null);
        }

        private static string quoteArgument(string value)
        {
            // Removes embedded double quotes and wraps the rest in quotes so the value stays a
            // single sc.exe argument, e.g. my"svc becomes "mysvc" and null becomes "".
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty) + "\"";
        }

        /// <summary>
        /// Registers a service with delayed automatic start; sc.exe needs the space after each
        /// option name such as binpath= and start=.
        /// </summary>
        public static bool installService(string serviceName, string displayName, string executablePath)
        {
            try
            {
                // The binary path is registered with quotes of its own (\" inside the argument), so a
                // path with spaces is not split by the service control manager.
                using (Process process = new Process {
                    StartInfo = { FileName = "sc.exe", Arguments = "create " + quoteArgument(serviceName) + " binpath= \"\\\"" + (executablePath ?? string.Empty).Replace("\"", string.Empty) + "\\\"\" DisplayName= " + quoteArgument(displayName) + " start= delayed-auto", CreateNoWindow = true }
                })
                {
                    process.Start();
                    // ExitCode is read only after WaitForExit returned true, because reading it
                    // from a process that is still running throws. A timeout after 30 seconds
                    // yields false.
                    return process.WaitForExit(30000) && process.ExitCode == 0;
                }
            }
            catch (Exception exception)
            {
                TextLog.AddMessage(exception, false);
                return false;
            }
        }

        public static bool isRunning(string serviceName)
        {
            try
            {
                using (ServiceController service = new ServiceController(serviceName))
                    return isRunning(service);
            }
            catch (Exception exception)
            {
                TextLog.AddMessage(300, serviceName + ": kann nicht prüfen ob Dienst läuft: " + exception.Message, false);
                return false;
            }
        }

        /// <summary>
        /// Only the Running state counts; StartPending, Paused and other states give false, so
        /// false does not mean stopped. Reading Status for a missing service throws, which is
        /// logged and gives false.
        /// </summary>
        public static bool isRunning(ServiceController service)
        {
            try
            {
                if (service.Status == ServiceControllerStatus.Running)
                {
                    return true;
                }
            }
            catch (Exception exception)
            {
                TextLog.AddMessage(300, service.DisplayName + ": kann nicht prüfen ob Dienst läuft: " + exception.Message, false);
                return false;
            }
            return false;
        }

        public static bool isStopped(string serviceName)
        {
            try
            {
                using (ServiceController service = new ServiceController(serviceName))
                    return isStopped(service);
            }
            catch (Exception exception)
            {
                TextLog.AddMessage(300, serviceName + ": kann nicht prüfen ob Dienst gestoppt ist: " + exception.Message, false);
                return false;
            }
        }

        /// <summary>
        /// Counterpart of isRunning for the Stopped state; pending states such as StopPending give
        /// false.
        /// </summary>
        public static bool isStopped(ServiceController service)
        {
            try
            {
                if (service.Status == ServiceControllerStatus.Stopped)
                {
                    return true;
                }
            }
            catch (Exception exception)
            {
                TextLog.AddMessage(300, service.DisplayName + ": kann nicht prüfen ob Dienst gestoppt ist: " + exception.Message, false);
                return false;
            }
            return false;
        }

        public static bool start(string serviceName)
        {
            try
            {
                using (ServiceController service = new ServiceController(serviceName))
                    return start(service);
            }
            catch (Exception exception)
            {
                TextLog.AddMessage(300, serviceName + " kann nicht gestartet werden: " + exception.Message, false);
                return false;
            }
        }

        /// <summary>
        /// Calls Start only when the service is not already running, then waits up to 30 seconds. A
        /// timeout throws from WaitForStatus and is logged. An already running service returns true
        /// and is logged as started.
        /// </summary>
        public static bool start(ServiceController service)
        {
            bool success = true;
            try
            {
                if (service.Status != ServiceControllerStatus.Running)
                {
                    service.Start();
                }
                service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(30000));
            }
            catch (Exception exception)
            {
                TextLog.AddMessage(300, service.DisplayName + " kann nicht gestartet werden: " + exception.Message, false);
                success = false;
            }
            if (success)
            {
                TextLog.AddMessage(100, service.DisplayName + " gestartet.", false);
            }
            return success;
        }

        public static bool stop(string serviceName)
        {
            try
            {
                using (ServiceController service = new ServiceController(serviceName))
                    return stop(service);
            }
            catch (Exception exception)
            {
                TextLog.AddMessage(300, serviceName + " kann nicht gestoppt werden: " + exception.Message, false);
                return false;
            }
        }

        /// <summary>
        /// Mirror of start for stopping: Stop is skipped when the service is already stopped, and
        /// the wait for Stopped is limited to 30 seconds.
        /// </summary>
        public static bool stop(ServiceController service)
        {
            bool success = true;
            try
            {
                if (service.Status != ServiceControllerStatus.Stopped)
                {
                    service.Stop();
                }
                service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(30000));
            }
            catch (Exception exception)
            {
                TextLog.AddMessage(300, service.DisplayName + " kann nicht gestoppt werden: " + exception.Message, false);
                success = false;
            }
            if (success)
            {
                TextLog.AddMessage(100, service.DisplayName + " gestoppt.", false);
            }
            return success;
        }

        /// <summary>
        /// Stops the service if it is running, then polls until it is no longer running before
        /// asking sc.exe to delete it. The delete runs even if the service never stopped, and the
        /// result depends only on sc.exe's exit code.
        /// </summary>
        public static bool uninstallService(string serviceName)
        {
            try
            {
                ServiceController service = new ServiceController(serviceName);
                if (isRunning(service))
                {
                    stop(service);
                }
                // Up to ten checks one second apart. Refresh is needed because Status is cached
                // from the last query and would otherwise never change.
                for (int i = 0; i < 10; i++)
                {
                    service.Refresh();
                    if (!isRunning(service))
                    {
                        break;
                    }
                    Thread.Sleep(0x3e8);
                }
                using (Process process = new Process {
                    StartInfo = { FileName = "sc.exe", Arguments = "delete " + quoteArgument(serviceName), CreateNoWindow = true }
                })
                {
                    process.Start();
                    return process.WaitForExit(30000) && process.ExitCode == 0;
                }
            }
            catch (Exception exception)
            {
                TextLog.AddMessage(exception, false);
                return false;
            }
        }
    }
}
