/*
 * Provides string utilities: removing characters XML forbids, merging or subtracting
 * semicolon-separated address lists, checking a mail address, German day and month names,
 * folder-safe timestamps and megabyte sizes. The list operations split with SplitAndTrim, combine
 * with LINQ set operators under case-sensitive ordinal equality, and rejoin through
 * appendWithSeparator with "; ".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Base
{
    public class StringHelper
    {
        public static string invalidCharsRegex = "[^ -> @-~ \u0080 Ä Ö Ü ä ö ü ß]+";
        /// <summary>
        /// Matches a low surrogate with no high one before it, and a high surrogate with no low one
        /// after it. It also matches control characters other than tab, line feed and carriage
        /// return, plus DEL, the C1 range, U+FEFF, U+FFFE and U+FFFF.
        /// </summary>
        private static Regex _invalidXMLChars = new Regex(
            @"(?<![\uD800-\uDBFF])[\uDC00-\uDFFF]"
            + @"|[\uD800-\uDBFF](?![\uDC00-\uDFFF])"
            + @"|[\x00-\x08\x0B\x0C\x0E-\x1F\x7F-\x9F\uFEFF\uFFFE\uFFFF]",
            RegexOptions.Compiled);

        public static string CleanInvalidXmlChars(string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return "";
            }

            return _invalidXMLChars.Replace(text, "");
        }

        public static string addMailadressesToListDistinct(string receiversSeparatedBySemicolon, string moreReceiversSeparatedBySemicolon)
        {
            var receivers = SplitAndTrim(receiversSeparatedBySemicolon, ';');
            var receivers2 = SplitAndTrim(moreReceiversSeparatedBySemicolon, ';');

            // Union keeps the first list's order and adds only new entries, so "a@x; b@x" with
            // "b@x;c@x" gives "a@x; b@x; c@x".
            var receiversTotal = receivers.Union(receivers2).Distinct();

            return appendWithSeparator(string.Empty, receiversTotal, "; ");
        }

        public static string removeDoubleMailadressesFromList(string receiversSeparatedBySemicolon, string unwantedReceiversSeparatedBySemicolon)
        {
            var receivers = SplitAndTrim(receiversSeparatedBySemicolon, ';');
            var unwantedReceivers = SplitAndTrim(unwantedReceiversSeparatedBySemicolon, ';');

            // Except also collapses duplicates within the first list, so "a@x; a@x; b@x" minus
            // "b@x" gives "a@x".
            var new_Receivers = receivers.Except(unwantedReceivers);

            return appendWithSeparator(string.Empty, new_Receivers, "; ");
        }

        public static string appendWithSeparator(string dest, string toAppend, string separator = ", ")
        {
            // Blank text is skipped, and the separator goes in only when dest already has content,
            // so the first entry never gets a leading separator.
            if (string.IsNullOrWhiteSpace(toAppend))
                return dest;
            if (dest == null)
                dest = string.Empty;
            if (dest.Length > 0 && separator.Length > 0)
            {
                dest += separator;
            }
            dest += toAppend;
            return dest;
        }

        public static string appendWithSeparator(string dest, IEnumerable<string> toAppend, string separator = ", ")
        {
            // If every entry is blank, dest comes back exactly as passed, null included.
            foreach (var addString in toAppend)
            {
                if (!string.IsNullOrWhiteSpace(addString))
                    dest = appendWithSeparator(dest, addString, separator);
            }
            return dest;
        }

        public static bool isValidEmailAddress(string emailToTest)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(emailToTest);
                // Requiring the parsed address to equal the input rejects forms MailAddress
                // accepts, such as a display name with angle brackets.
                return addr.Address == emailToTest;
            }
            catch
            {
                return false;
            }
        }

        public static IEnumerable<string> SplitAndTrim(string input, char splitChar)
        {
            // Entries that are empty after trimming are dropped, so " a ; ;b" gives "a" and "b". A
            // null input throws.
            var liste = input.Split(new[] { splitChar }, StringSplitOptions.RemoveEmptyEntries);
            var trimListe = new List<string>();
            foreach (var item in liste)
            {
                var trimString = item.Trim();
                if (!string.IsNullOrWhiteSpace(trimString))
                    trimListe.Add(trimString);
            }
            return trimListe;
        }

        public static string getDayString(DateTime dateTime)
        {
            string s = "unbekannt";

            switch (dateTime.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                    s = "So";
                    break;
                case DayOfWeek.Monday:
                    s = "Mo";
                    break;
                case DayOfWeek.Tuesday:
                    s = "Di";
                    break;
                case DayOfWeek.Wednesday:
                    s = "Mi";
                    break;
                case DayOfWeek.Thursday:
                    s = "Do";
                    break;
                case DayOfWeek.Friday:
                    s = "Fr";
                    break;
                case DayOfWeek.Saturday:
                    s = "Sa";
                    break;
            }

            // A Monday the 5th yields "Mo, 05.".
            return s + ", " + dateTime.ToString("dd") + ".";
        }

        public static string getMonthString(int month)
        {
            string s = "unbekannt";


            // Any value outside 1 to 12 returns "unbekannt".
            switch (month)
            {
                case 1:
                    s = "Januar";
                    break;
                case 2:
                    s = "Februar";
                    break;
                case 3:
                    s = "März";
                    break;
                case 4:
                    s = "April";
                    break;
                case 5:
                    s = "Mai";
                    break;
                case 6:
                    s = "Juni";
                    break;
                case 7:
                    s = "Juli";
                    break;
                case 8:
                    s = "August";
                    break;
                case 9:
                    s = "September";
                    break;
                case 10:
                    s = "Oktober";
                    break;
                case 11:
                    s = "November";
                    break;
                case 12:
                    s = "Dezember";
                    break;
            }

            return s;
        }

        public static string getMonthString(DateTime dateTime)
        {
            return getMonthString(dateTime.Month);
        }

        public static string getDayMonthYearTime(DateTime now)
        {
            // Every field except the year is padded to two digits, with 24-hour time, so 14:05:09
            // on day 7 of month 3 gives "07-03-<year>_14-05-09". The result has no colons or
            // slashes, so it can be used in folder names.
            return now.Day.ToString().PadLeft(2, '0') + "-" + now.Month.ToString().PadLeft(2, '0') + "-" + now.Year.ToString() + "_" + now.Hour.ToString().PadLeft(2, '0') + "-" + now.Minute.ToString().PadLeft(2, '0') + "-" + now.Second.ToString().PadLeft(2, '0');
        }

        public static string getMegaBytes(System.IO.FileInfo fi)
        {
            // Divides the byte count by 1048576 (2^20) and shows three decimals in the current
            // culture, so 1572864 bytes gives 1.500 MB where the decimal separator is a period.
            return (fi.Length / 1048576.0).ToString("N3") + " MB";
        }
    }
}
