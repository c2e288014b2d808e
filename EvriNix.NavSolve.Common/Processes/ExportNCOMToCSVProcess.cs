using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;

using EvriNix.NavSolve.Common.Interface;
using EvriNix.NavSolve.Common.Enums;
using EvriNix.NavSolve.Common.DataModel;
using EvriNix.NavSolve.Common.XPlatform;

using EvriNix.Blended.NetCore.Utils;

namespace EvriNix.NavSolve.Common.Processes
{
    /// <summary>
    /// Class for exporting NCOM .outpt files using NcomToCsv app into one or more CSV files
    /// </summary>
    internal class ExportNCOMToCSVProcess : AbstractExportProcess, IExportProcess
    {
        /// <summary>
        /// Last error received from the process executed
        /// </summary>
        public string Error { get; private set; }

        /// <summary>
        /// List of outputted file names
        /// </summary>
        public IEnumerable<string> OutputFiles { get; private set; }

        /// <summary>
        /// General process executor
        /// </summary>
        protected ProcessExecutor Executor { get; private set; }

        /// <summary>
        /// Has the export crashed
        /// </summary>
        public bool Crashed { get; private set; }

        /// <inheritdoc/>
        internal ExportNCOMToCSVProcess(ILog logger, ExportSettingsModel model)
            :base(logger, model)
        {
            // The executor is built once here but disposed at the end of every RunForFile call, so
            // each later input file reuses the same disposed executor.
            Executor = new ProcessExecutor(Paths.NcomToCsv, true, true, true);
            OutputFiles = new List<string>();
            Crashed = false;
        }

        /// <summary>
        /// The execution of the NCOMToCSV process for a specific file
        /// </summary>
        /// <param name="inputFile">Selected input .outpt file</param>
        /// <param name="outputFile">Selected output .csv file</param>
        /// <param name="dataRate">The data rate number if decimating AHRS</param>
        /// <param name="dateFormat">The date format to use in the CSV</param>
        /// <param name="measurementFile">Measurement file for extracting measurement data information</param>
        /// <param name="cancelToken">Cancellation token when requesting a user terminate</param>
        /// <returns>True if successfully converted, otherwise false</returns>
        private bool RunForFile(string inputFile, string outputFile, int dataRate, string dateFormat, string measurementFile, CancellationToken cancelToken)
        {
            // Handlers are attached per file and detached after the wait loop, so every file gets
            // exactly one subscription and a call never logs twice.
            Executor.OnProcessCrashEvent += Process_OnCrash;
            Executor.OnProcessSuccessEvent += Process_OnExit;
            Executor.OnProcessStdOutEvent += Process_OnOutput;
            Executor.OnProcessStdErrEvent += Process_OnError;
            Executor.OnLogEvent += Process_LogReceived;

            // An empty working folder leaves the converter to resolve paths as given. Input and
            // output are passed as full paths in the arguments.
            Executor.WorkingFolder = string.Empty;

            List<string> args = new List<string>
            {
                $"-i={inputFile}", // Input file
                $"-o={outputFile}", // Output file
                $"-d={dataRate}", // Data rate
                $"-f={dateFormat}"
            };

            // The -m option is added only when a measurements filter file was written. Without it
            // the converter exports every measurement.
            if (!string.IsNullOrEmpty(measurementFile))
            {
                args.Add($"-m={measurementFile}");
            }

            Executor.Arguments = args;

            // Crashed is reset before each run because Process_OnCrash only ever sets it.
            // Otherwise one crash would mark every later file as failed.
            Crashed = false;

            // Asynchronously run the process
            Executor.RunAsync(cancelToken);

            // Wait until the running flag is false, indicating the associated file
            // has finished executing
            while (Executor.Running)
            {
                // RunAsync returns at once, so this polls Running to make the conversion
                // synchronous. Each finished file can add up to one second of latency.
                Thread.Sleep(1000);
            }

            // Remove the delegate events
            Executor.OnProcessCrashEvent -= Process_OnCrash;
            Executor.OnProcessSuccessEvent -= Process_OnExit;
            Executor.OnProcessStdOutEvent -= Process_OnOutput;
            Executor.OnProcessStdErrEvent -= Process_OnError;
            Executor.OnLogEvent -= Process_LogReceived;

            // Disposal happens inside the per-file call, so the executor is disposed once for
            // every input file processed by Run.
            Executor.Dispose();

            // Success means only that no crash event fired. A non-crash failure or a cancellation
            // still returns true unless a crash was reported.
            return !Crashed;
        }

