/*
 * Runs the xcom2gps process on one XCOM file, waits for it to stop, and reads back the
 * semicolon-separated file of timed positions it writes. Run sets the expected output path beside
 * the input, deletes any old copy, starts the executor and polls until it stops, then checks that
 * the file exists. Crash, output and error events from the executor set the Crashed flag and the
 * Error text, which Run reads once the process has stopped. GetTimesAndPositions and
 * CheckOutputFiles use the path Run set, so Run must be called first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using EvriNix.Blended.NetCore.Utils;
using EvriNix.BaseStationUtilities;
using EvriNix.NavSolve.Common.Enums;
using EvriNix.NavSolve.Common.Interface;
using EvriNix.NavSolve.Common.XPlatform;
namespace EvriNix.NavSolve.Common.Processes
{
    /// <summary>
    /// This class executes the xcom2gps process and retrieves an output file containing GPS positions.
    /// </summary>
    internal class XCOMToGPSProcess : IXCOMToGPSProcess
    {
        /// <summary>
        /// Reset before each run and set only by the crash handler; read after the executor stops.
        /// </summary>
        private bool Crashed { get; set; }

        /// <summary>
        /// Cleared at the start of Run, then overwritten by a crash or by each standard-error line,
        /// so it holds the latest message even when Run returns Success.
        /// </summary>
        public string Error { get; private set; }

        public IEnumerable<string> OutputFiles { get; private set; }

        private ILog Logger { get; }

        private string InputXCOMFile { get; }

        private int SecondsPerSample { get; }
        private ProcessExecutor Executor { get; }

        /// <summary>
        /// Null until Run is given a non-empty input; before that, File.Exists on it is false, so
        /// both checks report a missing file.
        /// </summary>
        private string ExpectedOutputFile { get; set; }

        public XCOMToGPSProcess(ILog logger, string inputXCOMFile, int secondsPerSample)
        {
            Logger = logger;
            InputXCOMFile = inputXCOMFile;
            SecondsPerSample = secondsPerSample;
            // Created once and reused by every Run call on this object.
            Executor = new ProcessExecutor(Paths.Xcom2Gps, true, true, true);
        }

        /// <summary>
        /// Checks to ensure the required output files have been created.
        /// </summary>
        public bool CheckOutputFiles(out string error)
        {
            // OutputFiles is replaced on each call: one entry when the file exists, an empty list
            // otherwise.
            error = string.Empty;
            var outputFiles = new List<string>();
            bool ret = File.Exists(ExpectedOutputFile);
            if (!ret)
            {
                error = $"Expected output file {ExpectedOutputFile} does not exist";
            }
            else
            {
                outputFiles.Add(ExpectedOutputFile);
            }
            OutputFiles = outputFiles;
            return ret;
        }

        public SpaceTimeSearchParameters GetTimesAndPositions()
        {
            // Returned as built when the file is missing or holds no usable position, so callers
            // then get default times and positions.
            SpaceTimeSearchParameters retVal = new SpaceTimeSearchParameters();
            if (File.Exists(ExpectedOutputFile))
            {
                using (var fs = File.Open(ExpectedOutputFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var sr = new StreamReader(fs))
                {
                    long earliest = 0;
                    long latest = 0;
                    List<GlobalPosition> positions = new List<GlobalPosition>();
                    var line = sr.ReadLine();
                    // Each line is expected as time;latitude;longitude;height, with extra fields
                    // ignored. Reading stops at the first empty line or at end of file, so rows
                    // after a blank line are not read.
                    while (!string.IsNullOrEmpty(line))
                    {
                        var parameters = line.Trim().Split(";");
                        if (parameters != null && parameters.Length >= 4)
                        {
                            long time = 0;
                            double latitude = 0.0;
                            double longitude = 0.0;
                            double height = 0.0;
                            if (long.TryParse(parameters[0].Trim(), out time) &&
                                double.TryParse(parameters[1].Trim(), out latitude) &&
                                double.TryParse(parameters[2].Trim(), out longitude) &&
                                double.TryParse(parameters[3].Trim(), out height))
                            {
                                Logger.Debug("Parsed GPS position: {0}, {1}, {2}", latitude, longitude, height);
                                // Rows with time 0 or less are skipped. earliest is the first
                                // positive time in file order and latest is the last one, not the
                                // minimum and maximum: times 100, 0, 200, 150 give 100 and 150.
                                if (time > 0)
                                {
                                    if (earliest == 0)
                                    {
                                        earliest = time;
                                    }
                                    // latest is updated before the position filter, so a row whose
                                    // position is dropped still extends the time range.
                                    latest = time;
                                    
                                    // sometimes xcom2gps gives no position, so don't use these positions.
                                    if (Math.Abs(latitude) > 0.000010 && Math.Abs(longitude) > 0.000010 && Math.Abs(height) > 0.000010)
                                    {
                                        positions.Add(new GlobalPosition(latitude, longitude, height));
                                    }
                                }
                            }
                            else
                            {
                                Logger.Debug("Warning: Could not parse line \"{0}\"", line);
                            }
                        }
                        else
                        {
                            Logger.Debug("Warning: Line has insufficient components \"{0}\"", line);
                        }
                        line = sr.ReadLine();
                    }
                    if (positions.Count > 0)
                    {
                        // Times are set only together with positions, so a file with valid times
                        // but every position filtered out leaves both unset.
                        retVal.StartNano = earliest;
                        retVal.EndNano = latest;
                        retVal.Positions = positions;
                    }
                    else
                    {
                        Logger.Error("No positions found - cannot search for base stations!");
                    }
                }
            }
            else
            {
                Logger.Error("Could not find file: {0}", ExpectedOutputFile);
            }
            return retVal;
        }

        /// <summary>
        /// Runs the xcom2gps command
        /// </summary>
        /// <param name="outputfile">Output filename</param>
        /// <param name="cancelToken">Cancellation token</param>
        /// <returns>Result of the process run</returns>
        private ProcessRunResult RunXCOMToGPS(string outputfile, CancellationToken cancelToken)
        {
            // Subscribe to events
            Executor.OnProcessCrashEvent += Process_OnCrash;
            // Handlers are attached before RunAsync so no early event is missed, and detached
            // afterwards so another run on this object does not attach them twice.
            Executor.OnProcessSuccessEvent += Process_OnExit;
            Executor.OnProcessStdOutEvent += Process_OnOutput;
            Executor.OnProcessStdErrEvent += Process_OnError;

            // set the arguments
            Executor.Arguments = new List<string> { InputXCOMFile, outputfile, SecondsPerSample.ToString() };

            // Run process and wait for it to exit
            Crashed = false;
            // The wait is a poll of Running once a second, so this call blocks its thread and
            // notices the end up to a second late.
            Executor.RunAsync(cancelToken);
            while (Executor.Running)
            {
                Thread.Sleep(1000);
            }
            // Unsubscribe from events
            Executor.OnProcessCrashEvent -= Process_OnCrash;
            Executor.OnProcessSuccessEvent -= Process_OnExit;
            Executor.OnProcessStdOutEvent -= Process_OnOutput;
            Executor.OnProcessStdErrEvent -= Process_OnError;

            // Cancellation is checked before the crash flag, so a cancelled run reports
            // UserTerminated even if the process also crashed.
            if (cancelToken.IsCancellationRequested)
            {
                return ProcessRunResult.UserTerminated;
            }
            // Check for crash
            return Crashed ? ProcessRunResult.Fail : ProcessRunResult.Success;
        }

        /// <summary>
        /// Runs the xcom2gps process.
        /// </summary>
        /// <param name="cancelToken">Cancellation token</param>
        /// <returns>Result of the process run</returns>
        public ProcessRunResult Run(CancellationToken cancelToken)
        {
            ProcessRunResult retVal = ProcessRunResult.NotRun;
            Error = string.Empty;

            if (!string.IsNullOrEmpty(InputXCOMFile))
            {
                // The output goes beside the input with a .csv extension: /data/run1.xcom gives
                // /data/run1.csv. A bare file name has an empty folder, so the output path is
                // relative to the current directory.
                var folder = Path.GetDirectoryName(InputXCOMFile);
                var inputXCOMFile = Path.GetFileName(InputXCOMFile);

                // Set the expected output file now, so it can be checked later.
                ExpectedOutputFile = Path.Combine(folder, Path.ChangeExtension(inputXCOMFile, ".csv"));

                // Remove existing output file
                if (File.Exists(ExpectedOutputFile))
                {
                    // Deleting the old file first means a leftover file from an earlier run cannot
                    // pass the later existence check.
                    File.Delete(ExpectedOutputFile);
                }

                retVal = RunXCOMToGPS(ExpectedOutputFile, cancelToken);

                // Check all the output exists; a cancelled run keeps UserTerminated
                if (!CheckOutputFiles(out string error) && retVal != ProcessRunResult.UserTerminated)
                {
                    // A missing file turns Success into Fail but only logs the message; Error
                    // keeps whatever the process events set.
                    Logger.Error("xcom2gps Error: {0}", error);
                    retVal = ProcessRunResult.Fail;
                }
            }
            else
            {
                // An empty or null input fails at once without starting the process, and
                // ExpectedOutputFile keeps its old value.
                Error = "No file given";
                retVal = ProcessRunResult.Fail;
            }
            return retVal;
        }

        #region Process Events

        /// <summary>
        /// Event Handler for when the process crashes
        /// </summary>
        /// <param name="process">Process name</param>
        /// <param name="returnCode">Return code</param>
        /// <param name="output">Output</param>
        private void Process_OnCrash(string process, int returnCode, string output)
        {
            // RunXCOMToGPS turns this flag into Fail; the message includes the return code.
            Crashed = true;
            Error = $"Crashed - return code {returnCode}";
            if (!string.IsNullOrEmpty(output))
            {
                Logger.Warn("{0} : Crashed with return code {1}, Output = {2}", process, returnCode, output);
            }
            else
            {
                Logger.Warn("{0} : Crashed with return code {1}", process, returnCode);
            }
        }

        /// <summary>
        /// Event Handler for when the process exits
        /// </summary>
        /// <param name="process">Process name</param>
        /// <param name="returnCode">Return code</param>
        /// <param name="output">Output</param>
        private void Process_OnExit(string process, int returnCode, string output)
        {
            // Just log
            if (!string.IsNullOrEmpty(output))
            {
                Logger.Debug("{0} : Ended with return code {1}, Output = {2}", process, returnCode, output);
            }
            else
            {
                Logger.Debug("{0} : Ended with return code {1}", process, returnCode);
            }
        }

        /// <summary>
        /// Event Handler for when the process outputs text
        /// </summary>
        /// <param name="process">Process name</param>
        /// <param name="output">Output</param>
        private void Process_OnOutput(string process, string output)
        {
            Logger.Debug("{0} : {1}", process, output);
        }

        /// <summary>
        /// Event Handler for when the process outputs text to the error stream
        /// </summary>
        /// <param name="process">Process name</param>
        /// <param name="error">Error</param>
        private void Process_OnError(string process, string error)
        {
            // All errors are warnings
            Logger.Warn("{0} : {1}", process, error);
            // Each standard-error line replaces the previous Error but does not set Crashed, so
            // stderr output alone does not make the run fail.
            Error = error;
        }
        #endregion
    }
}
