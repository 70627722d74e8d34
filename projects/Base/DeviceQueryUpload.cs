using System;
using System.Collections.Generic;

namespace Base
{
    public class DeviceQueryUpload
    {
        public string serialNr;                // required for distinction between devices
        public string ipAddress;               // "192.168.22.101" // required for distinction between devices
        public string mibDeviceIdentifier;         // required for getting the MibDevice when Device gets downloaded
        public string mibFileDatumStr;               // required for getting the MibDevice when Device gets downloaded in the correct version
        public DateTime abfrageDatum = Definitions.NEVER;
        public string aliasQueryText;
        public List<ValueQueryUpload> valueQueryResultListe;    // the number of entries is dependent on mibDevice parameters and is collected by a geraeteabfrage from the device

        public DeviceQueryUpload(string serialNr, string ipAddress, string mibDeviceIdentifier, DateTime? mibFileDatum, string aliasQueryText, DateTime abfrageDatum, List<ValueQueryUpload> queryResults)
        {
            this.serialNr = serialNr;
            this.ipAddress = ipAddress;
            this.mibDeviceIdentifier = mibDeviceIdentifier;
            this.aliasQueryText = aliasQueryText;
            // mibFileDatumStr uses the default de-DE format. For example, 5 March 2016 14:07:09
            // becomes "05.03.2016 14:07:09". A null date leaves the field null.
            this.abfrageDatum = abfrageDatum;
            if (mibFileDatum.HasValue)
                this.mibFileDatumStr = mibFileDatum.Value.ToString(Definitions.deDE);
            // The list is kept by reference, not copied.
            valueQueryResultListe = queryResults;
        }

        // necessary because case of filling out Valuequery during Heartbeat !!!
        public DeviceQueryUpload(DeviceQueryUpload src, List<ValueQueryUpload> queryResults)
        {
            // Copies every field of src except the result list, which is replaced by queryResults.
            // src keeps its own list.
            this.serialNr = src.serialNr;
            this.ipAddress = src.ipAddress;
            this.mibDeviceIdentifier = src.mibDeviceIdentifier;
            this.aliasQueryText = src.aliasQueryText;
            this.abfrageDatum = src.abfrageDatum;
            this.mibFileDatumStr = src.mibFileDatumStr;
            valueQueryResultListe = queryResults;
        }
    }
}
