namespace EvriNix.NavSolve.Common.Processes;

using System.Collections.Generic;
using EvriNix.NavSolve.Common.DataModel;
using EvriNix.NavSolve.Common.Enums;
using EvriNix.NavSolve.Common.Factory;
using EvriNix.NavSolve.Common.Interface;
using EvriNix.NavSolve.Common.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using EvriNix.Blended.NetCore.Enums;
using EvriNix.Blended.NetCore.Factory;

/// <summary>
/// Batch processing class.
/// </summary>
public class BatchProcess
{
    /// <summary>
    /// A dictionary of unique names for each input RD file...
    /// literally because 2 subfolders can have the same filenames...
    /// </summary>
    private readonly Dictionary<string, string> UniqueNames = new();

    /// <summary>
    /// Summary data gathered for each sub-script.
    /// </summary>
    private Dictionary<string, BatchResultSummary> FileSummaries = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="BatchProcess"/> class.
    /// </summary>
    /// <param name="logging"> the logger.</param>
    /// <param name="settings"> the settings for the batch file processing.</param>
    /// <param name="runningClock"> Running clock for debug logging.</param>
    public BatchProcess(ILog logging, BatchSettingsModel settings, Stopwatch runningClock)
    {
        Logging = logging;
        Settings = settings;
        RunningClock = runningClock;
    }

    /// <summary>
    /// Gets the configured logger.
    /// </summary>
    public ILog Logging { get; }

    /// <summary>
    /// Gets the configured settings.
    /// </summary>
    public BatchSettingsModel Settings { get; }

    /// <summary>
    /// Gets a stopwatch to use for debugging, if required.
    /// </summary>
    public Stopwatch RunningClock { get; }

    /// <summary>
    /// This method creates unique names for each BatchResultsSummary instance / input RD file
    /// based on the filename (not full path) of the input file.
    /// </summary>
    /// <param name="inputRDfiles"> The collection of input RD files..</param>
    private void CreateUniqueRDFileNames(IEnumerable<string> inputRDfiles)
    {
        // This is cleared so keys from an earlier call do not remain. The same full path listed
        // twice makes Add throw ArgumentException, and Execute does not catch that.
        UniqueNames.Clear();

        if (inputRDfiles.Count() > 0)
        {
            var nonUniqueFileNames = new List<string>();

            foreach (var rdFile in inputRDfiles)
            {
                nonUniqueFileNames.Add(Path.GetFileName(rdFile));
            }

            // This counts how many inputs share each file name. It is built from the same
            // sequence, so every name looked up below is present.
            Dictionary<string, int> valueCount = nonUniqueFileNames.GetUniqueValueCount();

            Dictionary<string, int> assignedUniqueNames = new();

            foreach (var rdFile in inputRDfiles)
            {
                string justTheFileName = Path.GetFileName(rdFile);

                if (valueCount.ContainsKey(justTheFileName))
                {
                    // For example, a/log.rd, b/log.rd and c/other.rd give "log.rd_1", "log.rd_2"
                    // and "other.rd". A name that occurs only once keeps no suffix.
                    if (valueCount[justTheFileName] > 1)
                    {
                        int i = 1;
                        // assignedUniqueNames holds the last suffix given out for each name. The
                        // entry is removed and re-added because Add throws on an existing key.
                        if (assignedUniqueNames.ContainsKey(justTheFileName))
                        {
                            i = assignedUniqueNames[justTheFileName] + 1;
                            _ = assignedUniqueNames.Remove(justTheFileName);
                        }

                        UniqueNames.Add(rdFile, $"{justTheFileName}_{i}");
                        assignedUniqueNames.Add(justTheFileName, i);
                    }
                    else
                    {
                        UniqueNames.Add(rdFile, justTheFileName);
                    }
                }
                else
                {
                    // we should ALWAYS have the filename in our list.
                    throw new Exception("Internal file processing error: CreateUniqueRDFileNames");
                }
            }
        }
    }

