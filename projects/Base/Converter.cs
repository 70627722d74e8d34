/*
 * WPF value converters that turn stored values into display text for bindings.
 * Bool2StringConverter picks text from a bool and a pipe-separated parameter. The two Mib
 * converters map byte codes to fixed labels through switches, while the last two delegate to
 * GalsaRo.DataAccessFactory and the Definitions enums. All are one-way: ConvertBack throws
 * NotSupportedException or returns the value unchanged. Each Convert catches exceptions, so a bad
 * value yields fallback text or null instead of breaking the binding.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Base
{
    /// <summary>
    /// Maps a bool to text chosen by the converter parameter.
    /// </summary>
    public class Bool2StringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value!=null)
            {
                try
                {
                    // A null value skips straight to the fallback. A non-bool value or a
                    // non-string parameter makes a cast throw, which is caught, so both also end
                    // in "unbekannt".
                    bool boolValue = (bool)value;

                    // Without a parameter, true shows as "x" and false as an empty string.
                    string texts = "x";

                    if (parameter != null)
                    {
                        texts = (string)parameter;
                    }

                    if (texts.Contains("|"))
                    {
                        // With parameter "yes|no", true gives "yes" and false gives "no".
                        // RemoveEmptyEntries makes "yes|" one part and "a|b|c" three, and any
                        // count other than two falls through to "unbekannt".
                        string[] parts = texts.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);

                        if (parts.Count()==2)
                        {
                            string trueText = parts[0];
                            string falseText = parts[1];

                            if (boolValue)
                            {
                                return trueText;
                            }
                            else
                            {
                                return falseText;
                            }
                        }
                    }
                    else
                    {
                        // A parameter with no pipe is the text for true; for example, "on" gives
                        // "on" for true and an empty string for false.
                        if (boolValue)
                        {
                            return texts;
                        }
                        else
                        {
                            return string.Empty;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return "unbekannt";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }


    /// <summary>
    /// Maps a query method byte to a fixed label; all codes 0 to 10 have one, and any other code
    /// gives null.
    /// </summary>
    public class MibValueQueryMethod2StringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value != null)
                {
                    if (value != "")
                    {
                        // Unboxing to byte only works for a boxed byte. An int or a string throws
                        // InvalidCastException, and the catch shows that exception's message as
                        // the label.
                        switch ((byte)value)
                        {
                            case 2: return "Kombiniert";
                            case 1: return "HTML-Parser";
                            case 4: return "Fehlerstatus (HTML-Parser)";

                            case 0: return "SNMP";
                            case 3: return "Fehlerstatus (SNMP)";

                            case 5: return "SNMP (Subtree)";
                            case 6: return "SNMP (OIDs als HEX-Werte und Operatoren)";
                            case 7: return "SNMP (Subtree aufaddieren)";
                            case 8: return "SNMP (OIDs und Operatoren)";
                            case 9: return "SNMP (HEX-Strings z.B. MAC-Adressen)";
                            case 10: return "SNMP (Suche nach Text in Subtree)";
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                return exc.Message;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        #endregion
    }


    /// <summary>
    /// Follows the same pattern for value type codes. Every code from 0 to 21 has a label, and any
    /// other gives null.
    /// </summary>
    public class MibValueTyp2StringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value != null)
                {
                    if (value != "")
                    {
                        // Cases are grouped by topic rather than by number, so check the whole
                        // switch for a free code before adding one.
                        switch ((byte)value)
                        {
                            case 0: return "<ohne>";

                            case 1: return "Zählerstand (Gesamtseiten)";
                            case 6: return "Zählerstand (s/w)";
                            case 7: return "Zählerstand (Farbe)";
                            case 8: return "Zählerstand (Scans)";
                            case 9: return "Zählerstand (Druck-Gesamtseiten, ohne Kopien)";
                            case 12: return "Status";

                            case 4: return "Standort";
                            case 2: return "Seriennummer";
                            case 3: return "System-Id";
                            case 10: return "Toner (s/w)";
                            case 11: return "Toner (Farbe)";
                            case 13: return "Verbrauchsmaterial";
                            case 5: return "Ansprechpartner";
                            case 14: return "Displaymeldung";
                            case 15: return "MAC-Adresse";
                            case 16: return "Zählerstand (Scans Farbe, ohne Kopien)";
                            case 17: return "Zählerstand (Scans s/w, ohne Kopien)";

                            case 21: return "Zählerstand A3 (Farbe)";
                            case 19: return "Zählerstand A3 (s/w)";
                            case 20: return "Zählerstand A4 (Farbe)";
                            case 18: return "Zählerstand A4 (s/w)";
                        }
                    }
                }
            }
            catch(Exception exc)
            {
                return exc.Message;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        #endregion
    }
}


namespace Base
{
    public class DatenAbfrage2StringConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Gives a datenAbfrage code as its access names it, e.g. "SNMP V1"; unknown codes give null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // System.Convert.ToByte accepts any convertible value from 0 to 255, so a boxed
                // int works here, unlike the byte casts above. A null value converts to 0, while
                // 256 throws OverflowException, which is caught and gives null.
                return GalsaRo.DataAccessFactory.GetDataAccess(System.Convert.ToByte(value)).GetAbfragemethode();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }


    public class SnmpProtokoll2StringConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Gives an SNMPv3 protocol code as its Definitions name, e.g. "SHA1": the parameter "priv"
        /// names a privacy protocol, any other an auth protocol; unknown codes give null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // string.Equals(object) is false for a null or non-string parameter, so those
                // select the auth enum.
                Type protokolle = "priv".Equals(parameter) ? typeof(Definitions.SnmpPrivacyProtokoll) : typeof(Definitions.SnmpAuthProtokoll);
                // Enum.GetName returns null instead of throwing for a number with no enum member;
                // the catch covers values that ToInt32 cannot convert.
                return Enum.GetName(protokolle, System.Convert.ToInt32(value));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
