namespace EvriNix.BaseStationUtilities.DataModel
{
    using EvriNix.BaseStationUtilities.DataModel.Json;
    using EvriNix.DatabaseFramework;

    /// <summary>
    /// Base station row whose Service is stored as its containing parent.
    /// </summary>
    [SchemaTable]
    public class BaseStation : BaseDatabaseObject, IRinexSource
    {
        /// <summary>
        /// User friendly name for the base station
        /// </summary>
        [SchemaColumn]
        public string Name { get; set; }

        /// <summary>
        /// The id of the station from the sitelog
        /// </summary>
        [SchemaColumn]
        public string MarkerName { get; set; }

        /// <summary>
        /// The name of the antenna
        /// </summary>
        [SchemaColumn]
        public string Antenna { get; set; }

        /// <summary>
        /// The type of GNSS receiver used at the base station
        /// </summary>
        [SchemaColumn]
        public string Receiver { get; set; }

        /// <summary>
        /// FTP filename for rinex file
        /// </summary>
        [SchemaColumn]
        public string Filename { get; set; }

        /// <summary>
        /// Station status (active/inactive)
        /// </summary>
        [SchemaColumn]
        public string Status { get; set; }

        /// <summary>
        /// City location of the base station
        /// </summary>
        [SchemaColumn]	
        public string City { get; set; }

        /// <summary>
        /// Country where the base station is situated
        /// </summary>
        [SchemaColumn]
        public string Country { get; set; }


        /// <summary>
        /// Agency managing the base station
        /// </summary>
        [SchemaColumn]
        public string Agency { get; set; }

        /// <summary>
        /// hyperlink for the base station
        /// </summary>
        [SchemaColumn]
        public string Link { get; set; }

        /// <summary>
        /// Base station type
        /// </summary>
        [SchemaColumn]
        public string Type { get; set; }

        /// <summary>
        /// The latitude of the base station in degrees
        /// </summary>
        [SchemaColumn]
        public double Latitude { get; set; }

        /// <summary>
        /// The longitude of the base station in degrees
        /// </summary>
        [SchemaColumn]
        public double Longitude { get; set; }

        /// <summary>
        /// The altitude of the base station in metres
        /// </summary>
        [SchemaColumn]
        public double Altitude { get; set; }

        /// <summary>
        /// The x position of the base station in ECEF coordinates, metres
        /// </summary>
        [SchemaColumn]	
        public double ECEF_X { get; set; }

        /// <summary>
        /// The y position of the base station in ECEF coordinates, metres
        /// </summary>
        [SchemaColumn]
        public double ECEF_Y { get; set; }

        /// <summary>
        /// The z position of the base station in ECEF coordinates, metres
        /// </summary>
        [SchemaColumn]
        public double ECEF_Z { get; set; }

        /// <summary>
        /// The datum to which the base station's measurements refer
        /// E.g. WGS84
        /// </summary>
        [SchemaColumn]
        public string CoordinateSystem { get; set; }

        /// <summary>
        /// The generator of the sitelog, ASCII or RINEX v1
        /// </summary>
        [SchemaColumn]
        public string RinexVersion { get; set; }

        /// <summary>
        /// Rinex service that provides this base station. 
        /// N.B. Note that base stations and the rinex service are kept as two separate objects in the database
        /// (despite the fact that they are 1:n relationship). This means that when matching stations to 
        /// rinex services, we only need to read in one set of base stations and can do for the all rinex services.
        /// </summary>
        [SchemaColumn]
        [SchemaContainingParent]
        public RinexService Service { get; set; }

        /// <summary>
        /// Every read builds a new GlobalPosition, so changing the returned object does not change
        /// the station; assign Location to write it back.
        /// </summary>
        public GlobalPosition Location {
            get
            {
                return new GlobalPosition(Latitude, Longitude, Altitude, ECEF_X, ECEF_Y, ECEF_Z, CoordinateSystem);                
            }
            set
            {
                Latitude = value.Latitude;
                Longitude = value.Longitude;
                Altitude = value.Altitude;
                ECEF_X = value.ECEF_X;
                ECEF_Y = value.ECEF_Y;
                ECEF_Z = value.ECEF_Z;

                CoordinateSystem = value.CoordinateSystem;
            }
        }
        public LocalBaseStationFile LastFileDownloaded { get; set; }

        /// <summary>
        /// These pass through to the service and give an empty string when no service is attached.
        /// </summary>
        public string ReplacementPath { get { return Service != null ? Service.ReplacementPath : string.Empty; } }
        public string ReplacementPathRinex3 { get { return Service != null ? Service.ReplacementPathRinex3 : string.Empty; } }
        public string ServerAddress { get { return Service != null ? Service.ServerAddress : string.Empty; } }

        public BaseStation()
        {
        }

        /// <summary>
        /// Service must not be null. Country, server address and service name are always
        /// overwritten, even with null. Each remaining argument is applied only when it is not
        /// null.
        /// </summary>
        public void UpdateBaseStationServerInfo(string maintaining_country, string server_address, string service, 
            string replacement_path, string file_name, GlobalPosition location = null, string marker_name = null)
        {
            Service.MaintainingCountry = maintaining_country;
            Service.ServerAddress = server_address;
            Service.Name = service;
            if (replacement_path != null)
            {
                Service.ReplacementPath = replacement_path;
            }
            if (file_name != null)
            {
                Filename = file_name;
            }
            if (location != null)
            {
                Location = location;
            }
            if(marker_name != null)
            {
                MarkerName = marker_name;
            }
        }
    }
}
