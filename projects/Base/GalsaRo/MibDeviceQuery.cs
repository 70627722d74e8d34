/*
 * Reads a device's serial number from the MIB value that holds its OID. It returns null when there
 * is no such value or when the read came back as one of SNMP_sharp.GetValue's failure markers.
 */
using Base;

namespace GalsaRo
{
    public class MibDeviceQuery
    {
        public static string QuerySerialNr(string ipAddress, MibValue serialMibValue, IDataAccess dataAccess, SnmpAuth snmpAuth)
        {
            string serialNr = null;
            if (serialMibValue != null)
            {
                SnmpQueryResult sqr = SNMP_sharp.GetValue(ipAddress, serialMibValue.queryString, dataAccess, snmpAuth);
                if (sqr.value != "Nicht auslesbar" && sqr.value != "Nicht verfügbar")
                    serialNr = sqr.value;
            }
            return serialNr;
        }
    }
}
