/*
 * Reads SNMP values through an IDataAccess and packs them into SnmpQueryResult objects, turning
 * failures into the marker "Nicht auslesbar" plus the exception instead of throwing. Single reads
 * come in three decodings: text, a float from hex bytes, and text from hex bytes.
 * GetValuesFromSubtree and GetValuesAndOidsFromSubtree step with GET-NEXT from an OID while it
 * stays in the same table column, and GetWalk records every OID from WALK_START_OID onward. The
 * stepping methods call InitializeConnection and GetEncryption once and reuse both results for
 * every GET-NEXT.
 */
using System;
using GalsaRo;
using System.Collections.Generic;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Security;

namespace Base
{
    public class SNMP_sharp:SnmpBase
    {
        /// <summary>
        /// Always returns two results, one per alias OID in fixed order. A failed read stays in the
        /// list with its marker and exception.
        /// </summary>
        public static List<SnmpQueryResult> GetAliasValues(string ipAddress, IDataAccess dataAccess, SnmpAuth snmpAuth)
        {
            List<SnmpQueryResult> aliasValues = new List<SnmpQueryResult>();
            SnmpQueryResult sqr1 = GetValue(ipAddress, SNMP_ENABLED_DEVICE_OID, dataAccess, snmpAuth);
            SnmpQueryResult sqr2 = GetValue(ipAddress, SNMP_ENABLED_DEVICE_OID2, dataAccess, snmpAuth);
            aliasValues.Add(sqr1);
            aliasValues.Add(sqr2);
            return aliasValues;
        }

        public static SnmpQueryResult GetValue(string ipAddress, String oid, IDataAccess dataAccess, SnmpAuth snmpAuth)
        {
            SnmpQueryResult sqr = new SnmpQueryResult();
            try
            {
                // A blank address or OID returns the default result, "Nicht auslesbar" with no
                // exception, without contacting the device.
                if (string.IsNullOrWhiteSpace(ipAddress) || string.IsNullOrWhiteSpace(oid))
                    return sqr;

                var result = dataAccess.GetValue(ipAddress, oid, snmpAuth);
                // Only the first returned variable is used. An empty reply becomes "Nicht
                // verfügbar", which MibDeviceQuery also treats as a failure.
                if (result.Count > 0)
                    sqr.value = getDecodedString(result[0]);
                else
                    sqr.value = "Nicht verfügbar";
            }
            catch (Exception ex)
            {
                sqr.value = "Nicht auslesbar"; 
                sqr.exception = ex;
            }
            return sqr;
        }

        /// <summary>
        /// Same flow as GetValue, but an octet string is read as a big-endian float through
        /// getAsFloatFromHex. A malformed one throws FormatException, which the catch below turns
        /// into "Nicht auslesbar".
        /// </summary>
        public static SnmpQueryResult GetValueAsFloatFromHex(string ipAddress, string oid, IDataAccess dataAccess, SnmpAuth snmpAuth)
        {
            SnmpQueryResult sqr = new SnmpQueryResult();
            try
            {
                if (string.IsNullOrWhiteSpace(ipAddress) || string.IsNullOrWhiteSpace(oid))
                    return sqr;

                var result = dataAccess.GetValue(ipAddress, oid, snmpAuth);
                if (result.Count > 0)
                    sqr.value = getAsFloatFromHex(result[0]);
                else
                    sqr.value = "Nicht verfügbar";
            }
            catch (Exception ex)
            {
                sqr.value = "Nicht auslesbar";
                sqr.exception = ex;
            }
            return sqr;
        }

        /// <summary>
        /// Same flow as GetValue, but getAsStringFromHex renders an octet string as ASCII text or
        /// as dash-separated hex bytes.
        /// </summary>
        public static SnmpQueryResult GetValueAsStringFromHex(string ipAddress, string oid, IDataAccess dataAccess, SnmpAuth snmpAuth)
        {
            SnmpQueryResult sqr = new SnmpQueryResult();
            try
            {
                if (string.IsNullOrWhiteSpace(ipAddress) || string.IsNullOrWhiteSpace(oid))
                    return sqr;

                var result = dataAccess.GetValue(ipAddress, oid, snmpAuth);
                if (result.Count > 0)
                    sqr.value = getAsStringFromHex(result[0]);
                else
                    sqr.value = "Nicht verfügbar";
            }
            catch (Exception ex)
            {
                sqr.value = "Nicht auslesbar";
                sqr.exception = ex;
            }
            return sqr;
        }