    /// <summary>
    /// This method checks if the existing output files exist and if so returns true.
    /// </summary>
    /// <param name="rdFile"> the RD file name (including full path).</param>
    /// <param name="summary"> the summary class to add information to.</param>
    /// <returns> true if the file should be processed, false if the file should be skipped.</returns>
    private bool HandleExisting(string rdFile, BatchResultSummary summary)
    {
        bool processTheFile = true;

        if (Settings.SkipExisting)
        {
            this.Logging.Info("'Skip Existing' specified - will skip input file if all outputs already exist");

            // Formats other than NCOM and CSV leave the extension empty.
            string expectedExtension = string.Empty;
            switch (Settings.ExportSettings.OutputFormat)
            {
                case ExportFileFormat.NCOM:
                    expectedExtension = ".ncom";
                    break;
                case ExportFileFormat.CSV:
                    expectedExtension = ".csv";
                    break;
            }

            // we actually need a processor to determine the output filenames, so create it...
            IEnumerable<string> expectedOutputs = new List<string>();
            // This processor is only used to ask for the expected output names and is disposed
            // straight away. It is keyed by the unique name, not the path, so
            // CreateUniqueRDFileNames must have run first or the indexer throws
            // KeyNotFoundException.
            using (var bp = BlendedProcessFactory.Create(BlendedMode.BLENDED_MODE_OFFLINE, XPlatform.Paths.Blended, UniqueNames[rdFile], Settings.BlendedSettings))
            {
                expectedOutputs = bp.GetExpectedOutputFiles(Settings.ExportSettings.OutputFolder, expectedExtension, "_");
            }

            // check each one exists - if all are there we skip this input file
            bool allExist = true;
            // Every file is checked, not just up to the first missing one, so the debug log shows
            // each output's state. An empty expected list leaves allExist true and the input is
            // skipped.
            foreach (var f in expectedOutputs)
            {
                if (!File.Exists(f))
                {
                    this.Logging.Debug("Output file {0} does not already exist", f);
                    allExist = false;
                }
                else
                {
                    this.Logging.Debug("Output file {0} already exists", f);
                }
            }

            if (allExist)
            {
                this.Logging.Info("All output files already exist - skipping");

                // set all the statuses to skipped as we are skipping this input file
                summary.RinexResult = ProcessRunResult.Skipped;
                summary.BlendedResult = ProcessRunResult.Skipped;
                summary.ExportResult = ProcessRunResult.Skipped;
                // No working folder is created for a skipped file.
                summary.WorkingFolder = "N/A";
                summary.OutputFiles = expectedOutputs;
                // The skip reason goes into the summary's error text.
                summary.AppendError("All outputs already exist");

                processTheFile = false;
            }
            else
            {
                this.Logging.Info("At least one output files does not exist - will continue processing...");
            }
        }

        return processTheFile;
    }

