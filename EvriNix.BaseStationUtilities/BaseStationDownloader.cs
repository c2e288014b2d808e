using EvriNix.BaseStationUtilities.DataModel;
using EvriNix.BaseStationUtilities.Database;
using EvriNix.BaseStationUtilities.FileManagers;
using EvriNix.BaseStationUtilities.NetCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace EvriNix.BaseStationUtilities
{
    /// <summary>
    /// Finds and downloads base station files from online databases.
    /// </summary>
    public class BaseStationDownloader
    {
        #region Variables

        /// <summary>
        /// The list of servers that can be downloaded from.
        /// </summary>
        public BaseStationServerCollection server_list;
        /// <summary>
        /// The object that controls the progress
        /// </summary>
        private TotalProgress progress_calculator;
        /// <summary>
        /// The event arguments for logging.
        /// </summary>
        private LogEventHandler log_event;
        /// <summary>
        /// The maximum search distance allowed (to help speed up the search).
        /// </summary>
        private const double maximum_search_distance = 250;

        internal RinexFileManagerFactory FileManagers { get; } = new RinexFileManagerFactory();

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseStationDownloader"/> class.
        /// </summary>
        /// <param name="logEvent">The log event.</param>
        public BaseStationDownloader(IRinexFileManager fileManager = null, LogEventHandler logEvent = null)
        {
            server_list = new BaseStationServerCollection(logEvent);
            log_event = logEvent;
            progress_calculator = null;
        }

        #endregion

        /// <summary>
        /// Groups the base stations by service.
        /// </summary>
        /// <param name="base_stations">The base stations.</param>
        /// <returns>The base stations grouped by service.</returns>
        private Dictionary<RinexService, List<RemoteBaseStationFile>> GroupByService(List<RemoteBaseStationFile> base_stations)
        {
            Dictionary<RinexService, List<RemoteBaseStationFile>> base_stations_dictionary = new Dictionary<RinexService, List<RemoteBaseStationFile>>();

            foreach (RemoteBaseStationFile rbsf in base_stations)
            {
                // Entries whose station is not a BaseStation, or has no service, are left out of
                // the grouping and so are never confirmed.
                if (rbsf.BaseStation is BaseStation)
                {
                    RinexService service = (rbsf.BaseStation as BaseStation)?.Service;
                    if(service is not null)
                    {
                        if (base_stations_dictionary.ContainsKey(service))
                        {
                            base_stations_dictionary[service].Add(rbsf);
                        }
                        else
                        {
                            base_stations_dictionary.Add(service, new List<RemoteBaseStationFile> { rbsf });
                        }
                    }
                }
            }

            return base_stations_dictionary;
        }

        /// <summary>
        /// Finds the closest base stations.
        /// </summary>
        /// <param name="searchSpace">The search space.</param>
        /// <param name="distance_in_km">The distance in kilometers.</param>
        /// <param name="progress">The progress.</param>
        /// <param name="cancel">The cancel token.</param>
        /// <returns>List of the closes base stations.</returns>
        public List<RemoteBaseStationFile> FindClosestBaseStations(SpaceTimeSearchParameters searchSpace, double distance_in_km, IProgress<long> progress = null, CancellationToken cancel = default)
        {

            ProgressCalculator progress_calc = null;

            if (progress != null)
            {
                progress_calc = new ProgressCalculator(progress, 1, 0)
                {
                    RatioOfTotal = 1
                };
            }

            // Each cancellation check reports 0 and returns an empty list rather than throwing.
            if (cancel.IsCancellationRequested)
            {
                if (progress != null) progress.Report(0);
                return new List<RemoteBaseStationFile>();
            }

            // Progress is split so that the distance search fills 50 to 90 and the existence check
            // covers 90 to 100.
            progress_calc?.Report(50);

            // Find all possible base stations by distance.
            log_event?.Invoke(this, new LogEventArgs(1, "Finding possible base stations within " + distance_in_km + "km..."));
            List<RemoteBaseStationFile> possible_base_stations = FindPossibleBaseStations(searchSpace, distance_in_km, progress: new ProgressCalculator(progress_calc, 0.4, 50), cancel: cancel);

            if (cancel.IsCancellationRequested)
            {
                if (progress != null) progress.Report(0);
                return new List<RemoteBaseStationFile>();
            }


            log_event?.Invoke(this, new LogEventArgs(1, $"Found {possible_base_stations.Count()} base stations. Confirming existence..."));
            progress_calc?.Report(90);

            // ping each base station to make sure the file exists
            // For each service, ping for only one base station
            Dictionary<RinexService, List<RemoteBaseStationFile>> by_service = GroupByService(possible_base_stations);

            List<RemoteBaseStationFile> confirmed_base_stations = new List<RemoteBaseStationFile>();
            object locker = new object();

            // Services are checked in parallel, so a slow or unreachable service does not hold up
            // the others; the shared result list is only appended to under the lock.
            Parallel.ForEach(by_service.Keys, rinex_service =>
            {
                List<RemoteBaseStationFile> this_service_base_stations = by_service[rinex_service];

                try
                {
                    IRinexFileManager fileManager = FileManagers.GetFileManager(rinex_service);
                    if (fileManager.IsContactable())
                    {
                        // Existence is checked against the hour of the search start only, so files
                        // for later hours or days of the span are confirmed or dropped together
                        // with that first hour.
                        IEnumerable<RemoteBaseStationFile> base_stations = fileManager.FilterExists(this_service_base_stations, GetHourFromNano(searchSpace.StartNano));

                        if (base_stations != null && base_stations.Count() > 0)
                        {
                            lock (locker) confirmed_base_stations.AddRange(base_stations);
                        }
                    }
                }
                // For any service that throws an exception, skip it and continue with the rest.
                catch(Exception)
                {
                }
            }
            );
            
            log_event?.Invoke(this, new LogEventArgs(1, $"Found {confirmed_base_stations.Count()} base stations within {distance_in_km}km."));

            if (cancel.IsCancellationRequested)
            {
                if (progress != null) progress.Report(0);
                return new List<RemoteBaseStationFile>();
            }

            progress_calc?.Report(100);
            return confirmed_base_stations;
            
        }

        /// <summary>
        /// Finds the closest base stations.
        /// </summary>
        /// <param name="positions">The positions.</param>
        /// <param name="distance_in_km">The distance in kilometers.</param>
        /// <param name="request_day">The request day.</param>
        /// <param name="progress">The progress.</param>
        /// <param name="cancel">The cancel token.</param>
        /// <returns>List of the closet base stations.</returns>
        public List<RemoteBaseStationFile> FindClosestBaseStations(List<GlobalPosition> positions, double distance_in_km, DateTime request_day, IProgress<long> progress = null, CancellationToken cancel = default)
        {
            // The day is taken as a whole UTC day, from midnight to the last nanosecond before the
            // next midnight.
            UtcNano start_day = new UtcNano(request_day.Year, request_day.Month, request_day.Day, 0, 0, 0, 0, 0, 0);
            UtcNano end_day = new UtcNano(request_day.Year, request_day.Month, request_day.Day, 23, 59, 59, 999, 999, 999);

            // This overload returns the unconfirmed candidates without checking that their files
            // exist.
            return FindPossibleBaseStations(new SpaceTimeSearchParameters(
                start_day.ToGPSNanoseconds(true),
                end_day.ToGPSNanoseconds(true),
                positions
                ), distance_in_km, progress, cancel);
        }

        /// <summary>
        /// Finds the possible base stations.
        /// </summary>
        /// <param name="searchSpace">The search space.</param>
        /// <param name="distance_in_km">The distance in kilometers.</param>
        /// <param name="progress">The progress.</param>
        /// <param name="cancel">The cancel token.</param>
        /// <returns>List of the possible basestations</returns>
        public List<RemoteBaseStationFile> FindPossibleBaseStations(SpaceTimeSearchParameters searchSpace, double distance_in_km, IProgress<long> progress = null, CancellationToken cancel = default)
        {
            // The radius is capped at 250 km whatever the caller asks, so a request for 400 km
            // searches only 250 km.
            distance_in_km = Math.Min(distance_in_km, maximum_search_distance);
            // Prepare all the base station files
            List<RemoteBaseStationFile> files = new List<RemoteBaseStationFile>();
            HashSet<DateTime> unique_hours = GetListOfUniqueHours(searchSpace.StartNano, searchSpace.EndNano);
            HashSet<DateTime> unique_days = GetListOfUniqueDays(searchSpace.StartNano, searchSpace.EndNano);

            if (cancel.IsCancellationRequested)
            {
                if (progress != null) progress.Report(0);
                return new List<RemoteBaseStationFile>();
            }

            // Add all base stations within the distance to the possible base stations
            List<BaseStation> possible_base_stations = server_list.FindClosestBaseStations(searchSpace.Positions, distance_in_km, progress: progress, cancel: cancel);
            log_event?.Invoke(this, new LogEventArgs(1, $"Found {possible_base_stations.Count()} base stations within distance."));

            foreach (BaseStation bs in possible_base_stations)
            {
                // Hourly services get one file per hour of the span and all others one per day,
                // e.g. a span from 10:30 to 12:10 gives three hourly files but one daily file.
                if (bs.Service.RinexFilePeriod == RinexFilePeriod.Hourly)
                {
                    // Add an instance of possible base station for each unique hour
                    foreach (DateTime h in unique_hours)
                    {
                        files.Add(new RemoteBaseStationFile(bs, h, null));
                    }
                }
                else
                {
                    // Add an instance of possible base station for each unique day
                    foreach (DateTime d in unique_days)
                    {
                        files.Add(new RemoteBaseStationFile(bs, d, null));
                    }
                }
            }
            log_event?.Invoke(this, new LogEventArgs(1, $"Total of {files.Count()} base stations files found."));
            return files;
        }

        /// <summary>
        /// Downloads the navigation files for a single ephemeris source.
        /// </summary>
        /// <param name="source">The source to download the navigation files from.</param>
        /// <param name="day">The day to download the navigation files for.</param>
        /// <param name="downloadLocation">The download location to store the navigation files.</param>
        /// <param name="inBatch">Whether we are calling this function in a batch operation or not.</param>
        /// <param name="downloadedFiles">The downloaded files.</param>
        /// <param name="progress">The progress.</param>
        /// <param name="cancel">The cancel token.</param>
        /// <returns>Whether the download was success or not.</returns>
        public async Task<bool> DownloadNavigationFiles(EphemerisSource source, DateTime day, string downloadLocation, bool inBatch, IList<FileInfo> downloadedFiles, IProgress<long> progress = null, CancellationToken cancel = default)
        {
            bool success = false;
            string error_message = string.Empty;

            log_event?.Invoke(this, new LogEventArgs(1, $"Downloading ephemerides for {day} from {source.Name}..."));
            
            // RINEX 2.11 sources hold one navigation file per satellite system, so each character
            // of SatelliteSystem is downloaded as its own file; other versions fetch a single file
            // with a null type.
            if(source.RinexVersion == "2.11")
            {
                // If the source is RINEX 2, then break it down into its satellite systems and download each one (the file system does by satellite system in RINEX 2).
                if(!string.IsNullOrEmpty(source.SatelliteSystem))
                {
                    // An empty SatelliteSystem downloads nothing and returns false, so the caller
                    // moves on to the next source.
                    for(int i=0; i<source.SatelliteSystem.Length; i++)
                    {
                        if (cancel.IsCancellationRequested) return false;
                        
                        string rinexType = source.SatelliteSystem.Substring(i, 1).ToLower();
                        error_message = string.Empty;
                        success = await Task.Run(() => DownloadBaseStationFile(new RemoteBaseStationFile(source, day, rinexType), downloadLocation, progress, out error_message, downloadedFiles, cancel, inBatch), cancel);            

                        if (!success)
                        {
                            // A failure with no message ends the loop and returns false, letting
                            // the caller try the next source; a failure with a message is thrown
                            // instead of falling through to the next source.
                            if (string.IsNullOrEmpty(error_message))
                            {
                                break;
                            }
                            else
                            {
                                // Throwing here leaves the caller's loop over sources, so one
                                // failing source with an error message stops the whole day.
                                throw new Exception(error_message);
                            }
                        }
                    }
                }
            }
            else
            {
                success = await Task.Run(() => DownloadBaseStationFile(new RemoteBaseStationFile(source, day, null), downloadLocation, progress, out error_message, downloadedFiles, cancel, inBatch), cancel);
                if(!success && !(string.IsNullOrEmpty(error_message)))
                {
                    throw new Exception(error_message);
                }
            }
            
            // The count covers every file in the shared list, including those added for earlier
            // days or sources.
            log_event?.Invoke(this, new LogEventArgs(1, $"Downloaded {downloadedFiles.Count()} ephemeris files."));

            return success;
        }

        /// <summary>
        /// Downloads the navigation files from any defined ephemeris source for a given time span.
        /// </summary>
        /// <remarks>This information is based off: 
        /// ftp://igs.org/pub/data/format/igs_nav.txt
        /// https://igscb.jpl.nasa.gov/components/ephem_data.html
        /// </remarks>
        /// <param name="start_nano">Start of time span in GPS nanoseconds.</param>
        /// <param name="end_nano">End of time span in GPS nanoseconds.</param>
        /// <param name="downloadLocation">The download location to store the navigation files in.</param>
        /// <param name="downloadedFiles">The downloaded files.</param>
        /// <param name="progress">The progress.</param>
        /// <param name="cancel">The cancel token.</param>
        /// <param name="inBatch">Set to true if this is part of a batch operation.</param>
        /// <returns>Whether the operation was a success or not.</returns>
        public async Task<bool> DownloadNavigationFiles(long start_nano, long end_nano, string downloadLocation, IList<FileInfo> downloadedFiles, IProgress<long> progress = null, CancellationToken cancel = default, bool inBatch = false)
        {
            bool success = true;
            
            HashSet<DateTime> unique_days = GetListOfUniqueDays(start_nano, end_nano);

            if (!Directory.Exists(downloadLocation)) Directory.CreateDirectory(downloadLocation);

            if (cancel.IsCancellationRequested)
            {

                if (progress != null)
                {
                    progress.Report(0);
                }

                return false;
            }

            // Look at each unique day and attempt to download from each of the known ephemeris sources.
            // We are prioritising based on the list order (i.e. the default order is known to be the best).
            foreach (DateTime day in unique_days)
            {
                // Sources are tried in the order GetAll returns and the first success for a day
                // wins, so the order of the list decides which source is used.
                var sources = RinexDatabase.Instance.EphemerisSources.GetAll(true);
                // Downloads a day for one source

                bool source_success = false;
                foreach (EphemerisSource source in sources)
                {
                    source_success = await DownloadNavigationFiles(source, day, downloadLocation, inBatch, downloadedFiles, progress, cancel);
                    
                    if (cancel.IsCancellationRequested)
                    {

                        if (progress != null)
                        {
                            progress.Report(0);
                        }

                        return false;
                    }

                    if (source_success)
                    {
                        break;
                    }
                }

                // One day with no working source stops the loop and reports failure, and later
                // days are not attempted.
                if (!source_success)
                {
                    success = false;
                    break;
                }
            }

            return success;
        }

        /// <summary>
        /// Gets the list of unique hours from the search parameters.
        /// </summary>
        /// <param name="start_nano">Start time.</param>
        /// <param name="end_nano">End time.</param>
        /// <returns>List of unique hours.</returns>
        private HashSet<DateTime> GetListOfUniqueHours(long start_nano, long end_nano)
        {
            HashSet<DateTime> unique_hours = new HashSet<DateTime>();

            DateTime start_hour = GetHourFromNano(start_nano);
            DateTime end_hour = GetHourFromNano(end_nano);
            double hours_to_add = 0;

            // At most 121 hours are produced; the break stops the loop once 121 entries exist, so
            // a span longer than five days is silently cut short.
            while (start_hour.AddHours(hours_to_add) <= end_hour)
            {
                unique_hours.Add(start_hour.AddHours(hours_to_add++));

                // Safety net
                if (hours_to_add > 24 * 5) break;
            }

            return unique_hours;
        }

        /// <summary>
        /// Gets the list of unique days from the search parameters.
        /// </summary>
        /// <param name="start_nano">Start time.</param>
        /// <param name="end_nano">End time.</param>
        /// <returns>List of unqiue days.</returns>
        private HashSet<DateTime> GetListOfUniqueDays(long start_nano, long end_nano)
        {
            HashSet<DateTime> unique_days = new HashSet<DateTime>();

            DateTime start_day = GetDateFromNano(start_nano);
            DateTime end_day = GetDateFromNano(end_nano);
            int days_to_add = 0;

            // At most six days are produced (offsets 0 to 5), so longer spans are cut short; a
            // start after the end gives an empty set.
            while (start_day.AddDays(days_to_add) <= end_day)
            {
                unique_days.Add(start_day.AddDays(days_to_add));
                days_to_add++;

                // Safety net
                if (days_to_add > 5) break;
            }

            return unique_days;
        }

        /// <summary>
        /// Gets the hour from nano time.
        /// </summary>
        /// <param name="nano">The nano time.</param>
        /// <returns>DateTime in the form of just an hour (on the hour, 1pm, 2pm etc with zero extra).</returns>
        private DateTime GetHourFromNano(long nano)
        {
            UtcNano time_utc = new UtcNano(0, 0, 0, 0, 0, 0, 0, 0, 0);
            time_utc.FromGPSNanoSeconds(nano, true, true);
            // The time is truncated to the start of its hour, e.g. 13:47:12 becomes 13:00:00.
            return new DateTime(time_utc.Year, time_utc.Month, time_utc.Day, time_utc.Hour, 0, 0);
        }

        /// <summary>
        /// Gets the Date from nano.
        /// </summary>
        /// <param name="nano">The nano time from same time 00:00:00.00</param>
        /// <returns>Date Time at midnight on the given day.</returns>
        private DateTime GetDateFromNano(long nano)
        {
            UtcNano time_utc = new UtcNano(0, 0, 0, 0, 0, 0, 0, 0, 0);
            time_utc.FromGPSNanoSeconds(nano, true, true);
            // The time is truncated to midnight of its UTC day.
            return new DateTime(time_utc.Year, time_utc.Month, time_utc.Day);
        }

        /// <summary>
        /// Unzips files to the given location.
        /// </summary>
        /// <param name="zipped_file">The zip archive to unzip.</param>
        /// <param name="unzipped_file_paths">The output list of files.</param>
        /// <param name="error_message">Any error message that was received.</param>
        private bool UnzipFile(string zipped_file, IList<string> unzipped_file_paths, out string error_message)
        {
            bool success;

            log_event?.Invoke(this, new LogEventArgs(1, "Unzipping file " + zipped_file));
            Predicate<FileInfo> fileFilter = fi =>
            {
                // Besides .crx and .rnx files, old-style names ending in a two-digit year and one
                // of d, o, n or g are kept, e.g. "abcd0010.21o".
                Regex obsolete = new Regex(@"[A-Za-z0-9]*\.[0-9]{2}[dong]$");
                return fi.Extension.ToUpper() == ".CRX" || fi.Extension.ToUpper() == ".RNX" || obsolete.IsMatch(fi.FullName);
            };

            success = UnZipUtilities.UnZipFile(zipped_file, unzipped_file_paths, out error_message, fileFilter, log_event);

            if (success)
            {
                // The archive is deleted only after a successful extraction, so a failed unzip
                // leaves it in place.
                File.Delete(zipped_file);
                log_event?.Invoke(this, new LogEventArgs(1, $"Successfully extracted {unzipped_file_paths.Count()} files from {zipped_file}."));
            }

            return success;
        }


        /// <summary>
        /// Downloads a base station file from a base station.
        /// </summary>
        /// <param name="file_to_download">The file to download.</param>
        /// <param name="download_location">The location to store the downloaded file.</param>
        /// <param name="progress">The progress from the download.</param>
        /// <param name="error_message">The output error message from th download.</param>
        /// <param name="inBatch">Set to true if the function is in batch mode.</param>
        /// <param name="downloaded_files">The list of downloaded files.</param>
        /// <param name="cancel">The cancel token.</param>
        /// <returns>Whether the download was successful.</returns>
        public bool DownloadBaseStationFile(RemoteBaseStationFile file_to_download, string download_location, IProgress<long> progress, out string error_message, IList<FileInfo> downloaded_files, CancellationToken cancel = default, bool inBatch = false)
        {
            log_event?.Invoke(this, new LogEventArgs( 1, $"Downloading file for base station {file_to_download.BaseStation.Name} from {download_location}..."));
            
            bool success = false;
            error_message = string.Empty;
            IList<string> unzipped_file_paths = new List<string>();

            try
            {
                bool download_success;
                FileInfo? download_location_file = null;
                string download_error = string.Empty;
                
                try
                {
                        download_success = FileManagers
                        .GetFileManager(file_to_download.BaseStation.Service)
                        .DownloadFile(file_to_download,download_location, progress, out download_error, out download_location_file, cancel, inBatch);
                    
                }
                catch(Exception ex)
                {
                    download_success = false;
                    download_error = ex.Message;
                }
                // If the file was downloaded successfully.
                if (download_success)
                {
                    // Move the file if its name has surrounding whitespace.
                    string new_location = download_location_file.FullName.Trim();
                    // A path with leading or trailing whitespace is copied to the trimmed path and
                    // the original deleted; any file already at the trimmed path is replaced
                    // first.
                    if (new_location != download_location_file.FullName)
                    {
                        if (File.Exists(new_location)) File.Delete(new_location);
                        try
                        {
                            File.Copy(download_location_file.FullName, new_location);
                            File.Delete(download_location_file.FullName);
                            download_location_file = new FileInfo(new_location);
                        }
                        catch (Exception ex)
                        {
                            download_error = "Error while moving file: " + ex.Message;
                            download_success = false;
                        }
                    }
                }

                // If no problems downloading or moving, perform file unzipping (if required).
                if (download_success)
                {
                    bool unzip_success = true;
                    string unzip_error_message = string.Empty;

                    // Unzip the file if its a zip file.
                    if ((download_location_file.Extension == ".Z") || (download_location_file.Extension == ".gz") || (download_location_file.Extension == ".zip") || (download_location_file.Extension == ".bz2"))
                    {
                        log_event?.Invoke(this, new LogEventArgs( 1, "Compressed file detected. Attempting to unzip..."));
                        
                        // Unzip the file
                        try
                        {
                            unzip_success = UnzipFile(download_location_file.FullName, unzipped_file_paths, out unzip_error_message);
                        }
                        catch(Exception ex)
                        {
                            unzip_error_message = ex.Message;
                            unzip_success = false;
                        }
                    }

                    // Otherwise just add the one file
                    else
                    {
                        // A file that is not compressed is treated as the single extracted file,
                        // so the steps below run the same way for both.
                        unzipped_file_paths.Add(download_location_file.FullName);
                    }

                    if (progress != null) progress.Report(75);

                    // If everything was successful, perform RINEX conversions if required.
                    // Otherwise, just move the downloaded file to the standard location.
                    if (unzip_success && unzipped_file_paths.Count() > 0)
                    {
                        int j = 0;
                        success = true;

                        // Step through each unzipped file. 
                        foreach (string unzipped_file_path in unzipped_file_paths)
                        {
                            FileInfo original_file = new FileInfo(unzipped_file_path);
                            FileInfo new_file = null;
                            string conversion_error = string.Empty;
                            bool conversion_success = false;

                            // Perform Hankatanaka decompression if necessary
                            if (unzipped_file_path.ToUpper().EndsWith("D") || unzipped_file_path.ToUpper().EndsWith("crx", StringComparison.InvariantCultureIgnoreCase))
                            {
                                log_event?.Invoke(this, new LogEventArgs( 1, "Detected Hatanaka compressed file. Attempting to decompress..."));
                                conversion_success = false;
                                try
                                {
                                    conversion_success = RINEXUtilities.ConvertHatanakaCompressedRINEX(original_file, out new_file, out conversion_error);
                                }
                                catch(Exception ex)
                                {
                                    conversion_success = false;
                                    conversion_error = ex.Message;
                                }
                            }
                            else
                            {
                                new_file = original_file;
                                conversion_success = true;
                            }

                            // Per-file progress moves from 75 towards 95, e.g. the third of four
                            // files reports 75 + 2*20/4 = 85.
                            if (progress != null) progress.Report((long)(75 + (j* 20.0) / unzipped_file_paths.Count()));

                            // If Hankatanaka decompression was not required or completed successfully, do whatever other conversions are necessary.
                            if (conversion_success)
                            {
                                // The GLONASS correction runs on every file that passed
                                // conversion, and only corrected files are added to the downloaded
                                // list.
                                bool glonassFixesSuccess = false;
                                log_event?.Invoke(this, new LogEventArgs(1, "Fixing GLONASS leap seconds if applicable..."));
                                try
                                {
                                    RINEXUtilities.FixLeapSecondsIfGlonass(new_file);
                                    glonassFixesSuccess = true;
                                }
                                catch(Exception ex)
                                {
                                    error_message = $"Error fixing GLONASS leap seconds: {ex.Message}";
                                }

                                if (glonassFixesSuccess)
                                {
                                    downloaded_files.Add(new_file);
                                }
                                else
                                {
                                    // This overwrites the more detailed message set in the catch
                                    // above, so only the generic text is kept.
                                    error_message = "Error fixing GLONASS leap seconds.";
                                }

                                // One file that fails correction makes the whole download report
                                // failure, though files already corrected stay in the list.
                                success &= glonassFixesSuccess;
                            }
                            else
                            {
                                // A failed Hatanaka conversion leaves the file out of the list and
                                // makes the whole download report failure.
                                success = false;
                                if (!string.IsNullOrEmpty(conversion_error))
                                {
                                    error_message = $"Error converting base station file: {conversion_error}";
                                }
                            }

                            j++;
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(unzip_error_message))
                        {
                            error_message = $"Error unzipping base station file: {unzip_error_message}";
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(download_error))
                    {
                        error_message = $"Error downloading base station file: {download_error}";
                    }
                }
            }
            catch (Exception ex)
            {
                // Any unexpected error is turned into a false result with its message, so this
                // method does not throw to its callers.
                error_message = ex.Message;
                success = false;
            }

            // Errors are logged at level 4.
            if (!(string.IsNullOrEmpty(error_message)))
            {
                log_event?.Invoke(this, new LogEventArgs(4, "Error downloading base station " + file_to_download.BaseStation.Name + ": " + error_message));
            }

            if (success)
            {
                if (progress != null) progress.Report(100);
            }
            else
            {
                // Progress is reset to 0 on failure so the caller does not show a partly filled
                // bar.
                if (progress != null) progress.Report(0);
            }

            return success;
        }
    }
}
