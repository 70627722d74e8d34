using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Base
{
    /// <summary>
    /// One entry of the settings' IP ranges: an IPv4 range "a-b", one address or one host name, with
    /// how its devices are queried and, if set, their manually assigned device type.
    /// </summary>
    public class IpRange
    {
        /// <summary>
        /// The first address of a range, or the single address or host name.
        /// </summary>
        public string ipRangeString;
        /// <summary>
        /// The last address of a range; empty for a single address or host name.
        /// </summary>
        public string ipRangeEnd = string.Empty;

        public string snmpCommunityString;
        public byte datenAbfrage = (byte)Definitions.DatenAbfrage.SnmpV1;
        public string snmpV3User;
        public string snmpV3Context;
        public byte snmpV3AuthProtokoll;
        public string snmpV3AuthPassword;
        public byte snmpV3PrivProtokoll;
        public string snmpV3PrivPassword;

        public string geraeteHersteller;
        public string geraeteTyp;

        private List<string> adressen = new List<string>();

        public IpRange()
        {
        }

        public IpRange(string ipRange)
        {
            string range = (ipRange ?? string.Empty).Trim();
            string[] parts = range.Split('-');
            IPAddress start, end;
            if (parts.Length == 2 && isIPv4(parts[0], out start) && isIPv4(parts[1], out end))
            {
                ipRangeString = parts[0].Trim();
                ipRangeEnd = parts[1].Trim();
            }
            else
            {
                ipRangeString = range;
            }
            init();
        }

        /// <summary>
        /// Works out the addresses; called after XML loading.
        /// </summary>
        public void init()
        {
            adressen = new List<string>();
            string first = (ipRangeString ?? string.Empty).Trim();
            IPAddress start, end;
            if (!string.IsNullOrWhiteSpace(ipRangeEnd))
            {
                if (isIPv4(first, out start) && isIPv4(ipRangeEnd, out end))
                {
                    for (uint a = toUInt(start); a <= toUInt(end) && a >= toUInt(start); a++)
                    {
                        adressen.Add(new IPAddress(BitConverter.GetBytes(a).Reverse().ToArray()).ToString());
                    }
                }
            }
            else if (isIPv4(first, out start) || (Uri.CheckHostName(first) == UriHostNameType.Dns && !first.All(c => char.IsDigit(c) || c == '.')))
            {
                adressen.Add(first);
            }
        }

        /// <summary>
        /// True when the entry names at least one address.
        /// </summary>
        public bool isValid()
        {
            return adressen.Any();
        }

        public IEnumerable<string> getAdressen()
        {
            return adressen;
        }

        private static bool isIPv4(string text, out IPAddress address)
        {
            return IPAddress.TryParse(text.Trim(), out address) && address.AddressFamily == AddressFamily.InterNetwork
                && text.Trim().Count(c => c == '.') == 3;
        }

        private static uint toUInt(IPAddress address)
        {
            return BitConverter.ToUInt32(address.GetAddressBytes().Reverse().ToArray(), 0);
        }
    }

    /// <summary>
    /// One address to scan with the access data and device type of its range.
    /// </summary>
    public class IpAddressWithGeraeteTyp
    {
        public string ipAddressOrHostname;
        public string geraeteHersteller;
        public string geraeteTyp;
        public byte datenAbfrage;
        public SnmpAuth snmpAuth;

        public IpAddressWithGeraeteTyp(string ipAddressOrHostname, IpRange range, string communityString)
        {
            this.ipAddressOrHostname = ipAddressOrHostname;
            geraeteHersteller = range.geraeteHersteller;
            geraeteTyp = range.geraeteTyp;
            datenAbfrage = range.datenAbfrage;
            if (datenAbfrage == (byte)Definitions.DatenAbfrage.SnmpV3)
                snmpAuth = new SnmpAuth(range.snmpV3User, range.snmpV3Context, range.snmpV3AuthProtokoll, range.snmpV3AuthPassword,
                    range.snmpV3PrivProtokoll, range.snmpV3PrivPassword);
            else
                snmpAuth = new SnmpAuth(communityString);
        }

        public bool istGeraeteTypManuellZugeordnet()
        {
            return !string.IsNullOrWhiteSpace(geraeteHersteller) && !string.IsNullOrWhiteSpace(geraeteTyp);
        }
    }

    public class IpRangeManager
    {
        private List<IpRange> ipRanges = new List<IpRange>();
        private string defaultCommunityString;

        public void LoadRanges(IEnumerable<IpRange> ranges)
        {
            ipRanges = ranges.ToList();
        }

        /// <summary>
        /// The community of the ranges that have none of their own.
        /// </summary>
        public void SetDefaultCommunityString(string communityString)
        {
            defaultCommunityString = communityString;
        }

        public bool isValid()
        {
            return ipRanges.All(r => r != null && r.isValid());
        }

        /// <summary>
        /// A new list on each call; invalid ranges give no address.
        /// </summary>
        public List<IpAddressWithGeraeteTyp> GetAllIpAdresses()
        {
            List<IpAddressWithGeraeteTyp> result = new List<IpAddressWithGeraeteTyp>();
            foreach (IpRange range in ipRanges.Where(r => r != null))
            {
                string community = string.IsNullOrWhiteSpace(range.snmpCommunityString) ? defaultCommunityString : range.snmpCommunityString;
                foreach (string adresse in range.getAdressen())
                {
                    result.Add(new IpAddressWithGeraeteTyp(adresse, range, community));
                }
            }
            return result;
        }
    }
}
