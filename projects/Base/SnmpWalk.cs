/*
 * Record of one complete SNMP walk of a device, as built by SNMP_sharp.GetWalk. It holds the
 * address or name that was walked, its serial number and alias text, the walk's start time, and
 * one QueryResult line per step.
 */
using System;
using System.Collections.Generic;


namespace Base
{
    public class SnmpWalk
    {
        public string ipAdresse;
        public string serialNr;
        public DateTime datum = Definitions.NEVER;
        public TimeSpan dauer = TimeSpan.FromSeconds(0);
        public List<QueryResult> walkLines;
        public string aliasQueryText;
        public SnmpWalk(string ipAdresse, string serialNr, DateTime datum, string aliasQueryText)
        {
            this.ipAdresse = ipAdresse;
            this.serialNr = serialNr;
            this.datum = datum;
            this.aliasQueryText = aliasQueryText;
            walkLines = new List<QueryResult>();
        }

        public class QueryResult
        {
            public string oid;
            public string type;
            public string value;
        }
    }
}
