/*
 * Runs the blended engine found beside the test binaries, through processes from
 * BlendedProcessFactory. Each test gets a temporary folder whose input subfolder holds the .rd
 * file and whose work subfolder receives the outputs. Tests check where outputs land and which
 * configuration the engine reports using, parsed from the collected log. They also check failures
 * on a missing or unreadable input, cancellation, and the output paths predicted without running.
 * Create wires every process to the same working folder and log list, and Dispose removes the
 * whole tree.
 */
using System.Diagnostics;
using EvriNix.Blended.NetCore.DataModel;
using EvriNix.Blended.NetCore.Enums;
using EvriNix.Blended.NetCore.Factory;
using EvriNix.Blended.NetCore.Interface;
using EvriNix.Blended.NetCore.Utils;
using EvriNix.NavSolve.Common.Enums;
using Xunit;

namespace NavSolve.Tests.Blended
{
    public class BlendedTests : IDisposable
    {
        private static readonly string Engine = Path.Combine(AppContext.BaseDirectory, "blended");
        /// <summary>
        /// The rd file stores each record with ";extra" appended, while every output is expected to
        /// hold just these records.
        /// </summary>
        private static readonly string[] Records = { "1000;51.5;-0.1;45.2", "2000;51.6;-0.2;46.0" };
        /// <summary>
        /// Expected as the last four lines of the used configuration when EnableGxIx is set, and
        /// absent otherwise.
        /// </summary>
        private static readonly string[] GxIx = { "-rcvgpspos_off", "-rcvgpsvel_off", "-rawgpspos_on", "-rawgpsvel_on" };