        /// <summary>
        /// The execution of the NCOMToCSV tool.
        /// </summary>
        /// <param name="cancelToken">Cancellation token when requesting a user terminate</param>
        /// <returns>The process results</returns>
        public ProcessRunResult Run(CancellationToken cancelToken)
        {
            bool hasWarnings = false;
            bool atLeastOneProcessCrashed = false;

            List<string> successOutputFiles = new List<string>();

            // An empty or null input list fails outright rather than warning, and OutputFiles
            // keeps its previous value.
            if(SettingsModel.InputFiles == null || SettingsModel.InputFiles.Count() == 0)
            {
                Error = "No files to export!";
                return ProcessRunResult.Fail;
            }

            string exportMeasurementsFile = string.Empty;

            // The filter file goes into the shared working folder under a fixed name, so
            // concurrent exports into one folder would overwrite each other's filter.
            if (SettingsModel.ExportMeasurements != null && SettingsModel.ExportMeasurements.Count > 0)
            {
                exportMeasurementsFile = Path.Combine(SettingsModel.WorkingFolder, "measurements.txt");

                // create filter files for relevant measurements
                ICreateMeasurementsFile createMeasurementFilter = new CreateListMeasurementsFile();

                string createFilterError = string.Empty;

                if (!createMeasurementFilter.Create(exportMeasurementsFile, SettingsModel.ExportMeasurements, out createFilterError))
                {
                    Logger.Error("Error creating measurements file: {0}", createFilterError);
                    hasWarnings = true;
                }
            }

            // If the filter file could not be written, no file is converted at all. The result is
            // Warning, not Fail, with an empty OutputFiles.
            if(!hasWarnings)
            {
                for (int i = 0; i < SettingsModel.InputFiles.Count(); i++)
                {
                    string inputFile = SettingsModel.InputFiles.ElementAt(i);

                    // The index i is assumed valid for OutputFilenamesUnique as well, so both
                    // lists must line up one to one with InputFiles.
                    string outputFile = GetFullOutputFilename(inputFile, SettingsModel.OutputFilenamesUnique[i], "csv");
                    
                    // The converter still runs even when the output name is empty or its directory
                    // could not be created. Only a warning is recorded.
                    if(!string.IsNullOrEmpty(outputFile))
                    {
                        if (!CreateOutputDirectory(outputFile))
                        {
                            hasWarnings = true;
                        }
                    }
                    else
                    {
                        hasWarnings = true;
                    }

                    // Run the process for the current data file
                    bool success = RunForFile(inputFile, outputFile, 
                        SettingsModel.DataRate, SettingsModel.DateFormat, exportMeasurementsFile, cancelToken);
                    if (success)
                    {
                        Logger.Debug("File {0} successfully converted", outputFile);
                        successOutputFiles.Add(outputFile);
                    }
                    else
                    {
                        // Cancellation is checked only after a file reports failure, and it stops
                        // the remaining files. A cancelled run that reported success continues to
                        // the next file.
                        if (cancelToken.IsCancellationRequested)
                        {
                            Error = "User Cancelled";
                            hasWarnings = true;
                            break;
                        }
                        else
                        {
                            // Error holds only the last failure. With several failed files,
                            // earlier messages survive only in the log.
                            if(Crashed)
                            {
                                atLeastOneProcessCrashed = true;
                                
                                Error = string.Format("Process crashed for file {0}", outputFile);
                            }
                            else
                            {
                                Error = "Unknown error";
                            }

                            Logger.Warn("Error exporting {0}", outputFile);
                            hasWarnings = true;
                        }
                    }
                }
            }

            // Only outputs whose conversion reported success are listed, so CheckOutputFiles never
            // checks outputs of failed files.
            OutputFiles = successOutputFiles;

            // A crash outranks warnings. One crashed file makes the whole export Fail even if the
            // other files converted.
            if (atLeastOneProcessCrashed)
            {
                return ProcessRunResult.Fail;
            }
            else if(hasWarnings)
            {
                return ProcessRunResult.Warning;
            }

            return ProcessRunResult.Success;
        }

