/*
 * Exercises the base-station helpers against files built in a per-instance temporary folder. It
 * covers GPS/UTC conversion around a leap second, unpacking of gzip, compress, zip and bzip2
 * archives, Hatanaka (CRINEX) decompression into RINEX, and insertion of GLONASS leap seconds.
 * Fixtures are written through H and Write so that header labels start in column 61. Each test
 * reads the produced files back and compares them line by line or byte by byte. Dispose removes
 * the folder together with everything written beside the inputs.
 */
using EvriNix.BaseStationUtilities;
using ICSharpCode.SharpZipLib.BZip2;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Zip;
using System.Text;
using Xunit;

namespace NavSolve.Tests.BaseStations
{
    /// <summary>
    /// Rules the base-station download rests on: GPS/UTC time, unpacking, Hatanaka decompression
    /// and the GLONASS leap-second fix.
    /// </summary>
    public class RinexFileTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own empty folder and
        /// no output leaks between cases.
        /// </summary>
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "rinexfiles-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>
        /// Pads the content to 60 characters so the label starts in column 61, where RINEX header
        /// labels sit; content longer than 60 is not cut and shifts the label.
        /// </summary>
        private static string H(string content, string label) => content.PadRight(60) + label;

        private string Write(string name, params string[] lines)
        {
            string path = Path.Combine(dir, name);
            // Lines are joined with "\n" and terminated by one, so File.ReadAllLines gives back
            // exactly these lines with no trailing empty entry.
            File.WriteAllText(path, string.Join("\n", lines) + "\n");
            return path;
        }

        [Fact]
        public void UtcNano_ConvertsAcrossTheLeapSecondAtTheEndOf2016()
        {
            // 23:59:59 maps to GPS second 1167264016 and the following midnight to 1167264018, so
            // the two-second gap leaves 1167264017 for the inserted second.
            Assert.Equal(1167264016_000000000L, new UtcNano(2016, 12, 31, 23, 59, 59, 0, 0, 0).ToGPSNanoseconds(true));
            Assert.Equal(1167264018_000000000L, new UtcNano(2017, 1, 1, 0, 0, 0, 0, 0, 0).ToGPSNanoseconds(true));

            // GPS second 1167264017 is the inserted 23:59:60, still in 2016, and converts back unchanged.
            UtcNano time = new UtcNano(0, 0, 0, 0, 0, 0, 0, 0, 0);
            // The half second checks that the sub-second part survives the round trip as well as
            // the whole seconds.
            time.FromGPSNanoSeconds(1167264017_500000000L, true, true);
            Assert.Equal((2016, 12, 31, 23), (time.Year, time.Month, time.Day, time.Hour));
            Assert.Equal(1167264017_500000000L, time.ToGPSNanoseconds(true));

            time.FromGPSNanoSeconds(1167264018_000000000L, true, true);
            Assert.Equal((2017, 1, 1, 0), (time.Year, time.Month, time.Day, time.Hour));
        }

        /// <summary>
        /// Unix compress (.Z) with 9-bit literal codes only, valid for fewer than 256 bytes.
        /// </summary>
        private static byte[] Compress(byte[] data)
        {
            List<byte> output = new List<byte> { 0x1F, 0x9D, 0x90 };
            int buffer = 0, bits = 0;
            foreach (byte b in data)
            {
                // Each byte becomes a 9-bit code placed above the bits still pending, low bits
                // first; its ninth bit is zero because a literal is below 256.
                buffer |= b << bits;
                // Emits whole bytes while at least 8 bits are pending: after the first code bits
                // is 9, one byte is written and 1 bit remains, so the second code is shifted left
                // by 1.
                for (bits += 9; bits >= 8; bits -= 8, buffer >>= 8) output.Add((byte)buffer);
            }
            // Flushes the last partial byte, whose unused high bits are zero.
            if (bits > 0) output.Add((byte)buffer);
            return output.ToArray();
        }

