// Stand-in for the NCOM-to-CSV converter: reads the NCOM records (lines
// "gpsNanoseconds;latitude;longitude;height", as the engine stand-in writes them) and writes a CSV
// with a header line:
//   -i=<ncom> -o=<csv>  input and output files
//   -d=<Hz>             keep one record per 1/Hz seconds (0 or empty keeps every record)
//   -f=<format>         time column: GPS (seconds since the GPS epoch, the default), UTC or Local
//   -m=<file>           only the measurements named in the file (one name a line: Latitude,
//                       Longitude, Height), in that order; without it all three
// Missing or unreadable input, or a bad argument: message on stderr and exit code 1.
using System.Globalization;

var values = new Dictionary<string, string>();
foreach (string arg in args)
{
    int eq = arg.IndexOf('=');
    if (arg.StartsWith('-') && eq > 1)
        values[arg[1..eq]] = arg[(eq + 1)..];
    else
        return Fail($"unknown argument '{arg}'");
}

try
{
    if (!values.TryGetValue("i", out string input) || !values.TryGetValue("o", out string output))
        return Fail("-i= and -o= are needed");
    if (!File.Exists(input))
        return Fail($"input {input} does not exist");
    double rate = 0;
    if (!string.IsNullOrEmpty(values.GetValueOrDefault("d")) && !double.TryParse(values["d"], NumberStyles.Float, CultureInfo.InvariantCulture, out rate))
        return Fail($"bad data rate '{values["d"]}'");
    string format = values.GetValueOrDefault("f");
    if (string.IsNullOrEmpty(format))
        format = "GPS";
    if (!new[] { "GPS", "UTC", "LOCAL" }.Contains(format.ToUpperInvariant()))
        return Fail($"bad time format '{format}'");

    string[] columns = { "Latitude", "Longitude", "Height" };
    var selected = new List<int> { 0, 1, 2 };
    if (values.TryGetValue("m", out string measurements))
    {
        selected.Clear();
        foreach (string name in File.ReadAllLines(measurements).Select(l => l.Trim()).Where(l => l.Length > 0))
        {
            int index = Array.FindIndex(columns, c => c.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
                Console.Error.WriteLine($"ncom2csv: measurement '{name}' not in the NCOM records, ignored");
            else
                selected.Add(index);
        }
    }

    var lines = new List<string> { string.Join(',', new[] { "Time" }.Concat(selected.Select(i => columns[i]))) };
    long next = long.MinValue;
    long step = rate > 0 ? (long)(1e9 / rate) : 0;
    foreach (string line in File.ReadLines(input))
    {
        string[] f = line.Split(';');
        if (f.Length < 4 || !long.TryParse(f[0], out long nanoseconds))
            return Fail($"input {input} is unreadable: '{line}'");
        if (nanoseconds < next)
            continue;
        next = step > 0 ? (nanoseconds / step + 1) * step : long.MinValue;
        lines.Add(string.Join(',', new[] { Time(nanoseconds, format) }.Concat(selected.Select(i => f[i + 1]))));
    }
    File.WriteAllLines(output, lines);
    Console.WriteLine($"wrote {lines.Count - 1} records to {Path.GetFullPath(output)}");
    return 0;
}
catch (Exception e)
{
    return Fail(e.Message);
}

// GPS time runs 18 leap seconds ahead of UTC.
static string Time(long nanoseconds, string format)
{
    if (format.Equals("GPS", StringComparison.OrdinalIgnoreCase))
        return (nanoseconds / 1e9).ToString("0.000", CultureInfo.InvariantCulture);
    DateTime utc = new DateTime(1980, 1, 6, 0, 0, 0, DateTimeKind.Utc).AddTicks(nanoseconds / 100).AddSeconds(-18);
    DateTime time = format.Equals("UTC", StringComparison.OrdinalIgnoreCase) ? utc : utc.ToLocalTime();
    return time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
}

static int Fail(string message)
{
    Console.Error.WriteLine($"ncom2csv: {message}");
    return 1;
}
