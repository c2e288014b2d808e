using System;

namespace EvriNix.BaseStationUtilities
{
    /// <summary>
    /// A calendar time to the nanosecond, converted to and from GPS nanoseconds (nanoseconds since
    /// the GPS epoch, 1980-01-06 00:00:00) with the GPS-UTC leap seconds.
    /// </summary>
    public class UtcNano
    {
        /// <summary>
        /// The GPS epoch.
        /// </summary>
        private static readonly DateTime gps_epoch = new DateTime(1980, 1, 6);

        /// <summary>
        /// GPS-UTC in seconds from each UTC date on; every step is one second inserted at the end of
        /// the day before.
        /// </summary>
        private static readonly (DateTime Start, int Seconds)[] leap_seconds =
        {
            (new DateTime(1981, 7, 1), 1), (new DateTime(1982, 7, 1), 2), (new DateTime(1983, 7, 1), 3),
            (new DateTime(1985, 7, 1), 4), (new DateTime(1988, 1, 1), 5), (new DateTime(1990, 1, 1), 6),
            (new DateTime(1991, 1, 1), 7), (new DateTime(1992, 7, 1), 8), (new DateTime(1993, 7, 1), 9),
            (new DateTime(1994, 7, 1), 10), (new DateTime(1996, 1, 1), 11), (new DateTime(1997, 7, 1), 12),
            (new DateTime(1999, 1, 1), 13), (new DateTime(2006, 1, 1), 14), (new DateTime(2009, 1, 1), 15),
            (new DateTime(2012, 7, 1), 16), (new DateTime(2015, 7, 1), 17), (new DateTime(2017, 1, 1), 18)
        };

        public int Year { get; private set; }
        public int Month { get; private set; }
        public int Day { get; private set; }
        public int Hour { get; private set; }
        private int minute;
        private int second;
        private long nanosecond;

        public UtcNano(int year, int month, int day, int hour, int minute, int second, int milli, int micro, int nano)
        {
            Year = year;
            Month = month;
            Day = day;
            Hour = hour;
            this.minute = minute;
            this.second = second;
            nanosecond = milli * 1000000L + micro * 1000L + nano;
        }

        /// <summary>
        /// Gets this time in GPS nanoseconds.
        /// </summary>
        /// <param name="utc">True if this time is UTC, so the leap seconds of its day are added;
        /// false if it is GPS time already.</param>
        /// <returns>Nanoseconds since the GPS epoch.</returns>
        public long ToGPSNanoseconds(bool utc)
        {
            DateTime date = new DateTime(Year, Month, Day);
            // Second 60 (a leap second) simply counts on, and still takes the GPS-UTC of its day.
            long seconds = (long)(date - gps_epoch).Days * 86400 + Hour * 3600 + minute * 60 + second;

            if (utc)
            {
                int offset = 0;

                foreach ((DateTime start, int leap) in leap_seconds)
                {
                    if (start <= date) offset = leap;
                }

                seconds += offset;
            }

            return seconds * 1000000000L + nanosecond;
        }

        /// <summary>
        /// Sets this time from GPS nanoseconds.
        /// </summary>
        /// <param name="gps_nano">Nanoseconds since the GPS epoch.</param>
        /// <param name="utc">True to give the time as UTC (leap seconds taken off); false to give GPS time.</param>
        /// <param name="leap_second_as_60">True to give an inserted leap second as second 60 of the
        /// day's last minute; false gives it as the first second of the next day.</param>
        public void FromGPSNanoSeconds(long gps_nano, bool utc, bool leap_second_as_60)
        {
            long seconds = gps_nano / 1000000000L;
            bool in_leap_second = false;

            if (utc)
            {
                int offset = 0;

                foreach ((DateTime start, int leap) in leap_seconds)
                {
                    // GPS second at which the inserted second begins.
                    long inserted = (long)(start - gps_epoch).Days * 86400 + leap - 1;

                    if (seconds > inserted) offset = leap;
                    else if (seconds == inserted) in_leap_second = true;
                }

                seconds -= offset;
                if (in_leap_second && leap_second_as_60) seconds--;
            }

            DateTime time = gps_epoch.AddSeconds(seconds);
            Year = time.Year;
            Month = time.Month;
            Day = time.Day;
            Hour = time.Hour;
            minute = time.Minute;
            second = time.Second + (in_leap_second && leap_second_as_60 ? 1 : 0);
            nanosecond = gps_nano % 1000000000L;
        }
    }
}
