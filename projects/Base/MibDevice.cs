using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace Base
{
    /// <summary>
    /// One device type from a .mib file: how it is recognised by its alias answers and which values
    /// are read from it.
    /// </summary>
    public class MibDevice
    {
        public string hersteller;
        public string name;
        /// <summary>
        /// One search term a line; see MibDeviceManager.getMibDeviceUeberAlias for the forms.
        /// </summary>
        public string snmpResponseSearchStr = string.Empty;
        public bool istAllgemein = false;
        public DateTime? mibFileDatum;
        public List<MibValue> mibValuesArray = new List<MibValue>();

        public string getIdentifier()
        {
            return hersteller + " " + name;
        }

        /// <summary>
        /// How MelveNia's device type list shows it.
        /// </summary>
        public override string ToString()
        {
            return getIdentifier();
        }

        /// <summary>
        /// The value of type SerienNr, null when the device type has none.
        /// </summary>
        public MibValue getSerialNrMibValue()
        {
            return mibValuesArray.FirstOrDefault(v => v.type == (byte)Definitions.MibValueTyp.SerienNr);
        }

        public MibDevice getDeepCopy()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(MibDevice));
            using (MemoryStream ms = new MemoryStream())
            {
                serializer.Serialize(ms, this);
                ms.Position = 0;
                return (MibDevice)serializer.Deserialize(ms);
            }
        }
    }

    /// <summary>
    /// One value of a device type. method selects how it is read (TYPE_*, the codes of
    /// Definitions.MibValueQueryMethod), type what it is (Definitions.MibValueTyp).
    /// </summary>
    public class MibValue
    {
        public const byte TYPE_SNMP_GET_V1 = 0;
        public const byte TYPE_HTML = 1;
        public const byte TYPE_CALCULATE_FORMULA_WITH_OP_AS_STATIC_VALUES = 2;
        public const byte TYPE_SNMP_GET_V3 = 3;
        public const byte TYPE_HTML_WITH_FORM = 4;
        public const byte TYPE_SNMP_GET_NEXT_V1 = 5;
        public const byte TYPE_CALCULATE_FORMULA_WITH_OID_AS_OPERATORS_VALUE_TO_VALUE = 6;
        public const byte TYPE_SUM_LIKE_OIDS = 7;
        public const byte TYPE_CALCULATE_FORMULA_WITH_OID_AS_OPERATORS_VALUE_TO_STRING = 8;
        public const byte TYPE_COMBINE_HEX_VALUES_TO_TEXT = 9;
        public const byte TYPE_FIND_OID = 10;

        public string name = string.Empty;
        public byte method;
        public byte type;
        public string queryString = string.Empty;
        public string maxValue = string.Empty;
        public string htmlUrl = string.Empty;
        public string htmlSearchStrEnd = string.Empty;
        public string searchStr1 = string.Empty;
        public byte searchStrFoundAction1;
        public string searchStr2 = string.Empty;
        public byte searchStrFoundAction2;
        public string searchStr3 = string.Empty;
        public byte searchStrFoundAction3;
        public int tonerThreshold = 0;
        public bool istFuerSwReports = false;
        public bool istFuerFarbReports = false;
        public double reportFaktor = 1;
        public string bestNr = string.Empty;
        public string artikelNr = string.Empty;
        public string capacity = string.Empty;
        public bool directUpload;
        public bool istUnsichtbar = false;
        public bool istBestellungDeaktiviert = false;
        /// <summary>
        /// In minutes.
        /// </summary>
        public int updateInterval = 60;

        // State of the collector's queries, saved with the device list.
        public DateTime? lastQueried;
        public string lastValue;
        public int numQueries = 0;
    }

    public class MibIO
    {
        /// <summary>
        /// Reads an encrypted .mib file; null when that fails.
        /// </summary>
        public static MibDevice readEncryptedConfig(string fileName)
        {
            MibDevice md = null;

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(MibDevice));
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    Rijndael rijndael = Rijndael.Create();
                    CryptoStream stream = new CryptoStream(fs, rijndael.CreateDecryptor(LicenceManager.a1B2c3D4e5F6g7H7, LicenceManager.a1B2c3D4e5F6g7H8), CryptoStreamMode.Read);
                    md = (MibDevice)serializer.Deserialize(stream);
                    rijndael.Clear();
                    stream.Close();
                }
            }
            catch (Exception)
            {
                md = null;
            }

            return md;
        }
    }
}
