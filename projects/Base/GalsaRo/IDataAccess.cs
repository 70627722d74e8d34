/*
 * Hides one SNMP protocol version behind get, get-next, discovery and encryption calls, so query
 * code runs unchanged against SnmpV1 or SnmpV3.
 */
using Base;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Security;
using System.Collections.Generic;

namespace GalsaRo {
    public interface IDataAccess {
        IList<Variable> GetValue( string ipAddress, string oid, SnmpAuth snmpAuth );

        /// <summary>
        /// Overloads taking a report and privacy provider let a caller reuse one discovery result
        /// for several requests.
        /// </summary>
        IList<Variable> GetValue( ReportMessage report, IPrivacyProvider privacyProvider, string ipAddress, string oid, SnmpAuth snmpAuth );

        IList<Variable> GetNextValue( string ipAddress, string oid, SnmpAuth snmpAuth );

        IList<Variable> GetNextValue( ReportMessage report, IPrivacyProvider privacyProvider, string ipAddress, string oid, SnmpAuth snmpAuth );


        ReportMessage InitializeConnection( string ipAddress, SnmpType snmpType );

        IPrivacyProvider GetEncryption( SnmpAuth snmpAuth );

        string GetAbfragemethode();
    }
}
