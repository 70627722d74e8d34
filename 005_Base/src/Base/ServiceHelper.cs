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
            return (ServiceController.GetServices().FirstOrDefault<ServiceController>(s => (s.ServiceName == serviceName)) != null);
        }

        private static string quoteArgument(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty) + "\"";
        }

        public static bool installService(string serviceName, string displayName, string executablePath)
        {
            try
            {
                Process process = new Process {
                    StartInfo = { FileName = "sc.exe", Arguments = "create " + quoteArgument(serviceName) + " binpath= " + quoteArgument(executablePath) + " DisplayName= " + quoteArgument(displayName) + " start= delayed-auto", CreateNoWindow = true }
                };
                process.Start();
                process.WaitForExit(0x7530);
                return true;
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
                return isRunning(new ServiceController(serviceName));
            }
            catch (Exception exception)
            {
                TextLog.AddMessage(300, serviceName + ": kann nicht prüfen ob Dienst läuft: " + exception.Message, false);
                return false;
            }
        }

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
                return isStopped(new ServiceController(serviceName));
            }
            catch (Exception exception)
            {
                TextLog.AddMessage(300, serviceName + ": kann nicht prüfen ob Dienst gestoppt ist: " + exception.Message, false);
                return false;
            }
        }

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
                return start(new ServiceController(serviceName));
            }
            catch (Exception exception)
            {
                TextLog.AddMessage(300, serviceName + " kann nicht gestartet werden: " + exception.Message, false);
                return false;
            }
        }

        public static bool start(ServiceController service)
        {
            bool flag = true;
            try
            {
                if (service.Status != ServiceControllerStatus.Running)
                {
                    service.Start();
                }
                service.WaitForStatus(ServiceControllerStatus.Running);
            }
            catch (Exception exception)
            {
                TextLog.AddMessage(300, service.DisplayName + " kann nicht gestartet werden: " + exception.Message, false);
                flag = false;
            }
            if (flag)
            {
                TextLog.AddMessage(100, service.DisplayName + " gestartet.", false);
            }
            return flag;
        }

        public static bool stop(string serviceName)
        {
            try
            {
                return stop(new ServiceController(serviceName));
            }
            catch (Exception exception)
            {
                TextLog.AddMessage(300, serviceName + " kann nicht gestoppt werden: " + exception.Message, false);
                return false;
            }
        }

        public static bool stop(ServiceController service)
        {
            bool flag = true;
            try
            {
                if (service.Status != ServiceControllerStatus.Stopped)
                {
                    service.Stop();
                }
                service.WaitForStatus(ServiceControllerStatus.Stopped);
            }
            catch (Exception exception)
            {
                TextLog.AddMessage(300, service.DisplayName + " kann nicht gestoppt werden: " + exception.Message, false);
                flag = false;
            }
            if (flag)
            {
                TextLog.AddMessage(100, service.DisplayName + " gestoppt.", false);
            }
            return flag;
        }

        public static bool uninstallService(string serviceName)
        {
            try
            {
                ServiceController service = new ServiceController(serviceName);
                if (isRunning(service))
                {
                    stop(service);
                }
                for (int i = 0; i < 10; i++)
                {
                    if (!isRunning(service))
                    {
                        break;
                    }
                    Thread.Sleep(0x3e8);
                }
                Process process = new Process {
                    StartInfo = { FileName = "sc.exe", Arguments = "delete " + quoteArgument(serviceName), CreateNoWindow = true }
                };
                process.Start();
                process.WaitForExit(0x7530);
                return true;
            }
            catch (Exception exception)
            {
                TextLog.AddMessage(exception, false);
                return false;
            }
        }
    }
}
