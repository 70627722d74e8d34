/*
 * Small network helpers: a blocking and a Task-based ICMP ping check, and resolution of a host
 * name to one IPv4 address string, which SNMP_sharp.GetWalk uses before querying.
 */
using GalsaRo;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Base
{
    public static class Network
    {
        public static bool isPingable(string ipAddressOrHostName, int timeOut)
        {
            try
            {
                // Sends a 32-byte zeroed payload. Any exception, such as an unresolvable name,
                // reads as not pingable, just like a failed reply.
                Ping p = new Ping();
                byte[] buffer = new byte[32];
                PingReply reply = p.Send(ipAddressOrHostName, timeOut, buffer);
                return reply.Status == IPStatus.Success;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static Task<PingReply> isPingable_Async(string address, int timeout)
        {
            // Wraps Ping's event-based SendAsync in a Task that completes with the reply when
            // PingCompleted fires; the timeout is in milliseconds.
            var tcs = new TaskCompletionSource<PingReply>();
            Ping ping = new Ping();
            ping.PingCompleted += (sender, e) =>
            {
                tcs.SetResult(e.Reply);
            };
            ping.SendAsync(address, timeout, new object());
            return tcs.Task;
        }

        public static string getIPv4ByName(string hostName)
        {
            IPHostEntry host = null;
            IPAddress address = null;
            try
            {
                // A string that already parses as an IP address is returned in its normalized form
                // without a DNS lookup.
                if (!IPAddress.TryParse(hostName, out address))
                {
                    host = Dns.GetHostEntry(hostName);
                    if (host != null)
                    {
                        if (host.AddressList != null && host.AddressList.Length > 0)
                        {
                            // A single resolved address is taken whatever its family. Among
                            // several, the first IPv4 one wins, and if none is IPv4 the result is
                            // null.
                            if (host.AddressList.Length == 1)
                                address = host.AddressList[0];
                            else
                            {
                                foreach (IPAddress ipAddress in host.AddressList)
                                {
                                    if (ipAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                    {
                                        address = ipAddress;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                if (address != null)
                    return address.ToString();
            }
            catch (Exception ex)
            {
                // Resolution errors are logged and give null.
                TextLog.AddMessage(ex);
            }

            return null;
        }
    }
}
