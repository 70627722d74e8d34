/*
 * Shared helpers for the SNMP readers: fixed OIDs, protocol codes, parsing numbers out of dotted
 * OIDs, and turning a returned Variable into text. Octet strings are decoded with fallbacks: the
 * library's own text first, then code page 1252 and UTF-8. The first result with no characters
 * matched by StringHelper.invalidCharsRegex is kept. The hex helpers skip the first two bytes of
 * the Variable's raw bytes and read the rest either as a big-endian float or as ASCII text.
 */
using GalsaRo;
using Lextm.SharpSnmpLib;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Base
{
    public class SnmpBase
    {

        /// <summary>
        /// Public so DeviceQuery can recognize article numbers that are OIDs, with or without a
        /// leading dot.
        /// </summary>
        public static string SNMP_OID_START = "1.3.6.1";

        /// <summary>
        /// GetAliasValues reads these two OIDs, and GetWalk falls back to the first one when the
        /// GET at WALK_START_OID fails.
        /// </summary>
        protected static string SNMP_ENABLED_DEVICE_OID = "1.3.6.1.2.1.1.1.0";
        protected static string SNMP_ENABLED_DEVICE_OID2 = "1.3.6.1.2.1.25.3.2.1.3.1";
        protected static string WALK_START_OID = "1.3.6.1.2.1";
        protected static int retries = 3;

        /// <summary>
        /// The codes of Definitions.SnmpAuthProtokoll and SnmpPrivacyProtokoll that SnmpV3 switches on.
        /// </summary>
        protected const byte AUTH_PROT_MD5 = (byte)Definitions.SnmpAuthProtokoll.MD5;
        protected const byte AUTH_PROT_SHA1 = (byte)Definitions.SnmpAuthProtokoll.SHA1;
        protected const byte AUTH_PROT_SHA256 = (byte)Definitions.SnmpAuthProtokoll.SHA256;
        protected const byte AUTH_PROT_SHA384 = (byte)Definitions.SnmpAuthProtokoll.SHA384;
        protected const byte AUTH_PROT_SHA512 = (byte)Definitions.SnmpAuthProtokoll.SHA512;
        protected const byte PRIV_PROT_DES = (byte)Definitions.SnmpPrivacyProtokoll.DES;
        protected const byte PRIV_PROT_TRIPLE_DES = (byte)Definitions.SnmpPrivacyProtokoll.TripleDES;
        protected const byte PRIV_PROT_AES128 = (byte)Definitions.SnmpPrivacyProtokoll.AES128;
        protected const byte PRIV_PROT_AES192 = (byte)Definitions.SnmpPrivacyProtokoll.AES192;
        protected const byte PRIV_PROT_AES256 = (byte)Definitions.SnmpPrivacyProtokoll.AES256;
        protected static int timeOut = 1000;
        /// <summary>
        /// getDecodedString tries these in this order when the library's text contains invalid
        /// characters.
        /// </summary>
        private static List<Encoding> encodings = new List<Encoding> { Encoding.GetEncoding(1252), Encoding.UTF8 };

        /// <summary>
        /// An empty list gives an empty string. Otherwise the values, failure markers included, are
        /// passed to StringHelper.appendWithSeparator with ", ".
        /// </summary>
        public static string getCombinedAlias(List<SnmpQueryResult> aliasQueryResults)
        {
            var aliasStrings = from aqr in aliasQueryResults select aqr.value;
            if (aliasStrings.Any())
                return StringHelper.appendWithSeparator(string.Empty, aliasStrings, ", ");
            else
                return string.Empty;
        }
        /// <summary>
        /// The OID helpers count numbers from the right: for 1.3.6.1.2.1.2.2.1.2.7 the last is 7,
        /// getVorletzteZahlInOid gives 2 and getZweitVorletzteZahlInOid gives 1. A non-numeric part
        /// throws FormatException, and too few dots make Substring throw.
        /// </summary>
        public static int getLetzteZahlInOid(string oid)
        {
            int fromidx = oid.LastIndexOf('.');
            return int.Parse(oid.Substring(fromidx + 1));
        }

        public static int getZweitVorletzteZahlInOid(string oid)
        {
            int fromidx = oid.LastIndexOf('.');
            string withoutLast = oid.Substring(0, fromidx);
            fromidx = withoutLast.LastIndexOf('.');
            string withoutLastTwo = withoutLast.Substring(0, fromidx);
            fromidx = withoutLastTwo.LastIndexOf('.');
            return int.Parse(withoutLastTwo.Substring(fromidx + 1));
        }

        public static int getVorletzteZahlInOid(string oid)
        {
            int fromidx = oid.LastIndexOf('.');
            string withoutLast = oid.Substring(0, fromidx);
            fromidx = withoutLast.LastIndexOf('.');
            return int.Parse(withoutLast.Substring(fromidx + 1));
        }

        protected static string getDecodedString(Variable result)
        {
            string returnStr = result.Data.ToString();
            // Only octet strings are re-decoded; other types keep the library's text.
            if (result.Data.TypeCode == SnmpType.OctetString)
            {
                byte[] bytes = result.Data.ToBytes();
                returnStr = result.Data.ToString();

                // If neither encoding yields clean text, the UTF-8 attempt is returned.
                if (containsInvalidChars(returnStr))
                {
                    foreach (Encoding enc in encodings)
                    {
                        returnStr = getDecodedString(bytes, enc);
                        if (!containsInvalidChars(returnStr))
                            return returnStr;
                    }
                }
            }

            return returnStr;
        }

        protected static string getDecodedString(byte[] bytes, Encoding enc)
        {
            return getTrimmedString(enc.GetString(bytes));
        }

        /// <summary>
        /// Drops the first two characters, just as the hex helpers skip the first two raw bytes.
        /// Strings of two characters or fewer are returned unchanged.
        /// </summary>
        protected static string getTrimmedString(string input)
        {
            if (input.Length > 2)
                return input.Substring(2);
            else
                return input;
        }


        protected static string getAsFloatFromHex(Variable result)
        {
            if (result.Data.TypeCode == SnmpType.OctetString)
            {
                byte[] bytes = result.Data.ToBytes();
                // Example: raw bytes 3F 80 00 00 after the two skipped bytes give "3F800000" and
                // the float 1.
                string hexString = BitConverter.ToString(bytes.Skip(2).ToArray()).Replace("-", "");
                return convertHexToFloat(hexString).ToString();
            }

            return result.Data.ToString();
        }

        protected static string getAsStringFromHex(Variable result)
        {
            if (result.Data.TypeCode == SnmpType.OctetString)
            {
                byte[] raw = result.Data.ToBytes();
                return convertHexToString(raw);
            }

            return result.Data.ToString();
        }

        protected static string convertHexToString(byte[] raw)
        {
            // Fewer than two raw bytes make the array size negative, and the allocation throws.
            byte[] dest = new byte[raw.Length - 2];
            Array.Copy(raw, 2, dest, 0, dest.Length);

            bool isAscii = true;
            string returnString = Encoding.UTF8.GetString(dest);
            for (int i = 0; i < returnString.Length; i++)
            {
                // Any decoded character at or above 128 switches the output to BitConverter's
                // dash-separated hex, such as "C3-A4". Otherwise the bytes are returned as ASCII
                // text.
                if (returnString[i] >= 128)
                    isAscii = false;
            }
            if (!isAscii)
                return BitConverter.ToString(dest);
            else
                return Encoding.ASCII.GetString(dest);
        }

        protected static float convertHexToFloat(string hexVal)
        {
            try
            {

                int hexInt = 0;
                int index = 0;
                byte[] bytes = new byte[4];
                // Each pair of hex digits fills one byte, first pair first. More than eight digits
                // or an odd count throws and is rethrown as FormatException, while fewer digits
                // leave trailing zero bytes.
                for (hexInt = 0; hexInt <= hexVal.Length - 1; hexInt += 2)
                {
                    bytes[index] = byte.Parse(hexVal[hexInt].ToString() + hexVal[hexInt + 1].ToString(), NumberStyles.HexNumber);
                    index++;
                }
                Array.Reverse(bytes); // flip big-endian(BE) to little-endian(LE)

                // finally convert us some hex
                return BitConverter.ToSingle(bytes, 0);
            }
            catch (Exception ex)
            {
                throw new FormatException("The supplied hex value is either empty or in an incorrect format.  Use the following format: 00000000", ex);
            }
        }

        protected static bool containsInvalidChars(string input)
        {
            return Regex.IsMatch(input, StringHelper.invalidCharsRegex);
        }
    }
}
