/*
 * Device describes one network address to query, with an optional MIB assignment, the SNMP version
 * as a byte and optional SNMP credentials. DeviceManager keeps a list of these devices behind one
 * lock. The list can be replaced as a whole, copied out in sorted order, or updated in place by IP
 * address, and each of these steps runs under deviceListeLock. The copy from GetSortedDeviceList
 * is a new list that holds the same Device objects, so later SetMibDevice changes show up in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Base
{
    public class Device
    {
        public string ipAddress;                // "192.168.22.101"
        public string aliasQueryText;
        public MibDevice mibDevice;
        /// <summary>
        /// This is stored as a byte rather than the enum and defaults to SnmpV1 (0).
        /// </summary>
        public byte datenAbfrage = (byte)Definitions.DatenAbfrage.SnmpV1;
        public SnmpAuth snmpAuth;
        public DateTime? lastQueried;      // letztes erfolgreiches Walk Datum

        public Device()
        {
        }

        public Device(string ipAddress)
        {
            this.ipAddress = ipAddress;
        }

        public Device(string ipAddress, string aliasQueryText, MibDevice mibDevice, byte datenAbfrage, SnmpAuth snmpAuth)
        {
            this.ipAddress = ipAddress;
            this.aliasQueryText = aliasQueryText;
            this.mibDevice = mibDevice;
            this.datenAbfrage = datenAbfrage;
            this.snmpAuth = snmpAuth;
        }

        public string getMibIdentifier()
        {
            if (mibDevice != null)
                return mibDevice.getIdentifier();
            // Without a MIB assignment this returns a fixed German marker instead of null, so
            // callers can print it directly.
            return "<unbekannt>";
        }

        public bool hasMibDevice()
        {
            return mibDevice != null;
        }
    }

    public class DeviceManager
    {
        private List<Device> deviceListe;
        private object deviceListeLock = new object();

        public DeviceManager()
        {
            this.deviceListe = new List<Device>();
        }

        public void ReplaceList(IEnumerable<Device> deviceListe)
        {
            // A null argument leaves the current list untouched rather than emptying it.
            if (deviceListe == null)
            {
                return;
            }

            lock (this.deviceListeLock)
            {
                // Clear and AddRange run under the same lock, so a reader using these methods sees
                // either the old list or the new one, never the empty state in between.
                this.deviceListe.Clear();
                this.deviceListe.AddRange(deviceListe);
            }
        }

        public List<Device> GetSortedDeviceList()
        {
            List<Device> finalDeviceList = new List<Device>();

            lock (this.deviceListeLock)
            {
                // OrderByDescending on a bool puts devices with a MIB (true) first, and the LINQ
                // sort is stable. For example, [A without MIB, B with MIB, C without MIB] becomes
                // [B, A, C].
                finalDeviceList.AddRange(this.deviceListe.OrderByDescending(d => d.hasMibDevice()));
            }
            return finalDeviceList;
        }

        public void SetMibDevice(Device device, MibDevice mibDevice, string aliasQueryText)
        {
            if (device == null)
            {
                return;
            }

            lock (this.deviceListeLock)
            {
                // This matches by ipAddress, not by reference, so a copy of a stored device works.
                // SingleOrDefault throws if two stored devices share an address, and an unknown
                // address changes nothing.
                var gefundenesGeraet = this.deviceListe.SingleOrDefault(d => d.ipAddress == device.ipAddress);

                if (gefundenesGeraet != null)
                {
                    gefundenesGeraet.mibDevice = mibDevice;
                    gefundenesGeraet.aliasQueryText = aliasQueryText;
                }
            }
        }
    }
}
