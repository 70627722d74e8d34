/*
 * Result holders for one SNMP or web read: the text defaults to "Nicht auslesbar", and a non-null
 * exception marks a failed read.
 */
using System;

namespace Base
{
    public class SnmpQueryResult
    {
        public string value = "Nicht auslesbar";
        public Exception exception = null;
    }

    public class SnmpQueryWithOid : SnmpQueryResult
    {
        public string oid = string.Empty;
    }
}
