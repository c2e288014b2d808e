/*
 * Tests library calls that sit outside the program's own paths. These cover navigation downloads
 * from a local HTTP folder server, source-table reading from a one-request NTRIP caster, ECEF
 * conversion and path templates. They also cover the version 1 database with its conversion, and
 * the JSON models. xUnit builds a new instance per test, so each test gets a fresh GUID-named
 * folder, which Dispose deletes after clearing pooled SQLite connections. Database tests wrap
 * their work in OwnDatabase, which points the configurator at a file in that folder and swaps the
 * library's singletons out and back, leaving the fixture's objects in place afterwards.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using EvriNix.BaseStationUtilities;
using EvriNix.BaseStationUtilities.CoordinateConversion;
using EvriNix.BaseStationUtilities.Database;
using EvriNix.BaseStationUtilities.DataModel;
using EvriNix.BaseStationUtilities.DataModel.Json;
using EvriNix.BaseStationUtilities.DataModel.V1;
using EvriNix.DatabaseFramework;
using EvriNix.DatabaseFramework.SQLite;
using Xunit;

namespace NavSolve.Tests.BaseStations
{
    /// <summary>
    /// The calls of the base-station library that the program does not reach. Tests that
    /// open the database share the process-wide configurator and singletons, hence the collection.
    /// </summary>
    [Collection("DatabaseFrameworkConfigurator")]
    public class LibraryCallsTests : IDisposable
    {
        private static readonly DateTime Day = new DateTime(2026, 4, 10);
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "bslib-" + Guid.NewGuid().ToString("N"));

        public LibraryCallsTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // Pooled SQLite connections can keep the test's database files open, which would make
            // the folder delete fail.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Opens the database classes on a file of their own the way the program does (configurator,
        /// then the class's Instance). Versions 1 and 2 share one connection singleton and the schema
        /// name, so the process's connection and database singletons are set aside meanwhile and put
        /// back on Dispose; the configurator is read at once, as every user sets it before connecting.
        /// </summary>
        private sealed class OwnDatabase : IDisposable
        {
            /// <summary>
            /// The private static _Instance fields behind the three Instance properties, found by
            /// reflection; index 0, the connection, is the one Dispose closes.
            /// </summary>
            private static readonly FieldInfo[] Singletons =
            {
                typeof(RinexDatabaseConnection).GetField("_Instance", BindingFlags.NonPublic | BindingFlags.Static),
                typeof(EvriNix.BaseStationUtilities.Database.RinexDatabase).GetField("_Instance", BindingFlags.NonPublic | BindingFlags.Static),
                typeof(EvriNix.BaseStationUtilities.Database.V1.RinexDatabase).GetField("_Instance", BindingFlags.NonPublic | BindingFlags.Static),
            };
            /// <summary>
            /// As a field initializer this runs before the constructor body, so the process's
            /// objects are saved before they are cleared.
            /// </summary>
            private readonly object[] _saved = Singletons.Select(f => f.GetValue(null)).ToArray();

            public OwnDatabase(string file)
            {
                // With all three cleared, the next Instance read builds new objects from the
                // configurator set just below.
                foreach (FieldInfo f in Singletons) f.SetValue(null, null);
                DatabaseFrameworkConfigurator.ConnectionParameters = SQLiteConnectionParameters.Create(file, null);
                DatabaseFrameworkConfigurator.Logger = new DummyDatabaseLogger();
                // Forces the connection to open now, on the given file.
                Assert.NotNull(RinexDatabaseConnection.Instance);
            }

            public void Dispose()
            {
                (Singletons[0].GetValue(null) as IDatabaseConnection)?.Close();
                // Restores the saved objects, nulls included, once the connection made for this
                // test has been closed.
                for (int i = 0; i < Singletons.Length; i++) Singletons[i].SetValue(null, _saved[i]);
            }
        }

        /// <summary>An HTTP server on 127.0.0.1 sending the files of one folder, 404 for others.</summary>
        private static HttpListener ServeFolder(string root, out string address)
        {
            // Port 0 lets the operating system pick a free loopback port, which is released again
            // so HttpListener can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var http = new HttpListener();
            http.Prefixes.Add(address = $"http://127.0.0.1:{port}/");
            http.Start();
            // Serves until the listener stops. Unlike the fixture's server, it neither unescapes
            // paths nor lists folders, so only exact file paths succeed.
            Task.Run(async () =>
            {
                while (http.IsListening)
                {
                    HttpListenerContext ctx;
                    // GetContextAsync throws once the test's using disposes the listener, which
                    // ends this task.
                    try { ctx = await http.GetContextAsync(); } catch { return; }
                    string path = Path.Combine(root, ctx.Request.Url.AbsolutePath.Trim('/'));
                    if (File.Exists(path)) ctx.Response.OutputStream.Write(File.ReadAllBytes(path));
                    else ctx.Response.StatusCode = 404;
                    ctx.Response.Close();
                }
            });
            return http;
        }

        private static void WriteGz(string file, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using var gz = new GZipStream(File.Create(file), CompressionLevel.Optimal);
            gz.Write(Encoding.ASCII.GetBytes(text));
        }

        /// <summary>
        /// The EphemerisSource rows are tried by Priority; a RINEX 2 source without satellite
        /// systems gives nothing, so the next one fetches one file per system, unpacked into the
        /// folder. A RINEX 3 source asked directly fetches its single file.
        /// </summary>
        [Fact]
        public async Task DownloadNavigationFiles_TriesSourcesByPriorityAndUnpacks()
        {
            // server holds the published files and folder receives the downloads, both inside the
            // test's own folder.
            string server = Path.Combine(_dir, "server"), folder = Path.Combine(_dir, "nav");
            // This GPS header is published gzipped, reused with 3.04 in place of 2.11 for the
            // RINEX 3 file, and compared with the unpacked download below.
            const string gps = "     2.11           N: GPS NAV DATA                         RINEX VERSION / TYPE\n" +
                               "                                                            END OF HEADER\n";
            // The RINEX 2 template gives brdc1000.26n.gz for type n and brdc1000.26g.gz for type
            // g, both under nav/<year>/<yday>.
            WriteGz(Path.Combine(server, "nav/2026/100/brdc1000.26n.gz"), gps);
            WriteGz(Path.Combine(server, "nav/2026/100/brdc1000.26g.gz"),
                "     2.11           G: GLONASS NAV DATA                     RINEX VERSION / TYPE\n" +
                "                                                            END OF HEADER\n" +
                " 1 26  4 10  0 15  0.0 0.000000000000D+00 0.000000000000D+00 0.000000000000D+00\n");
            // The RINEX 3 file lies under ReplacementPathRinex3 instead, and its name has no type
            // letter.
            WriteGz(Path.Combine(server, "nav3/2026/100/BRDC00IGS_R_20261000000_01D_MN.rnx.gz"), gps.Replace("2.11 ", "3.04 "));
            using HttpListener http = ServeFolder(server, out string address);
            using var db = new OwnDatabase(Path.Combine(_dir, "BaseStations.db"));
            // Sources reach the server through their Service, so the service is inserted first and
            // all three sources share it.
            var service = new RinexService { Name = "ephemerides", ServerAddress = address, RinexFilePeriod = RinexFilePeriod.Daily };
            Assert.True(RinexDatabase.Instance.Services.Insert(service));
            // The version picks the file template: the short one with <type> for 2.11, the long
            // one otherwise.
            EphemerisSource Source(string name, int priority, string version, string systems) => new EphemerisSource
            {
                Name = name, Priority = priority, RinexVersion = version, SatelliteSystem = systems, Service = service,
                ReplacementPath = "nav/<year>/<yday>", ReplacementPathRinex3 = "nav3/<year>/<yday>",
                Filename = version == "2.11" ? "brdc<yday>0.<shortyear><type>.gz" : "BRDC00IGS_R_<year><yday>0000_01D_MN.rnx.gz"
            };
            EphemerisSource rinex3 = Source("third", 3, "3.04", "M");
            // Inserted out of priority order (3, 1, 2), so only sorting by Priority can try
            // "first" before "second".
            foreach (EphemerisSource s in new[] { rinex3, Source("first", 1, "2.11", ""), Source("second", 2, "2.11", "NG") })
                Assert.True(RinexDatabase.Instance.EphemerisSources.Insert(s));
            var downloader = new BaseStationDownloader();
            var files = new List<FileInfo>();

            // A one-hour window starting at 09:00 UTC; 3600_000_000_000 ns is 3600 seconds.
            long start = new UtcNano(2026, 4, 10, 9, 0, 0, 0, 0, 0).ToGPSNanoseconds(true);
            // "first" has an empty satellite-system list and fetches nothing. "second", with N and
            // G, fetches brdc1000.26n and brdc1000.26g, and no RINEX 3 file appears.
            Assert.True(await downloader.DownloadNavigationFiles(start, start + 3600_000_000_000L, folder, files));

            // The files come back in system order, N then G, without .gz and directly in folder.
            Assert.Equal(new[] { "brdc1000.26n", "brdc1000.26g" }.Select(n => Path.Combine(folder, n)), files.Select(f => f.FullName));
            Assert.Equal(gps, File.ReadAllText(files[0].FullName).Replace("\r", ""));
            // Exactly two files in folder shows that the downloaded .gz archives are not left next
            // to the unpacked ones.
            Assert.Equal(2, Directory.GetFiles(folder).Length);

            files.Clear();
            // Asked directly with the RINEX 3 source, the download uses nav3/<year>/<yday> and the
            // long name, and drops .gz from the saved file.
            Assert.True(await downloader.DownloadNavigationFiles(rinex3, Day, folder, false, files));
            Assert.Equal(Path.Combine(folder, "BRDC00IGS_R_20261000000_01D_MN.rnx"), Assert.Single(files).FullName);
        }

        /// <summary>A caster on 127.0.0.1 that answers one request with the given source table.</summary>
        private static async Task<NTRIPClient> Caster(string table, Func<NTRIPClient, Task<bool>> request)
        {
            // Unlike ServeFolder, this listener keeps its OS-chosen port bound until the finally
            // block, so the client can connect to it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // Accepts one client and reads until the blank line that ends the request header.
                // It then checks the request line and the User-Agent prefix, and replies with a
                // SOURCETABLE header, the given table and ENDSOURCETABLE.
                Task serve = Task.Run(async () =>
                {
                    using TcpClient client = await listener.AcceptTcpClientAsync();
                    NetworkStream stream = client.GetStream();
                    var buffer = new byte[1024];
                    string received = string.Empty;
                    while (!received.Contains("\r\n\r\n")) received += Encoding.ASCII.GetString(buffer, 0, await stream.ReadAsync(buffer));
                    Assert.StartsWith("GET / HTTP/1.0\r\nUser-Agent: NTRIP ", received);
                    await stream.WriteAsync(Encoding.ASCII.GetBytes("SOURCETABLE 200 OK\r\nContent-Type: text/plain\r\n\r\n" + table + "ENDSOURCETABLE\r\n"));
                });
                var client = new NTRIPClient("127.0.0.1", (ushort)((IPEndPoint)listener.LocalEndpoint).Port);
                Assert.True(await request(client));
                // Awaiting the server task makes any assertion that failed inside it fail the
                // test.
                await serve;
                return client;
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>The source table's STR, CAS and NET records are read, and mount points kept by format.</summary>
        [Fact]
        public async Task NtripClient_ReadsSourceTableAndFiltersMountPointsByFormat()
        {
            // Three STR rows, one CAS and one NET. After the mount point and identifier, STR
            // fields run: format, details, carrier, systems, network, country, latitude,
            // longitude, NMEA, solution, generator, compression, authentication, fee, bitrate,
            // miscellaneous.
            const string table =
                "STR;HERS0;Herstmonceux;RTCM 3.2;1004(1),1006(10);2;GPS+GLO;EUREF;GBR;50.87;0.34;1;0;sNTRIP;none;B;N;5600;first\r\n" +
                "STR;RAW01;Raw stream;RAW;;0;GPS;EUREF;;52.20;-1.50;0;0;receiver;none;N;N;9600;\r\n" +
                "STR;WTZR0;Wettzell;RTCM 3.3;1077(1);2;GPS;IGS;DEU;49.14;12.88;0;1;BKG;none;N;Y;2400;\r\n" +
                "CAS;127.0.0.1;2101;Test caster;Operator;0;GBR;51.50;-0.12;http://127.0.0.1/\r\n" +
                "NET;EUREF;BKG;B;N;http://127.0.0.1/net;http://127.0.0.1/str;none;\r\n";

            // The filter keeps streams whose format begins with RTCM 3: HERS0 and WTZR0 pass,
            // RAW01 with format RAW does not.
            NTRIPClient client = await Caster(table, c => c.GetMountPoints(CancellationToken.None, "^RTCM 3"));

            Assert.Equal(new[] { "HERS0", "WTZR0" }, client.MountPoints.Select(m => m.MountPoint));
            NTRIPClient.DataStream hers = client.MountPoints.First();
            // From HERS0's row: carrier 2 gives L1L2, NMEA 1 gives true, B gives Basic, and the
            // bitrate is 5600. Latitude 50.87 and longitude 0.34 are shown with hemisphere letters
            // and degree signs.
            Assert.Equal(("RTCM 3.2", CarrierPhaseInfo.L1L2, true, Authentication.Basic, 5600, "N50.87° E0.34°"),
                (hers.Format, hers.Carrier, hers.NMEA, hers.Authentication, hers.Bitrate, hers.Position));
            // DataStreams keeps all three STR rows; only MountPoints is filtered.
            Assert.Equal(3, client.DataStreams.Count());
            NTRIPClient.Caster caster = Assert.Single(client.Casters);
            Assert.Equal(("127.0.0.1", (ushort)2101, "Test caster"), (caster.Host, caster.Port, caster.Identifier));
            NTRIPClient.Network network = Assert.Single(client.Networks);
            // From the NET row: identifier, authentication B, and the stream-information web
            // address, the sixth field after NET.
            Assert.Equal(("EUREF", Authentication.Basic, "http://127.0.0.1/str"), (network.Identifier, network.Authentication, network.WebStr));
        }

        /// <summary>An empty NMEA field (the table allows it) reads as no NMEA instead of losing the table.</summary>
        [Fact]
        public async Task NtripClient_EmptyNmeaField_ReadsAsFalse()
        {
            // The STR row fills only mount point, format, authentication, fee and bitrate. The CAS
            // row leaves everything after the identifier empty, NMEA included.
            NTRIPClient client = await Caster(
                "STR;MNT1;;RTCM 3.2;;;;;;;;;;;;N;N;0;\r\nCAS;127.0.0.1;2101;Caster;;;;;;\r\n",
                c => c.RequestSourceTableAsync(CancellationToken.None));

            // Both empty NMEA fields, in the STR and in the CAS row, read as false.
            Assert.False(Assert.Single(client.DataStreams).NMEA);
            Assert.False(Assert.Single(client.Casters).NMEA);
        }

        /// <summary>A known ECEF point gives its WGS84 latitude, longitude (radians) and height.</summary>
        [Fact]
        public void Ecef2Wgs84_GivesKnownPosition()
        {
            // The call returns 0 here and hands back latitude and longitude in radians.
            Assert.Equal(0, CoordinateTranslate.Ecef2Wgs84(3916131.4446, -102547.5109, 5016568.3679, out double lat, out double lon, out double height));

            // Latitude is turned into degrees for comparison, while longitude is compared in
            // radians against -1.5° converted. The last argument is the number of decimal places
            // checked: 9 here, 3 for the height in metres.
            Assert.Equal(52.2, CoordinateTranslate.Rad2Deg(lat), 9);
            Assert.Equal(CoordinateTranslate.Deg2Rad(-1.5), lon, 9);
            Assert.Equal(120.0, height, 3);
        }

        /// <summary>A template is filled from name, date and country, and the values read back from a formatted name.</summary>
        [Fact]
        public void PathTemplates_FillAndDecode()
        {
            // With name abc, hour 5 and country gbr: <name> is padded to four characters with a
            // leading zero (0abc). <a-x> turns the hour into a letter counted from a for hour 0
            // (f), <COUNTRY> is upper-cased, and <time24> gives hours and minutes (0500).
            Assert.Equal("2026/100/0abc100f.26o_GBR_0500",
                PathFormatter.ReplaceStrings("<year>/<yday>/<name><yday><a-x>.<shortyear>o_<COUNTRY>_<time24>", "abc", Day.AddHours(5), "gbr"));

            var format = new PathFormat("<NAME>00<COUNTRY>_R_<year><yday><time24>_01D.crx");

            Assert.True(format.Valid);
            // Each token's text comes back under the token as written; literal parts such as 00,
            // _R_ and _01D.crx only have to line up.
            Assert.Equal(new Dictionary<string, string> { ["NAME"] = "WTZR", ["COUNTRY"] = "DEU", ["year"] = "2026", ["yday"] = "100", ["time24"] = "0000" },
                PathFormatDecoder.DecodeFormatted("WTZR00DEU_R_20261000000_01D.crx", format));

            // A token used twice, as in a folder and a file name, is read from its first place.
            var repeated = new PathFormat("<year>/<name>/<name><yday>0.<shortyear>o");
            Assert.True(repeated.Valid);
            Assert.Equal(new Dictionary<string, string> { ["year"] = "2026", ["name"] = "abcd", ["yday"] = "100", ["shortyear"] = "26" },
                PathFormatDecoder.DecodeFormatted("2026/abcd/abcd1000.26o", repeated));
        }

        /// <summary>
        /// Each case is malformed in one way: nested brackets, a stray closing bracket, an unknown
        /// token, or nothing at all.
        /// </summary>
        [Theory]
        [InlineData("<name><<yday>>")]
        [InlineData("<name>>")]
        [InlineData("<nom><yday>")]
        [InlineData("")]
        public void PathFormatDecoder_Decode_RejectsMalformedFormat(string text)
        {
            var items = new List<PathFormatItem>();

            // Decode fails and leaves no partial items in the list it was given.
            Assert.False(PathFormatDecoder.Decode(text, items));
            Assert.Empty(items);
        }

        /// <summary>
        /// Version 1 rows stored through the V1 database's providers on SQLite, read back, and
        /// converted into version 2 services whose stations belong to them.
        /// </summary>
        [Fact]
        public void V1Database_RowsConvertToServicesAndStations()
        {
            using var db = new OwnDatabase(Path.Combine(_dir, "v1.db"));
            EvriNix.BaseStationUtilities.Database.V1.IRinexDatabase v1 = EvriNix.BaseStationUtilities.Database.V1.RinexDatabase.Instance;
            // The marker name is the upper-cased station name and the position is (lat, 5.0,
            // 10.0); all rows share country, server, path and template.
            RinexFile Row(string name, string service, double lat) => new RinexFile(new BaseStationServer(name, name.ToUpper(), new GlobalPosition(lat, 5.0, 10.0),
                "NOR", "ftp://127.0.0.1", "pub/<year>/<yday>/", "<name><yday>0.<shortyear>o.Z", service, false))
            {
                // Each row carries a last downloaded file, which LocalBaseStationFiles returns
                // below.
                LastFileDownloaded = new RinexLocalBaseStationFile { FileName = name + ".26o", DateOfData = Day, DownloadSucceeded = true }
            };
            // berg and trom share one service and oslo has the other, inserted in that order.
            foreach (RinexFile f in new[] { Row("berg", "IGS", 60.4), Row("trom", "IGS", 69.7), Row("oslo", "EUREF", 59.9) })
                Assert.True(v1.Files.Insert(f));

            List<RinexFile> files = v1.Files.GetAll().ToList();
            // The distinct services come back with oslo's first, although berg's was inserted
            // first.
            Assert.Equal(new[] { "EUREF", "IGS" }, v1.Files.GetDistinctServices());
            // From (60.0, 5.0) with 1.0, oslo (0.1 degree of latitude away) and berg (0.4) are
            // kept and trom (9.7) is not. The names are sorted because the returned order is not
            // checked.
            Assert.Equal(new[] { "berg", "oslo" }, v1.Files.GetFilesWithinApprox(new List<GlobalPosition> { new GlobalPosition(60.0, 5.0, 0) }, 1.0).Select(f => f.Name).OrderBy(n => n));
            Assert.Equal(3, v1.Locations.GetAll().Count());
            Assert.Equal("berg.26o", v1.LocalBaseStationFiles.GetAll().First().FileName);
            Assert.Equal(69.7, files.Single(f => f.Name == "trom").Convert().Location.Latitude);

            List<RinexService> services = RinexDataConverter.ConvertDatabase(files).ToList();

            // Services come in the order they first appear among the rows, berg's first, unlike
            // GetDistinctServices.
            Assert.Equal(new[] { "IGS", "EUREF" }, services.Select(s => s.Name));
            Assert.Equal(("ftp://127.0.0.1", "<name><yday>0.<shortyear>o.Z"), (services[0].ServerAddress, services[0].FilenameTemplateShort));
            Assert.Equal(new[] { "berg", "trom" }, services[0].BaseStations.Select(b => b.Name));
            BaseStation berg = services[0].BaseStations[0];
            // Each station points back to the very service object that holds it.
            Assert.Same(services[0], berg.Service);
            Assert.Equal(("BERG", 60.4, "pub/<year>/<yday>/", "NOR"), (berg.MarkerName, berg.Latitude, berg.ReplacementPath, berg.Country));
        }

        /// <summary>A version 2 file read as version 1 fails its schema check on every read, not only the first.</summary>
        [Fact]
        public void V1Database_TooNewFileFailsOnEveryRead()
        {
            // The version 2 database is created on this file first, so the version 1 class meets a
            // newer schema.
            using var db = new OwnDatabase(Path.Combine(_dir, "v2.db"));
            Assert.NotNull(RinexDatabase.Instance);

            // The second read throws as well, so the failed first read left no instance behind.
            for (int i = 0; i < 2; i++)
                Assert.Contains("too new", Assert.Throws<Exception>(() => EvriNix.BaseStationUtilities.Database.V1.RinexDatabase.Instance).Message);
        }

        /// <summary>The JSON models written and read back with System.Text.Json, the period as its name.</summary>
        [Fact]
        public void JsonModels_RoundTrip()
        {
            // Every argument has a value, including an hourly period, a location and a last
            // downloaded file, so each part of the JSON carries data.
            var server = new BaseStationServer("berg", "BERG", "ftp://127.0.0.1", "NOR", "IGS", "ANT", "REC", true, RinexFilePeriod.Hourly,
                "pub/<year>/", "<name><yday>.<shortyear>o", new GlobalPosition(60.4, 5.3, 10.0), new LocalBaseStationFile { FileName = "berg1000.26o", DateOfData = Day },
                "active", "Bergen", "NOR", "Agency", "http://127.0.0.1/", "o");

            string json = JsonSerializer.Serialize(server);
            BaseStationServer back = JsonSerializer.Deserialize<BaseStationServer>(json);

            // The period is written as its name, not as a number.
            Assert.Contains("\"RinexFilePeriod\":\"Hourly\"", json);
            // Serialising the read-back copy gives the same text, so no field is lost on the round
            // trip.
            Assert.Equal(json, JsonSerializer.Serialize(back));
            Assert.Equal(("berg", "BERG", "ftp://127.0.0.1", RinexFilePeriod.Hourly, 60.4, Day), (back.Name, back.MarkerName, back.ServerAddress, back.RinexFilePeriod, back.Location.Latitude, back.LastFileDownloaded.DateOfData));
            // The version 1 record built from it keeps the last downloaded file.
            Assert.Equal("berg1000.26o", new RinexFile(back).Convert().LastFileDownloaded.FileName);
        }
    }
}
