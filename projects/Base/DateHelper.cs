using System;

namespace Base
{
	public class DateHelper
	{
        // finds the larger of given nullabel datetime values
        // if both values have no date, returns null
        // if exactly one value has no date, returns the only date
        // if both values have a date, returns the later datetime
        public static DateTime? Max(DateTime? d1, DateTime? d2)
        {
            // When both are null, or both hold the same date, the comparison is false and d2 is
            // returned.
            if (!d1.HasValue && d2.HasValue)
                return d2;
            if (!d2.HasValue && d1.HasValue)
                return d1;
            return d1 > d2 ? d1 : d2;
        }

        public static DateTime Max(DateTime d1, DateTime d2)
        {
            return d1 > d2 ? d1 : d2;
        }

		public static string getMonatsName(DateTime monat)
		{
			return monat.ToString("MMMM", Definitions.deDE);
		}

		public static string getMonatsName(int monat)
		{
			// The year 2016 only fills the DateTime; only the month is formatted. A monat outside
			// 1..12 throws ArgumentOutOfRangeException.
			return DateHelper.getMonatsName(new DateTime(2016, monat, 1));
		}

        public static String getNumericString(DateTime datum, string separator)
        {
            // Gives day, month, year in that order. For example, 5 March 2016 with "." gives
            // "05.03.2016". The year is not padded.
            return datum.Day.ToString().PadLeft(2, '0') + 
                separator + datum.Month.ToString().PadLeft(2, '0') + 
                separator + datum.Year.ToString();
        }
    }
}
