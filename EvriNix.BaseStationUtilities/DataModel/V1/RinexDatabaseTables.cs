/*
 * Maps the JSON base-station model onto three database table classes and back: RinexFile mirrors
 * BaseStationServer, RinexLocalBaseStationFile mirrors LocalBaseStationFile, and RinexLocation
 * mirrors GlobalPosition. Each class has an empty constructor, a constructor that copies from its
 * JSON counterpart, and a Convert method that builds the counterpart again. RinexFile nests the
 * other two, building them from the server's Location and LastFileDownloaded and calling their
 * Convert methods when converting back. Only values with a column survive a save and reload; the
 * FileInfo objects and the attempted-download flag of the local file are not carried.
 */
using System;
using System.Text;
using EvriNix.BaseStationUtilities.Database;
using EvriNix.DatabaseFramework;

namespace EvriNix.BaseStationUtilities.DataModel.V1
{
    [SchemaTable()]
    public class RinexFile : BaseDatabaseObject, IDatabaseObject
    {
        /// <summary>
        /// Each property marked SchemaColumn is one stored column; Name, MarkerName, ServerAddress
        /// and Location have private setters, so within this class only the copying constructor
        /// sets them.
        /// </summary>
        [SchemaColumn()]
        public string Name { get; private set; }
        [SchemaColumn()]
        public string MarkerName { get; private set; }
        [SchemaColumn()]
        public string ServerAddress { get; private set; }
        [SchemaColumn()]
        public string MaintainingCountry { get; set; }
        [SchemaColumn()]
        public string Service { get; set; }
        [SchemaColumn()]
        public string Antenna { get; set; }
        [SchemaColumn()]
        public string Receiver { get; set; }
        [SchemaColumn()]
        public bool LoginRequired { get; set; }
        [SchemaColumn()]
        public RinexFilePeriod RinexFilePeriod { get;  set; }
        [SchemaColumn()]
        public string ReplacementPath { get; set; }
        [SchemaColumn()]
        public string Filename { get; set; }
        /// <summary>
        /// The location and the last downloaded file are typed as classes that are themselves
        /// marked SchemaTable, not as flat columns of this class.
        /// </summary>
        [SchemaColumn()]
        public RinexLocation Location { get; private set; }
        [SchemaColumn()]
        public RinexLocalBaseStationFile LastFileDownloaded { get; set; }
        [SchemaColumn()]
        public string Status { get; set; }
        [SchemaColumn()]
        public string City { get; set; }
        [SchemaColumn()]
        public string Country { get; set; }
        [SchemaColumn()]
        public string Agency { get; set; }
        [SchemaColumn()]
        public string Link { get; set; }
        [SchemaColumn()]
        public string Type { get; set; }

        public RinexFile()
        {
            
        }

        /// <summary>
        /// Copies every field from the serialisable form; LastFileDownloaded stays null only when
        /// the source carries none.
        /// </summary>
        public RinexFile(Json.BaseStationServer file)
        {
            Name = file.Name;
            MarkerName = file.MarkerName;
            ServerAddress = file.ServerAddress;
            MaintainingCountry = file.MaintainingCountry;
            Service = file.Service;
            Antenna = file.Antenna;
            Receiver = file.Receiver;
            LoginRequired = file.LoginRequired;
            RinexFilePeriod = file.RinexFilePeriod;
            ReplacementPath = file.ReplacementPath;
            Filename = file.Filename;
            // Unlike LastFileDownloaded, Location has no null check; a server with no Location
            // throws inside RinexLocation's constructor.
            Location = new RinexLocation(file.Location);
            LastFileDownloaded = file.LastFileDownloaded == null ? null : new RinexLocalBaseStationFile(file.LastFileDownloaded);
            Status = file.Status;
            City = file.City;
            Country = file.Country;
            Agency = file.Agency;
            Link = file.Link;
            Type = file.Type;
        }

        /// <summary>
        /// Builds the serialisable form. Both Location and LastFileDownloaded must be non-null.
        /// </summary>
        public Json.BaseStationServer Convert()
        {
            // Arguments are positional and must follow the order of the 19-parameter
            // BaseStationServer constructor; most are strings, so a swapped pair still compiles
            // and moves values between fields. The returned LastFileDownloaded has no FileInfo,
            // ConvertedFileInfo or DownloadAttemped values, because this table never stored them.
            return new Json.BaseStationServer(
                Name,
                MarkerName,
                ServerAddress,
                MaintainingCountry,
                Service,
                Antenna,
                Receiver,
                LoginRequired,
                RinexFilePeriod,
                ReplacementPath,
                Filename,
                Location.Convert(),
                LastFileDownloaded.Convert(),
                Status,
                City,
                Country,
                Agency,
                Link,
                Type

            );
        }
    }

