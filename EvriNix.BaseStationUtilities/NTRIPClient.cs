/*
 * Fetches an NTRIP caster's source table over a plain TCP connection and turns its STR, CAS and
 * NET rows into DataStream, Caster and Network objects. RequestSourceTableAsync first empties the
 * three private lists. It then sends an HTTP/1.0 GET for the root path and reads until the
 * ENDSOURCETABLE marker arrives, the remote side closes or the token is cancelled. The text then
 * goes to ParseSourceTable as a thread-pool task, which fills the static Regions map and tries
 * each row as a stream, caster and network record in turn. GetMountPoints wraps the request and
 * filters the streams by a format regex, while the public collections expose array copies of the
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace EvriNix.BaseStationUtilities
{
    public class NTRIPClient
    {
        #region public

        /// <summary>
        /// Stores the endpoint only; no connection is made until RequestSourceTableAsync or
        /// GetMountPoints runs.
        /// </summary>
        public NTRIPClient(string host, ushort port)
        {
            Host = host;
            Port = port;
        }

        /// <summary>
        /// One STR row of the source table; most fields keep the matched text, a few are converted
        /// by the Parse helpers, and nothing can change after construction.
        /// </summary>
        public class DataStream
        {
            public DataStream(string mountpoint, string id, string fmt, string fmt_detail, CarrierPhaseInfo carrier, string nav, string net, RegionInfo ri, string lat, string lon,
                              bool nmea, StreamSolution sol, string gen, string comp, Authentication auth, bool fee, int bitrate, string misc)
            {
                this.MountPoint = mountpoint;
                this.Identifier = id;
                this.Format = fmt;
                this.FormatDetails = fmt_detail;
                this.Carrier = carrier;
                this.NavSystem = nav;
                this.Network = net;
                this.RegionInfo = ri;
                this.Latitude = lat;
                this.Longitude = lon;
                this.NMEA = nmea;
                this.Solution = sol;
                this.Generator = gen;
                this.Compression = comp;
                this.Authentication = auth;
                this.Fee = fee;
                this.Bitrate = bitrate;
                this.Misc = misc;
            }

            public string MountPoint { get; }
            public string Identifier { get; }
            public string Format { get; }
            public string FormatDetails { get; }
            public CarrierPhaseInfo Carrier { get; }
            public string NavSystem { get; }
            public string Network { get; }
            public RegionInfo RegionInfo { get; }
            public string Latitude { get; }
            public string Longitude { get; }
            /// <summary>
            /// Builds a readable hemisphere label from the raw coordinate text, or returns an empty
            /// string when either value fails invariant-culture parsing.
            /// </summary>
            public string Position
            {
                get
                {
                    var position = string.Empty;
                    if (float.TryParse(Latitude, NumberStyles.Float, CultureInfo.InvariantCulture, out float lat) &&
                        float.TryParse(Longitude, NumberStyles.Float, CultureInfo.InvariantCulture, out float lon))
                    {
                        // Negative latitude gives S, otherwise N. Longitudes above 180 are read on
                        // a 0–360 scale and shown as west: "350.0" becomes W10.00° and "-70.5"
                        // becomes W70.50°, while lat "48.1234" with lon "11.5" gives "N48.12°
                        // E11.50°".
                        position = $"{((lat < 0) ? 'S' : 'N')}{Math.Abs(lat):F2}° {((lon < 0) ? 'W' : ((lon > 180f) ? 'W' : 'E'))}{((lon > 180f) ? 360f - lon : Math.Abs(lon)):F2}°";
                    }
                    return position;
                }
            }
            public bool NMEA { get; }
            public StreamSolution Solution { get; }
            public string Generator { get; }
            public string Compression { get; }
            public Authentication Authentication { get; }
            public bool Fee { get; }
            public int Bitrate { get; }
            public string Misc { get; }
        }

        /// <summary>
        /// One CAS row: another caster's endpoint as listed by this caster.
        /// </summary>
        public class Caster
        {
            public Caster(string host, ushort port, string id, string op, bool nmea, RegionInfo ri, string lat, string lon, string misc)
            {
                this.Host = host;
                this.Port = port;
                this.Identifier = id;
                this.Operator = op;
                this.NMEA = nmea;
                this.RegionInfo = ri;
                this.Latitude = lat;
                this.Longitude = lon;
                this.Misc = misc;
            }

            public string Host { get; }
            public ushort Port { get; }
            public string Identifier { get; }
            public string Operator { get; }
            public bool NMEA { get; }
            public RegionInfo RegionInfo { get; }
            public string Latitude { get; }
            public string Longitude { get; }
            public string Misc { get; }
        }

        /// <summary>
        /// One NET row describing a network of streams; the three Web fields are kept as given.
        /// </summary>
        public class Network
        {
            public Network(string id, string op, Authentication auth, bool fee, string web_net, string web_str, string web_reg, string misc)
            {
                this.Identifier = id;
                this.Operator = op;
                this.Authentication = auth;
                this.Fee = fee;
                this.WebNet = web_net;
                this.WebStr = web_str;
                this.WebReg = web_reg;
                this.Misc = misc;
            }

            public string Identifier { get; }
            public string Operator { get; }
            public Authentication Authentication { get; }
            public bool Fee { get; }
            public string WebNet { get; }
            public string WebStr { get; }
            public string WebReg { get; }
            public string Misc { get; }
        }

        public string Host { get; private set; }
        public ushort Port { get; private set; }

        /// <summary>
        /// Result of the last GetMountPoints call; null while a request runs, after a failed one,
        /// and whenever the cache is cleared.
        /// </summary>
        public IEnumerable<DataStream> MountPoints { get; private set; }

        /// <summary>
        /// Each read copies the private list into a new array, so a caller's snapshot is not
        /// emptied or changed by a later request.
        /// </summary>
        public IEnumerable<DataStream> DataStreams => _DataStreams.ToArray();

        public IEnumerable<Caster> Casters => _Casters.ToArray();

        public IEnumerable<Network> Networks => _Networks.ToArray();

        /// <summary>
        /// Reloads the whole source table and then narrows the streams. A null or empty fmtPattern
        /// keeps all of them; otherwise it is a regular expression tested anywhere in each stream's
        /// Format, so "RTCM 3" matches "RTCM 3.2". Returns the same flag as
        /// RequestSourceTableAsync.
        /// </summary>
        public async Task<bool> GetMountPoints(CancellationToken token, string fmtPattern)
        {
            // Reset first so a failed or cancelled request leaves no stale list from an earlier
            // call.
            MountPoints = null;

            var success = await RequestSourceTableAsync(token);
            if (success)
            {
                if (string.IsNullOrEmpty(fmtPattern))
                {
                    MountPoints = _DataStreams.ToArray();
                }
                else
                {
                    MountPoints = _DataStreams.Where(dstr => Regex.IsMatch(dstr.Format, fmtPattern)).ToArray();
                }
            }
            return success;
        }

        /// <summary>
        /// Returns true only when the response contained the OK status text and parsing finished
        /// without cancellation; exceptions from connecting, writing or reading propagate after the
        /// finally block has closed the socket and cleared the lists.
        /// </summary>
        public async Task<bool> RequestSourceTableAsync(CancellationToken token)
        {
            TcpClient tcp = null;
            NetworkStream stream = null;
            bool success = false;

            // Start from empty lists so results never mix with an earlier table.
            ClearSourceTableCache();

            try
            {
                tcp = new TcpClient(AddressFamily.InterNetwork);

                var connectionTask = tcp.ConnectAsync(Host, Port);

                // Waits for the connection or the CONNECT_TIMEOUT delay, whichever completes
                // first; cancelling the token ends the delay early as well.
                await Task.WhenAny(connectionTask, Task.Delay(CONNECT_TIMEOUT, token));

                stream = tcp.GetStream();

                // The User-Agent begins with "NTRIP" as the NTRIP protocol expects, and
                // Connection: close lets the read loop below also end on the remote close.
                string request = $"GET / HTTP/1.0{NEWLINE}" +
                                 $"User-Agent: NTRIP {AGENT_INFO}{NEWLINE}" +
                                 $"Accept: */*{NEWLINE}" +
                                 $"Connection: close{NEWLINE}{NEWLINE}";

                byte[] data = Encoding.ASCII.GetBytes(request);

                await stream.WriteAsync(data, 0, data.Length, token);

                data = new byte[1024];
                string responseData = string.Empty;

                // Read the SourceTable from the response stream.
                do
                {
                    // Reads up to 1024 bytes per pass and appends them as ASCII; the marker test
                    // runs on the whole accumulated text, so an ENDSOURCETABLE split across two
                    // reads is still found.
                    int bytes = await stream.ReadAsync(data, 0, data.Length, token);
                    if (bytes == 0)
                    {
                        // connection closed by the remote host.
                        break;
                    }

                    responseData += Encoding.ASCII.GetString(data, 0, bytes) ?? string.Empty;
                }
                while (!responseData.Contains("ENDSOURCETABLE") && !token.IsCancellationRequested);

                // The status text is searched anywhere in the response rather than at its start;
                // if it is absent, success stays false and the lists are cleared below.
                if (responseData.Contains(RESPONSE_OK) && !token.IsCancellationRequested)
                {
                    // The token is checked again after parsing because ParseSourceTable stops
                    // early on cancellation without throwing.
                    await Task.Run(() => ParseSourceTable(responseData, token), token);
                    success = !token.IsCancellationRequested;
                }
            }
            finally
            {
                // Closing in finally releases the socket on success, failure and exceptions alike.
                stream?.Close();
                tcp?.Close();

                // A failed or cancelled request leaves no partial table behind.
                if (!success)
                {
                    ClearSourceTableCache();
                }
            }
            return success;
        }

        #endregion public

        #region private

        /// <summary>
        /// Sent after "NTRIP " in the User-Agent header.
        /// </summary>
        private const string AGENT_INFO     = "EvriNix/1.0";
        /// <summary>
        /// HTTP line ending, also used to split the response into rows.
        /// </summary>
        private const string NEWLINE        = "\r\n";
        /// <summary>
        /// Status text a caster sends ahead of a source table; its presence decides success.
        /// </summary>
        private const string RESPONSE_OK    = "SOURCETABLE 200 OK";
        private const int CONNECT_TIMEOUT   = 10000;    // [ms]

        /// <summary>
        /// Filled by the Parse*Record methods and emptied by ClearSourceTableCache.
        /// </summary>
        private ICollection<DataStream> _DataStreams { get; } = new List<DataStream>();
        private ICollection<Caster> _Casters { get; } = new List<Caster>();
        private ICollection<Network> _Networks { get; } = new List<Network>();

        /// <summary>
        /// Shared by all instances and filled on first use by GetRegionalInfo; keyed by
        /// three-letter ISO region code such as "DEU".
        /// </summary>
        private static Dictionary<string, RegionInfo> Regions { get; } = new Dictionary<string, RegionInfo>();

        private void ClearSourceTableCache()
        {
            _DataStreams.Clear();
            _Casters.Clear();
            _Networks.Clear();
            MountPoints = null;
        }

        /// <summary>
        /// Builds the value for an HTTP Basic Authorization header: the ASCII bytes of
        /// "user:password" in Base64, so "a" and "b" give "YTpi". Any other scheme leaves the
        /// result as an empty string.
        /// </summary>
        private string EncodeCredentials(Authentication auth, string username, string password)
        {
            string credentials = string.Empty;
            string plain = username + ':' + password;
            switch (auth)
            {
                case Authentication.Basic:
                    credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes(plain));
                    break;
                case Authentication.Digest:
                    break;
            }
            return credentials;
        }

        /// <summary>
        /// Returns at once when the map is non-empty. Otherwise walks every specific culture,
        /// builds its RegionInfo from the LCID and keeps the first region seen for each
        /// three-letter code; cultures whose LCID cannot produce a RegionInfo throw and are
        /// skipped.
        /// </summary>
        private void GetRegionalInfo(CancellationToken token)
        {
            if (Regions.Count != 0)
            {
                // information already retrieved.
                return;
            }

            foreach (var culture in CultureInfo.GetCultures(CultureTypes.AllCultures).Where(c => !c.IsNeutralCulture))
            {
                if (token.IsCancellationRequested)
                {
                    // A cancelled fill is discarded so the Count check does not take a partial map
                    // as complete on the next call.
                    Regions.Clear();
                    return;
                }

                try
                {
                    var region = new RegionInfo(culture.LCID);
                    if (!Regions.ContainsKey(region.ThreeLetterISORegionName))
                    {
                        Regions.Add(region.ThreeLetterISORegionName, region);
                    }
                }
                catch (Exception)
                {
                    // skip.
                }
            }
        }

        /// <summary>
        /// Maps a row's three-letter country group to a cached RegionInfo; an empty, unmatched or
        /// unknown code gives null.
        /// </summary>
        private RegionInfo RegionFromCountry(GroupCollection gc)
        {
            RegionInfo region = null;
            if (gc["country"].Success && !string.IsNullOrWhiteSpace(gc["country"].Value) && Regions.ContainsKey(gc["country"].Value))
            {
                region = Regions[gc["country"].Value];
            }
            return region;
        }

        /// <summary>
        /// Unrecognised letters, including "N", map to None.
        /// </summary>
        private Authentication ParseAuthentication(string str)
        {
            // [N]one, [B]asic, [D]igest
            var auth = Authentication.None;
            switch (str)
            {
                case "B":
                    auth = Authentication.Basic;
                    break;
                case "D":
                    auth = Authentication.Digest;
                    break;
            }
            return auth;
        }

        /// <summary>
        /// Empty text, or anything that is not a number from 0 to 255, gives Unknown; otherwise the
        /// byte is cast straight to the enum, so "2" yields the member with value 2. The STR
        /// pattern only admits the digits 0, 1 and 2 here, in any number.
        /// </summary>
        private CarrierPhaseInfo ParseCarrierPhaseInfo(string str)
        {
            var info = CarrierPhaseInfo.Unknown;
            byte val = 0x00;
            if (!string.IsNullOrWhiteSpace(str))
            {
                if (Byte.TryParse(str, out val))
                {
                    info = (CarrierPhaseInfo)val;
                }
            }
            return info;
        }

        /// <summary>
        /// Same rules as ParseCarrierPhaseInfo, applied to the solution field.
        /// </summary>
        private StreamSolution ParseStreamSolution(string str)
        {
            var sol = StreamSolution.Unknown;
            byte val = 0x00;
            if (!string.IsNullOrWhiteSpace(str))
            {
                if (Byte.TryParse(str, out val))
                {
                    sol = (StreamSolution)val;
                }
            }
            return sol;
        }


        /// <summary>
        /// Matches one STR row with a named group per field and adds a DataStream on success. The
        /// country must be up to three capital letters, latitude and longitude either empty or a
        /// decimal with at least two fraction digits, authentication N, B or D and fee N or Y; a
        /// row that fails is then tried as CAS and NET.
        /// </summary>
        private bool ParseDataStreamRecord(string line)
        {
            string pattern = @"^STR;" +
                              "(?<mountpoint>.+);" +
                              "(?<identifier>.*);" +
                              "(?<format>.*);" +
                              "(?<format_details>.*);" +
                              "(?<carrier>[0-2]*);" +
                              "(?<nav_system>.*);" +
                              "(?<network>.*);" +
                              "(?<country>[A-Z]{0,3});" +
                              "(?<latitude>(?:-?\\d*?\\.\\d{2,})?);" +
                              "(?<longitude>(?:-?\\d*?\\.\\d{2,})?);" +
                              "(?<nmea>[0-1]*);" +
                              "(?<solution>[0-1]*);" +
                              "(?<generator>.*);" +
                              "(?<compression>.*);" +
                              "(?<authentication>N|B|D);" +
                              "(?<fee>N|Y);" +
                              "(?<bitrate>\\d+);" +
                              "(?<misc>.*)";
            var match = Regex.Match(line, pattern);
            var groups = match.Groups;
            if (match.Success && groups.Count > 18)
            {
                // NMEA is true for any non-zero value, so "1" sets it and "0" or an empty field
                // clears it; fee is true only for "Y".
                _DataStreams.Add(new DataStream(groups["mountpoint"].Value,
                                                groups["identifier"].Value,
                                                groups["format"].Value,
                                                groups["format_details"].Value,
                                                ParseCarrierPhaseInfo(groups["carrier"].Value),
                                                groups["nav_system"].Value,
                                                groups["network"].Value,
                                                RegionFromCountry(groups),
                                                groups["latitude"].Value,
                                                groups["longitude"].Value,
                                                (Byte.TryParse(groups["nmea"].Value, out byte nmea) && nmea != 0),
                                                ParseStreamSolution(groups["solution"].Value),
                                                groups["generator"].Value,
                                                groups["compression"].Value,
                                                ParseAuthentication(groups["authentication"].Value),
                                                groups["fee"].Value == "Y",
                                                Int32.Parse(groups["bitrate"].Value),
                                                groups["misc"].Value));
            }
            return match.Success;
        }

        /// <summary>
        /// Matches one CAS row; the host may be empty and is at most 128 characters.
        /// </summary>
        private bool ParseCasterRecord(string line)
        {
            string pattern = @"^CAS;" +
                              "(?<host>.{0,128});" +
                              "(?<port>\\d+);" +
                              "(?<identifier>.*);" +
                              "(?<operator>.*);" +
                              "(?<nmea>[0-1]*);" +
                              "(?<country>[A-Z]{0,3});" +
                              "(?<latitude>(?:-?\\d*?\\.\\d{2,})?);" +
                              "(?<longitude>(?:-?\\d*?\\.\\d{2,})?);" +
                              "(?<misc>.*)";
            var match = Regex.Match(line, pattern);
            var groups = match.Groups;
            if (match.Success && groups.Count > 9)
            {
                ushort port = 0;
                // A port that fits the digit pattern but exceeds 65535 adds no caster, yet the
                // method still reports a match, so the row is not retried as a NET record.
                if (UInt16.TryParse(groups["port"].Value, out port))
                {
                    _Casters.Add(new Caster(groups["host"].Value,
                                            port,
                                            groups["identifier"].Value,
                                            groups["operator"].Value,
                                            (Byte.TryParse(groups["nmea"].Value, out byte nmea) && nmea != 0),
                                            RegionFromCountry(groups),
                                            groups["latitude"].Value,
                                            groups["longitude"].Value,
                                            groups["misc"].Value));

                }
            }
            return match.Success;
        }

        /// <summary>
        /// Matches one NET row and adds a Network; authentication and fee use the same letter codes
        /// as STR rows.
        /// </summary>
        private bool ParseNetworkRecord(string line)
        {
            string pattern = @"^NET;(?<identifier>.*);" +
                             "(?<operator>.*);" +
                             "(?<authentication>N|B|D);" +
                             "(?<fee>N|Y);" +
                             "(?<webnet>.*);" +
                             "(?<webstr>.*);" +
                             "(?<webreg>.*);" +
                             "(?<misc>.*)";
            var match = Regex.Match(line, pattern);
            var groups = match.Groups;
            if (match.Success && groups.Count > 8)
            {
                _Networks.Add(new Network(groups["identifier"].Value,
                                          groups["operator"].Value,
                                          ParseAuthentication(groups["authentication"].Value),
                                          groups["fee"].Value == "Y",
                                          groups["webnet"].Value,
                                          groups["webstr"].Value,
                                          groups["webreg"].Value,
                                          groups["misc"].Value));
            }
            return match.Success;
        }

        /// <summary>
        /// Splits on CRLF with empty lines removed, so blank lines add no rows; rows that match
        /// none of the three patterns, such as the status line, are ignored.
        /// </summary>
        private void ParseSourceTable(string data, CancellationToken token)
        {
            string[] rows = data.Split(new string[] { NEWLINE }, StringSplitOptions.RemoveEmptyEntries);

            // Regions must be filled before any record is parsed, because RegionFromCountry only
            // reads the map.
            GetRegionalInfo(token);

            foreach (var row in rows)
            {
                if (token.IsCancellationRequested)
                {
                    break;
                }

                // Each pattern is anchored to its own prefix, so at most one can match a row; a
                // successful match skips the remaining attempts.
                if (!ParseDataStreamRecord(row))
                {
                    if (!ParseCasterRecord(row))
                    {
                        ParseNetworkRecord(row);
                    }
                }
            }
        }

        #endregion private
    }
}
