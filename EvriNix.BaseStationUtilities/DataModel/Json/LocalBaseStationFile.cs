/*
 * Keeps the local record of one downloaded RINEX file: header details, conversion and blended-test
 * flags, attempt and test times, the data date, file name parts and any FTP error. The default
 * constructor sets empty strings, zero, default dates and false flags except ConversionRequired,
 * and the second constructor also takes the data date from a remote file. Assigning FileInfo fills
 * the serialised FileName and FileExtension, so those strings survive a JSON round trip while the
 * FileInfo objects do not. Update copies another instance's whole state onto this one, including
 * the members that JSON skips.
 */
using System;
using System.IO;
using System.Text.Json.Serialization;
using System.Linq;

namespace EvriNix.BaseStationUtilities.DataModel.Json
{
    public class LocalBaseStationFile
    {
        [JsonIgnore]
        private FileInfo m_file_info;

        [JsonIgnore]
        private RemoteBaseStationFile m_remote_basestation_file;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public LocalBaseStationFile()
        {
            //File containing parameters
            NumberOfObservationsInFile = 0;
            // Empty strings rather than null, so a fresh instance holds no null strings.
            ObservationTypes = "";
            SatelliteSystem = "";
            RinexVersion = "";

            // Starts true, so a new file counts as needing conversion until a caller clears the
            // flag.
            ConversionRequired = true;
            TestSuccesfullyWithBlended = false;

            // new DateTime() is DateTime.MinValue, so all three dates read as year 1 until a
            // caller sets them.
            DownloadAttemptedDateTime = new DateTime();
            BlendedTestCompletedDateTime = new DateTime();

            DateOfData = new DateTime();

            FileName = "";
            FileExtension = "";
            FtpErrorMessage = "";
            // Goes through the setter; with null it only clears the backing field and leaves the
            // empty FileName and FileExtension set above.
            FileInfo = null;
            ConvertedFileInfo = null;
            DownloadAttemped = false;
            DownloadSucceeded = false;
        }

        /// <summary>
        /// Constructor that uses a remote base station file 
        /// </summary>
        /// <param name="remote_basestation_file">Remote Station file</param>
        public LocalBaseStationFile(RemoteBaseStationFile remote_basestation_file) : this()
        {
            m_remote_basestation_file = remote_basestation_file;
            // Only DateOfData is taken from the remote file, and the argument must not be null or
            // this line throws.
            DateOfData = remote_basestation_file.DateOfData;
        }

        public int NumberOfObservationsInFile { get; set; }
        public string ObservationTypes { get; set; }
        public string SatelliteSystem { get; set; }
        public string RinexVersion { get; set; }

        public bool ConversionRequired { get; set; }
        public bool TestSuccesfullyWithBlended { get; set; }

        public DateTime DownloadAttemptedDateTime { get; set; }
        public DateTime BlendedTestCompletedDateTime { get; set; }

        /// <summary>
        /// Date of the rinex data [will be different to the download date]
        /// </summary>
        public DateTime DateOfData { get; set; }

        public string FileName { get; set; }
        public string FileExtension { get; set; }
        public string FtpErrorMessage { get; set; }

        /// <summary>
        /// Not serialised; after loading from JSON this is null and only FileName and FileExtension
        /// remain.
        /// </summary>
        [JsonIgnore]
        public FileInfo FileInfo { get { return m_file_info; }
            set {
                m_file_info = value;
                // A null value clears the stored FileInfo but keeps the previous FileName and
                // FileExtension. For a file named "station.obs", FileName becomes "station.obs"
                // and FileExtension ".obs".
                if (value != null)
                {
                    FileName = value.Name;
                    FileExtension = value.Extension;
                }
            }
        }

        [JsonIgnore]
        public FileInfo ConvertedFileInfo { get; set; }

        /// <summary>
        /// Not serialised, so a loaded instance reads false here even when DownloadSucceeded, which
        /// is serialised, reads true.
        /// </summary>
        [JsonIgnore]
        public bool DownloadAttemped { get; set; }

        public bool DownloadSucceeded { get; set; }

        /// <summary>
        /// Update the instance with the properties of another instance
        /// </summary>
        /// <param name="new_bs_file">The new object to create from</param>
        public void Update(LocalBaseStationFile new_bs_file)
        {
            NumberOfObservationsInFile = new_bs_file.NumberOfObservationsInFile;
            ObservationTypes = new_bs_file.ObservationTypes;
            SatelliteSystem = new_bs_file.SatelliteSystem;
            RinexVersion = new_bs_file.RinexVersion;

            ConversionRequired = new_bs_file.ConversionRequired;
            TestSuccesfullyWithBlended = new_bs_file.TestSuccesfullyWithBlended;

            DownloadAttemptedDateTime = new_bs_file.DownloadAttemptedDateTime;
            BlendedTestCompletedDateTime = new_bs_file.BlendedTestCompletedDateTime;

            DateOfData = new_bs_file.DateOfData;

            FileName = new_bs_file.FileName;
            FileExtension = new_bs_file.FileExtension;
            FtpErrorMessage = new_bs_file.FtpErrorMessage;

            // Writes the backing field directly, skipping the setter, so FileName and
            // FileExtension keep the values copied just above instead of being derived again from
            // this FileInfo.
            m_file_info = new_bs_file.FileInfo;
            ConvertedFileInfo = new_bs_file.ConvertedFileInfo;
            DownloadAttemped = new_bs_file.DownloadAttemped;
            DownloadSucceeded = new_bs_file.DownloadSucceeded;
        }
    }
}