    [SchemaTable()]
    public class RinexLocalBaseStationFile : BaseDatabaseObject, IDatabaseObject
    {
        [SchemaColumn()]
        public int NumberOfObservationsInFile { get; set; }
        [SchemaColumn()]
        public string ObservationTypes { get; set; }
        [SchemaColumn()]
        public string SatelliteSystem { get; set; }
        [SchemaColumn()]
        public string RinexVersion { get; set; }
        [SchemaColumn()]
        public bool ConversionRequired { get; set; }
        [SchemaColumn()]
        public bool TestSuccesfullyWithBlended { get; set; }
        [SchemaColumn()]
        public DateTime DownloadAttemptedDateTime { get; set; }
        [SchemaColumn()]
        public DateTime BlendedTestCompletedDateTime { get; set; }
        [SchemaColumn()]
        public DateTime DateOfData { get; set; }
        [SchemaColumn()]
        public string FileName { get; set; }
        [SchemaColumn()]
        public string FileExtension { get; set; }
        [SchemaColumn()]
        public string FtpErrorMessage { get; set; }

        [SchemaColumn()]
        public bool DownloadSucceeded { get; set; }
        public RinexLocalBaseStationFile()
        {

        }

        /// <summary>
        /// Copies the thirteen persisted values only; FileInfo, ConvertedFileInfo and
        /// DownloadAttemped have no column and are dropped here. The argument must not be null.
        /// </summary>
        public RinexLocalBaseStationFile(Json.LocalBaseStationFile file)
        {
            NumberOfObservationsInFile = file.NumberOfObservationsInFile;
            ObservationTypes = file.ObservationTypes;
            SatelliteSystem = file.SatelliteSystem;
            RinexVersion = file.RinexVersion;
            ConversionRequired = file.ConversionRequired;
            TestSuccesfullyWithBlended = file.TestSuccesfullyWithBlended;
            DownloadAttemptedDateTime = file.DownloadAttemptedDateTime;
            BlendedTestCompletedDateTime = file.BlendedTestCompletedDateTime;
            DateOfData = file.DateOfData;
            FileName = file.FileName;
            FileExtension = file.FileExtension;
            FtpErrorMessage = file.FtpErrorMessage;
            DownloadSucceeded = file.DownloadSucceeded;
        }

        public Json.LocalBaseStationFile Convert()
        {
            // The default constructor runs before the initializer, so each listed property
            // overwrites its default and the rest stay as that constructor sets them: FileInfo and
            // ConvertedFileInfo null, DownloadAttemped false. FileName is set as a plain string
            // here and is not tied to any FileInfo.
            return new Json.LocalBaseStationFile()
            {
                NumberOfObservationsInFile = NumberOfObservationsInFile,
                ObservationTypes = ObservationTypes,
                SatelliteSystem = SatelliteSystem,
                RinexVersion = RinexVersion,
                ConversionRequired = ConversionRequired,
                TestSuccesfullyWithBlended = TestSuccesfullyWithBlended,
                DownloadAttemptedDateTime = DownloadAttemptedDateTime,
                BlendedTestCompletedDateTime = BlendedTestCompletedDateTime,
                DateOfData = DateOfData,
                FileName = FileName,
                FileExtension = FileExtension,
                FtpErrorMessage = FtpErrorMessage,
                DownloadSucceeded = DownloadSucceeded
            };
        }
    }

    [SchemaTable()]
    public class RinexLocation : BaseDatabaseObject, IDatabaseObject
    {
        [SchemaColumn()]
        public double Latitude { get; set; }
        [SchemaColumn()]
        public double Longitude { get; set; }
        [SchemaColumn()]
        public double Altitude { get; set; }
        /// <summary>
        /// The Earth-centred coordinates are stored next to latitude, longitude and altitude and
        /// copied as they are; nothing here recomputes one set from the other.
        /// </summary>
        [SchemaColumn()]
        public double ECEF_X { get; set; }
        [SchemaColumn()]
        public double ECEF_Y { get; set; }
        [SchemaColumn()]
        public double ECEF_Z { get; set; }

        public RinexLocation()
        {

        }

        /// <summary>
        /// position must not be null, or the first read throws.
        /// </summary>
        public RinexLocation(GlobalPosition position)
        {
            Latitude = position.Latitude;
            Longitude = position.Longitude;
            Altitude = position.Altitude;
            ECEF_X = position.ECEF_X;
            ECEF_Y = position.ECEF_Y;
            ECEF_Z = position.ECEF_Z;
        }

        /// <summary>
        /// Builds a new GlobalPosition on each call, so changing the result leaves this row object
        /// unchanged.
        /// </summary>
        public GlobalPosition Convert()
        {
            return new GlobalPosition()
            {
                Latitude = Latitude,
                Longitude = Longitude,
                Altitude = Altitude,
                ECEF_X = ECEF_X,
                ECEF_Y = ECEF_Y,
                ECEF_Z = ECEF_Z
            };
        }
    }
}
