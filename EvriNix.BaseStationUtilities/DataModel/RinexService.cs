namespace EvriNix.BaseStationUtilities.DataModel
{
    using EvriNix.DatabaseFramework; // for schema column attributes
    using System.Collections.Generic;

    public class RinexService : BaseDatabaseObject
    {
        private RinexServiceType _ServiceType;

        /// <summary>
        /// Name of the rinex provider/server. This is to make it easier for user so single out a specific
        /// server when editing.
        /// </summary>
        [SchemaColumn]
        [SchemaOrderByHint(1, true)]
        public string Name { get; set; }

        /// <summary>
        /// Server address for the file server e.g. cddis.nasa.gov
        /// </summary>
        [SchemaColumn]
        public string ServerAddress { get; set; }

        /// <summary>
        /// Country name
        /// </summary>
        /// <remarks>
        /// Unused.  Retained for compatibility with Version 4.0 of the database.
        /// </remarks>
        [SchemaColumn]
        public string MaintainingCountry { get; set; }

        /// <summary>
        /// Can guest login in to download files - note that EvriNix uses anonymous login and hence the FALSE setting here.
        /// All FTP services are downloaded using anonymous logins.
        /// </summary>
        [SchemaColumn]
        public bool LoginRequired { get; set; }

        /// <summary>
        /// Additional directory path for the rinex file - in addition to the date folders
        /// e.g. raw/ or data/
        /// </summary>
        [SchemaColumn]
        public string ReplacementPath { get; set; }

        /// <summary>
        /// RINEX3 Additional directory path for the rinex file - in addition to the date folders
        /// e.g. raw/ or data/
        /// </summary>
        [SchemaColumn]
        public string ReplacementPathRinex3 { get; set; }

        /// <summary>
        /// How often a file is placed onto the RINEX server
        /// i.e. every 30 seconds? Every 15 minutes? Every 1 hour?
        /// </summary>
        [SchemaColumn]
        public RinexFilePeriod RinexFilePeriod { get; set; }

        /// <summary>
        /// File format, e.g. ssss<day_of_year>a.fifg
        /// </summary>
        [SchemaColumn]
        public string FilenameTemplateShort { get; set; }

        /// <summary>
        /// Long-name counterpart of FilenameTemplateShort. Listing decoders try the short template
        /// first.
        /// </summary>
        [SchemaColumn]
        public string FilenameTemplateLong { get; set; }

        [SchemaLinkHint]
        public List<BaseStation> BaseStations { get; set; }

        [SchemaColumn]
        public string ListFileTemplate { get; set; }

        /// <summary>
        /// Worked out from ServerAddress on first read: no protocol or FTP gives FTP, and HTTP or
        /// HTTPS gives HTTP. An Unknown result is not cached, so it is worked out again on every
        /// read.
        /// </summary>
        public RinexServiceType ServiceType {
            get
            {
                if (_ServiceType == RinexServiceType.None || _ServiceType == RinexServiceType.Unknown)
                {
                    string protocol = new RemoteFileSystem().GetProtocol(ServerAddress);
                    if (string.IsNullOrEmpty(protocol) || protocol.ToUpper() == "FTP")
                    {
                        _ServiceType = RinexServiceType.FTP;
                    }
                    else if (protocol.ToUpper() == "HTTP" || protocol.ToUpper() == "HTTPS")
                    {
                        _ServiceType = RinexServiceType.HTTP;
                    }
                    else
                    {
                        _ServiceType = RinexServiceType.Unknown;
                    }
                }
                return _ServiceType;

            }
        }

        public string URL
        {
            get
            {
                string protocol = new RemoteFileSystem().GetProtocol(ServerAddress);
                if (string.IsNullOrEmpty(protocol))
                {
                    return $"ftp://{ServerAddress}";
                }
                else
                {
                    return ServerAddress;
                }
            }
        }

        public RinexService()
        {
        }
    }
}
