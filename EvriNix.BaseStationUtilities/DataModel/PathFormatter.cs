namespace EvriNix.BaseStationUtilities.DataModel
{
    using System;
    using System.Collections.Generic;

    public static class PathFormatter
    {
        /// <summary>
        /// Replaces the replacement tokens within a filenames using the information contained in the date provided
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public static string ReplaceStrings(string string_to_replace, string name, DateTime date, string country)
        {
            string year = date.Year.ToString();
            string day_of_year = date.DayOfYear.ToString();
            int hour_of_day = date.Hour;
            return ReplaceStrings(string_to_replace, name, year, day_of_year, hour_of_day, country);
        }

        /// <summary>
        /// Replaces the replacement tokens within a filename to return a properly
        /// formatted path and filename that corresponds to the date given.
        /// </summary>
        /// <param name="string_to_replace">The string to be substituted, containing the placeholders</param>
        /// <param name="year">Four digit year, e.g. 2015, in string</param>
        /// <param name="day_of_year">A string def</param>
        /// <param name="hour_of_day"></param>
        /// <returns></returns>
        public static string ReplaceStrings(string string_to_replace, string name, string year, string day_of_year, int hour_of_day, string country)
        {
            // Hours 0 to 23 map to the letters a to x; out-of-range hours are treated as 0.
            string hour = "abcdefghijklmnopqrstuvwx";

            // Check parameter validity
            if (hour_of_day > 23 || hour_of_day < 0)
            {
                hour_of_day = 0;
            }
            
            // time24 is always the hour followed by "00", e.g. hour 7 gives "0700".
            string hhmm = string.Format("{0:D2}00", hour_of_day); // Another bizarre format for hhmm strings

            day_of_year = day_of_year.PadLeft(3, '0'); // in case of 0s at front of string, converted to ints
            if (country == null)
            {
                country = string.Empty;
            }


            // Short year is the year with its first two characters removed, so "2015" gives "15".
            // The year must have at least two characters.
            return ReplaceStrings(string_to_replace, name, year, year.Remove(0, 2), day_of_year, new string(hour[hour_of_day], 1), country, hhmm);
        }

        public static string ReplaceStrings(string string_to_replace, string name, string year, string short_year, string day_of_year, string hour_of_day, string country, string hhmm)
        {
            // Day of year is zero-padded to three digits, e.g. "5" becomes "005".
            day_of_year = day_of_year.PadLeft(3, '0'); // in case of 0s at front of string, converted to ints
            if (country == null)
            {
                country = string.Empty;
            }


            // Names shorter than four characters are left-padded with '0'. The hour letter must
            // not be null for <A-X>.
            return string_to_replace
                .Replace("<name>", string.IsNullOrEmpty(name) ? string.Empty : name.PadLeft(4, '0'))
                .Replace("<NAME>", string.IsNullOrEmpty(name) ? string.Empty : name.ToUpper().PadLeft(4, '0'))
                .Replace("<year>", year)
                .Replace("<yday>", day_of_year)
                .Replace("<shortyear>", short_year)
                .Replace("<a-x>", hour_of_day)
                .Replace("<A-X>", hour_of_day.ToUpper())
                .Replace("<country>", country)
                .Replace("<COUNTRY>", country.ToUpper())
                .Replace("<time24>", hhmm);
        }

        /// <summary>
        /// Replaces each token with zeros of its width so that later offsets can be measured on the
        /// expanded string.
        /// </summary>
        public static string ReplaceStrings(string string_to_replace, IEnumerable<PathFormatItem> formatItems)
        {
            string result = string_to_replace;

            foreach (var item in formatItems)
            {
                string itemString = string.Empty.PadLeft(item.Width, '0');
                string id = $"<{item.Id}>";
                result = result.Replace(id, itemString);
            }
            return result;
        }
    }
}