    /// <summary>
    /// Handles the processing of a single RD file to NCOM.
    /// </summary>
    /// <param name="rdFile"> The input file to process.</param>
    /// <param name="rdFileCount"> The file count/index.</param>
    /// <param name="summary"> The summary class to add information to.</param>
    /// <param name="cancelToken"> The cancellation token.</param>
    /// <returns> the exit code for this file.</returns>
    private int ProcessRDFile(string rdFile, int rdFileCount, BatchResultSummary summary, CancellationToken cancelToken)
    {
        int exitCode = BatchReturnCodes.Success;

        string cwf = string.Empty;

        // Returning here, before any working folder exists, means no cleanup is needed.
        if (cancelToken.IsCancellationRequested)
        {
            summary.AppendError("Process Terminated");
            return BatchReturnCodes.ProcessKilled;
        }
        else
        {
            if (this.RunningClock is not null)
            {
                this.Logging.Debug("Time - {0}ms: Start of RD {1} of {2} processing loop.", this.RunningClock.ElapsedMilliseconds, rdFileCount, Settings.InputSettings.InputFiles.Count());
            }

            this.Logging.Info("Processing file {0} of {1}...", rdFileCount, Settings.InputSettings.InputFiles.Count());

            try
            {
                // A skipped file returns 0 and leaves cwf empty, so no cleanup is attempted.
                if (HandleExisting(rdFile, summary))
                {
                    PreProcess pp = new PreProcess(this.Logging, rdFile, UniqueNames[rdFile]);
                    var ppr = pp.Run(Settings.WorkingFolder);
                    if (ppr == ProcessRunResult.Success)
                    {
                        // cwf is recorded as soon as the folder exists, so cleanup after the try
                        // still runs if a later stage throws.
                        cwf = pp.CurrentWorkingFolder;
                        this.Logging.Info("Working folder: {0}", pp.CurrentWorkingFolder);

                        // process the Rinex
                        var resultRinex = ProcessRinex(rdFile, cwf, summary, cancelToken);
                        if (resultRinex != ProcessRunResult.Fail && resultRinex != ProcessRunResult.UserTerminated)
                        {
                            // process the RD to Ncom and publish to the contants (for the export run)...
                            var resultBlended = ProcessBlended(rdFile, rdFileCount, pp, out bool someOutputsMissing, summary, cancelToken);
                            if (resultBlended != ProcessRunResult.Fail && resultBlended != ProcessRunResult.UserTerminated)
                            {
                                // This must run after ProcessBlended has published the blended
                                // outputs into Settings.ExportSettings.InputFiles. The list is
                                // rebuilt for each RD file, so names from the previous file are
                                // never exported again.
                                Settings.ExportSettings.OutputFilenamesUnique = new List<string>();

                                foreach (var s in Settings.ExportSettings.InputFiles)
                                {
                                    Settings.ExportSettings.OutputFilenamesUnique.Add(Path.GetFileName(s));
                                }

                                // process the export
                                var resultExport = ProcessExport(rdFileCount, out bool someOutputsMissingExport, out string exportError, summary, cancelToken);

                                // and tie up any loose ends...
                                if (resultExport == ProcessRunResult.NotSpecified)
                                {
                                    if (exitCode == BatchReturnCodes.Success)
                                    {
                                        exitCode = BatchReturnCodes.WithWarnings;
                                    }
                                }

                                // Missing export outputs give 4, as missing blended outputs do.
                                if (someOutputsMissingExport)
                                {
                                    exitCode = BatchReturnCodes.SomeOutputsMissing;
                                }
                                else if (resultExport == ProcessRunResult.Warning)
                                {
                                    if (exitCode == BatchReturnCodes.Success)
                                    {
                                        Logging.Warn(exportError);
                                        summary.AppendError(exportError);
                                        exitCode = BatchReturnCodes.WithWarnings;
                                    }
                                }
                                else if (resultExport == ProcessRunResult.Fail)
                                {
                                    Logging.Error(exportError);
                                    summary.AppendError(exportError);
                                    // Fail always sets 8, overriding any earlier code, while
                                    // warnings set 5 only when nothing has been recorded yet.
                                    exitCode = BatchReturnCodes.ExportError;
                                }
                                else if (resultExport == ProcessRunResult.NotSpecified)
                                {
                                    string noExporterMessage = "No exporter set, skipping...";
                                    summary.ExportResult = ProcessRunResult.NotSpecified;
                                    summary.AppendError(noExporterMessage);
                                    Logging.Warn(noExporterMessage);
                                    if (exitCode == BatchReturnCodes.Success)
                                    {
                                        exitCode = BatchReturnCodes.WithWarnings;
                                    }
                                }
                                else if (resultExport == ProcessRunResult.UserTerminated)
                                {
                                    exitCode = BatchReturnCodes.ProcessKilled;
                                }
                            }
                            else
                            {
                                // Missing blended outputs give 4, which this file's warning code 5
                                // does not replace. A cancelled run gives 1.
                                if (resultBlended == ProcessRunResult.UserTerminated)
                                {
                                    exitCode = BatchReturnCodes.ProcessKilled;
                                }
                                else if (someOutputsMissing)
                                {
                                    exitCode = BatchReturnCodes.SomeOutputsMissing;
                                }
                                else if (summary.BlendedResult == ProcessRunResult.Warning)
                                {
                                    if (exitCode == BatchReturnCodes.Success)
                                    {
                                        exitCode = BatchReturnCodes.WithWarnings;
                                    }
                                }
                            }

                            if (resultRinex == ProcessRunResult.Warning)
                            {
                                if (exitCode == BatchReturnCodes.Success)
                                {
                                    exitCode = BatchReturnCodes.WithWarnings;
                                }
                            }
                        }
                        else
                        {
                            // The blended and export stages are skipped, so a failed RINEX stage
                            // leaves the file's outputs missing and a cancelled one gives 1.
                            exitCode = resultRinex == ProcessRunResult.UserTerminated ? BatchReturnCodes.ProcessKilled : BatchReturnCodes.SomeOutputsMissing;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // something bad happened - catch all exceptions & log
                this.Logging.Error("Exception of type \"{0}\" occurred: {1}", e.GetType(), e.Message);
                // ProcessBlended wraps its failures in an exception with a fixed message, so the
                // useful detail is in the inner exception.
                if (e.InnerException is not null)
                {
                    this.Logging.Error("   Inner exception: ");
                    this.Logging.Error($"   {e.InnerException.GetType()}: {e.InnerException.Message}");
                }

                summary.AppendError(e.Message);

                // 100 is the highest code, so Math.Max in Execute makes it dominate the batch
                // result.
                exitCode = BatchReturnCodes.UnhandledException;
            }
        }

        // Cleanup sits outside the try, so it also runs after an exception, but only when a
        // working folder was recorded. Cancelled, skipped or unprepared files have none.
        if (!string.IsNullOrEmpty(cwf))
        {
            // A cleanup failure can only turn a clean result into 5. It never overrides a worse
            // code.
            if (Cleanup(cwf, summary) != ProcessRunResult.Success && exitCode == BatchReturnCodes.Success)
            {
                exitCode = BatchReturnCodes.WithWarnings;
            }
        }

        return exitCode;
    }

    /// <summary>
    /// Handles the Rinex processing phase.
    /// </summary>
    /// <param name="rdFile"> the original rd file path.</param>
    /// <param name="currentWorkingFolder"> the current working folder.</param>
    /// <param name="summary"> the summary class to add information to.</param>
    /// <param name="cancelToken"> The cancellation token.</param>
    /// <returns> Success or fail of this pass.</returns>
    private ProcessRunResult ProcessRinex(string rdFile, string currentWorkingFolder, BatchResultSummary summary, CancellationToken cancelToken)
    {
        var resultRinex = ProcessRunResult.NotRun;
        try
        {
            if (cancelToken.IsCancellationRequested)
            {
                summary.AppendError("Process Terminated");
                resultRinex = ProcessRunResult.UserTerminated;
            }
            else
            {
                // If the factory returns null or an empty set, nothing runs and the result stays
                // NotRun.
                IEnumerable<IRinexProcess> rpv = RinexProcessFactory.Create(this.Logging, Settings.RinexSettings, rdFile);
                if (rpv != null && rpv.Count() > 0)
                {
                    resultRinex = ProcessRunResult.Success;
                    foreach (IRinexProcess rp in rpv)
                    {
                        // Cancellation is checked before each processor so the remaining ones do
                        // not start.
                        if (cancelToken.IsCancellationRequested)
                        {
                            summary.AppendError("Process Terminated");
                            summary.RinexResult = ProcessRunResult.UserTerminated;
                            break;
                        }

                        // In case we need to move RINEX files...
                        rp.CurrentWorkingFolder = currentWorkingFolder;

                        // Only the last processor's result stays in the summary. Earlier errors
                        // survive only in the appended text.
                        summary.RinexResult = rp.Run(cancelToken);
                        // NotSpecified is treated like Success here, so no error is appended.
                        if (summary.RinexResult != ProcessRunResult.Success && summary.RinexResult != ProcessRunResult.NotSpecified)
                        {
                            summary.AppendError($"Rinex error: {rp.Error}");
                            if (summary.RinexResult == ProcessRunResult.Warning && resultRinex == ProcessRunResult.Success)
                            {
                                resultRinex = ProcessRunResult.Warning;
                            }
                            else if (summary.RinexResult == ProcessRunResult.Fail)
                            {
                                resultRinex = ProcessRunResult.Fail;
                            }
                        }
                    }

                    if (cancelToken.IsCancellationRequested)
                    {
                        resultRinex = ProcessRunResult.UserTerminated;
                    }
                }
            }
        }
        catch (Exception exc)
        {
            // The full exception text, stack included, goes into the summary. The caller sees Fail
            // and skips the blended and export stages.
            summary.AppendError($"Exception: {exc}");
            summary.RinexResult = ProcessRunResult.Fail;
            resultRinex = ProcessRunResult.Fail;
        }

        return resultRinex;
    }

    /// <summary>
    /// Handles the RD to Ncom processing phase.
    /// </summary>
    /// <param name="rdFile"> The input file to pass to blended.</param>
    /// <param name="rdFileCount"> the RD File count/index (used for debug timing only).</param>
    /// <param name="preProcess"> the pre process object.</param>
    /// <param name="someOutputsMissing"> output flag indicating if some of the files from an input RD are missing from the output set.</param>
    /// <param name="summary"> the summary class to add information to.</param>
    /// <param name="cancelToken"> The cancellation token.</param>
    /// <returns> Success or fail of this pass.</returns>
    private ProcessRunResult ProcessBlended(string rdFile, int rdFileCount, PreProcess preProcess, out bool someOutputsMissing, BatchResultSummary summary, CancellationToken cancelToken)
    {
        someOutputsMissing = false;
        var resultRDToBin = ProcessRunResult.NotRun;

        // A null or empty RINEX list counts as no RINEX.
        bool rinexExists = Settings.RinexSettings.RinexFiles != null && Settings.RinexSettings.RinexFiles.Count() > 0;

        // This is set on the shared settings before the processor is created, because Create
        // receives those settings. It is on when RINEX files are supplied or the base-station
        // option downloads data.
        Settings.BlendedSettings.EnableGxIx = rinexExists || Settings.RinexSettings.BaseStationOption == BaseStationOption.AutoDownload ||
            Settings.RinexSettings.BaseStationOption == BaseStationOption.Both;

        using (var bp = BlendedProcessFactory.Create(BlendedMode.BLENDED_MODE_OFFLINE, XPlatform.Paths.Blended, rdFile, Settings.BlendedSettings))
        {
            // The nested using disposes the wrapper before bp.
            using (new BlendedProcessWrapper(this.Logging, bp))
            {
                try
                {
                    if (cancelToken.IsCancellationRequested)
                    {
                        summary.AppendError("Process Terminated");
                        resultRDToBin = ProcessRunResult.UserTerminated;
                    }
                    else
                    {
                        bp.CurrentWorkingFolder = preProcess.CurrentWorkingFolder;
                        summary.WorkingFolder = preProcess.CurrentWorkingFolder;
                        bp.InputRDFileNameUnique = preProcess.InputRDFileNameUnique;
                        resultRDToBin = bp.Run(cancelToken) ? ProcessRunResult.Success : ProcessRunResult.Fail;

                        // The folder is read back after Run so the summary shows the folder the
                        // processor ended with.
                        summary.WorkingFolder = bp.CurrentWorkingFolder;

                        if (cancelToken.IsCancellationRequested)
                        {
                            summary.AppendError("Process Terminated");
                            resultRDToBin = ProcessRunResult.UserTerminated;
                        }
                        else
                        {
                            if (resultRDToBin != ProcessRunResult.Success)
                            {
                                summary.AppendError($"Blended error: {bp.Error}");
                                this.Logging.Error("Blended error: {0}", bp.Error);
                                // A failed run leaves all of this file's outputs missing.
                                someOutputsMissing = true;
                            }
                            else
                            {
                                string blendedOutputFilesError = string.Empty;
                                if (bp.CheckOutputFiles(out blendedOutputFilesError))
                                {
                                    // Blended outputs are published here as the export inputs that
                                    // ProcessRDFile and ProcessExport read next.
                                    Settings.ExportSettings.InputFiles = bp.OutputFiles;
                                    resultRDToBin = ProcessRunResult.Success;
                                }
                                else
                                {
                                    resultRDToBin = ProcessRunResult.Fail;
                                    summary.AppendError(blendedOutputFilesError);
                                    someOutputsMissing = true;
                                }
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    resultRDToBin = ProcessRunResult.Fail;
                    // ProcessRDFile catches this, logs the inner exception and gives exit code
                    // 100. On this path summary.BlendedResult is never assigned.
                    throw new Exception("Blended process failed", exc);
                }

                if (this.RunningClock is not null)
                {
                    this.Logging.Debug("Time since start to process RD file {0} to NCOM is {1}ms.", rdFileCount, this.RunningClock.ElapsedMilliseconds);
                }
            }
        }

        summary.BlendedResult = resultRDToBin;
        return resultRDToBin;
    }

    /// <summary>
    /// Handles the Export processing phase.
    /// </summary>
    /// <param name="rdFileCount"> the RD fiel count/index (used for debug timing only).</param>
    /// <param name="someOutputMissing"> output flag indicating if some of the files from an input RD are missing from the output set.</param>
    /// <param name="exportError"> error string.</param>
    /// <param name="summary"> the summary class to add information to.</param>
    /// <param name="cancelToken"> The cancellation token.</param>
    /// <returns> Success or fail of this pass.</returns>
    private ProcessRunResult ProcessExport(int rdFileCount, out bool someOutputMissing, out string exportError, BatchResultSummary summary, CancellationToken cancelToken)
    {
        someOutputMissing = false;

        exportError = string.Empty;
        var resultExport = ProcessRunResult.NotRun;
        try
        {
            if (cancelToken.IsCancellationRequested)
            {
                summary.AppendError("Process Terminated");
                resultExport = ProcessRunResult.UserTerminated;
            }

            var localResultExport = ProcessRunResult.NotRun;
            // A null exporter is reported as NotSpecified. ExportDoNothingProcess reaches the same
            // result through Run.
            IExportProcess ep = ExportProcessFactory.Create(this.Logging, Settings.ExportSettings);
            if (ep != null)
            {
                localResultExport = ep.Run(cancelToken);
                if (this.RunningClock is not null)
                {
                    this.Logging.Debug("Time - {0}ms: Exported RD {1} to {2}.", this.RunningClock.ElapsedMilliseconds, rdFileCount, Settings.ExportSettings.OutputFormat);
                }

                resultExport = localResultExport;

                if (cancelToken.IsCancellationRequested)
                {
                    summary.AppendError("Process Terminated");
                    resultExport = ProcessRunResult.UserTerminated;
                }
                else
                {
                    // Output files are checked even when Run did not report Success.
                    if (ep.CheckOutputFiles(out exportError))
                    {
                        summary.OutputFiles = ep.OutputFiles;
                    }
                    else
                    {
                        resultExport = ProcessRunResult.Fail;
                        summary.AppendError(exportError);
                        someOutputMissing = true;
                    }
                }
            }
            else
            {
                string noExporterMessage = "No exporter set, skipping...";
                summary.ExportResult = ProcessRunResult.NotSpecified;
                summary.AppendError(noExporterMessage);
                Logging.Warn(noExporterMessage);
            }
        }
        catch (Exception exc)
        {
            resultExport = ProcessRunResult.Fail;
            // The exception does not propagate. Its message goes back through exportError, and
            // ProcessRDFile logs it as an error with exit code 8.
            exportError = exc.Message;
        }

        // The summary always ends with resultExport, replacing any value set above.
        summary.ExportResult = resultExport;
        return resultExport;
    }

    /// <summary>
    /// Cleans up the working folder if required.
    /// </summary>
    /// <param name="currentWorkingFolder"> the folder to delete.</param>
    /// <param name="summary"> the summary class to add information to.</param>
    /// <returns> if the operation failed.</returns>
    private ProcessRunResult Cleanup(string currentWorkingFolder, BatchResultSummary summary)
    {
        ProcessRunResult result = ProcessRunResult.Success;
        // With CleanUp off, the working folder is kept and the result is Success.
        if (Settings.CleanUp)
        {
            Logging.Debug("Deleting working folder \"{0}\"...", currentWorkingFolder);

            // make sure we delete the cwd
            string deleteStatus = string.Empty;
            if (FileUtilities.TryDeleteDirectory(currentWorkingFolder, out deleteStatus))
            {
                Logging.Debug("Successfully deleted working folder \"{0}\"", currentWorkingFolder);
            }
            else
            {
                string deleteError = string.Format("Error deleting working directory \"{0}\": {1}", currentWorkingFolder, deleteStatus);
                Logging.Error(deleteError);
                summary.AppendError(deleteError);

                // A failed delete turns a successful export into Warning in the summary. Other
                // results are left as they are.
                if (summary.ExportResult == ProcessRunResult.Success)
                {
                    summary.ExportResult = ProcessRunResult.Warning;
                }

                result = ProcessRunResult.Warning;
            }
        }

        return result;
    }

    /// <summary>
    /// This is the main body of the processing...
    /// it processes each input file configured in the settings in turn
    /// and writes the summary file.
    /// </summary>
    /// <param name="cancelToken"> The cancellation token. </param>
    /// <returns> exit code as follows:
    ///     -1 = not run, invalid exit code
    ///     0 = run OK, no warnings
    ///     1 = run terminated by user
    ///     3 = no RD files in input folder.
    ///     4 = run complete, but some of the outputs are missing - check logs"
    ///     5 = Process ran, but with some warnings.
    ///     8 = Export failed
    ///     9 = error saving summary file.
    ///     100 = fatal exception thrown.</returns>
    public int Execute(CancellationToken cancelToken)
    {
        // -1 is below every real code, so Math.Max replaces it with the first file's result.
        int exitCode = -1;

        if (Settings.InputSettings.InputFiles.Count() > 0)
        {
            // A full path listed twice throws here, outside the try below, so the exception leaves
            // Execute.
            this.CreateUniqueRDFileNames(Settings.InputSettings.InputFiles);

            this.Logging.Info("Found {0} RD files:", Settings.InputSettings.InputFiles.Count());

            foreach (var rdfile in Settings.InputSettings.InputFiles)
            {
                this.Logging.Debug("Found file: {0}", rdfile);
            }

            if (RunningClock is not null)
            {
                this.Logging.Debug("Time - {0}ms: Parsed RD files.", RunningClock.ElapsedMilliseconds);
            }

            this.Logging.Info("Beginning processing of files...");

            int rdFileCount = 1;

            // before we start, populate the logs with a result state of "Not Processed".
            FileSummaries = new Dictionary<string, BatchResultSummary>();
            foreach (var rdFile in Settings.InputSettings.InputFiles)
            {
                FileSummaries.Add(rdFile, new BatchResultSummary(rdFile));
            }

            // open a streamwriter for the file, output a header for each column and start outputting all the summary data as we go along...
            try
            {
                // The summary file is opened before any processing. If it cannot be created, no
                // file is processed and the result is 9.
                using (IBatchSummaryWriter sw = new CSVBatchSummaryWriter(Settings.SummaryFile))
                {
                    sw.WriteHeader();

                    foreach (var rdFile in Settings.InputSettings.InputFiles)
                    {
                        BatchResultSummary summary = FileSummaries[rdFile];
                        int result = ProcessRDFile(rdFile, rdFileCount, summary, cancelToken);
                        // Math.Max keeps the worst code across files. For example, results 0, 5
                        // and 4 give 5, and a file that throws (100) outweighs all others. A
                        // cancelled file (1) ranks below 4 and 5, so a cancelled run can still end
                        // with 5.
                        exitCode = Math.Max(exitCode, result);
                        rdFileCount++;
                    }

                    // and summary file at the end....
                    foreach (var rdFile in Settings.InputSettings.InputFiles)
                    {
                        sw.Write(FileSummaries[rdFile]);
                    }
                }
            }
            catch (Exception exc)
            {
                Logging.Fatal("Error creating summary file \"{0}\": {1}", Settings.SummaryFile, exc.Message);
                // 9 replaces any code from processing, even 100.
                exitCode = BatchReturnCodes.SummaryFileError;
            }

            string debugString = string.Empty;

            if (RunningClock is not null)
            {
                debugString = string.Format("Time - {0}ms: ", RunningClock.ElapsedMilliseconds);
            }

            if (exitCode == BatchReturnCodes.Success)
            {
                this.Logging.Debug("{0}Finished processing all files.", debugString);
            }
            else
            {
                this.Logging.Debug("{0}Process finished with errors - please check logs.", debugString);
            }

            this.Logging.Info("Process exit code = {0}", exitCode);

            return exitCode;
        }
        else
        {
            this.Logging.Fatal("No input RD files found, exiting...");
            exitCode = BatchReturnCodes.NoInputFilesFound;
            this.Logging.Info("Process exit code = {0}", exitCode);
            return exitCode;
        }
    }
}