        private readonly string root = Path.Combine(Path.GetTempPath(), "blended-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string input;
        private readonly string work;
        private readonly string rdFile;
        private readonly List<string> log = new();

        public BlendedTests()
        {
            input = Directory.CreateDirectory(Path.Combine(root, "in")).FullName;
            work = Directory.CreateDirectory(Path.Combine(root, "work")).FullName;
            rdFile = Path.Combine(input, "run.rd");
            // Two configuration lines precede the records; the exported config is expected to
            // start with exactly these two.
            File.WriteAllLines(rdFile, new[] { "ins_mode=land", "-opt_a" }.Concat(Records.Select(r => r + ";extra")));
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Null engine and rd fall back to the shared ones; only the message of each log event is
        /// kept, for UsedConfig and the base-station check.
        /// </summary>
        private IBlendedProcess Create(BlendedMode mode, BlendedSettingsModel settings, string engine = null, string rd = null)
        {
            IBlendedProcess process = BlendedProcessFactory.Create(mode, engine ?? Engine, rd ?? rdFile, settings);
            process.CurrentWorkingFolder = work;
            process.LogReceived += (name, level, message) => log.Add(message);
            return process;
        }

        /// <summary>
        /// The configuration file the engine printed that it used last.
        /// </summary>
        private string UsedConfig()
        {
            // Last throws if the engine never reported a config file, failing the test; 23 is the
            // length of "blended : config file: ", so the rest is the path.
            string line = log.Last(m => m.StartsWith("blended : config file: "));
            return line.Substring(23).Replace(" (configuration in the raw data)", "");
        }

        [Fact]
        public void PassiveRunWritesCdAndXcom()
        {
            using var bp = Create(BlendedMode.Passive, null);

            Assert.True(bp.Run(CancellationToken.None), bp.Error);
            Assert.True(bp.CheckOutputFiles(out string error), error);
            Assert.Equal(new[] { Path.Combine(work, "run.cd"), Path.Combine(work, "run.xcom") }, bp.OutputFiles);
            Assert.Equal(Records, File.ReadAllLines(Path.Combine(work, "run.xcom")));
        }

        [Fact]
        public void GxIxWithoutConfigFileExportsConfigFromRd()
        {
            // Raw-data configuration with no user file but GxIx on, so the options must go to a
            // new run.cfg instead of the rd file.
            var settings = new BlendedSettingsModel(BlendedProcessEnum.Simulated, false, CfgFileOption.RawData, null) { EnableGxIx = true };
            using var bp = Create(BlendedMode.BLENDED_MODE_OFFLINE, settings);

            Assert.True(bp.Run(CancellationToken.None), bp.Error);
            string cfg = Path.Combine(work, "run.cfg");
            Assert.Equal(new[] { "ins_mode=land", "-opt_a" }.Concat(GxIx), File.ReadAllLines(cfg));
            Assert.Equal(cfg, UsedConfig());
        }

        [Theory]
        [InlineData(BlendedProcessEnum.Simulated, false, CfgFileOption.RawData, "fwd")]
        [InlineData(BlendedProcessEnum.Combined, true, CfgFileOption.RawData, "comb")]
        [InlineData(BlendedProcessEnum.SimulatednCombined, true, CfgFileOption.File, "fwd,comb")]
        [InlineData(BlendedProcessEnum.Simulated, false, CfgFileOption.Device, "fwd")]
        public void OfflineRunWritesNcomOfProcessType(BlendedProcessEnum type, bool gxix, CfgFileOption option, string kinds)
        {
            string userCfg = Path.Combine(input, "user.cfg");
            File.WriteAllLines(userCfg, new[] { "-user_opt" });
            File.WriteAllLines(Path.Combine(input, "run.gap"), new[] { "gap 0.1 0.2 0.3" });
            Directory.CreateDirectory(Path.Combine(work, "BaseStations"));
            File.WriteAllText(Path.Combine(work, "BaseStations", "base1.25o"), "rinex");
            var settings = new BlendedSettingsModel(type, true, option, userCfg) { EnableGxIx = gxix };
            using var bp = Create(BlendedMode.BLENDED_MODE_OFFLINE, settings);
            // The unique name decides the output subfolder: "run.rd_1" becomes run_rd_1.
            bp.InputRDFileNameUnique = "run.rd_1";

            Assert.True(bp.Run(CancellationToken.None), bp.Error);
            Assert.True(bp.CheckOutputFiles(out string error), error);
            Assert.Equal(kinds.Split(',').Select(k => Path.Combine(work, "run_rd_1", k + ".ncom")), bp.OutputFiles);
            Assert.All(bp.OutputFiles, f => Assert.Equal(Records, File.ReadAllLines(f)));
            Assert.Contains(log, m => m == "blended : base station file: " + Path.Combine(work, "BaseStations", "base1.25o"));

            string used = UsedConfig();
            // File and Device configs are expected as copies in the working folder; raw data is
            // read from run.rd unless GxIx forces an exported run.cfg.
            string expected = option == CfgFileOption.File ? Path.Combine(work, "user.cfg")
                : option == CfgFileOption.Device ? Path.Combine(work, "run.gap")
                : gxix ? Path.Combine(work, "run.cfg") : Path.Combine(work, "run.rd");
            Assert.Equal(expected, used);
            Assert.Equal(gxix, File.ReadAllLines(used).TakeLast(4).SequenceEqual(GxIx));
            // The user's file must stay unchanged, so options may only be added to the copy.
            Assert.Equal(new[] { "-user_opt" }, File.ReadAllLines(userCfg));
        }

        [Fact]
        public void RunInFolderOfRdUsesItInPlace()
        {
            File.WriteAllLines(Path.Combine(input, "run.gap"), new[] { "gap 0.1 0.2 0.3" });
            var settings = new BlendedSettingsModel(BlendedProcessEnum.Simulated, false, CfgFileOption.Device, null);
            using var bp = Create(BlendedMode.BLENDED_MODE_OFFLINE, settings);
            // With the working folder equal to the rd folder, outputs go to input/run_rd and the
            // gap file is used where it already lies.
            bp.CurrentWorkingFolder = input;

            Assert.True(bp.Run(CancellationToken.None), bp.Error);
            Assert.True(bp.CheckOutputFiles(out string error), error);
            Assert.Equal(Records, File.ReadAllLines(Path.Combine(input, "run_rd", "fwd.ncom")));
            Assert.Equal(Path.Combine(input, "run.gap"), UsedConfig());
        }

        [Fact]
        public void ConvertToStringOfCombinedFlagsGivesTheirNames()
        {
            Assert.Equal("FromFolder, Autodownload", EnumUtils.ConvertToString(RinexGetMode.FromFolder | RinexGetMode.Autodownload));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MissingOrUnreadableRdFailsWithError(bool missing)
        {
            string rd = Path.Combine(input, "bad.rd");
            // A missing file reports its name, while a file whose only line is not a record makes
            // the engine exit with code 1.
            if (!missing)
            {
                File.WriteAllLines(rd, new[] { "not a record" });
            }
            using var bp = Create(BlendedMode.Passive, null, rd: rd);

            Assert.False(bp.Run(CancellationToken.None));
            Assert.Contains(missing ? "bad.rd" : "Crashed - return code 1", bp.Error);
            Assert.False(bp.CheckOutputFiles(out _));
        }

        [Fact]
        public void CancelStopsEngine()
        {
            string engine = Path.Combine(root, "slow");
            File.WriteAllText(engine, "#!/bin/sh\nsleep 60\n");
            // Setting the mode needs a Unix platform; the script sleeps 60 s in place of the
            // engine.
            File.SetUnixFileMode(engine, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            using var bp = Create(BlendedMode.Passive, null, engine);
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(1));
            var clock = Stopwatch.StartNew();

            Assert.False(bp.Run(cts.Token));
            // The 20-second bound, far below the 60 s sleep, shows the process was stopped after
            // the token fired at 1 s instead of awaited.
            Assert.True(clock.Elapsed < TimeSpan.FromSeconds(20));
            Assert.NotEmpty(bp.Error);
        }

        [Theory]
        [InlineData(BlendedProcessEnum.Simulated, "", "fwd")]
        [InlineData(BlendedProcessEnum.Combined, "run.rd_2", "comb")]
        [InlineData(BlendedProcessEnum.None, "", "")]
        public void ExpectedOutputsFollowProcessTypeAndUniqueName(BlendedProcessEnum type, string unique, string kinds)
        {
            var settings = new BlendedSettingsModel(type, false, CfgFileOption.RawData, null);
            // Built without Create, since only path prediction is used and no working folder or
            // log is needed.
            using var bp = BlendedProcessFactory.Create(BlendedMode.BLENDED_MODE_OFFLINE, Engine, rdFile, settings);
            bp.InputRDFileNameUnique = unique;
            // An empty unique name falls back to the rd name, so "run.rd" gives run_rd and
            // "run.rd_2" gives run_rd_2.
            string prefix = unique == "" ? "run_rd" : unique.Replace('.', '_');
            var expected = kinds.Split(',', StringSplitOptions.RemoveEmptyEntries);

            // With a separator the files are flat, such as out/run_rd_fwd.csv; without one each
            // kind sits in a prefix folder, such as w/run_rd/fwd.ncom, and None yields no files.
            Assert.Equal(expected.Select(k => Path.Combine("out", prefix + "_" + k + ".csv")), bp.GetExpectedOutputFiles("out", ".csv", "_"));
            Assert.Equal(expected.Select(k => Path.Combine("w", prefix, k + ".ncom")), bp.GetExpectedOutputFiles("w", ".ncom"));
        }
    }
}
