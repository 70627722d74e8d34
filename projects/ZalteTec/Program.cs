/*
 * Entry point for the Windows service. Run interactively, it installs or uninstalls the service
 * from the command line; started by the service control manager, it runs ZalteTecService.
 */
using System;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;

namespace ZalteTec
{
    static class Program
    {
        private static void Main(string[] args)
        {
            if (Environment.UserInteractive)
            {
                try
                {
                    // Arguments are joined with no separator, so only "-install" or "-uninstall"
                    // as the whole input does anything; the arguments -install and x become
                    // -installx, which matches no case, and the program exits without output.
                    string parameter = string.Concat(args);   // joins the strings
                    switch (parameter)
                    {
                        case "-install":
                            ManagedInstallerClass.InstallHelper(new string[] { Assembly.GetExecutingAssembly().Location });
                            Console.WriteLine("Dienst wurde installiert.\n");
                            break;

                        case "-uninstall":
                            ManagedInstallerClass.InstallHelper(new string[] { "/u", Assembly.GetExecutingAssembly().Location });
                            Console.WriteLine("Dienst wurde deinstalliert.\n");
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("ACHTUNG: Setup war nicht erfolgreich (wurde Batch-Datei im Admin-Modus gestartet?). Dienst wurde nicht installiert/deinstalliert. Fehlermeldung: " + ex.Message);
                }
            }
            else
            {
                ServiceBase.Run(new ServiceBase[] { new ZalteTecService() });
            }
        }
    }
}
