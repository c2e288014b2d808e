// Stand-in for the xcom2gps tool: reads XCOM records "gpsNanoseconds;latitude;longitude;height[;...]" and writes one "time;lat;lon;height" line per sample interval.
using System;
using System.Globalization;
using System.IO;

namespace Xcom2Gps
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3 || !int.TryParse(args[2], out int secondsPerSample) || secondsPerSample <= 0)
            {
                Console.Error.WriteLine("usage: xcom2gps <xcom> <out.csv> <secondsPerSample>");
                return 2;
            }
            if (!File.Exists(args[0]))
            {
                Console.Error.WriteLine($"xcom2gps: input file {args[0]} not found");
                return 1;
            }

            long interval = secondsPerSample * 1000000000L;
            long next = long.MinValue;
            int written = 0;
            using (var writer = new StreamWriter(args[1]))
            {
                foreach (string line in File.ReadLines(args[0]))
                {
                    string[] fields = line.Trim().Split(';');
                    // Lines that are not records (configuration lines) are passed over.
                    if (fields.Length < 4 ||
                        !long.TryParse(fields[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out long time) ||
                        !double.TryParse(fields[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double lat) ||
                        !double.TryParse(fields[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double lon) ||
                        !double.TryParse(fields[3], NumberStyles.Float, CultureInfo.InvariantCulture, out double height))
                    {
                        continue;
                    }
                    if (time >= next)
                    {
                        writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0};{1};{2};{3}", time, lat, lon, height));
                        next = time + interval;
                        written++;
                    }
                }
            }
            Console.WriteLine($"xcom2gps: {written} positions written to {args[1]}");
            return 0;
        }
    }
}
