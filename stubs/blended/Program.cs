// Stand-in for the processing engine ("Blended"): runs in the working folder holding <spec>.rd
// and writes what its key=value and +flag/-flag arguments ask for, each file carrying the RD's
// records as lines "gpsNanoseconds;latitude;longitude;height":
//   file=<spec>                 the input <spec>.rd (configuration lines, then records)
//   cook_cd=<n> cook_xcom=<n>   write <n>.cd and <n>.xcom
//   cfg_exp=<n>                 write <n>.cfg holding the RD's configuration lines
//   +proc ncom_dir=<d> +fwd +comb   write <d>/fwd.ncom and/or <d>/comb.ncom
//   cfg=<file> | +devcfg        configuration used: that file, the device files <spec>.<ext>,
//                               else the RD's own configuration lines
// Processing uses every file in the BaseStations subfolder. Missing or unreadable input:
// message on stderr and exit code 1.
using System.Globalization;

string[] deviceExtensions = { ".ata", ".att", ".fwcfg", ".gap", ".gpa", ".hwcfg", ".lrf", ".lva", ".nsa", ".nsp", ".nsva", ".nsvp", ".wsp", ".wsa", ".vat", ".vaa", ".seg" };
var values = new Dictionary<string, string>();
var flags = new Dictionary<string, bool>();
foreach (string arg in args)
{
    int eq = arg.IndexOf('=');
    if (eq > 0)
        values[arg[..eq]] = arg[(eq + 1)..];
    else if (arg.Length > 1 && (arg[0] == '+' || arg[0] == '-'))
        flags[arg[1..]] = arg[0] == '+';
    else
        return Fail($"unknown argument '{arg}'");
}
bool Flag(string name) => flags.TryGetValue(name, out bool on) && on;

try
{
    if (!values.TryGetValue("file", out string spec))
        return Fail("no file= argument");
    string rd = spec + ".rd";
    if (!File.Exists(rd))
        return Fail($"input {Path.GetFullPath(rd)} does not exist");

    var config = new List<string>();
    var records = new List<string>();
    foreach (string line in File.ReadLines(rd))
    {
        string[] f = line.Split(';');
        if (f.Length >= 4 && long.TryParse(f[0], out _) && f[1..4].All(v => double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out _)))
            records.Add(string.Join(';', f[..4]));
        else if (!string.IsNullOrWhiteSpace(line))
            config.Add(line);
    }
    if (records.Count == 0)
        return Fail($"input {Path.GetFullPath(rd)} is unreadable: no records");

    if (values.TryGetValue("cfg", out string cfg))
    {
        config = File.ReadAllLines(cfg).ToList();
        Console.WriteLine($"config file: {Path.GetFullPath(cfg)}");
    }
    else if (Flag("devcfg"))
    {
        string[] deviceFiles = deviceExtensions.Select(e => spec + e).Where(File.Exists).ToArray();
        if (deviceFiles.Length == 0)
            return Fail($"no device configuration files {spec}.* found");
        config = deviceFiles.SelectMany(File.ReadAllLines).ToList();
        foreach (string d in deviceFiles)
            Console.WriteLine($"config file: {Path.GetFullPath(d)}");
    }
    else
    {
        Console.WriteLine($"config file: {Path.GetFullPath(rd)} (configuration in the raw data)");
    }

    if (values.TryGetValue("cook_cd", out string cd))
        Write(cd + ".cd", records);
    if (values.TryGetValue("cook_xcom", out string xcom))
        Write(xcom + ".xcom", records);
    if (values.TryGetValue("cfg_exp", out string exp))
        Write(exp + ".cfg", config);
    if (Flag("proc"))
    {
        string[] baseStations = Directory.Exists("BaseStations") ? Directory.GetFiles("BaseStations").Order().ToArray() : Array.Empty<string>();
        foreach (string b in baseStations)
            Console.WriteLine($"base station file: {Path.GetFullPath(b)}");
        if (baseStations.Length == 0)
            Console.WriteLine("base station files: none");
        string dir = values.GetValueOrDefault("ncom_dir", ".");
        Directory.CreateDirectory(dir);
        if (Flag("fwd"))
            Write(Path.Combine(dir, "fwd.ncom"), records);
        if (Flag("comb"))
            Write(Path.Combine(dir, "comb.ncom"), records);
    }
    return 0;
}
catch (Exception e)
{
    return Fail(e.Message);
}

static void Write(string path, List<string> lines)
{
    File.WriteAllLines(path, lines);
    Console.WriteLine($"wrote {Path.GetFullPath(path)}");
}

static int Fail(string message)
{
    Console.Error.WriteLine($"blended: {message}");
    return 1;
}
