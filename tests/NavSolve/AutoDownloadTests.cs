/*
 * Runs the built navsolve-cmd program end to end against base-station servers run by a shared
 * fixture, and checks that a nearby station's file reaches the per-input BaseStations folder. Each
 * test instance gets its own temporary folder with in and bs subfolders. The theory registers a
 * service, serves a path and copies the fixture's database beside the program. It then writes an
 * RD file and settings, runs the program, and inspects the working folder and standard output. Two
 * facts cover the failure when no station is near and a cancelled XCOM process.
 */
using EvriNix.BaseStationUtilities;
using EvriNix.NavSolve.Common.Enums;
using EvriNix.NavSolve.Common.Interface;
using EvriNix.NavSolve.Common.Processes;
using EvriNix.NavSolve.Common.Utils;
using NavSolve.Tests.BaseStations;
using Xunit;

namespace NavSolve.Tests.NavSolve;

/// <summary>
/// From the built program: the base-station database in the program's folder holds a
/// service on a 127.0.0.1 server with a station near the RD's positions; the station's file is
/// listed, downloaded, unpacked, decompressed where compact and used by the engine.
/// </summary>
[Collection("DatabaseFrameworkConfigurator")]
public class AutoDownloadTests : IDisposable
{
    private readonly BaseStationServersFixture _f;
    /// <summary>
    /// A GUID in the name gives each test instance its own folder, so theory rows never share input
    /// or working files.
    /// </summary>
    private readonly string Dir = Path.Combine(Path.GetTempPath(), "navsolve-autodownload-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The program's own folder, not Dir, so each row overwrites this one copy and Dispose deletes
    /// it; the Collection attribute keeps tests in that xUnit collection from running at the same
    /// time.
    /// </summary>
    private readonly string Database = Path.Combine(AppContext.BaseDirectory, "BaseStations.db");

    public AutoDownloadTests(BaseStationServersFixture fixture)
    {
        _f = fixture;
        // in is what -i points at, and bs is the BaseStationFolder named in the settings.
        Directory.CreateDirectory(Path.Combine(Dir, "in"));
        Directory.CreateDirectory(Path.Combine(Dir, "bs"));
    }

    public void Dispose()
    {
        // File.Delete does not throw when the file is absent, so tests that never copy the
        // database still clean up.
        File.Delete(Database);
        Directory.Delete(Dir, true);
    }

    /// <summary>
    /// Each row gives the protocol, the base-station option, the station longitude, the station
    /// name, the version, the service's file-name template, the served path and the expected file
    /// name; the .crx.gz rows expect a .rnx name, so those downloads must be unpacked and expanded.
    /// </summary>
    [Theory]
    [InlineData("http", "AutoDownload", 20.0, "e2eh", "2.11", "<name><yday>0.<shortyear><type>.zip", "rinex/2026/100/e2eh1000.26o.zip", "e2eh1000.26o")]
    [InlineData("ftp", "Both", 22.0, "e2ef", "3.04", "<NAME>00<COUNTRY>_R_<year><yday>0000_01D_30S_MO.crx.gz", "rinex3/2026/100/E2EF00AUS_R_20261000000_01D_30S_MO.crx.gz", "E2EF00AUS_R_20261000000_01D_30S_MO.rnx")]
    [InlineData("ftp", "AutoDownload", 24.0, "e2es", "3.04", "<NAME>00<COUNTRY>_R_<year><yday>0000_01D_30S_MO.crx.gz", "rinex3/2026/100/E2ES00AUS_S_20261000000_01D_30S_MO.crx.gz", "E2ES00AUS_S_20261000000_01D_30S_MO.rnx")]
    public void NearbyStationFileDownloadedForTheEngine(string protocol, string option, double lon, string station, string version, string template, string served, string expected)
    {
        // Any protocol other than http uses the FTP port.
        int port = protocol == "http" ? _f.HttpPort : _f.FtpPort;
        // One station at latitude 45.1 and the row's longitude, within the MaximumDistance of 50
        // set below.
        _f.AddService(protocol + " e2e", $"{protocol}://127.0.0.1:{port}", template, version, (station, 45.1, lon));
        _f.Serve(served);
        File.Copy(Path.Combine(_f.Root, "BaseStations.db"), Database, true);
        // Records a minute apart from 10:00 UTC on the served day, about 10 km from the station.
        DateTime day = BaseStationServersFixture.Day;
        long start = new UtcNano(day.Year, day.Month, day.Day, 10, 0, 0, 0, 0, 0).ToGPSNanoseconds(true);
        // For i = 0, 1, 2 the timestamps are start, start + 60 s and start + 120 s, and the
        // latitudes are 45.00, 45.01 and 45.02, after a leading # line.
        File.WriteAllLines(Path.Combine(Dir, "in", "a.rd"), Enumerable.Range(0, 3).Select(i => $"{start + i * 60000000000L};45.0{i};{lon};100.5").Prepend("# test RD"));
        // This local file should reach the working folder only under Both, which the assertion on
        // local.26o checks.
        File.WriteAllText(Path.Combine(Dir, "bs", "local.26o"), "RINEX local");
        File.WriteAllText(Path.Combine(Dir, "settings.xml"), $"<BatchProcessSettingsDM><SelectedBaseStationOption>{option}</SelectedBaseStationOption>" +
            $"<MaximumDistance>50</MaximumDistance><BaseStationFolder>{Path.Combine(Dir, "bs")}</BaseStationFolder></BatchProcessSettingsDM>");

        // The run uses DEBUG because the last assertion looks for a base station file line per
        // used file in standard output.
        var (code, output) = NavSolveTests.Start(Dir, new[] { $"-i={Path.Combine(Dir, "in")}", $"-b={Path.Combine(Dir, "settings.xml")}", $"-w={Path.Combine(Dir, "work")}", "--loglevel=DEBUG" });

        Assert.Equal(0, code);
        // Each input's working subfolder is named after its RD file.
        string folder = Path.Combine(Dir, "work", "a.rd", "BaseStations");
        string[] used = Directory.GetFiles(folder).Select(Path.GetFileName).ToArray();
        Assert.Contains(expected, used);
        // True only for Both; AutoDownload alone must not pick up the local file.
        Assert.Equal(option == "Both", used.Contains("local.26o"));
        string rinex = File.ReadAllText(Path.Combine(folder, expected));
        Assert.Contains(station.ToUpper(), rinex);
        // The station name must appear in upper case, and the absence of COMPACT shows the compact
        // download was expanded.
        Assert.DoesNotContain("COMPACT", rinex);
        Assert.All(used, f => Assert.Contains($"base station file: {Path.Combine(folder, f)}", output));
    }

    [Fact]
    public void NoStationNearby_FileFailsWithoutEngineRun()
    {
        // No service is added and no database is copied here, so nothing lies within 50 of these
        // 51.5, -1.25 records.
        File.WriteAllLines(Path.Combine(Dir, "in", "a.rd"), new[] { "# test RD", "1400000000000000000;51.500;-1.250;100.5", "1400000000500000000;51.501;-1.250;101.5" });
        File.WriteAllText(Path.Combine(Dir, "settings.xml"), "<BatchProcessSettingsDM><SelectedBaseStationOption>AutoDownload</SelectedBaseStationOption><MaximumDistance>50</MaximumDistance></BatchProcessSettingsDM>");

        var (code, _) = NavSolveTests.Start(Dir, new[] { $"-i={Path.Combine(Dir, "in")}", $"-b={Path.Combine(Dir, "settings.xml")}", $"-w={Path.Combine(Dir, "work")}" });

        // Exit 4, and the first data row after the header must hold the Fail, Not Run, Not Run,
        // Fail sequence.
        Assert.Equal(4, code);
        Assert.Contains(",Fail,Not Run,Not Run,Fail,", File.ReadAllLines(Path.Combine(Dir, "work", "Summary.csv"))[1]);
    }

    [Fact]
    public void Xcom2GpsCancelled_ReportsUserTerminated()
    {
        // Found by name in BatchProcess's assembly; if the name is absent, GetType returns null
        // and CreateInstance throws.
        Type type = typeof(BatchProcess).Assembly.GetType("EvriNix.NavSolve.Common.Processes.XCOMToGPSProcess");
        // The arguments are matched to a constructor by position: a ConsoleLog, an XCOM path that
        // is never created, and 60.
        var process = (INAVSolveProcess)Activator.CreateInstance(type, new ConsoleLog(5, false), Path.Combine(Dir, "a.xcom"), 60);

        // The token is created already cancelled, so Run must report UserTerminated even though
        // the input file does not exist.
        Assert.Equal(ProcessRunResult.UserTerminated, process.Run(new CancellationToken(true)));
    }
}