        /// <summary>
        /// Check the specified output files from the earlier run method
        /// </summary>
        /// <param name="error">Check files error</param>
        /// <returns>True if success, otherwise false</returns>
        public bool CheckOutputFiles(out string error)
        {
            bool success = true;
            string crossErrorResult = string.Empty;

            if (OutputFiles != null && OutputFiles.Count() > 0)
            {
                foreach (string CSVFile in OutputFiles)
                {
                    if (File.Exists(CSVFile))
                    {
                        FileInfo CSVFileData = new FileInfo(CSVFile);
                        // A zero-byte file is reported in the error text but does not clear
                        // success. Only a missing file makes the check fail.
                        if (CSVFileData.Length == 0)
                        {
                            if (!string.IsNullOrEmpty(crossErrorResult))
                            {
                                // Messages are joined with ';', e.g. "Output a.csv is 0
                                // bytes;Output b.csv does not exist".
                                crossErrorResult += ";";
                            }
                            crossErrorResult += String.Format("Output {0} is 0 bytes", CSVFile);
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(crossErrorResult))
                        {
                            crossErrorResult += ";";
                        }
                        crossErrorResult += string.Format("Output {0} does not exist", CSVFile);

                        success = false;
                    }
                }
            }

            error = crossErrorResult;

            return success;
        }

        /// <summary>
        /// Event function for when the requested process sends an output log
        /// </summary>
        /// <param name="process">The process returning the log message.</param>
        /// <param name="logLevel">The logging level</param>
        /// <param name="message">The log message</param>
        private void Process_LogReceived(string process, EvriNix.Blended.NetCore.Enums.LogLevel logLevel, string message)
        {
            switch (logLevel)
            {
                case EvriNix.Blended.NetCore.Enums.LogLevel.Debug:
                    Logger.Debug(message);
                    break;
                case EvriNix.Blended.NetCore.Enums.LogLevel.Info:
                    Logger.Info(message);
                    break;
                case EvriNix.Blended.NetCore.Enums.LogLevel.Warn:
                    Logger.Warn(message);
                    break;
                case EvriNix.Blended.NetCore.Enums.LogLevel.Error:
                    Logger.Error(message);
                    break;
                case EvriNix.Blended.NetCore.Enums.LogLevel.Fatal:
                    Logger.Fatal(message);
                    break;
                // Any other level is dropped without being logged.
                default:
                    break;
            }
        }

        /// <summary>
        /// Event function for when the process crashes
        /// </summary>
        /// <param name="process">The process returning the log message.</param>
        /// <param name="returnCode">The code returned when crashed</param>
        /// <param name="output">The output before crashing</param>
        private void Process_OnCrash(string process, int returnCode, string output)
        {
            // This is the only place that sets Crashed, and RunForFile reads it after the wait
            // loop.
            Crashed = true;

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
        /// Event function for when the process exists normally
        /// </summary>
        /// <param name="process">The process returning the log message.</param>
        /// <param name="returnCode">The code returned when exited</param>
        /// <param name="output">The final output</param>
        private void Process_OnExit(string process, int returnCode, string output)
        {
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
        /// Event function from when the process returns a message
        /// </summary>
        /// <param name="process">The process returning the output message.</param>
        /// <param name="output">The output message</param>
        private void Process_OnOutput(string process, string output)
        {
            Logger.Debug("{0} : {1}", process, output);
        }

        /// <summary>
        /// Event function from when the process returns an error messages
        /// </summary>
        /// <param name="process">The process returning the output message.</param>
        /// <param name="error">The error message</param>
        private void Process_OnError(string process, string error)
        {
            Logger.Warn("{0} : {1}", process, error);

            // Each stderr line overwrites Error, so Error ends up holding the last line written.
            // Run later replaces it when a file fails.
            Error = error;
        }
    }
}