        /// <summary>
        /// Returns every value of one table column joined by newlines, starting with the value at
        /// oid itself. Stepping continues while the second- and third-to-last numbers of each next
        /// OID equal those of oid: starting from 1.3.6.1.2.1.2.2.1.2.1, the OID
        /// 1.3.6.1.2.1.2.2.1.2.2 is appended, while 1.3.6.1.2.1.2.2.1.3.1 ends the loop.
        /// </summary>
        public static SnmpQueryResult GetValuesFromSubtree(string ipAddress, string oid, IDataAccess dataAccess, SnmpAuth snmpAuth)
        {
            SnmpQueryResult sqr = new SnmpQueryResult();
            try
            {
                // These parse calls throw when oid has fewer than three numbers, and that ends in
                // the outer catch.
                int vorletzteZahl = getVorletzteZahlInOid(oid);
                int zweitVorletzteZahl = getZweitVorletzteZahlInOid(oid);
                string oidVar = oid;
                int numErrors = 0;
                string varString = null;
                try
                {
                    var result = dataAccess.GetValue(ipAddress, oidVar, snmpAuth);
                    if (result.Count > 0)
                        varString = getDecodedString(result[0]);
                }
                catch (Exception)
                {
                    varString = "Nicht auslesbar";
                }
                // If the first GET returns no variable the text starts as null, so the appended
                // lines then begin with a leading newline.
                sqr.value = varString;
                ReportMessage reportMessage = dataAccess.InitializeConnection(ipAddress, Lextm.SharpSnmpLib.SnmpType.GetNextRequestPdu);
                IPrivacyProvider privacy = dataAccess.GetEncryption(snmpAuth);
                while (true)
                {
                    try
                    {
                        // Each step asks for the OID after oidVar. Only a successful step advances
                        // oidVar, so a failure retries the same OID.
                        var result = dataAccess.GetNextValue(reportMessage, privacy, ipAddress, oidVar, snmpAuth);
                        if (result.Count > 0)
                        {
                            varString = getDecodedString(result[0]);
                            oidVar = result[0].Id.ToString();
                            numErrors = 0;
                        }
                        else
                            break;
                    }
                    catch (Exception)
                    {
                        varString = "Nicht auslesbar";
                        numErrors++;
                        // Five consecutive failures end the loop. Before that, each failure
                        // appends a "Nicht auslesbar" line, since the unchanged oidVar still
                        // matches the column.
                        if (numErrors >= 5)
                            break;
                    }
                    if (getVorletzteZahlInOid(oidVar) == vorletzteZahl && getZweitVorletzteZahlInOid(oidVar) == zweitVorletzteZahl)
                        sqr.value += "\n" + varString;
                    else
                        break;
                }
            }
            catch (Exception ex)
            {
                sqr.value = "Nicht auslesbar";
                sqr.exception = ex;
            }
            return sqr;
        }


        /// <summary>
        /// Same traversal as GetValuesFromSubtree, but each step becomes its own SnmpQueryWithOid
        /// entry carrying its OID. Failed steps add entries valued "Nicht auslesbar" under the last
        /// good OID.
        /// </summary>
        public static List<SnmpQueryWithOid> GetValuesAndOidsFromSubtree(string ipAddress, string oid, IDataAccess dataAccess, SnmpAuth snmpAuth)
        {
            List<SnmpQueryWithOid> sqrs = new List<SnmpQueryWithOid>();
            try
            {
                int vorletzteZahl = getVorletzteZahlInOid(oid);
                int zweitVorletzteZahl = getZweitVorletzteZahlInOid(oid);
                string oidVar = oid;
                int numErrors = 0;
                string varString = null;
                try
                {
                    var result = dataAccess.GetValue(ipAddress, oidVar, snmpAuth);
                    if (result.Count > 0)
                        varString = getDecodedString(result[0]);
                }
                catch (Exception)
                {
                    varString = "Nicht auslesbar";
                }
                // The first entry holds oid itself, with a null value if the GET returned nothing.
                SnmpQueryWithOid sqr = new SnmpQueryWithOid();
                sqr.oid = oidVar;
                sqr.value = varString;
                sqrs.Add(sqr);
                ReportMessage reportMessage = dataAccess.InitializeConnection(ipAddress, Lextm.SharpSnmpLib.SnmpType.GetNextRequestPdu);
                IPrivacyProvider privacy = dataAccess.GetEncryption(snmpAuth);
                while (true)
                {
                    try
                    {
                        var result = dataAccess.GetNextValue(reportMessage, privacy, ipAddress, oidVar, snmpAuth);
                        if (result.Count > 0)
                        {
                            varString = getDecodedString(result[0]);
                            oidVar = result[0].Id.ToString();
                            numErrors = 0;
                        }
                        else
                            break;
                    }
                    catch (Exception)
                    {
                        varString = "Nicht auslesbar";
                        numErrors++;
                        if (numErrors >= 5)
                            break;
                    }
                    if (getVorletzteZahlInOid(oidVar) == vorletzteZahl && getZweitVorletzteZahlInOid(oidVar) == zweitVorletzteZahl)
                    {
                        sqr = new SnmpQueryWithOid();
                        sqr.oid = oidVar;
                        sqr.value = varString;
                        sqrs.Add(sqr);
                    }
                    else
                        break;
                }
            }
            catch (Exception ex)
            {
                // An exception outside the per-step handlers keeps the entries gathered so far and
                // adds one with the exception, an empty oid and the default value.
                SnmpQueryWithOid sqr = new SnmpQueryWithOid();
                sqr.exception = ex;
                sqrs.Add(sqr);
            }
            return sqrs;
        }


