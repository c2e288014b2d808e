/*
 * Tests the base-station downloader and file-listing code against local servers. xUnit creates one
 * BaseStationServersFixture for the whole collection. It points the process-wide database
 * configurator at a SQLite file in a new temporary folder and starts an HTTP server and an
 * anonymous FTP server on loopback, both serving its server subfolder. Dispose deletes everything
 * again. Tests add services to that shared database with AddService and place files under
 * ServerRoot, so what one test adds stays visible to later tests in the run.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using EvriNix.BaseStationUtilities;
using EvriNix.BaseStationUtilities.Database;
using EvriNix.BaseStationUtilities.DataModel;
using EvriNix.BaseStationUtilities.FileListings;
using EvriNix.DatabaseFramework;
using EvriNix.DatabaseFramework.SQLite;
using FubarDev.FtpServer;
using FubarDev.FtpServer.AccountManagement.Anonymous;
using FubarDev.FtpServer.FileSystem.DotNet;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace NavSolve.Tests.BaseStations
{
    /// <summary>
    /// The base-station database (SQLite, as the program opens it) and an HTTP and an FTP server on
    /// 127.0.0.1 serving one folder. RinexDatabase.Instance is process-wide, so every test class
    /// that uses it belongs to this collection.
    /// </summary>
    public sealed class BaseStationServersFixture : IDisposable
    {
        /// <summary>
        /// Fixed day around which the searches and served paths are built; the broken-download test
        /// puts its file in the rinex/&lt;year&gt;/&lt;yday&gt; folder this day gives.
        /// </summary>
        public static readonly DateTime Day = new DateTime(2026, 4, 10);
        /// <summary>
        /// A new GUID-named temporary folder holds both the SQLite file and the served folder, so
        /// Dispose removes all of it with one recursive delete.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "bsdl-" + Guid.NewGuid().ToString("N"));
        public string ServerRoot => Path.Combine(Root, "server");
        /// <summary>
        /// Both ports are picked by FreePort while the fields initialise, before the constructor
        /// body binds the servers to them.
        /// </summary>
        public int HttpPort { get; } = FreePort();
        public int FtpPort { get; } = FreePort();
        private readonly HttpListener _http = new HttpListener();
        private readonly ServiceProvider _ftpServices;

        public BaseStationServersFixture()
        {
            Directory.CreateDirectory(ServerRoot);
            // The parameters must be set before RinexDatabase.Instance is first read, because the
            // instance opens its database from them; here they name a file inside Root.
            DatabaseFrameworkConfigurator.ConnectionParameters = SQLiteConnectionParameters.Create(Path.Combine(Root, "BaseStations.db"), null);
            DatabaseFrameworkConfigurator.Logger = new DummyDatabaseLogger();
            // Reading Instance builds the singleton now, on this file, instead of lazily inside
            // whichever test reads it first.
            Assert.NotNull(RinexDatabase.Instance);

            _http.Prefixes.Add($"http://127.0.0.1:{HttpPort}/");
            _http.Start();
            // The serve loop runs in the background for the fixture's lifetime; the constructor
            // does not wait for it.
            Task.Run(ServeHttp);

            var services = new ServiceCollection();
            // The FTP file system is rooted at the folder the HTTP server serves, so each served
            // file is reachable through both protocols.
            services.Configure<DotNetFileSystemOptions>(o => o.RootPath = ServerRoot);
            services.Configure<FtpServerOptions>(o => { o.ServerAddress = "127.0.0.1"; o.Port = FtpPort; });
            services.AddFtpServer(b => b.UseDotNetFileSystem().EnableAnonymousAuthentication());
            services.AddSingleton<IAnonymousPasswordValidator, NoValidation>();
            _ftpServices = services.BuildServiceProvider();
            // StartAsync is waited on synchronously because a constructor cannot await, so the
            // server is listening before any test runs.
            _ftpServices.GetRequiredService<IFtpServerHost>().StartAsync(CancellationToken.None).Wait();
        }

        /// <summary>
        /// Binding port 0 makes the operating system choose a free loopback port; the port is read
        /// and released again so the HTTP or FTP server can bind it.
        /// </summary>
        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Files are sent as they are; folders as an HTML index of links.</summary>
        private async Task ServeHttp()
        {
            while (_http.IsListening)
            {
                HttpListenerContext ctx;
                // GetContextAsync throws once Dispose has stopped the listener, and returning here
                // ends the background task.
                try { ctx = await _http.GetContextAsync(); } catch { return; }
                // The path is unescaped and stripped of slashes before joining, so a request for
                // /a%20b/ maps to the ServerRoot entry named "a b".
                string path = Path.Combine(ServerRoot, Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath).Trim('/'));
                byte[] body;
                // A file is sent byte for byte. A folder gets links that carry only each entry's
                // own name, relative to that folder, the form HTML listings are read in. Anything
                // else gets 404 with an empty body.
                if (File.Exists(path)) body = File.ReadAllBytes(path);
                else if (Directory.Exists(path))
                    body = Encoding.UTF8.GetBytes("<html><body>" + string.Concat(Directory.GetFileSystemEntries(path)
                        .Select(e => $"<a href=\"{Path.GetFileName(e)}\">{Path.GetFileName(e)}</a><br>\n")) + "</body></html>");
                else { ctx.Response.StatusCode = 404; body = Array.Empty<byte>(); }
                // Every branch reaches these two lines, so a 404 response is closed too and the
                // client is not left waiting.
                ctx.Response.OutputStream.Write(body);
                ctx.Response.Close();
            }
        }

        /// <summary>Adds a service whose stations each sit at the given position; RINEX 2 stations use the short template, others the long.</summary>
        public RinexService AddService(string name, string address, string template, string version, params (string Name, double Lat, double Lon)[] stations)
        {
            // The version decides the template field: "2.11" fills FilenameTemplateShort and
            // leaves the long template null, any other version does the reverse. Each station also
            // gets the template as its Filename, observation type "o" and country AUS.
            var service = new RinexService
            {
                Name = name, ServerAddress = address, ReplacementPath = "rinex/<year>/<yday>", ReplacementPathRinex3 = "rinex3/<year>/<yday>",
                FilenameTemplateShort = version == "2.11" ? template : null, FilenameTemplateLong = version == "2.11" ? null : template,
                RinexFilePeriod = RinexFilePeriod.Daily,
                BaseStations = stations.Select(s => new BaseStation
                {
                    Name = s.Name, Filename = template, Type = "o", RinexVersion = version, Country = "AUS", Latitude = s.Lat, Longitude = s.Lon
                }).ToList()
            };
            // The insert goes into the shared database, so the service remains for every later
            // test in the collection.
            Assert.True(RinexDatabase.Instance.Services.Insert(service));
            return service;
        }

        /// <summary>
        /// Writes an observation file into the served folder, packed as the name's last extension
        /// says: compact RINEX 3 for ".crx" names, else plain RINEX 2.
        /// </summary>
        public void Serve(string relativePath)
        {
            string file = Path.Combine(ServerRoot, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Only the last extension is dropped: "abcd1000.26o.gz" gives "abcd1000.26o", and a
            // ".crx.gz" name leaves an inner name ending in ".crx".
            string inner = Path.GetFileNameWithoutExtension(file);
            // The first four characters, upper-cased and padded to 60 columns, put the MARKER NAME
            // label where RINEX header labels start; "abcd1000.26o" gives ABCD.
            string marker = $"{inner.Substring(0, 4).ToUpper(),-60}MARKER NAME\n";
            // A .crx inner name gets a compact RINEX 3 header followed by one epoch with one GPS
            // observation; any other name gets a RINEX 2.11 header with no observations.
            byte[] rinex = Encoding.ASCII.GetBytes(inner.EndsWith(".crx")
                ? "3.0                 COMPACT RINEX FORMAT                    CRINEX VERS   / TYPE\n" +
                  "RNX2CRX ver.4.0.7                       10-Apr-26 00:00     CRINEX PROG / DATE\n" +
                  "     3.04           OBSERVATION DATA    M                   RINEX VERSION / TYPE\n" + marker +
                  "G    1 C1C                                                  SYS / # / OBS TYPES\n" +
                  "                                                            END OF HEADER\n" +
                  "> 2026 04 10 00 00  0.0000000  0  1      G01\n\n3&22000000000\n"
                : "     2.11           OBSERVATION DATA    G (GPS)             RINEX VERSION / TYPE\n" + marker +
                  "                                                            END OF HEADER\n");
            using FileStream fs = File.Create(file);
            // A .zip name gets an archive with one entry named after the inner file; any other
            // name is gzipped, whatever its extension.
            if (file.EndsWith(".zip"))
            {
                // The archive is disposed at the end of this block, before the FileStream at the
                // end of the method, so the zip directory is written while the file is still open.
                using var zip = new ZipArchive(fs, ZipArchiveMode.Create);
                using Stream entry = zip.CreateEntry(inner).Open();
                entry.Write(rinex);
            }
            else
            {
                using var gz = new GZipStream(fs, CompressionLevel.Optimal);
                gz.Write(rinex);
            }
        }

        /// <summary>
        /// Undoes the constructor: the servers go first, then pooled SQLite connections are cleared
        /// so BaseStations.db is not held open when Root is deleted recursively.
        /// </summary>
        public void Dispose()
        {
            _http.Stop();
            _ftpServices.GetRequiredService<IFtpServerHost>().StopAsync(CancellationToken.None).Wait();
            _ftpServices.Dispose();
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// Every class marked with this name shares the one fixture, and xUnit runs these classes one
    /// test at a time, so no two tests change the process-wide configurator and singletons at once.
    /// </summary>
    [CollectionDefinition("DatabaseFrameworkConfigurator")]
    public class RinexDatabaseCollection : ICollectionFixture<BaseStationServersFixture>
    {
    }

    [Collection("DatabaseFrameworkConfigurator")]
    public class DownloadTests
    {
        private readonly BaseStationServersFixture _f;
        /// <summary>
        /// Static because xUnit builds a new instance for each test case, while both distance cases
        /// must insert the distances service into the shared database only once.
        /// </summary>
        private static bool _distancesAdded;

        public DownloadTests(BaseStationServersFixture fixture)
        {
            _f = fixture;
        }

        /// <summary>
        /// Searches a one-hour window, 10:00 to 11:00 UTC on the fixture's day in GPS nanoseconds,
        /// around one position at 50 m height.
        /// </summary>
        private static SpaceTimeSearchParameters Search(double lat, double lon)
        {
            DateTime d = BaseStationServersFixture.Day;
            return new SpaceTimeSearchParameters(
                new UtcNano(d.Year, d.Month, d.Day, 10, 0, 0, 0, 0, 0).ToGPSNanoseconds(true),
                new UtcNano(d.Year, d.Month, d.Day, 11, 0, 0, 0, 0, 0).ToGPSNanoseconds(true),
                new List<GlobalPosition> { new GlobalPosition(lat, lon, 50) });
        }

        /// <summary>
        /// Only stations within the distance of a position are kept, nearest first, and the
        /// distance is capped at 250 km.
        /// </summary>
        [Theory]
        [InlineData(50, "dis1,dis2")]
        [InlineData(400, "dis1,dis2,dis3")]
        public void FindPossibleBaseStations_KeepsStationsWithinDistanceNearestFirst(double km, string expected)
        {
            // Seen from latitude 60.0 on the same meridian, dis1 lies 0.09° away (about 10 km),
            // dis2 0.4° (about 44 km), dis3 1.8° (about 200 km) and dis4 2.7° (about 300 km). They
            // are listed out of distance order, so only sorting puts them nearest first.
            if (!_distancesAdded)
            {
                _distancesAdded = true;
                // One degree of latitude is about 111 km.
                _f.AddService("distances", "http://127.0.0.1:9", "<name>.<type>", "2.11",
                    ("dis3", 61.8, 5.0), ("dis1", 60.09, 5.0), ("dis4", 62.7, 5.0), ("dis2", 59.6, 5.0));
            }

            // At 50 km only dis1 and dis2 are in range. At 400 km the 250 km cap keeps dis3 but
            // drops dis4.
            List<RemoteBaseStationFile> files = new BaseStationDownloader().FindPossibleBaseStations(Search(60.0, 5.0), km);

            Assert.Equal(expected, string.Join(",", files.Select(f => f.BaseStation.Name)));
        }

        /// <summary>
        /// Listings keep the names that match the service's short or long template, with &lt;type&gt;
        /// and upper-case tokens (RINEX 3 long names) among them.
        /// </summary>
        [Theory]
        [InlineData(FileListingProcessorType.HTML)]
        [InlineData(FileListingProcessorType.ListFile)]
        public void ListingProcessor_MatchesServiceTemplates(FileListingProcessorType type)
        {
            // The first name fits the short template (name abcd, day 100, hour letter K, year 26,
            // type o). The second fits the long one (ABCD, DEU, then year, day and time digits).
            // readme.txt fits neither.
            string[] names = { "abcd100K.26o.gz", "ABCD00DEU_R_20261000000_01D_30S_MO.crx.gz", "readme.txt" };
            // The same names in the two listing forms: HTML anchors, or a list file with a header
            // line and then a name and a size on each line.
            string listing = type == FileListingProcessorType.HTML
                ? string.Concat(names.Select(n => $"<a href=\"{n}\">{n}</a>\n"))
                : "INFO: directory_path size_bytes\n" + string.Concat(names.Select(n => n + " 1200\n"));
            var service = new RinexService
            {
                FilenameTemplateShort = "<name><yday><A-X>.<shortyear><type>.gz",
                FilenameTemplateLong = "<NAME>00<COUNTRY>_R_<year><yday><time24>_01D_30S_MO.crx.gz"
            };

            using IFileListingProcessor processor = FileListingProcessorFactory.Create(type, new MemoryStream(Encoding.UTF8.GetBytes(listing)), service);
            List<FileListingItem> items = processor.Decode("data/").ToList();

            // Decode puts the given folder in front of each match; readme.txt is left out and the
            // matches keep their listing order.
            Assert.Equal(new[] { "data/" + names[0], "data/" + names[1] }, items.Select(i => i.FullFilename));
        }

        /// <summary>A stem that matches inside the root, which then goes on, is joined on like any other.</summary>
        [Fact]
        public void MergePaths_StemMatchedInsideRootIsJoined()
        {
            // "2026" also occurs as a segment inside the root, but the root goes on after it with
            // /100/, so it is not treated as an overlap and the stem is appended whole.
            Assert.Equal("data/2026/100/2026", BaseStreamFileListProcessor.MergePaths("data/2026/100/", "2026"));
        }

        /// <summary>A compact file that fails decompression fails the download with its reason, and is not listed.</summary>
        [Fact]
        public void DownloadBaseStationFile_FailsWhenDecompressionFails()
        {
            // The station at -30, 100 is far from the distance test's search point, so that test
            // does not pick it up from the shared database. Its template fills to brkn1000.26d.gz,
            // where type d marks a compact RINEX 2 file.
            RinexService service = _f.AddService("broken", $"http://127.0.0.1:{_f.HttpPort}", "<name><yday>0.<shortyear>d.gz", "2.11", ("brkn", -30.0, 100.0));
            string file = Path.Combine(_f.ServerRoot, "rinex", "2026", "100", "brkn1000.26d.gz");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // The gzip layer unpacks normally; only the compact RINEX 1.0 content inside is meant
            // to fail conversion.
            using (var gz = new GZipStream(File.Create(file), CompressionLevel.Optimal))
                gz.Write(Encoding.ASCII.GetBytes("1.0                 COMPACT RINEX FORMAT                    CRINEX VERS   / TYPE\n" +
                    "RNX2CRX ver.4.0.7                       10-Apr-26 00:00     CRINEX PROG / DATE\n" +
                    "     1    C1                                                # / TYPES OF OBSERV\n" +
                    "                                                            END OF HEADER\n&26  4 10  0  0  0.0000000  0  1G01\n\n100\n"));
            var files = new List<FileInfo>();

            // The target folder is created under Root so Dispose removes it; the files list is
            // passed in to check that nothing is added on failure.
            Assert.False(new BaseStationDownloader().DownloadBaseStationFile(new RemoteBaseStationFile(service.BaseStations[0], BaseStationServersFixture.Day),
                Directory.CreateDirectory(Path.Combine(_f.Root, "broken")).FullName, null, out string error, files));
            // The error text, and not only the false result, shows that the failure came from the
            // conversion step.
            Assert.StartsWith("Error converting base station file", error);
            Assert.Empty(files);
        }
    }
}
