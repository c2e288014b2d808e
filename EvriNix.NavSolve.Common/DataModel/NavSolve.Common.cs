/*
 * Models one batch run: its settings for input, RINEX, blending and export, and a per-file result
 * summary. BatchSettingsModel gathers the part models and pushes its working folder into the
 * blended and RINEX ones. InputSettingsModel resolves its input path into a list of RD files at
 * construction, reading the file system then and not again. BatchResultSummary records each
 * stage's result and derives an overall result from them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EvriNix.Blended.NetCore.DataModel;
using EvriNix.NavSolve.Common.Enums;

namespace EvriNix.NavSolve.Common.DataModel
{
    /// <summary>
    /// Result summary class for batch process
    /// </summary>
    class BatchResultSummary
    {
        public string RDFile { get; set; }
        public string WorkingFolder { get; set; }

        public IEnumerable<string> OutputFiles { get; set; }

        public ProcessRunResult RinexResult { get; set; }

        public ProcessRunResult BlendedResult { get; set; }

        public ProcessRunResult ExportResult { get; set; }

        /// <summary>
        /// Rules are checked in order. Success needs RINEX Success or NotSpecified with both
        /// blended and export Success. Fail comes from a failed RINEX stage or from both blended
        /// and export failing. All three Skipped gives Skipped; anything else is Warning. E.g.
        /// RINEX Success, blended Success, export Fail gives Warning; NotSpecified, Fail, Fail
        /// gives Fail.
        /// </summary>
        public ProcessRunResult OverallResult
        {
            get
            {
                if (RinexResult == ProcessRunResult.Success || RinexResult == ProcessRunResult.NotSpecified)
                {
                    if (BlendedResult == ProcessRunResult.Success && ExportResult == ProcessRunResult.Success)
                    {
                        return ProcessRunResult.Success;
                    }
                }

                if (RinexResult == ProcessRunResult.Fail || (BlendedResult == ProcessRunResult.Fail && ExportResult == ProcessRunResult.Fail))
                {
                    return ProcessRunResult.Fail;
                }

                if (RinexResult == ProcessRunResult.Skipped &&
                    BlendedResult == ProcessRunResult.Skipped &&
                    ExportResult == ProcessRunResult.Skipped)
                {
                    return ProcessRunResult.Skipped;
                }
                return ProcessRunResult.Warning;
            }
        }

        public string Error { get; private set; }

        public BatchResultSummary(string rdFile)
        {
            RDFile = rdFile;
            WorkingFolder = string.Empty;
            OutputFiles = new List<string>();
            // Every stage starts NotRun, which none of the OverallResult rules name, so an
            // untouched summary reports Warning.
            RinexResult = ProcessRunResult.NotRun;
            BlendedResult = ProcessRunResult.NotRun;
            ExportResult = ProcessRunResult.NotRun;
            Error = string.Empty;
        }

        /// <summary>
        /// Joins errors with a semicolon: "a" then "b" gives "a;b". An empty Error takes the new
        /// text as is.
        /// </summary>
        public void AppendError(string newError)
        {
            if (string.IsNullOrEmpty(Error))
            {
                Error = newError;
            }
            else
            {
                Error = $"{Error};{newError}";
            }
        }

    }

    /// <summary>
    /// Settings for the batch process.
    /// </summary>
    public class BatchSettingsModel
    {
        public InputSettingsModel InputSettings { get; }
        public RinexSettingsModel RinexSettings { get; }
        public BlendedSettingsModel BlendedSettings { get; }
        public ExportSettingsModel ExportSettings { get; }

        public string LogFile { get; }
        public int LogLevel { get; }
        public string SummaryFile { get; }

        public string WorkingFolder { get; }

        public bool SkipExisting { get; }

        public bool CleanUp { get; }

        public BatchSettingsModel(string logFile, int logLevel, string summaryFile, string workingFolder, bool skipExisting, bool cleanUp,
            InputSettingsModel inputSettings,
            RinexSettingsModel rinexSettings, BlendedSettingsModel blendedSettings, ExportSettingsModel exportSettings)
        {
            LogFile = logFile;
            LogLevel = logLevel;
            SummaryFile = summaryFile;
            SkipExisting = skipExisting;
            InputSettings = inputSettings;
            RinexSettings = rinexSettings;
            BlendedSettings = blendedSettings;
            ExportSettings = exportSettings;
            WorkingFolder = workingFolder;
            CleanUp = cleanUp;

            // hack in the working folder
            if (BlendedSettings != null)
            {
                // The blended and RINEX settings get this model's WorkingFolder written into them;
                // null parts are skipped, and the export settings keep their own folder.
                BlendedSettings.WorkingFolder = WorkingFolder;
            }
            if (RinexSettings != null)
            {
                RinexSettings.WorkingFolder = WorkingFolder;
            }
        }
    }

    /// <summary>
    /// Holds information related to the exporting of files.
    /// </summary>
    public class ExportSettingsModel
    {
        public string OutputFolder { get; set; }
        /// <summary>
        /// Output format, data rate and date format are fixed at construction; the folder, file
        /// lists and measurements can be changed later.
        /// </summary>
        public ExportFileFormat OutputFormat { get; }
        public int DataRate { get; }
        public string DateFormat { get; }
        public IEnumerable<string> InputFiles { get; set; }
        public List<String> OutputFilenamesUnique { get; set; }
        public string WorkingFolder { get; set; }

        public List<BPMeasurementItem> ExportMeasurements { get; set; }

        public ExportSettingsModel(string outputFolder, ExportFileFormat outputFormat, int dataRate, string dateFormat, string workingFolder, List<BPMeasurementItem> exportMeasurements)
        {
            OutputFolder = outputFolder;
            OutputFormat = outputFormat;
            DataRate = dataRate;
            DateFormat = dateFormat;
            WorkingFolder = workingFolder;
            this.ExportMeasurements = exportMeasurements;
            // InputFiles and OutputFilenamesUnique start empty; the measurement list is stored as
            // passed, so null stays null.
            this.InputFiles = new List<string>();
            this.OutputFilenamesUnique = new List<string>();
        }
    }

    /// <summary>
    /// Holds information about the input to batch process.
    /// </summary>
    public class InputSettingsModel
    {
        public string InputFolder { get; }

        public IEnumerable<string> InputFiles { get; }

        public InputSettingsModel(string inputFolder)
        {
            InputFolder = inputFolder;

            var inputFiles = new List<string>();
            // Directory.Exists is tested first, so a folder path lists the *.rd files directly in
            // it, not in subfolders. A path to a file ending in .rd, in any case, gives just that
            // file. Any other existing file with an extension is read as a list: each line naming
            // an existing file with an .rd extension is added, and other lines are ignored. A file
            // without an extension, or a path that does not exist, gives an empty list.
            if (Directory.Exists(InputFolder))
            {
                // If folder passed, add all the RD files within it.
                foreach (var file in Directory.EnumerateFiles(InputFolder, "*.rd"))
                {
                    inputFiles.Add(file);
                }
            }
            else if (File.Exists(InputFolder))
            {
                // check extension
                var ext = Path.GetExtension(inputFolder);
                if (!string.IsNullOrEmpty(ext))
                {
                    if (ext.ToUpper().Equals(".RD"))
                    {
                        // is RD file
                        inputFiles.Add(inputFolder);
                    }
                    else
                    {
                        // otherwise a batch process file - open it and parse it
                        using (var fs = File.Open(InputFolder, FileMode.Open, FileAccess.Read, FileShare.Read))
                        using (var sr = new StreamReader(fs))
                        {
                            string name = string.Empty;
                            // Lines are taken as paths as they stand, so relative paths resolve
                            // against the process's current directory, and order and duplicates
                            // are kept.
                            while (!sr.EndOfStream)
                            {
                                name = sr.ReadLine();
                                if (!string.IsNullOrEmpty(name) && File.Exists(name))
                                {
                                    var nameExt = Path.GetExtension(name);
                                    if (!string.IsNullOrEmpty(nameExt))
                                    {
                                        if (nameExt.ToUpper().Equals(".RD"))
                                        {
                                            // is RD file
                                            inputFiles.Add(name);
                                        }
                                    }

                                }
                            }
                        }

                    }
                }
            }
            InputFiles = inputFiles;
        }
    }

}
