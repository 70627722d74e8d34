/*
 * Implements IDataAccess over SNMP version 3 with user-based security built from SnmpAuth. Each
 * request needs a discovery report from the agent and a privacy provider derived from the
 * configured authentication and privacy protocols. The short overloads obtain both themselves,
 * while the longer ones accept them so a caller can reuse one discovery for several requests.
 * GetWalk adds a bulk walk that turns every returned variable into a record of oid, type and
 * decoded text.
 */
using Base;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Security;
using System;
using System.Collections.Generic;
using System.Net;

namespace GalsaRo {
    public class SnmpV3 : SnmpBase, IDataAccess {
        public string GetAbfragemethode() {
            return "SNMP V3";
        }

        /// <summary>
        /// Each call costs two round trips: discovery first, then the actual get.
        /// </summary>
        public IList<Variable> GetValue( string ipAddress, string oid, SnmpAuth snmpAuth ) {
            ReportMessage report = InitializeConnection( ipAddress, SnmpType.GetRequestPdu );
            IPrivacyProvider privacy = GetEncryption( snmpAuth );

            return GetValue( report, privacy, ipAddress, oid, snmpAuth );
        }

        public IList<Variable> GetValue( ReportMessage report, IPrivacyProvider privacyProvider, string ipAddress, string oid, SnmpAuth snmpAuth ) {
            var request = new GetRequestMessage( VersionCode.V3, Messenger.NextMessageId, Messenger.NextRequestId, new OctetString( snmpAuth.userName ), new OctetString( snmpAuth.contextName ), new List<Variable> { new Variable( new ObjectIdentifier( oid.Trim() ) ) }, privacyProvider, Messenger.MaxMessageSize, report );
            var response = request.GetResponse( timeOut, new IPEndPoint( IPAddress.Parse( ipAddress ), 161 ) );
            // The response variables are returned as delivered; the PDU error status is not
            // inspected here.
            return response.Pdu().Variables;
        }

        public IList<Variable> GetNextValue( string ipAddress, string oid, SnmpAuth snmpAuth ) {
            ReportMessage report = InitializeConnection( ipAddress, SnmpType.GetNextRequestPdu );
            IPrivacyProvider privacy = GetEncryption( snmpAuth );

            return GetNextValue( report, privacy, ipAddress, oid, snmpAuth );
        }

        public IList<Variable> GetNextValue( ReportMessage report, IPrivacyProvider privacyProvider, string ipAddress, string oid, SnmpAuth snmpAuth ) {
            // Same as GetValue but with a get-next PDU, returning the variable that follows oid in
            // the agent's order.
            var request = new GetNextRequestMessage( VersionCode.V3, Messenger.NextMessageId, Messenger.NextRequestId, new OctetString( snmpAuth.userName ), new OctetString( snmpAuth.contextName ), new List<Variable> { new Variable( new ObjectIdentifier( oid.Trim() ) ) }, privacyProvider, Messenger.MaxMessageSize, report );
            var response = request.GetResponse( timeOut, new IPEndPoint( IPAddress.Parse( ipAddress ), 161 ) );
            return response.Pdu().Variables;
        }

        public IList<SnmpWalk.QueryResult> GetWalk( string ipAddress, SnmpAuth snmpAuth ) {
            // Discovery is requested with the bulk PDU type, matching the request the walk will
            // send.
            ReportMessage report = InitializeConnection( ipAddress, SnmpType.GetBulkRequestPdu );
            IPrivacyProvider privacy = GetEncryption( snmpAuth );

            IList<Variable> results = new List<Variable>();

            // Walks from SnmpBase.WALK_START_OID with up to 10 repetitions per bulk request,
            // appending every variable found to results.
            Messenger.BulkWalk( VersionCode.V3, new IPEndPoint( IPAddress.Parse( ipAddress ), 161 ),
                    new OctetString( snmpAuth.userName ), new OctetString( snmpAuth.contextName ),
                    new ObjectIdentifier( SnmpBase.WALK_START_OID ), results,
                    timeOut,
                    10,
                    WalkMode.Default,
                    privacy, report );

            List<SnmpWalk.QueryResult> ergList = new List<SnmpWalk.QueryResult>();

            foreach ( Variable v in results ) {
                SnmpWalk.QueryResult item = new SnmpWalk.QueryResult();
                item.oid = v.Id.ToString();
                item.type = v.Data.TypeCode.ToString();
                // The value text comes from SnmpBase.getDecodedString, and the type is the name of
                // the library's type code.
                item.value = SnmpBase.getDecodedString( v );
                ergList.Add( item );
            }

            return ergList;
        }