        /// <summary>
        /// Walks the agent from WALK_START_OID until GET-NEXT returns nothing, returns the same OID
        /// again, or fails five times in a row, and logs the start and end. Each line pairs an OID
        /// with the type and value read for it one step earlier, so the loop lags one OID behind
        /// and a final GET adds the last one.
        /// </summary>
        public static SnmpWalk GetWalk(string ipAddressOrHostname, string serialNr, string aliasQueryText, IDataAccess dataAccess, SnmpAuth snmpAuth)
        {
            DateTime startQuery = DateTime.Now;
            // The name is resolved to an IPv4 address for the queries, while the walk record keeps
            // the name as given.
            string ipAddress = Network.getIPv4ByName(ipAddressOrHostname);
            TextLog.AddMessage(100, "Beginne Walk für IP-Adresse " + ipAddress + "...");
            SnmpWalk snmpWalk = new SnmpWalk(ipAddressOrHostname, serialNr, startQuery, aliasQueryText);
            string oidQueryString = WALK_START_OID;
            int numErrors = 0;
            string varType = null;
            string varString = null;

            //1.Anlauf
            try
            {
                // The type and value of the start OID are held back here and written as the first
                // walk line by the loop below.
                var result = dataAccess.GetValue(ipAddress, oidQueryString, snmpAuth);
                if (result.Count > 0)
                {
                    varType = result[0].Data.TypeCode.ToString();
                    varString = getDecodedString(result[0]);
                }
            } //in Sensoren mit SNMPv3 führt der Walk beim SNMP-Pin zum Absturz , dann versuchen einen Eintrag tiefer zu gehen
            catch (Exception)
            {
                oidQueryString = SNMP_ENABLED_DEVICE_OID;
                try
                {
                    var result = dataAccess.GetValue(ipAddress, oidQueryString, snmpAuth);
                    if (result.Count > 0)
                    {
                        varType = result[0].Data.TypeCode.ToString();
                        varString = getDecodedString(result[0]);
                    }
                }
                catch (Exception)
                {
                    varType = "Abfragefehler";
                    varString = "Nicht auslesbar";
                }
            }

            //dann Walk starten
            ReportMessage reportMessage = dataAccess.InitializeConnection(ipAddress, Lextm.SharpSnmpLib.SnmpType.GetNextRequestPdu);
            IPrivacyProvider privacy = dataAccess.GetEncryption(snmpAuth);
            while (true)
            {
                // A new line is made on each pass, and the finally block adds it even on a break.
                // An empty reply therefore adds a line with every field null, and a failed step
                // adds one with no OID.
                SnmpWalk.QueryResult qr = new SnmpWalk.QueryResult();
                try
                {
                    var result = dataAccess.GetNextValue(reportMessage, privacy, ipAddress, oidQueryString, snmpAuth);
                    if ((result != null) && (result.Count > 0))
                    {
                        // The line takes the pending type and value of the OID just asked about.
                        // The reply's data then becomes pending for the OID the reply names.
                        qr.oid = oidQueryString;
                        qr.type = varType;
                        qr.value = varString;
                        varType = result[0].Data.TypeCode.ToString();
                        varString = getDecodedString(result[0]);
                        string oidQueryStringNext = result[0].Id.ToString();
                        // An agent that answers with the same OID would loop forever, so a
                        // repeated OID ends the walk.
                        if (oidQueryStringNext != oidQueryString)
                            oidQueryString = oidQueryStringNext;
                        else
                        {
                            TextLog.AddMessage(100, "Endlos-Walk abgebrochen für IP-Adresse " + ipAddress);
                            break;
                        }
                        numErrors = 0;
                    }
                    else
                        break;
                }
                catch (Exception)
                {
                    qr.type = "Abfragefehler";
                    qr.value = "Nicht auslesbar";
                    numErrors++;
                    // A failure does not advance oidQueryString, so the same OID is retried until
                    // five consecutive failures end the walk.
                    if (numErrors >= 5)
                        break;
                }
                finally
                {
                    snmpWalk.walkLines.Add(qr);
                }
            }
            // The loop held back the value of the last OID it reached, so that OID is read once
            // more with a plain GET and added as the final line.
            SnmpWalk.QueryResult lastQR = new SnmpWalk.QueryResult();
            try
            {
                var result = dataAccess.GetValue(ipAddress, oidQueryString, snmpAuth);
                if (result.Count > 0)
                {
                    lastQR.oid = oidQueryString;
                    lastQR.type = result[0].Data.TypeCode.ToString();
                    lastQR.value = getDecodedString(result[0]);
                }
            }
            catch (Exception)
            {
                lastQR.type = "Abfragefehler";
                lastQR.value = "Nicht auslesbar";
            }
            finally
            {
                snmpWalk.walkLines.Add(lastQR);
            }
            TextLog.AddMessage(100, "Walk für IP-Adresse " + ipAddress + " beendet.");
            return snmpWalk;
        }
    }
}
