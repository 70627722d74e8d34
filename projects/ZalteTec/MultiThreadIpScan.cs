/*
 * Scans a list of addresses in parallel and returns a Device for each one that answers ping and is
 * then identified, either by a manually assigned manufacturer and type or by SNMP alias answers
 * matched through MibDeviceManager. ScanNetworkForSnmpDevices_Parallel starts worker threads that
 * pull addresses one at a time from a shared queue; that queue is the caller's own list and is
 * emptied as it is used. Pings run in parallel, but SNMP queries run one at a time because
 * snmpLock is static. Results are added under a lock and returned once every thread has ended, in
 * no fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Base;
using ZalteTec.Upload;
using GalsaRo;

namespace ZalteTec
{
    public class MultiThreadIpScan
    {
        /// <summary>
        /// All three locks are static, so they also serialize work across separate
        /// MultiThreadIpScan instances.
        /// </summary>
        private static object ipAdressesToScanLock = new object();
        private static object snmpLock = new object();
        private static object resultListLock = new object();

        private Version collectorVersion;
        private MelveNiaSettings.Content configSettings;
        private MibDeviceManager mibManager;
        private StatusManager statusManager;

        private int scanCounter = 0;
        /// <summary>
        /// Work queue shared by all worker threads; it is set on each scan call and shrunk from the
        /// front by GetNextIp.
        /// </summary>
        private List<IpAddressWithGeraeteTyp> ipAdressesToScan;

        public MultiThreadIpScan(Version collectorVersion, MelveNiaSettings.Content configSettings, MibDeviceManager mibManager, StatusManager statusManager)
        {
            this.collectorVersion = collectorVersion;
            this.configSettings = configSettings;
            this.mibManager = mibManager;
            this.statusManager = statusManager;
        }

        /// <summary>
        /// Blocks until all threads finish. ThreadHelper sets the thread count from the number of
        /// addresses; with an empty list, any threads started find no work and the result is empty.
        /// </summary>
        public List<Device> ScanNetworkForSnmpDevices_Parallel(List<IpAddressWithGeraeteTyp> ipAdressesToScan)
        {
            this.ipAdressesToScan = ipAdressesToScan;

            List<Device> results = new List<Device>();

            int maxThreads = ThreadHelper.getMaxThreadCnt(ipAdressesToScan.Count);
            List<Thread> threads = new List<Thread>();
            for (int i = 0; i < maxThreads; i++)
            {
                Thread thread = new Thread(new ParameterizedThreadStart(threadProc));
                threads.Add(thread);

                // The result list is passed as the thread argument, and every thread adds to this
                // one list under resultListLock.
                thread.Start(results);
            }

            foreach (Thread thread in threads)
            {
                thread.Join();
            }

            return results;
        }

        /// <summary>
        /// Loops until GetNextIp returns null, so each thread keeps taking work until the queue is
        /// empty; addresses that yield no Device are dropped.
        /// </summary>
        private void threadProc(object state)
        {
            var results = state as List<Device>;

            IpAddressWithGeraeteTyp ip = GetNextIp();
            while (ip != null)
            {
                Device device = scanIp_DoWork(ip);
                if (device != null)
                {
                    lock (resultListLock)
                    {
                        results.Add(device);
                    }
                }

                ip = GetNextIp();
            }
        }

        /// <summary>
        /// Takes and removes the head of the queue under the lock, so no address is handed to two
        /// threads; returns null once the queue is empty.
        /// </summary>
        private IpAddressWithGeraeteTyp GetNextIp()
        {
            IpAddressWithGeraeteTyp currentIp = null;

            lock (ipAdressesToScanLock)
            {
                if (ipAdressesToScan.Any())
                {
                    currentIp = ipAdressesToScan.FirstOrDefault();
                    ipAdressesToScan.RemoveAt(0);
                }
            }

            return currentIp;
        }

        /// <summary>
        /// Never throws: any error is logged and null is returned, so one bad address doesn't stop
        /// its thread.
        /// </summary>
        private Device scanIp_DoWork(IpAddressWithGeraeteTyp ip)
        {
            try
            {
                Device foundDevice = null;

                string hostname = ip.ipAddressOrHostname;
                // The resolved address is used for logging and for the Device, while the ping
                // below still uses the original hostname.
                string ipAddress = Network.getIPv4ByName(hostname);

                statusManager.AddMessage("Scanne IP-Adresse " + ipAddress, true);

                bool pingable = false;

                // Up to three tries, with a 3000 ms pause after each failed one, the last
                // included, so an address that never answers costs three ping waits plus 9
                // seconds.
                for (int tryCnt = 0; tryCnt < 3; tryCnt++)
                {
                    if (!Network.isPingable(hostname, 5000))
                    {
                        Thread.Sleep(3000);
                    }
                    else
                    {
                        TextLog.AddMessage(100, "IP-Adresse " + ipAddress.PadRight(15, ' ') + " reagiert auf Ping!");
                        pingable = true;
                        break;
                    }
                }

                if (!pingable)
                {
                    TextLog.AddMessage(100, "IP-Adresse " + ipAddress.PadRight(15, ' ') + " antwortet nicht auf Ping.");
                    return null;
                }

                // A manual assignment skips SNMP identification. If its manufacturer and type
                // match no loaded MIB, the error is logged and uploaded and null is returned.
                if (ip.istGeraeteTypManuellZugeordnet())
                {
                    var match = mibManager.getMibDevice(ip.geraeteHersteller, ip.geraeteTyp);
                    if (match != null)
                    {
                        Device device = new Device(ipAddress, "manuell zugeordnet", match, ip.datenAbfrage, ip.snmpAuth);
                        foundDevice = device;

                        string datenabfrage = (string)new DatenAbfrage2StringConverter().Convert(ip.datenAbfrage, null, null, null);
                        TextLog.AddMessage(100, "Gerät " +
                            device.getMibIdentifier() + " bei IP-Adresse " + ipAddress + " gefunden. Gerätetyp wurde manuell zugewiesen, Datenabfrage erfolgt per " + datenabfrage);

                        statusManager.AddDevice(ipAddress, match.getIdentifier());
                    }
                    else
                    {
                        TextLog.AddMessage(500, "Zugeordnetes Gerät für IP-Adresse " + hostname + " hat ungültigen Gerätetyp");
                        ExceptionUploader.Upload(collectorVersion, LocalDefinitions.EXE_PATH, configSettings,
                            new Exception("Zugeordnetes Gerät für IP-Adresse " + hostname + " hat ungültigen Gerätetyp"));
                    }
                }
                else // kein Gerätetyp zugeordnet -> SNMP-query
                {
                    string datenabfrage = "?";
                    List<SnmpQueryResult> deviceAliasQueryResults = null;

                    // Only one SNMP query runs at a time across all threads; pinging and MIB
                    // matching stay outside this lock.
                    lock (snmpLock)
                    {
                        var snmp = DataAccessFactory.GetDataAccess(ip.datenAbfrage);
                        deviceAliasQueryResults = SNMP_sharp.GetAliasValues(ipAddress, snmp, ip.snmpAuth);
                        datenabfrage = snmp.GetAbfragemethode();
                    }

                    // With no answers at all, All is true, so no device is reported.
                    if (!deviceAliasQueryResults.All(qr => qr.value == "Nicht auslesbar"))   // Wenn zumindest eine Abfrage funktioniert hat → Gerät gefunden!
                    {
                        // getGeraetUeberAlias returns a Device even when no MIB matched, so this
                        // branch also records devices that have no MIB.
                        Device device = mibManager.getGeraetUeberAlias(deviceAliasQueryResults, ipAddress, ip.datenAbfrage, ip.snmpAuth);

                        if (device != null)
                        {
                            foundDevice = device;
                            TextLog.AddMessage(100, "Gerät " +
                                device.getMibIdentifier() + " bei IP-Adresse " + ipAddress + " gefunden. Datenabfrage per " + datenabfrage);
                            statusManager.AddDevice(ipAddress, device.getMibIdentifier());
                        }
                    }
                }
                return foundDevice;
            }
            catch (Exception ex)
            {
                TextLog.AddMessage(ex, "scanIp_DoWork");
                return null;
            }
        }
    }
}
