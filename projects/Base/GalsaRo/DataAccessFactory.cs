/*
 * Maps a device's data-query code to a new SNMPv1 or SNMPv3 access object on each call, and throws
 * NotImplementedException to the caller for any other code.
 */
using System;

namespace GalsaRo
{
    public class DataAccessFactory
    {
        public static IDataAccess GetDataAccess(byte datenAbfrage)
        {
            switch(datenAbfrage)
            {
                case (byte)Base.Definitions.DatenAbfrage.SnmpV1: return new SnmpV1();
                case (byte)Base.Definitions.DatenAbfrage.SnmpV3: return new SnmpV3();
                default: throw new NotImplementedException();
            }
        }
    }
}
