/*
 * Holds SNMP credentials in SnmpAuth, either a community string or a set of v3 user settings, and
 * turns '#' color strings into WPF colors in ColorHelper.
 */
using System;
using System.Windows.Media;

namespace Base
{
    public class SnmpAuth
    {
        public string userName;
        public byte authProtokoll;    //0 - noAuth
        public string authPassword;
        public byte privacyProtokoll;
        public string privacyPassword;

        public string contextName = String.Empty;

        public SnmpAuth() { }

        /// <summary>
        /// Community-string form: the community goes into userName and every v3 field is cleared,
        /// with contextName set to null rather than the empty default.
        /// </summary>
        public SnmpAuth(string communityString)
        {
            userName = communityString;
            contextName = null;
            authProtokoll = 0;
            authPassword = null;
            privacyProtokoll = 0;
            privacyPassword = null;
        }

        public SnmpAuth(string snmpUserName, string snmpContextName, byte snmpAuthProtokoll, string snmpAuthPassword, byte snmpPrivacyProtokoll, string snmpPrivacyPassword)
        {
            userName = snmpUserName;
            // Blank or whitespace context names are stored as empty, so this constructor never
            // leaves contextName null.
            contextName = String.IsNullOrWhiteSpace(snmpContextName) ? String.Empty : snmpContextName;
            authProtokoll = snmpAuthProtokoll;
            authPassword = snmpAuthPassword;
            privacyProtokoll = snmpPrivacyProtokoll;
            privacyPassword = snmpPrivacyPassword;
        }
    }



    public static class ColorHelper
    {
        public static Color getColorFromString(string colorString)
        {
            if (string.IsNullOrWhiteSpace(colorString))
            {
                return Colors.Transparent;
            }

            Color retval = Colors.Transparent;

            // Only strings that start with '#' are parsed. Named colors such as "Red", and hex
            // strings that fail to parse, both give Transparent.
            if (colorString.StartsWith("#"))
            {
                try
                {
                    retval = (Color)System.Windows.Media.ColorConverter.ConvertFromString(colorString);
                }
                catch (Exception)
                {
                }
            }

            return retval;
        }
    }
}
