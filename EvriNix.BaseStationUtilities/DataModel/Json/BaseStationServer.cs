using System;
using System.Text.Json.Serialization;
using System.ComponentModel;
using System.IO;

namespace EvriNix.BaseStationUtilities.DataModel.Json
{
    /// <summary>
    /// Serialisable station description. Name, MarkerName, ServerAddress and Location have private
    /// setters, so JsonInclude is what lets the serialiser fill them.
    /// </summary>
    public class BaseStationServer
    {
        ///<summary>
        /// Empty Constructor
        ///</summary>
        public BaseStationServer()
        {
            // Starts with an empty download record so LastFileDownloaded is non-null for objects
            // built through this constructor.
            LastFileDownloaded = new Json.LocalBaseStationFile();
        }

        ///<summary>
        /// Create a BaseStation object via existing properties
        ///</summary>
        ///<param name="name">Name of the base station server. Must be unqiue</param>
        ///<param name="marker_name">Name of the individual marker. Used for naming conventions</param>
        ///<param name="location">Geodetic coordinates of the base station</param>
        ///<param name="country">Country code that corresponds to the maintaining country. Used for folder path</param>
        ///<param name="server_address">FTP Server address</param>
        ///<param name="file_location">Path to file, including year (YYYY) and day of year (DDD)</param>
        ///<param name="file_name">Name of the file to download, including all marker names and special characters. Includes placeholders for month (DDD), day (D) and year (YY)</param>
        ///<param name="service">Name of the Rinex repository service (eg. IGS or EUREF)</param>
        public BaseStationServer(
        string name,
        string marker_name,
        GlobalPosition location,
        string country,
        string server_address,
        string file_location,
        string file_name,
        string service,
        bool login_required)
        : this()
        {
            // login_required is accepted but not stored; LoginRequired keeps its default false.
            Name = name;
            MarkerName = marker_name;
            Location = location;
            MaintainingCountry = country;
            Country = country;
            ServerAddress = server_address;
            ReplacementPath = file_location;
            Filename = file_name;
            Service = service;
        }

        /// <summary>
        /// Does not chain to the parameterless constructor, so LastFileDownloaded is exactly what
        /// the caller passes, null included.
        /// </summary>
        public BaseStationServer(string name, string markerName, string serverAddress, string maintainingCountry, string service, string antenna, string receiver, bool loginRequired, RinexFilePeriod rinexFilePeriod, string replacementPath, string filename, GlobalPosition location, LocalBaseStationFile lastFileDownloaded, string status, string city, string country, string agency, string link, string type)
        {
            Name = name;
            MarkerName = markerName;
            ServerAddress = serverAddress;
            MaintainingCountry = maintainingCountry;
            Service = service;
            Antenna = antenna;
            Receiver = receiver;
            LoginRequired = loginRequired;
            RinexFilePeriod = rinexFilePeriod;
            ReplacementPath = replacementPath;
            Filename = filename;
            Location = location;
            LastFileDownloaded = lastFileDownloaded;
            Status = status;
            City = city;
            Country = country;
            Agency = agency;
            Link = link;
            Type = type;
        }

        //The station name as defined by IGS
        [JsonInclude]
        public string Name { get; private set; }

        [JsonInclude]
        public string MarkerName { get; private set; }

        [JsonInclude]
        public string ServerAddress { get; private set; }

        [JsonInclude]
        public string MaintainingCountry { get; set; }

        //Name of the service (eg. IGS or EUREF)
        [JsonInclude]
        public string Service { get; set; }


        [JsonInclude]
        //The antenna type
        public string Antenna { get; set; }

        //The receiver type
        [JsonInclude]
        public string Receiver { get; set; }

        [JsonInclude]
        public bool LoginRequired { get; set; }

        /// <summary>
        /// Written as the enum name rather than its number.
        /// </summary>
        [JsonInclude]
        [JsonConverter(typeof(JsonStringEnumConverter<RinexFilePeriod>))]
        public RinexFilePeriod RinexFilePeriod { get; set; }

        //The file pathway [which may be different based on CORS specifications] eg /pub/rinex/daily/YYYY/DDD/YY/o/
        [JsonInclude]
        public string ReplacementPath { get; set; }

        //The file name and composition
        [JsonInclude]
        public string Filename { get; set; }

        [JsonInclude]
        public GlobalPosition Location { get; private set; }

        [JsonInclude]
        public LocalBaseStationFile LastFileDownloaded { get; set; }

        [JsonInclude]
        public string Status { get; set; }

        //City of the physical station [can be left blank]
        [JsonInclude]
        public string City { get; set; }

        //Country of the physical station [can be left blank]
        [JsonInclude]
        public string Country { get; set; }

        [JsonInclude]
        public string Agency { get; set; }

        [JsonInclude]
        public string Link { get; set; }

        /// <summary>
        /// DefaultValue only annotates; without JsonInclude or an initialiser, Type still starts
        /// null and a JSON value for it lands only through the public setter.
        /// </summary>
        [DefaultValue("o")]
        public string Type { get; set; }

        /// <summary>
        /// The path is ReplacementPath followed directly by Filename, so ReplacementPath needs its
        /// own trailing separator; placeholders in both are then filled in by PathFormatter.
        /// </summary>
        internal string PathToFile(string year, string day_of_year, int hour_of_day)
        {
            return PathFormatter.ReplaceStrings(ReplacementPath + Filename, Name, year, day_of_year, hour_of_day, Country);
        }

        internal string GetFilename(string year, string day_of_year, int hour_of_day)
        {
            return PathFormatter.ReplaceStrings(Filename, Name, year, day_of_year, hour_of_day, Country);
        }

        /// <summary>
        /// Country, address and service are always overwritten, null included; the other arguments
        /// replace the current value only when they are non-null.
        /// </summary>
        public void UpdateBaseStationServerInfo(
                                       string maintaining_country,
                                       string server_address,
                                       string service,
                                       string replacement_path,
                                       string file_name,
                                       GlobalPosition location = null,
                                       string marker_name = null)
        {
            MaintainingCountry = maintaining_country;
            ServerAddress = server_address;
            Service = service;
            if (replacement_path != null)
            {
                ReplacementPath = replacement_path;
            }
            if (file_name != null)
            {
                Filename = file_name;
            }
            if (location != null)
            {
                Location = location;
            }
            if (marker_name != null)
            {
                MarkerName = marker_name;
            }
        }
    }
}
