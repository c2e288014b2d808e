/*
 * Launches the built navsolve-cmd executable as a child process and checks its exit code, standard
 * output, output folder, working folder and Summary.csv. Each test instance owns a fresh temporary
 * folder: Rd writes RD inputs into it, and Settings writes the settings XML. Start runs the
 * program with that folder as its working directory, reading standard output while an optional
 * callback acts on the live process. Run wraps Start and keeps only the exit code, and the
 * auto-download tests also call Start. The signal tests send SIGTERM through libc's kill, so they
 * need a platform where libc loads.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using Xunit;

namespace NavSolve.Tests.NavSolve;

/// <summary>
/// navsolve-cmd tests, each through the built program (parser and BatchProcess as
/// Program joins them) with the stand-ins beside it.
/// </summary>
public class NavSolveTests : IDisposable
{
    private readonly string Dir = Path.Combine(Path.GetTempPath(), "navsolve-test-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Each test gets its own GUID-named folder, and Dispose removes it recursively.
    /// </summary>
    public NavSolveTests() => Directory.CreateDirectory(Dir);

    public void Dispose() => Directory.Delete(Dir, true);

    /// <summary>
    /// Every test path goes through P, so all files stay inside Dir and are removed with it.
    /// </summary>
    private string P(string relative) => Path.Combine(Dir, relative);

    /// <summary>RD test file: configuration lines, then a record every 0.5 s.</summary>
    private string Rd(string relative, double latitude, int records = 6)
    {
        // Creating parent folders lets callers pass nested paths such as x/log.rd.
        Directory.CreateDirectory(Path.GetDirectoryName(P(relative)));
        var lines = new List<string> { "# test RD", "imu_rate=100" };
        // With records = 0 only the two header lines are written, which the engine-failure case
        // relies on.
        for (int i = 0; i < records; i++)
        {
            // Record i has timestamp 1400000000000000000 + i × 500000000 ns, a latitude that rises
            // 0.001 per record, longitude -1.25 and height 100.5 + i; for latitude 51.5 and i = 2
            // this gives 51.502 and 102.5.
            lines.Add($"{1400000000000000000 + i * 500000000L};{latitude + i * 0.001:0.000};-1.25;{100 + i}.5");
        }
        File.WriteAllLines(P(relative), lines);
        return P(relative);
    }

    private string Settings(string body = "")
    {
        // The file is rewritten on every call, so a later call replaces settings that an earlier
        // returned path still points to.
        File.WriteAllText(P("settings.xml"), $"<?xml version=\"1.0\"?><BatchProcessSettingsDM>{body}</BatchProcessSettingsDM>");
        return P("settings.xml");
    }

    /// <summary>Runs the built program; it sets process-wide state (the database connection).</summary>
    private int Run(params string[] args) => Start(Dir, args).Code;

    /// <summary>
    /// SetLastError keeps the error number readable after a failing kill call.
    /// </summary>
    [DllImport("libc", SetLastError = true)]
    private static extern int kill(int pid, int signal);

    /// <summary>Runs the built program in folder dir; during gets the running process.</summary>
    internal static (int Code, string Output) Start(string dir, IEnumerable<string> args, Action<Process> during = null)
    {
        // Only standard output is redirected, so the Output value never includes standard error.
        var info = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "navsolve-cmd")) { RedirectStandardOutput = true, WorkingDirectory = dir };
        foreach (string arg in args)
        {
            // ArgumentList passes each argument unchanged, so paths need no quoting.
            info.ArgumentList.Add(arg);
        }
        using var process = Process.Start(info);
        // Reading starts before the callback and WaitForExit, so a full output pipe cannot stall
        // the child while the test waits.
        Task<string> output = process.StandardOutput.ReadToEndAsync();
        during?.Invoke(process);
        // The test fails after 60 s; output.Result is read only after exit, when the stream has
        // ended.
        Assert.True(process.WaitForExit(60000), "navsolve-cmd did not end");
        return (process.ExitCode, output.Result);
    }

    /// <summary>Summary.csv rows without the header.</summary>
    private static string[] Rows(string summary) => File.ReadAllLines(summary).Skip(1).ToArray();

    [Theory]
    [InlineData("--help", "Usage:")]
    [InlineData("-v", "Version ID:")]
    public void HelpAndVersion_PrintAndExitZero(string arg, string expected)
    {
        var (code, output) = Start(Dir, new[] { arg });

        Assert.Equal(0, code);
        Assert.Contains(expected, output);
    }

    /// <summary>
    /// Each row holds one error: an -x=1 argument, a missing -i or -b, a missing input folder, bad
    /// values for -t, --loglevel or --skipexisting, and a missing or malformed settings file.
    /// </summary>
    [Theory]
    [InlineData("-i={in} -b={xml} -x=1")]
    [InlineData("-b={xml}")]
    [InlineData("-i={in}")]
    [InlineData("-i={dir}/missing -b={xml}")]
    [InlineData("-i={in} -b={xml} -t=PDF")]
    [InlineData("-i={in} -b={xml} --loglevel=LOUD")]
    [InlineData("-i={in} -b={xml} --skipexisting=maybe")]
    [InlineData("-i={in} -b={dir}/missing.xml")]
    [InlineData("-i={in} -b={dir}/bad.xml")]
    public void CommandLineOrSettingsError_MessageUsageAndExit2(string args)
    {
        Rd("in/a.rd", 51.5);
        string xml = Settings();
        // This file has no closing tag and a non-boolean CleanUp value.
        File.WriteAllText(P("bad.xml"), "<BatchProcessSettingsDM><CleanUp>sometimes</CleanUp>");
        // Placeholders are replaced before the split on spaces, so this works only while Dir
        // contains no spaces.
        string[] arguments = args.Replace("{in}", P("in")).Replace("{xml}", xml).Replace("{dir}", Dir).Split(' ');

        var (code, output) = Start(Dir, arguments.Append($"-w={P("work")}"));

        Assert.Equal(2, code);
        Assert.Contains("Error parsing command-line", output);
        Assert.Contains("Usage:", output);
    }

    [Fact]
    public void RdToNcom_FolderAndSingleFile_OutputsAndSummary()
    {
        Rd("in/a.rd", 51.5);
        Rd("in/b.rd", 52.5);
        string xml = Settings("<BlendedProcessType>SimulatednCombined</BlendedProcessType>");

        Assert.Equal(0, Run($"-i={P("in")}", $"-b={xml}", $"-o={P("out")}", $"-w={P("work")}", $"-s={P("sum.csv")}"));

        // SimulatednCombined makes two NCOM files per input, so two inputs give four, as the
        // default-folder run below also shows.
        Assert.Equal(4, Directory.GetFiles(P("out"), "*.ncom").Length);
        string[] rows = Rows(P("sum.csv"));
        Assert.Equal(2, rows.Length);
        Assert.All(rows, r => Assert.Contains(",Success,Success,", r));
        Assert.All(rows, r => Assert.Contains(P("out"), r));

        // -w, -o and -s left to their defaults: all in the default working folder.
        string name = Guid.NewGuid().ToString("N");
        // The GUID name tells this input's outputs apart from anything else in the shared default
        // folder.
        string single = Rd($"{name}.rd", 53.5);
        string defaultFolder = Path.Combine(Path.GetTempPath(), "NAVSolveWorkingFolder");
        // If the folder existed before, only entries starting with this GUID are removed;
        // otherwise the whole folder is deleted.
        bool existed = Directory.Exists(defaultFolder);
        try
        {
            Assert.Equal(0, Run($"-i={single}", $"-b={xml}"));
            string[] outputs = Directory.GetFiles(defaultFolder, name + "*.ncom");
            Assert.Equal(2, outputs.Length);
            // The shared summary may hold rows from other runs, so the check is Contains with a
            // predicate.
            Assert.Contains(Rows(Path.Combine(defaultFolder, "Summary.csv")), r => r.Contains(single) && r.Contains(",Success,Success,"));
            Assert.All(outputs, o => Assert.Contains("53.500", File.ReadAllText(o)));
        }
        finally
        {
            if (!existed)
            {
                Directory.Delete(defaultFolder, true);
            }
            else
            {
                foreach (string entry in Directory.GetFileSystemEntries(defaultFolder, name + "*"))
                {
                    if (Directory.Exists(entry)) Directory.Delete(entry, true); else File.Delete(entry);
                }
            }
        }
    }

    [Fact]
    public void ListFileWithSameFileNames_KeepsEachInputApart()
    {
        string x = Rd("x/log.rd", 51.5);
        string y = Rd("y/log.rd", 61.5);
        // Two inputs named log.rd in different folders, plus a text file that must produce no
        // output or summary row.
        File.WriteAllLines(P("list.txt"), new[] { x, y, P("x/notes.txt") });

        Assert.Equal(0, Run($"-i={P("list.txt")}", $"-b={Settings()}", $"-o={P("out")}", $"-w={P("work")}"));

        string[] outputs = Directory.GetFiles(P("out"));
        Assert.Equal(2, outputs.Length);
        // One output per input, told apart by latitude, so neither overwrote the other despite the
        // shared name.
        Assert.Single(outputs, o => File.ReadAllText(o).Contains("51.500"));
        Assert.Single(outputs, o => File.ReadAllText(o).Contains("61.500"));
        Assert.Equal(2, Directory.GetDirectories(P("work")).Length);
        Assert.Equal(2, Rows(P("work/Summary.csv")).Length);
    }

    [Theory]
    [InlineData("no RD files", 3)]
    [InlineData("output exists", 8)]
    [InlineData("summary not writable", 9)]
    [InlineData("measurements file not writable", 5)]
    [InlineData("engine fails", 4)]
    [InlineData("base station file missing", 5)]
    public void Execute_ExitCodes(string situation, int expected)
    {
        var args = new List<string> { $"-i={P("in")}", $"-b={Settings("<ExportMeasurements><BPMeasurementItem><Name>Height</Name></BPMeasurementItem></ExportMeasurements>")}", $"-o={P("out")}", $"-w={P("work")}" };
        Directory.CreateDirectory(P("in"));
        if (situation != "no RD files")
        {
            Rd("in/a.rd", 51.5);
        }
        switch (situation)
        {
            // The first run leaves outputs in out, so the second run finds them there and must
            // exit 8.
            case "output exists":
                Assert.Equal(0, Run(args.ToArray()));
                break;
            case "summary not writable":
                // The folder none does not exist, so the summary cannot be written, giving exit 9.
                args.Add($"-s={P("none/sum.csv")}");
                break;
            case "measurements file not writable":
                // A folder takes the path measurements.txt in the working folder, so the CSV run
                // cannot write a file there, giving exit 5.
                Directory.CreateDirectory(P("work/measurements.txt"));
                args.Add("-t=CSV");
                break;
            case "engine fails":
                // a.rd is rewritten with header lines only, so the engine fails with exit 4.
                Rd("in/a.rd", 51.5, 0);
                break;
            case "base station file missing":
                // settings.xml is overwritten after args captured its path, so LocalFiles now
                // names the absent none.23o, giving exit 5.
                Settings($"<SelectedBaseStationOption>LocalFiles</SelectedBaseStationOption><BaseStationFileList><string>{P("none.23o")}</string></BaseStationFileList>");
                break;
        }

        Assert.Equal(expected, Run(args.ToArray()));
    }

    [Fact]
    public void RdToCsv_SettingsReachTheConverter()
    {
        Rd("in/a.rd", 51.5);
        string xml = Settings("<BlendedProcessType>SimulatednCombined</BlendedProcessType><ExportDataRate>1</ExportDataRate><ExportTimeFormat>UTC</ExportTimeFormat><ExportMeasurements>" +
            "<BPMeasurementItem><Name>Height</Name></BPMeasurementItem><BPMeasurementItem><Name>Latitude</Name></BPMeasurementItem></ExportMeasurements>");

        Assert.Equal(0, Run($"-i={P("in")}", $"-b={xml}", $"-o={P("out")}", $"-w={P("work")}", "-t=CSV"));

        // Two NCOM files, so the converter runs twice.
        string[] files = Directory.GetFiles(P("out"), "*.csv");
        Assert.Equal(2, files.Length);
        string[] csv = File.ReadAllLines(files[1]);
        Assert.Equal("Time,Height,Latitude", csv[0]);
        // Six records 0.5 s apart at ExportDataRate 1 keep t = 0, 1 and 2 s, which are records 0,
        // 2 and 4, so the file holds a header plus three rows.
        Assert.Equal(4, csv.Length);
        // UTC time with milliseconds comes first, then Height and Latitude in the order listed in
        // ExportMeasurements.
        Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3},100\.5,51\.500$", csv[1]);
        Assert.EndsWith(",102.5,51.502", csv[2]);
    }

    [Fact]
    public void LocalBaseStationFiles_CopiedFilteredAndUsed()
    {
        Rd("in/a.rd", 51.5);
        // The n type is excluded by IncludeRinexFiles, so s1.23n, notes.txt and noext must not be
        // copied.
        foreach (string file in new[] { "s1.23o", "s1.23n", "s1.23g", "s2.rnx", "notes.txt", "noext" })
        {
            Directory.CreateDirectory(P("bs"));
            File.WriteAllText(P("bs/" + file), "RINEX " + file);
        }
        // A compact file with a header and one epoch; it is copied unchanged and also expanded to
        // s3.rnx, which must start with the 3.04 header line.
        File.WriteAllLines(P("bs/s3.crx"), new[]
        {
            "3.0                 COMPACT RINEX FORMAT                    CRINEX VERS   / TYPE",
            "RNX2CRX ver.4.1.0                       13-Dec-26 00:00     CRINEX PROG / DATE",
            "     3.04           OBSERVATION DATA    M                   RINEX VERSION / TYPE",
            "G    1 C1C                                                  SYS / # / OBS TYPES",
            "                                                            END OF HEADER",
            "> 2026 12 13 00 00  0.0000000  0  1      G01",
            "",
            "3&21234567890",
        });
        Directory.CreateDirectory(P("extra"));
        File.WriteAllText(P("extra/x1.24o"), "RINEX x1");
        // Files come from both the folder and the explicit list; x1.24o arrives only through the
        // list.
        string xml = Settings($"<SelectedBaseStationOption>LocalFiles</SelectedBaseStationOption><BaseStationFolder>{P("bs")}</BaseStationFolder>" +
            $"<BaseStationFileList><string>{P("extra/x1.24o")}</string></BaseStationFileList><IncludeRinexFiles><IncludeRinexFile Type=\"n\" Include=\"false\" /></IncludeRinexFiles>");

        // -l=Y writes navsolve.log in the working folder, and the later checks read that log.
        Assert.Equal(0, Run($"-i={P("in")}", $"-b={xml}", $"-o={P("out")}", $"-w={P("work")}", "-l=Y", "--loglevel=DEBUG"));

        string workingFolder = Assert.Single(Directory.GetDirectories(P("work")));
        string[] copied = Directory.GetFiles(Path.Combine(workingFolder, "BaseStations")).Select(Path.GetFileName).Order().ToArray();
        Assert.Equal(new[] { "s1.23g", "s1.23o", "s2.rnx", "s3.crx", "s3.rnx", "x1.24o" }, copied);
        Assert.StartsWith("     3.04", File.ReadAllText(Path.Combine(workingFolder, "BaseStations", "s3.rnx")));
        Assert.Contains(Directory.GetFiles(workingFolder, "*.cfg"), c => File.ReadAllText(c).Contains("-rawgpspos_on"));
        string log = File.ReadAllText(P("work/navsolve.log"));
        Assert.All(copied, f => Assert.Contains($"base station file: {Path.Combine(workingFolder, "BaseStations", f)}", log));
        // The single data row must show four Success stages in a row.
        Assert.Contains(",Success,Success,Success,Success,", Rows(P("work/Summary.csv"))[0]);
    }

    [Fact]
    public void SkipExisting_SkipsInputsWhoseOutputsAllExist()
    {
        Rd("in/a.rd", 51.5);
        Rd("in/b.rd", 52.5);
        string[] args = { $"-i={P("in")}", $"-b={Settings()}", $"-o={P("out")}", $"-w={P("work")}", "--skipexisting=Y" };
        Assert.Equal(0, Run(args));
        // The deleted file is b.rd's output, found by latitude 52.500, so only a.rd's outputs all
        // still exist.
        File.Delete(Assert.Single(Directory.GetFiles(P("out")), o => File.ReadAllText(o).Contains("52.500")));

        Assert.Equal(0, Run(args));

        string[] rows = Rows(P("work/Summary.csv"));
        Assert.Contains(rows, r => r.Contains("a.rd") && r.Contains("Skipped,Skipped,Skipped,Skipped,\"All outputs already exist\""));
        Assert.Contains(rows, r => r.Contains("b.rd") && r.Contains(",Success,Success,"));
        // a's kept output plus b's regenerated one.
        Assert.Equal(2, Directory.GetFiles(P("out")).Length);
    }

    [Theory]
    [InlineData("DEBUG", true)]
    [InlineData("ERROR", false)]
    public void LogLevelLogFileAndCleanUp(string level, bool cleanUp)
    {
        Rd("in/a.rd", 51.5);
        // The DEBUG row also enables CleanUp, and the ERROR row disables it.
        string xml = Settings($"<CleanUp>{cleanUp.ToString().ToLower()}</CleanUp>");

        Assert.Equal(0, Run($"-i={P("in")}", $"-b={xml}", $"-o={P("out")}", $"-w={P("work")}", "-l=Y", $"--loglevel={level}"));

        string log = File.ReadAllText(P("work/navsolve.log"));
        // At DEBUG the log holds INFO and DEBUG lines and the banner text; at ERROR at least one
        // of the three is missing.
        Assert.Equal(level == "DEBUG", log.Contains("INFO: ") && log.Contains("DEBUG: ") && log.Contains("CONTOSO NAVIGATION SYSTEMS"));
        Assert.DoesNotContain(level == "DEBUG" ? "ERROR: " : "INFO: ", log);
        // CleanUp true leaves no per-input subfolder in the working folder.
        Assert.Equal(!cleanUp, Directory.GetDirectories(P("work")).Any());
        Assert.Single(Directory.GetFiles(P("out")));
    }

    [Fact]
    public void SigtermDuringBatch_RemainingFilesTerminated()
    {
        foreach (string name in new[] { "a", "b", "c" })
        {
            Rd($"in/{name}.rd", 51.5);
        }

        var (code, _) = Start(Dir, new[] { $"-i={P("in")}", $"-b={Settings()}", $"-o={P("out")}", $"-w={P("work")}" }, process =>
        {
            // Once the second file has started, the first is done.
            SpinWait.SpinUntil(() => Directory.Exists(P("work")) && Directory.GetDirectories(P("work")).Length >= 2, 30000);
            // Signal 15 is SIGTERM, and kill returns 0 on success.
            Assert.Equal(0, kill(process.Id, 15));
        });

        // The exit code is 1, with three rows: the first input succeeded and two are marked
        // Process Terminated, while only two working subfolders exist because the third input
        // never started.
        Assert.Equal(1, code);
        string[] rows = Rows(P("work/Summary.csv"));
        Assert.Equal(3, rows.Length);
        Assert.Single(rows, r => r.Contains(",Success,Success,"));
        Assert.Equal(2, rows.Count(r => r.Contains("Process Terminated")));
        Assert.Equal(2, Directory.GetDirectories(P("work")).Length);
    }

    [Fact]
    public void SigtermDuringLastFile_StagesStopAndExit1()
    {
        // 200000 records at 0.5 s keep the only file in progress when the signal arrives.
        Rd("in/a.rd", 51.5, 200000);

        var (code, _) = Start(Dir, new[] { $"-i={P("in")}", $"-b={Settings()}", $"-o={P("out")}", $"-w={P("work")}" }, process =>
        {
            SpinWait.SpinUntil(() => Directory.Exists(P("work")) && Directory.GetDirectories(P("work")).Length >= 1, 30000);
            Assert.Equal(0, kill(process.Id, 15));
        });

        Assert.Equal(1, code);
        // The single row ends with a Not Run stage, a Warning stage and the Process Terminated
        // note.
        Assert.EndsWith(",Not Run,Warning,\"Process Terminated\"", Assert.Single(Rows(P("work/Summary.csv"))));
    }
}
