using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Base.Helpers
{
    /// <summary>
    /// Parses numbers written with either German or US separators by looking at where dots and
    /// commas appear.
    /// </summary>
    public class NumberHelper
    {
        public enum PunktTyp
        {
            KeineZahl,
            OhnePunkt,
            Dezimaltrennzeichen,
            Tausendertrennzeichen
        }
        
        /// <summary>
        /// Rounds up, not to nearest: "2,1" gives 3 and "-2,9" gives -2.
        /// </summary>
        public static int? convertToInt(string input)
        {
            double? basisWert = convertToDouble(input);
            if (basisWert != null)
             return (int) Math.Ceiling(basisWert.Value);
            return null;
        }

        /// <summary>
        /// Decides what a lone dot means in a string of digits and dots only, with an optional
        /// leading minus. "1.234" is a thousands separator, "1.5" and "1.25" are decimal,
        /// "0.123" and "12345.678" fall back to OhnePunkt, and "1.2.3" with several dots is thousands.
        /// </summary>
        private static PunktTyp InterpretDecimalDot(string input)
        {
            // regex prüfung
            if (!Regex.IsMatch(input, @"^-?[\d\.]+$"))
                return PunktTyp.KeineZahl;

            var punkte = input.Split('.');
            if (punkte.Length == 1)
                return PunktTyp.OhnePunkt;
            if (punkte.Length > 2)
                return PunktTyp.Tausendertrennzeichen;
            var front = punkte[0].TrimStart('-');
            var back = punkte[1];
            // A three-digit tail after a front of up to three digits is read as thousands, so
            // "1.234" means 1234, not 1.234; a front of zero ("0.123") is no thousands group.
            if (back.Length == 3 && front.Length <= 3 && front.TrimStart('0') != "")
                return PunktTyp.Tausendertrennzeichen;
            if (back.Length <= 2)
                return PunktTyp.Dezimaltrennzeichen;
            return PunktTyp.OhnePunkt;
        }

        /// <summary>
        /// Returns null for null, unparseable or non-numeric input. When both separators occur,
        /// whichever comes last is taken as the decimal mark: "1,234.5" reads as US, "1.234,5" as
        /// German.
        /// </summary>
        public static double? convertToDouble(string input)
        {
            // Format bestimmen
            double numberDouble = 0;
            if (input != null)
            {
                input = input.Trim();
                if (input.Contains(",") && input.Contains(".") && input.IndexOf(",") < input.IndexOf("."))
                {
                    // Zahl in amerikanischem Format lesen
                    if (double.TryParse(input, NumberStyles.Number, new CultureInfo("en-US"), out numberDouble))
                    {
                        return numberDouble;
                    }
                }
                else
                {
                    if (input.Contains(".") && input.Contains(",") && input.IndexOf(".") < input.IndexOf(","))
                    {
                        // Zahl in deutschem Format lesen
                        if (double.TryParse(input, NumberStyles.Number, new CultureInfo("de-DE"), out numberDouble))
                        {
                            return numberDouble;
                        }
                    }
                    else
                    {
                        // A comma alone is always decimal: "1,234" gives 1.234.
                        if (input.Contains(",") && !input.Contains("."))
                        {
                            // Zahl in deutschem Format lesen
                            if (double.TryParse(input, NumberStyles.Number, new CultureInfo("de-DE"), out numberDouble))
                            {
                                return numberDouble;
                            }
                        }
                        else
                        {
                            if (input.Contains(".") && !input.Contains(","))
                            {
                                // Was interpretiere ich beim Punkt
                                PunktTyp punktInterpretation = InterpretDecimalDot(input);
                                switch (punktInterpretation)
                                {
                                    case PunktTyp.Dezimaltrennzeichen:
                                        // Zahl mit Dezimaltrennzeichen lesen (amerikanisch)
                                        if (double.TryParse(input, NumberStyles.Number, new CultureInfo("en-US"), out numberDouble))
                                        {
                                            return numberDouble;
                                        }
                                        break;
                                    case PunktTyp.Tausendertrennzeichen:
                                        // Puntk wird als Tausendertrennzeichen interpretiert und damit die Zahl eingelesen
                                        if (double.TryParse(input, NumberStyles.Number, new CultureInfo("de-DE"), out numberDouble))
                                        {
                                            return numberDouble;
                                        }
                                        break;
                                    // The dot is no thousands separator here, so it is read as
                                    // the decimal mark: "12345.678" gives 12345.678.
                                    case PunktTyp.OhnePunkt:
                                        // Zahl ohne Punkt lesen
                                        if (double.TryParse(input, NumberStyles.Number, new CultureInfo("en-US"), out numberDouble))
                                        {
                                            return numberDouble;
                                        }
                                        break;
                                    case PunktTyp.KeineZahl:
                                        // Text ist nicht einlesbar
                                        return null;
                                    default:
                                        return null;
                                }
                            }
                            else
                            {
                                // Reached for input with no dot or comma; this parse uses the
                                // current thread culture.
                                if (double.TryParse(input, out numberDouble))
                                {
                                    return numberDouble;
                                }
                                else
                                {
                                    // this is not a number
                                    return null;
                                }
                            }
                        }
                    }
                }
            }


            return null;
        }

        public static int? convertToInt(double? dWert)
        {
            if (!dWert.HasValue)
            {
                return null;
            }
            return (int)Math.Ceiling(dWert.Value);
        }

        /// <summary>
        /// Liefert die erste Zahl zurück, die in den Strings gefunden wird
        /// 0,00 wird auch als Zahl angesehen
        /// </summary>
        /// <param name="letzterWert1"></param>
        /// <param name="letzterWert2"></param>
        /// <param name="letzterWert3"></param>
        /// <param name="letzterWert4"></param>
        /// <param name="letzterWert5"></param>
        /// <returns></returns>
        public static double? takeNumberFromStrings(string letzterWert1, string letzterWert2, string letzterWert3, string letzterWert4, string letzterWert5)
        {
            List<string> letzterWertListe = new List<string>();
            letzterWertListe.Add(letzterWert1);
            letzterWertListe.Add(letzterWert2);
            letzterWertListe.Add(letzterWert3);
            letzterWertListe.Add(letzterWert4);
            letzterWertListe.Add(letzterWert5);

            foreach (var letzterWert in letzterWertListe)
            {
                double? read = convertToDouble(letzterWert);
                if (read != null)
                {
                    return read.Value;
                }
            }
                
            return null;
        }
    }
}
