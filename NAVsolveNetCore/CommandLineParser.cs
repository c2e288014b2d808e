/*
 * Reads the program's arguments into a BatchSettingsModel for a batch run, or records that help or
 * version was requested. Parse runs the base-class splitting, then InterpretArguments maps each
 * recognised switch to a local setting. It then applies defaults for the working, output, log and
 * summary locations, creating the working folder if it is absent, and loads the batch settings
 * file. Base station files come from the list in that file plus a folder scan filtered by
 * GetRinexV2Regex. Any exception along the way becomes the Error text and a false result.
 */
using EvriNix.Blended.NetCore.Enums;
using EvriNix.Blended.NetCore.DataModel;
using EvriNix.NavSolve.Common.DataModel;
using EvriNix.NavSolve.Common.Enums;
using EvriNix.NavSolve.Common.Factory;
using EvriNix.NavSolve.Common.Interface;
using EvriNix.NavSolve.Common.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace NAVsolveNetCore
{
    internal class CommandLineParser : BaseCommandLineParser
    {
        #region Protected Properties

        /// <summary>
        /// Raw arguments, held from construction until Parse is called.
        /// </summary>
        protected string[] Arguments { get; set; }
        #endregion Protected Properties

        #region Public Properties

        /// <summary>
        /// Message of the exception that made the last Parse fail. It is reset to empty at the
        /// start of each Parse.
        /// </summary>
        public string Error { get; private set; }

        /// <summary>
        /// Assigned only when neither help nor version was requested, so callers check those flags
        /// before reading it.
        /// </summary>
        public BatchSettingsModel Settings { get; private set; }
        #endregion Public Properties

        #region Public Constructors

        public CommandLineParser(ILog logger, string[] args)
            : base(logger)
        {
            Arguments = args;
        }
        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Returns false with Error set when splitting or interpretation throws, and false with
        /// Error empty if InterpretArguments returns null. When help or version was seen,
        /// interpretation is skipped and true is returned, so the other arguments go unchecked.
        /// </summary>
        public bool Parse()
        {
            Error = string.Empty;

            Dictionary<string, string> keyValues = null;
            try
            {
                keyValues = ParseInternal(Arguments);

            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return false;
            }

            if (!HelpCalled && !VersionCalled)
            {
                try
                {
                    Settings = InterpretArguments(keyValues);
                    if (Settings == null)
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    Error = ex.Message;
                    return false;
                }
            }

            return true;
        }
        #endregion Public Methods
        #region Private Methods

        /// <summary>
        /// Matching ignores case: "y", "Yes" or "1" give true, and "n", "NO" or "0" give false.
        /// Anything else throws with the parameter name in the message, including the empty value
        /// produced by a bare "-l".
        /// </summary>
        private bool ParseBoolean(string parameter, string parameterValue)
        {
            bool result = false;
            switch (parameterValue.ToUpper())
            {
                case "0":
                case "N":
                case "NO":
                    result = false;
                    break;
                case "1":
                case "Y":
                case "YES":
                    result = true;
                    break;
                default:
                    throw new ArgumentException(string.Format("Invalid {0} argument: {1}", parameter, parameterValue));
            }

            return result;
        }

        /// <summary>
        /// Switch names are matched without regard to case, but long forms carry the dash left by
        /// ParseArgument, e.g. "--workingFolder" arrives as "-workingFolder". An unrecognised name
        /// throws.
        /// </summary>
        private BatchSettingsModel InterpretArguments(Dictionary<string, string> keyValues)
        {
            InputSettingsModel inputSettings = null;
            RinexSettingsModel rinexSettingsModel = null;
            BlendedSettingsModel blSettingsModel = null;
            ExportSettingsModel outputOptions = null;
            BatchProcessSettingsDM xmlData = null;

            bool logFile = false;
            string logFilePath = string.Empty;
            // INFO level (2) unless --loglevel sets another.
            int logLevel = 2;
            string summaryFilePath = string.Empty;
            string workingFolder = string.Empty;
            string outputFolder = string.Empty;
            bool skipExisting = false;
            // NCOM unless -t chooses CSV.
            ExportFileFormat outputType = ExportFileFormat.NCOM;
            /*
             * SWITCHES:
             *      -i | --inputFolder      : The input folder where RD files are to be retrieved from.
             *      -b | --batchSettings    : The location of the batchSettings XML file 
             *      -w | --workingFolder    : The folder where Blended is to work in. Override the XML settings.
             *      -o | --outputFolder     : The output folder where files are to be exported to. Override the settings.
             *      -t | --outputType       : The output file type, defaults to NCOM if not specified. Valid values are 'NCOM' and 'CSV'
             *  
             *      -l | --logfile          : Enables a text log file within the working folder. Defaults to not outputting a logfile.
             *      -s | --summaryFile      : The file to store the process summary file in.
             */
            foreach (string key in keyValues.Keys)
            {
                switch (key.ToUpper())
                {
                    case "-INPUTFOLDER":
                    case "I":
                        string input = keyValues[key];

                        // Accepts either a folder or a single file. A path that is neither throws,
                        // naming the path.
                        if (Directory.Exists(input) || File.Exists(input))
                        {
                            inputSettings = new InputSettingsModel(input);
                        }
                        else
                        {
                            throw new ArgumentException(string.Format("Folder or File {0} does not exist!", input));
                        }
                        break;
                    case "-WORKINGFOLDER":
                    case "W":
                        workingFolder = keyValues[key];
                        break;
                    case "-OUTPUTFOLDER":
                    case "O":
                        outputFolder = keyValues[key];
                        break;
                    case "-OUTPUTTYPE":
                    case "T":
                        // The value is upper-cased first, so "csv" and "Csv" are accepted. Other
                        // values throw a plain Exception, which Parse reports like any other.
                        string fileType = keyValues[key].ToUpper();
                        if (fileType.Equals("NCOM"))
                        {
                            outputType = ExportFileFormat.NCOM;
                        }
                        else if (fileType.Equals("CSV"))
                        {
                            outputType = ExportFileFormat.CSV;
                        }
                        else
                        {
                            throw new Exception(string.Format("Invalid output file type: {0}", fileType));
                        }
                        break;
                    case "-BATCHSETTINGS":
                    case "B":
                        // The settings file is loaded at once, and an exception from the factory
                        // becomes the Parse error. If the factory yields null, the -batchSettings
                        // check further down throws.
                        xmlData = BatchProcessModelFactory.Create(keyValues[key]);
                        break;
                    case "-LOGFILE":
                    case "L":
                        logFile = ParseBoolean(key.ToUpper(), keyValues[key]);
                        break;
                    case "-LOGLEVEL":
                        // Unlike the switch names, the level value is matched with case: "DEBUG"
                        // or "1" is accepted, but "debug" throws.
                        switch (keyValues[key])
                        {
                            case "DEBUG":
                            case "1":
                                logLevel = 1;
                                break;
                            case "INFO":
                            case "2":
                                logLevel = 2;
                                break;
                            case "WARNING":
                            case "3":
                                logLevel = 3;
                                break;
                            case "ERROR":
                            case "4":
                                logLevel = 4;
                                break;
                            case "FATAL":
                            case "5":
                                logLevel = 5;
                                break;
                            default:
                                throw new ArgumentException(string.Format("Invalid Log level argument: -{0}", key));
                        }
                        break;
                    case "-SUMMARYFILE":
                    case "S":
                        summaryFilePath = keyValues[key];
                        break;
                    case "-SKIPEXISTING":
                        skipExisting = ParseBoolean(key.ToUpper(), keyValues[key]);
                        break;
                    default:
                        // The message adds one dash to the stored key, so "--foo" is reported as
                        // "--foo" and "-x" as "-x".
                        throw new ArgumentException(string.Format("Invalid argument: -{0}", key));
                }
            }

            // Set the logger minimum logging severity
            Logger.LogLevel = logLevel;

            // If no working folder is set, use the default one
            if (string.IsNullOrEmpty(workingFolder))
            {
                // The default lives under the system temp path, e.g. "/tmp/NAVSolveWorkingFolder"
                // when the temp path is "/tmp/".
                workingFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "NAVSolveWorkingFolder");
                Logger.Info("No working directory set, using default working directory: {0}", workingFolder);
            }

            if (!Directory.Exists(workingFolder))
            {
                // This happens before the input and batch settings checks below, so a run that
                // fails on those still leaves this folder behind.
                Directory.CreateDirectory(workingFolder);
                Logger.Info("Working Directory does not exist, creating at: {0}", workingFolder);
            }

            if (string.IsNullOrEmpty(outputFolder))
            {
                Logger.Info("No output directory set, using working folder \"{0}\"", workingFolder);
                // Exports go to the working folder when no -o is given.
                outputFolder = workingFolder;
            }

            // Log file location
            if (logFile)
            {
                // The log file name is fixed and -l only switches it on or off. An empty path
                // tells the caller not to bind a file log.
                logFilePath = Path.Combine(workingFolder, "navsolve.log");
                Logger.Info("Writing log file to: {0}.", logFilePath);
            }
            else
            {
                logFilePath = string.Empty;
                Logger.Info("Not writing a log file.");
            }

            if (string.IsNullOrEmpty(summaryFilePath))
            {
                // The default summary location is inside the working folder chosen above.
                summaryFilePath = Path.Combine(workingFolder, "Summary.csv");
                Logger.Info("No summary file specified, using default summary file location.\n");
            }

            if (inputSettings == null)
            {
                // The two required switches are checked only here, after the defaults are applied.
                // Neither has a default.
                throw new ArgumentException("-inputFolder missing from command-line");
            }

            if (xmlData == null)
            {
                throw new ArgumentException("-batchSettings missing from command-line");
            }


            // Starts with the files named in the settings file and then adds the folder-scan
            // matches. Duplicates are not removed.
            List<string> baseStationFiles = new List<string>();
            if (xmlData.BaseStationFileList != null && xmlData.BaseStationFileList.Count > 0)
            {
                baseStationFiles.AddRange(xmlData.BaseStationFileList);
                Logger.Debug("{0} individual base station files provided in XML", xmlData.BaseStationFileList.Count);
            }

            if (!string.IsNullOrEmpty(xmlData.BaseStationFolder))
            {
                Logger.Debug("Base station folder \"{0}\" provided, scanning for files...", xmlData.BaseStationFolder);

                // A missing folder only logs a warning, and the run continues with the listed
                // files alone.
                if (Directory.Exists(xmlData.BaseStationFolder))
                {
                    string rinexV2Regex = GetRinexV2Regex(xmlData);

                    int filesScanned = 0;
                    int filesUsed = 0;

                    DirectoryInfo directory = new DirectoryInfo(xmlData.BaseStationFolder);
                    // Lists only the files directly in this folder; subfolders are not searched.
                    foreach (FileInfo file in directory.EnumerateFiles())
                    {
                        string fileExtension = Path.GetExtension(file.FullName);
                        // A file with no extension is skipped but still counted in filesScanned.
                        if (string.IsNullOrEmpty(fileExtension))
                        {
                            Logger.Debug("Ignoring RINEX file {0} as it does not have an extension)", file.FullName);
                        }
                        else
                        {
                            // Default to RINEX v3/v4 (*.rnx or *.crx), otherwise do regex match
                            bool fileUsed = false;

                            // RINEX v3/v4 extensions are accepted in any case, whatever the
                            // include settings say. Other extensions must match the v2 pattern:
                            // ".21o" matches ^\.[0-9][0-9][ongd]$, while ".21l" or ".obs" do not.
                            switch(fileExtension.ToLower())
                            { 
                                case ".rnx":
                                case ".crx":
                                    fileUsed = true;
                                    break;
                                default:
                                    Match rinexV2Match = Regex.Match(fileExtension.ToLower(), rinexV2Regex);
                                    fileUsed = rinexV2Match != null && rinexV2Match.Success;
                                    if (!fileUsed)
                                    {
                                        Logger.Debug("Ignoring RINEX file {0} as extension does not match regex (extension = {1}, regex = {2})", file.FullName, fileExtension, rinexV2Regex);
                                    }
                                    break;

                            }
                       
                            if (fileUsed)
                            {
                                baseStationFiles.Add(file.FullName);
                                filesUsed++;
                            }                            
                        }
                        filesScanned++;
                    }

                    Logger.Debug("Found {0} total file(s) in base station folder; {1} base station file(s) used.", filesScanned, filesUsed);
                }
                else
                {
                    Logger.Warn("Base station directory \"{0}\" does not exist.", xmlData.BaseStationFolder);
                }
            }
            Logger.Info($"Selected RINEX mode: {xmlData.SelectedBaseStationOption}");
            // The include map filters the folder scan through the regex and is also passed on
            // unchanged.
            rinexSettingsModel = new RinexSettingsModel(baseStationFiles, xmlData.SelectedBaseStationOption, xmlData.MaximumDistance, xmlData.DictIncludeRinexFiles);
            blSettingsModel = new BlendedSettingsModel(xmlData.BlendedProcessType, xmlData.EnableSmoothing, xmlData.ConfigFileOption, xmlData.ConfigFilePath);
            outputOptions = new ExportSettingsModel(outputFolder, outputType, xmlData.ExportDataRate, xmlData.ExportTimeFormat, workingFolder, xmlData.ExportMeasurements);
            if (inputSettings != null && rinexSettingsModel != null && blSettingsModel != null && outputOptions != null)
            {
                return new BatchSettingsModel(logFilePath, logLevel, summaryFilePath, workingFolder, skipExisting, xmlData.CleanUp, inputSettings, rinexSettingsModel, blSettingsModel, outputOptions);
            }

            return null;
        }

        /// <summary>
        /// Builds the v2 extension pattern: two digits and then one allowed letter. Letters come
        /// from the include map, lower-cased, and an excluded "o" is forced back in. Any of o, n, g
        /// and d that the map does not mention is also added. For example, the map {N: false, G:
        /// true} gives the letters g, o, d and the pattern ^\.[0-9][0-9][god]$.
        /// </summary>
        private string GetRinexV2Regex(BatchProcessSettingsDM batchSettings)
        {
            string[] extensionLetters = { "o", "n", "g", "d", };
            List<string> included = new List<string>();
            List<string> excluded = new List<string>();
            foreach (string key in batchSettings.DictIncludeRinexFiles.Keys)
            {
                if (key.ToLower() == "o" && !batchSettings.DictIncludeRinexFiles[key])
                {
                    Logger.Warn("Overriding Rinex exclusion of '.o' files - include always.");
                    included.Add("o");
                }
                else if (batchSettings.DictIncludeRinexFiles[key])
                {
                    included.Add(key.ToLower());
                }
                else
                {
                    Logger.Info("Excluding Rinex type \"{0}\"", key.ToLower());
                    excluded.Add(key.ToLower());
                }
            }

            //Include things that are not listed
            foreach (string key in extensionLetters)
            {
                if (!included.Contains(key) && !excluded.Contains(key))
                {
                    Logger.Info("Including Rinex type \"{0}\"", key);
                    included.Add(key);
                }
            }
            return string.Format(@"^\.[0-9][0-9][{0}]$", string.Join(string.Empty, included));
        }

        /// <summary>
        /// Generate the usage string when '-help' is called.
        /// </summary>
        /// <returns>The usage options as a string.</returns>
        public string Usage()
        {
            // The caller writes this to standard output both after a parse error and when help is
            // requested.
            return
                "-------------------------------------------------------------------\n" +
                "  NAVsolve Command Line Utility HELP:\n" +
                "-------------------------------------------------------------------\n" +
                "Usage:\n\n" +
                "    navsolve-cmd [--version] | [--help] | [-i={inputFolder} -b={batchSettings} [-o={outputfolder}\n" +
                "                    -w={workingFolder} -t=[NCOM|CSV] [-l={logFile}] [-s={summaryFile}]\n" +
                "                    [--loglevel=[DEBUG|INFO|WARN|ERROR|FATAL]] [--skipexisting=[0|N|NO|1|Y|YES]]]\n\n" +
                "Parameters:\n" +
                "   -i | --inputfolder       : The input folder where RD files are to be retrieved from.\n" +
                "   -b | --batchsettings     : The location of the batch settings XML file.\n" +
                "   -w | --workingfolder     : The working folder where Blended is to work in (default = /tmp/NAVSolveWorkingFolder).\n" +
                "   -o | --outputfolder      : The output folder where files are to be exported to (default = {workingfolder}/).\n" +
                "   -t | --outputtype        : The output file type, defaults to NCOM if not specified. Valid values are 'NCOM' and 'CSV' (default = NCOM).\n" +
                "   -l | --logfile           : Enabled or disables the log file output [Y|N] (Default = N).\n" +
                "   --loglevel               : Set the logging level for the whole program (Default = DEBUG).\n" +
                "   -s | --summaryfile       : The location of the summary file (default = {workingfolder}/summary.csv).\n" +
                "   --skipexisting           : If set to 1, Y or YES, RD files which have all available outputs already existing will be skipped.\n\n" +
                "Note:\n" +
                "  A process summary file is written at {workingfolder}/summary.csv. The summary CSV file is over written on each run.\n" +
                "  All parameter flags are non-case sensitive, but parameter values are case sensitive e.g. `inputfolder`, `INPUTFOLDER`, and `InputFolder` will all be accepted.\n\n" +
                "  Valid log level options are: DEBUG (1), INFO (2), WARNING (3), ERROR (4), FATAL (5).\n\n" +
                "-------------------------------------------------------------------\n" +
                "Example:\n" +
                "   navsolve-cmd -i=/home/evrinix/input -b=/home/evrinix/batchsettings.xml -o=/home/evrinix/out -w=/home/evrinix/working\n\n" +
                "This will take all the RD files stored in /home/evrinix/input, place all interstitial files within /home/evrinix/working.\n" +
                "It will then move the required NCOM output into the root of /home/evrinix/out folder.\n\n" +
                "End of help.\n\n";
        }
        #endregion Private Methods
    }
}