        [Theory]
        [InlineData(".gz")]
        [InlineData(".Z")]
        [InlineData(".zip")]
        [InlineData(".bz2")]
        public void UnZipFile_UnpacksEachArchiveTypeBesideIt(string extension)
        {
            byte[] content = Encoding.ASCII.GetBytes(H("     2.11           OBSERVATION DATA    G (GPS)", "RINEX VERSION / TYPE") + "\n");
            // The archive name is the data file name plus the extension, and the unpacked file is
            // expected under the data file name in the same folder.
            string archive = Path.Combine(dir, "abcd0010.21o" + extension);
            using (FileStream file = File.Create(archive))
            {
                if (extension == ".Z") file.Write(Compress(content));
                else if (extension == ".zip")
                {
                    // Entries in folders are unpacked beside the archive; the filter drops readme.txt.
                    using ZipOutputStream zip = new ZipOutputStream(file);
                    foreach (string name in new[] { "readme.txt", "abcd0010.21o" })
                    {
                        zip.PutNextEntry(new ZipEntry("data/" + name));
                        zip.Write(content);
                    }
                }
                else
                {
                    using Stream stream = extension == ".gz" ? new GZipOutputStream(file) : new BZip2OutputStream(file);
                    stream.Write(content);
                }
            }

            List<string> paths = new List<string>();
            // The filter rejects .txt entries, so only the observation file may be reported; the
            // error text is shown if the call fails.
            Assert.True(UnZipUtilities.UnZipFile(archive, paths, out string error, fi => fi.Extension != ".txt", null), error);
            Assert.Equal(new[] { Path.Combine(dir, "abcd0010.21o") }, paths);
            Assert.Equal(content, File.ReadAllBytes(paths[0]));
            // The rejected entry must not be written at all, not merely left out of paths.
            Assert.False(File.Exists(Path.Combine(dir, "readme.txt")));
        }

        [Fact]
        public void UnZipFile_ReportsACorruptArchive()
        {
            // Plain text under a .gz name; the call must return false with a message rather than
            // throw.
            string archive = Write("abcd0010.21o.gz", "not gzip");
            Assert.False(UnZipUtilities.UnZipFile(archive, new List<string>(), out string error, null, null));
            Assert.NotEmpty(error);
        }

        /// <summary>
        /// Rows hold the compact name, its two CRINEX lines and compressed epochs, the RINEX name
        /// and the expected body. Values are integers in thousandths: G01 C1 starts at
        /// 3&amp;20000123456, i.e. 20000123.456, and the next epoch's 100000 gives 20000223.456.
        /// The 1.0 clock goes 123456, then +100 to 123556, then a second difference of 10 makes the
        /// step 110, giving 123666.
        /// </summary>
        public static TheoryData<string, string[], string, string[]> CompactFiles => new TheoryData<string, string[], string, string[]>
        {
            // CRINEX 1.0: G02 leaves and comes back (initialised again), G03 joins, L1 of G02 and
            // S1 of G01 are missing, clock and C1/L1 use second differences in the third epoch.
            {
                "abcd0010.21d",
                new[]
                {
                    H("1.0                 COMPACT RINEX FORMAT", "CRINEX VERS   / TYPE"),
                    H("RNX2CRX ver.4.0.7                       01-Jan-21 00:00", "CRINEX PROG / DATE"),
                    "&21  1  1  0  0  0.0000000  0  2G01G02", "2&123456",
                    "3&20000123456 3&105100456789 1&45250   16", "3&21000000000  1&40000",
                    "                3                    3", "100",
                    "100000 525000 250   &", "3&22000000000 3&115000000000 1&42000",
                    "              1 &              3     2G03", "10",
                    "100 500", "3&21000300000 3&110000000123 1&40500    5", "50000 262750 250"
                },
                "abcd0010.21o",
                new[]
                {
                    " 21  1  1  0  0  0.0000000  0  2G01G02                               0.000123456",
                    "  20000123.456   105100456.78916        45.250",
                    "  21000000.000                          40.000",
                    " 21  1  1  0  0 30.0000000  0  2G01G03                               0.000123556",
                    "  20000223.456   105100981.789 6        45.500",
                    "  22000000.000   115000000.000          42.000",
                    " 21  1  1  0  1  0.0000000  0  3G01G02G03                            0.000123666",
                    "  20000323.556   105101507.289 6",
                    "  21000300.000   110000000.123 5        40.500",
                    "  22000050.000   115000262.750          42.250"
                }
            },
            // CRINEX 3.0: systems with their own type counts, no clock in the first epoch, R10
            // leaves and comes back with its trailing L1C missing, G07 joins.
            {
                "ABCD00XXX_R_20210010000_01D_30S_MO.crx",
                new[]
                {
                    H("3.0                 COMPACT RINEX FORMAT", "CRINEX VERS   / TYPE"),
                    H("RNX2CRX ver.4.0.7                       01-Jan-21 00:00", "CRINEX PROG / DATE"),
                    "> 2021 01 01 00 00  0.0000000  0  2      G05R10", "",
                    "3&23000000000 3&120000000000 1&48000", "2&21000000000 2&112000000000",
                    "                   3                        G07", "1&-123456789",
                    "100000 525000 250   1", "2&24000000000  1&44000",
                    "                 1 &              3            R10", "-1000",
                    "400 200 250   &", "-100000 2&126000000000 250    7", "2&21000500000"
                },
                "ABCD00XXX_R_20210010000_01D_30S_MO.rnx",
                new[]
                {
                    "> 2021 01 01 00 00  0.0000000  0  2",
                    "G05  23000000.000   120000000.000          48.000",
                    "R10  21000000.000   112000000.000",
                    "> 2021 01 01 00 00 30.0000000  0  2      -0.000123456789",
                    "G05  23000100.000   120000525.0001         48.250",
                    "G07  24000000.000                          44.000",
                    "> 2021 01 01 00 01  0.0000000  0  3      -0.000123457789",
                    "G05  23000200.400   120001050.200          48.500",
                    "G07  23999900.000   126000000.000 7        44.250",
                    "R10  21000500.000"
                }
            }
        };

