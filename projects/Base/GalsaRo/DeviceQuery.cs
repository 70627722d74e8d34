/*
 * Decides which of a device's MIB values are due for polling and turns one polling round into an
 * upload record. GetAbzufragendeGeraetewerte picks the due values by each value's own interval.
 * QueryMibValues reads them over SNMP, updates their lastQueried, lastValue and numQueries in
 * place, and returns an upload only when the device's serial number can be read.
 * QueryUnknownDeviceAccordingToInterval produces an upload without values at most once per 60
 * minutes per device. Every due check goes through HasIntervalPassed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;

namespace GalsaRo
{
    public class DeviceQuery
    {
        public static IEnumerable<MibValue> GetAbzufragendeGeraetewerte(MibDevice mibDevice, DateTime abfrageZeitpunkt)
        {
            // A null device gives null, not an empty list.
            if (mibDevice == null)
                return null;
            List<MibValue> abzufragendeGeraetewerte = new List<MibValue>();
            foreach (MibValue mibValue in mibDevice.mibValuesArray)
            {
                // updateInterval is read as minutes, and a value that was never queried
                // (lastQueried null) is always due.
                if (HasIntervalPassed(abfrageZeitpunkt, mibValue.lastQueried, TimeSpan.FromMinutes(mibValue.updateInterval)))
                    abzufragendeGeraetewerte.Add(mibValue);
            }
            return abzufragendeGeraetewerte;
        }

        public static DeviceQueryUpload QueryUnknownDeviceAccordingToInterval(Device device, DateTime abfrageZeitpunkt)
        {
            string ipAddress = device.ipAddress;
            string aliasQueryText = device.aliasQueryText;
            // Uses the device's own lastQueried with a fixed 60-minute interval. Stamping it here
            // makes any later call within the hour return null.
            if (HasIntervalPassed(abfrageZeitpunkt, device.lastQueried, TimeSpan.FromMinutes(60)))
            {
                device.lastQueried = abfrageZeitpunkt;
                List<ValueQueryUpload> deviceValues = new List<ValueQueryUpload>();
                // The serial number is the literal "unbekannt", and no MIB identifier, MIB date or
                // values are sent.
                return new DeviceQueryUpload("unbekannt", ipAddress, null, null, aliasQueryText, abfrageZeitpunkt, deviceValues);
            }
            return null;
        }

        public static DeviceQueryUpload QueryMibValues(Device device, IEnumerable<MibValue> abzufragendeGeraetewerte, DateTime abfrageZeitpunkt)
        {
            // An unsupported datenAbfrage code throws here, before any value is counted or
            // queried.
            IDataAccess dataAccess = DataAccessFactory.GetDataAccess(device.datenAbfrage);
            List<ValueQueryUpload> deviceValues = new List<ValueQueryUpload>();
            foreach (MibValue mibValue in abzufragendeGeraetewerte)
            {
                // numQueries counts attempts since the last recorded result, and it is what lets a
                // failing value be retried in later rounds.
                mibValue.numQueries++;
                SnmpQueryResult sqr = MibValueQuery.QueryValue(device.ipAddress, mibValue, dataAccess, device.snmpAuth);
                // An article number that looks like an OID is replaced by the value read from that
                // OID once the read succeeds, so it is read until then.
                if (mibValue.artikelNr != null && (mibValue.artikelNr.StartsWith(SnmpBase.SNMP_OID_START) || mibValue.artikelNr.StartsWith("." + SnmpBase.SNMP_OID_START)))
                {
                    SnmpQueryResult result = SNMP_sharp.GetValue(device.ipAddress, mibValue.artikelNr, dataAccess, device.snmpAuth);
                    if (result.exception == null)
                        mibValue.artikelNr = result.value;
                }
                bool valueQueryOK = true;
                string errorMessage = string.Empty;
                if (sqr.exception != null)
                {
                    errorMessage = sqr.exception.Message;
                    valueQueryOK = false;
                }
                // A failed read is not recorded and keeps its old lastQueried, so it is due again
                // next round. Once numQueries exceeds 3, it is recorded with its error message
                // anyway. Example: failures in rounds 1 to 3 leave numQueries at 3; the fourth
                // failure makes it 4, so the result is uploaded and the counter reset.
                if (valueQueryOK || mibValue.numQueries > 3)
                {
                    // Direct-upload values are sent only when they differ from the last recorded
                    // value, while lastValue below is updated either way.
                    if (mibValue.directUpload)
                    {
                        if (mibValue.lastValue != sqr.value)
                            deviceValues.Add(new ValueQueryUpload(sqr.value, mibValue, errorMessage));
                    }
                    else
                        deviceValues.Add(new ValueQueryUpload(sqr.value, mibValue, errorMessage));
                    mibValue.lastQueried = abfrageZeitpunkt;
                    mibValue.lastValue = sqr.value;
                    mibValue.numQueries = 0;
                }
            }
            bool deviceQueryOK = true;
            // With nothing to upload, the serial number is not queried and null is returned.
            if (deviceValues.Any())
            {
                string serialNr = MibDeviceQuery.QuerySerialNr(device.ipAddress, device.mibDevice.getSerialNrMibValue(), dataAccess, device.snmpAuth);
                // Without a serial number nothing is uploaded and all queried values become due
                // again next time; a direct-upload value that was to be sent counts as changed then.
                if (string.IsNullOrWhiteSpace(serialNr))
                    deviceQueryOK = false;
                if (deviceQueryOK)
                    return new DeviceQueryUpload(serialNr, device.ipAddress, GetMibIdentifier(device.mibDevice), GetMibDatum(device.mibDevice), device.aliasQueryText, abfrageZeitpunkt, deviceValues);
                else
                {
                    foreach (MibValue mibValue in abzufragendeGeraetewerte)
                    {
                        mibValue.lastQueried = null;
                        // Values are matched to upload entries by name.
                        if (deviceValues.Any(v => v.wertName == mibValue.name))
                            mibValue.lastValue = null;
                    }
                }
            }
            return null;
        }

        private static string GetMibIdentifier(MibDevice mibDevice)
        {
            if (mibDevice != null)
                return mibDevice.getIdentifier();
            return null;
        }

        private static DateTime? GetMibDatum(MibDevice mibDevice)
        {
            if (mibDevice != null)
                return mibDevice.mibFileDatum;
            return null;
        }

        /// <summary>
        /// Only a strictly longer span counts. With a 5-minute interval and the last query at
        /// 10:00, a check at 10:05 gives false and one at 10:05:01 gives true.
        /// </summary>
        public static bool HasIntervalPassed(DateTime abfrageZeitpunkt, DateTime? lastQuery, TimeSpan updateInterval)
        {
            // Subtracting a null lastQuery yields null, which is treated as never queried and so
            // always due.
            TimeSpan? durationSinceLastQuery = abfrageZeitpunkt - lastQuery;
            if (durationSinceLastQuery == null)
                return true;
            if (durationSinceLastQuery > updateInterval)
                return true;
            return false;
        }
    }
}
