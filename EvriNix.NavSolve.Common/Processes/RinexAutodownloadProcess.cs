/*
 * Finds and downloads RINEX base station files near a recorded trajectory. Run first prepares the
 * base station directory through the base class. GetTimesAndPositionsFromRDFile then runs Blended
 * in passive mode on the .rd file, takes the first .xcom output, and converts it with
 * XCOMToGPSProcess into search times and positions. BaseStationDownloader uses those parameters to
 * pick stations within SettingsModel.MaximumDistance and downloads each one into
 * CurrentBaseStationPath. Its log messages reach Logger through BaseStationDownloader_LogEvent,
 * and Error carries the message for each failure path in Run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using EvriNix.NavSolve.Common.Interface;
using EvriNix.NavSolve.Common.Enums;
using EvriNix.NavSolve.Common.DataModel;
using EvriNix.NavSolve.Common.XPlatform;
using EvriNix.NavSolve.Common.Utils;

using EvriNix.Blended.NetCore.Interface;
using EvriNix.Blended.NetCore.Factory;
using EvriNix.Blended.NetCore.Enums;

using EvriNix.BaseStationUtilities;
using EvriNix.BaseStationUtilities.NetCore;

namespace EvriNix.NavSolve.Common.Processes
{
    /// <summary>
    /// Class for processing Rinex download and extract stage of the workflow
    /// </summary>
    internal class RinexAutodownloadProcess : AbstractRinexProcess, IRinexProcess
    {
        /// <summary>
        /// The input .rd file for this process
        /// </summary>
        public string InputRDFile { get; }

        /// <inheritdoc/>
        internal RinexAutodownloadProcess(ILog logger, RinexSettingsModel model, string inputRDFile, bool deleteBaseStationsDirectory)
            : base(logger, model, deleteBaseStationsDirectory)
        {
            InputRDFile = inputRDFile;
        }

        /// <summary>
        /// Execute Blended passively to extract positions from the RD file
        /// </summary>
        /// <param name="searchParameters">The found positions</param>
        /// <param name="cancelToken">Cancellation token when requesting a user terminate</param>
        /// <returns>The process results</returns>
        private ProcessRunResult GetTimesAndPositionsFromRDFile(out SpaceTimeSearchParameters searchParameters, CancellationToken cancelToken)
        {
            // Assigned first so the out parameter is set on every return path, and Run can test
            // its Positions even when extraction stopped early.
            searchParameters = new SpaceTimeSearchParameters();
            // Stays NotRun when Blended's Run returns false or when no .xcom output exists. A
            // failed output check sets Fail; otherwise it takes whatever XCOMToGPSProcess.Run
            // returns.
            ProcessRunResult processRunResult = ProcessRunResult.NotRun;

            using (IBlendedProcess blended = BlendedProcessFactory.Create(BlendedMode.Passive, Paths.Blended, InputRDFile, null))
            {
                // Both objects are disposed when the blocks end, the wrapper first because its
                // using is nested inside.
                using (var p = new BlendedProcessWrapper(Logger, blended))
                {

                    // Set before Run so the passive Blended run uses this process's working
                    // folder.
                    blended.CurrentWorkingFolder = CurrentWorkingFolder;

                    if (blended.Run(cancelToken))
                    {
                        if (blended.CheckOutputFiles(out string error))
                        {
                            // Only the first output ending in .xcom, matched without regard to
                            // case, is converted; any other outputs are ignored.
                            string filenameToConvert = blended.OutputFiles.FirstOrDefault(f => f.EndsWith(".xcom", StringComparison.OrdinalIgnoreCase));
                            if (!string.IsNullOrEmpty(filenameToConvert))
                            {
                                IXCOMToGPSProcess xComToGPSProcess = new XCOMToGPSProcess(Logger, filenameToConvert, 60);

                                processRunResult = xComToGPSProcess.Run(cancelToken);

                                if (processRunResult == ProcessRunResult.Success)
                                {
                                    // Only reached on Success, so on any other result the out
                                    // value keeps the empty instance created above.
                                    searchParameters = xComToGPSProcess.GetTimesAndPositions();
                                }
                                else
                                {
                                    Logger.Error("Error extracting positions from RD file (Blended): Error executing xcom2gps.");
                                }
                            }
                            else
                            {
                                Logger.Error("Error extracting positions from RD file (Blended): Could not find XCOM file.");
                            }
                        }
                        else
                        {
                            processRunResult = ProcessRunResult.Fail;
                            Logger.Error("Error extracting positions from RD file (Blended): {0}", error);
                        }
                    }
                }
            }

            return processRunResult;
        }

        /// <summary>
        /// NAVSolve is acting as the LOG event bridge to write the messages to the console and file logs
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BaseStationDownloader_LogEvent(object sender, LogEventArgs e)
        {
            // Levels 1 to 5 map to Debug, Info, Warn, Error and Fatal in that order; level 0 and
            // any other value are dropped without logging.
            switch (e.Level)
            {
                case 0:
                    break;
                case 1:
                    Logger.Debug(e.Message);
                    break;
                case 2:
                    Logger.Info(e.Message);
                    break;
                case 3:
                    Logger.Warn(e.Message);
                    break;
                case 4:
                    Logger.Error(e.Message);
                    break;
                case 5:
                    Logger.Fatal(e.Message);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Run the process for downloading and extracting base stations
        /// </summary>
        /// <param name="cancelToken">Cancellation token when requesting a user terminate</param>
        /// <returns>The process results</returns>
        public ProcessRunResult Run(CancellationToken cancelToken)
        {
            // If only option is copy files, return warning because wrong process ran.
            if (SettingsModel.BaseStationOption == BaseStationOption.AutoDownload ||
                SettingsModel.BaseStationOption == BaseStationOption.Both)
            {
                Error = string.Empty;
                string resultDetails = string.Empty;

                // Any result other than Success is returned unchanged, with no extraction, search
                // or download attempted.
                ProcessRunResult processRunResult = SetupBaseStationsDirectory();

                if (processRunResult == ProcessRunResult.Success)
                {
                    processRunResult = GetTimesAndPositionsFromRDFile(out var searchParameters, cancelToken);

                    // A cancellation at this point is handled like a null or empty position list:
                    // it takes the Fail branch with the no-position message.
                    if (!cancelToken.IsCancellationRequested &&
                        searchParameters.Positions != null && searchParameters.Positions.Count() > 0)
                    {
                        // The handler passed here bridges the downloader's log messages into
                        // Logger.
                        BaseStationDownloader baseStationDownloader = new BaseStationDownloader(null, BaseStationDownloader_LogEvent);
                        List<RemoteBaseStationFile> baseStationsToDownload =
                            baseStationDownloader.FindClosestBaseStations(searchParameters, SettingsModel.MaximumDistance, null, cancelToken);
                        // A cancellation during the station search is reported the same way as an
                        // empty result, as Fail with the no-stations message.
                        if (!cancelToken.IsCancellationRequested &&
                            baseStationsToDownload != null && baseStationsToDownload.Count() > 0)
                        {
                            // Downloads run in list order and stop at the first failure; this
                            // method does not remove files already downloaded by earlier
                            // iterations.
                            foreach (var baseStation in baseStationsToDownload)
                            {
                                List<FileInfo> downloadedFiles = new List<FileInfo>();
                                if (!baseStationDownloader.DownloadBaseStationFile(baseStation, CurrentBaseStationPath, null, out resultDetails, downloadedFiles, cancelToken))
                                {
                                    Error = $"Error downloading base station {baseStation.BaseStation.Name}: {resultDetails}";
                                    processRunResult = ProcessRunResult.Fail;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            Error = "No base station files found within specified distance.";
                            processRunResult = ProcessRunResult.Fail;
                        }
                    }
                    else
                    {
                        Error = "No position data extracted from RD file, cannot continue.";
                        processRunResult = ProcessRunResult.Fail;
                    }
                }

                // Success is returned only when extraction succeeded, positions and stations were
                // found, and every selected station downloaded.
                return processRunResult;
            }

            // Any option other than AutoDownload or Both lands here without touching the directory
            // or the network.
            Error = "RinexAutodownloadProcess: Wrong process executed for given base station option.";
            return ProcessRunResult.Warning;
        }
    }
}