        [Theory]
        [MemberData(nameof(CompactFiles))]
        public void ConvertHatanakaCompressedRINEX_DecompressesCompactRinex(string name, string[] compact, string rinexName, string[] body)
        {
            // Picks the header by the CRINEX version: RINEX 2.11 with one three-type list for 1.0,
            // or RINEX 3.04 with three GPS and two GLONASS types for 3.0, matching the value
            // columns in the compact data.
            string[] header = compact[0].StartsWith("1.0")
                ? new[] { H("     2.11           OBSERVATION DATA    G (GPS)", "RINEX VERSION / TYPE"), H("     3    C1    L1    S1", "# / TYPES OF OBSERV") }
                : new[] { H("     3.04           OBSERVATION DATA    M", "RINEX VERSION / TYPE"), H("G    3 C1C L1C S1C", "SYS / # / OBS TYPES"), H("R    2 C1C L1C", "SYS / # / OBS TYPES") };
            header = header.Append(H("", "END OF HEADER")).ToArray();
            string path = Write(name, compact.Take(2).Concat(header).Concat(compact.Skip(2)).ToArray());

            Assert.True(RINEXUtilities.ConvertHatanakaCompressedRINEX(new FileInfo(path), out FileInfo rinex, out string error), error);
            // The output lies beside the input, with .21d becoming .21o and .crx becoming .rnx.
            Assert.Equal(Path.Combine(dir, rinexName), rinex.FullName);
            // The header lines must come through unchanged, without the CRINEX lines, followed
            // exactly by the decoded epochs.
            Assert.Equal(header.Concat(body), File.ReadAllLines(rinex.FullName));
        }

        [Fact]
        public void ConvertHatanakaCompressedRINEX_FailsOnADifferenceWithoutInitialisation()
        {
            // The epoch and empty clock lines are valid, but C1 gets 100 without an &
            // initialisation, so there is no earlier value to add it to.
            string path = Write("abcd0010.21d",
                H("1.0                 COMPACT RINEX FORMAT", "CRINEX VERS   / TYPE"), H("RNX2CRX", "CRINEX PROG / DATE"),
                H("     1    C1", "# / TYPES OF OBSERV"), H("", "END OF HEADER"),
                "&21  1  1  0  0  0.0000000  0  1G01", "", "100");

            Assert.False(RINEXUtilities.ConvertHatanakaCompressedRINEX(new FileInfo(path), out _, out string error));
            Assert.NotEmpty(error);
            // A failed conversion must leave no partial RINEX file.
            Assert.False(File.Exists(Path.Combine(dir, "abcd0010.21o")));
        }

        /// <summary>
        /// Rows: 2.11 GLONASS navigation without LEAP SECONDS, 3.04 mixed navigation with R and a
        /// zero count, and GPS navigation that must stay untouched; 17 is expected with the 2016
        /// record and 18 with the 2021 record.
        /// </summary>
        [Theory]
        [InlineData("     2.11           G: GLONASS NAV DATA", null, " 1 16  1  1  0 15  0.0", "    17")]
        [InlineData("     3.04           N: GNSS NAV DATA    R: GLONASS", "     0", "R01 2021 01 01 00 15 00", "    18")]
        [InlineData("     2.11           N: GPS NAV DATA", null, " 1 21  1  1  0  0  0.0", null)]
        public void FixLeapSecondsIfGlonass_WritesMissingOrZeroLeapSecondsOfGlonassNavigation(string type, string leap, string record, string fixedLeap)
        {
            List<string> header = new List<string> { H(type, "RINEX VERSION / TYPE") };
            if (leap != null) header.Add(H(leap, "LEAP SECONDS"));
            string path = Write("brdc0010.21g", header.Concat(new[] { H("", "END OF HEADER"), record }).ToArray());

            RINEXUtilities.FixLeapSecondsIfGlonass(new FileInfo(path));

            List<string> expected = new List<string> { header[0] };
            // The LEAP SECONDS line is expected right after the version line, whether it was added
            // or replaced; null means no such line at all.
            if (fixedLeap != null) expected.Add(H(fixedLeap, "LEAP SECONDS"));
            Assert.Equal(expected.Concat(new[] { H("", "END OF HEADER"), record }), File.ReadAllLines(path));
        }
    }
}