        public ReportMessage InitializeConnection( string ipAddress, SnmpType snmpType ) {
            var endpoint = new IPEndPoint( IPAddress.Parse( ipAddress ), 161 );

            // GetNextDiscovery builds a discovery message for the given PDU type; the returned
            // report carries the agent's engine id, boots and time, which authenticated requests
            // must echo.
            return Messenger.GetNextDiscovery( snmpType ).GetResponse( timeOut, endpoint );
        }

        public IPrivacyProvider GetEncryption( SnmpAuth snmpAuth ) {
            // The authentication provider is built first because each privacy provider wraps it.
            return GetPrivacyProvider( GetAuthenticationProvider( snmpAuth.authProtokoll, snmpAuth.authPassword ), snmpAuth.privacyProtokoll, snmpAuth.privacyPassword );
        }

        private IAuthenticationProvider GetAuthenticationProvider(
            byte authProtokoll, string authPassword
            ) {
            IAuthenticationProvider auth = null;

            // An unknown protocol byte leaves the provider null.
            switch ( authProtokoll ) {
                case AUTH_PROT_MD5:
                    auth = new MD5AuthenticationProvider( new OctetString( authPassword ) );
                    break;
                case AUTH_PROT_SHA1:
                    auth = new SHA1AuthenticationProvider( new OctetString( authPassword ) );
                    break;
                case AUTH_PROT_SHA256:
                    auth = new SHA256AuthenticationProvider( new OctetString( authPassword ) );
                    break;
                case AUTH_PROT_SHA384:
                    auth = new SHA384AuthenticationProvider( new OctetString( authPassword ) );
                    break;
                case AUTH_PROT_SHA512:
                    auth = new SHA512AuthenticationProvider( new OctetString( authPassword ) );
                    break;
            }

            return auth;
        }

        /// <summary>
        /// Public and static, so a privacy provider can be built from an authentication provider
        /// without an SnmpV3 instance.
        /// </summary>
        public static IPrivacyProvider GetPrivacyProvider(
            IAuthenticationProvider auth, byte privacyProtokoll, string privacyPassword
            ) {
            IPrivacyProvider privacy = null;

            // An unknown privacy byte returns null whatever auth was passed in; otherwise the
            // password is wrapped as an OctetString and passed with auth to the chosen cipher
            // provider.
            switch ( privacyProtokoll ) {
                case PRIV_PROT_DES:
                    privacy = new DESPrivacyProvider( new OctetString( privacyPassword ), auth );
                    break;
                case PRIV_PROT_TRIPLE_DES:
                    privacy = new TripleDESPrivacyProvider( new OctetString( privacyPassword ), auth );
                    break;
                case PRIV_PROT_AES128:
                    privacy = new AESPrivacyProvider( new OctetString( privacyPassword ), auth );
                    break;
                case PRIV_PROT_AES192:
                    privacy = new AES192PrivacyProvider( new OctetString( privacyPassword ), auth );
                    break;
                case PRIV_PROT_AES256:
                    privacy = new AES256PrivacyProvider( new OctetString( privacyPassword ), auth );
                    break;
            }

            return privacy;
        }
    }
}
