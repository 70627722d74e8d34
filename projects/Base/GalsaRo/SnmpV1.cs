/*
 * Implements IDataAccess over SNMP version 1, taking the community string from snmpAuth.userName
 * and falling back to "public" when it is blank. Requests go to UDP port 161 with the shared
 * timeOut. There is no discovery or encryption, so the overloads taking a report and privacy
 * provider ignore both and forward to the plain calls.
 */
using Base;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Security;
using System;
using System.Collections.Generic;
using System.Net;

namespace GalsaRo {
    public class SnmpV1 : SnmpBase, IDataAccess {
        public string GetAbfragemethode() {
            return "SNMP V1";
        }

        public IList<Variable> GetValue( ReportMessage report, IPrivacyProvider privacyProvider, string ipAddress, string oid, SnmpAuth snmpAuth ) {
            return GetValue( ipAddress, oid, snmpAuth );
        }

        public IList<Variable> GetNextValue( ReportMessage report, IPrivacyProvider privacyProvider, string ipAddress, string oid, SnmpAuth snmpAuth ) {
            return GetNextValue( ipAddress, oid, snmpAuth );
        }

        public IList<Variable> GetValue( string ipAddress, string oid, SnmpAuth snmpAuth ) {
            string username = snmpAuth.userName;

            if ( string.IsNullOrWhiteSpace( username ) ) {
                username = "public";
            }

            // IPAddress.Parse accepts only a literal address, not a host name, and throws on
            // anything else.
            return Messenger.Get( VersionCode.V1, new IPEndPoint( IPAddress.Parse( ipAddress ), 161 ),
                                new OctetString( username ),
                               new List<Variable> { new Variable( new ObjectIdentifier( oid.Trim() ) ) },
                                timeOut );
        }

        public IList<Variable> GetNextValue( string ipAddress, string oid, SnmpAuth snmpAuth ) {
            string username = snmpAuth.userName;

            if ( string.IsNullOrWhiteSpace( username ) ) {
                username = "public";
            }

            var response = new GetNextRequestMessage( 0, VersionCode.V1, new OctetString( username ),
               new List<Variable> { new Variable( new ObjectIdentifier( oid.Trim() ) ) }).GetResponse( timeOut, new IPEndPoint( IPAddress.Parse( ipAddress ), 161 ) );

            // A non-zero error status in the response yields null instead of variables, so callers
            // must check for null; in SNMPv1 this is how a get-next past the last object is
            // reported.
            if ( response.Pdu().ErrorStatus.ToInt32() == 0 ) {
                return response.Pdu().Variables;
            }

            return null;
        }

        /// <summary>
        /// Version 1 has no engine discovery or privacy, so this and GetEncryption return null, and
        /// the report and privacy overloads never use them.
        /// </summary>
        public ReportMessage InitializeConnection( string ipAddress, SnmpType snmpType ) {
            return null;
        }

        public IPrivacyProvider GetEncryption( SnmpAuth snmpAuth ) {
            return null;
        }
    }
}
