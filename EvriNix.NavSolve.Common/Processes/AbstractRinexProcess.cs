using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using EvriNix.NavSolve.Common.Interface;
using EvriNix.NavSolve.Common.Enums;
using EvriNix.NavSolve.Common.DataModel;

namespace EvriNix.NavSolve.Common.Processes
{
    /// <summary>
    /// Base class for the Rinex stage of the workflow: the base station files go into the
    /// "BaseStations" folder of the current working folder, where Blended uses them.
    /// </summary>
    internal abstract class AbstractRinexProcess
    {
        /// <summary>
        /// Reference to the console logger to write to the console log
        /// </summary>
        public ILog Logger { get; }

        /// <summary>
        /// The Rinex settings
        /// </summary>
        public RinexSettingsModel SettingsModel { get; }

        /// <summary>
        /// Last error of the process
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// The base station files in the base station folder, set by CheckOutputFiles
        /// </summary>
        public IEnumerable<string> OutputFiles { get; private set; }

        /// <summary>
        /// Selected working folder for this RD file
        /// </summary>
        public string CurrentWorkingFolder { get; set; }

        /// <summary>
        /// Folder the base station files are placed in
        /// </summary>
        public string CurrentBaseStationPath => Path.Combine(CurrentWorkingFolder, "BaseStations");

        /// <summary>
        /// Whether an existing base station folder is emptied first
        /// </summary>
        private bool DeleteBaseStationsDirectory { get; }

        /// <inheritdoc/>
        internal AbstractRinexProcess(ILog logger, RinexSettingsModel model, bool deleteBaseStationsDirectory)
        {
            Logger = logger;
            SettingsModel = model;
            DeleteBaseStationsDirectory = deleteBaseStationsDirectory;
            Error = string.Empty;
            OutputFiles = new List<string>();
            CurrentWorkingFolder = string.Empty;
        }

        /// <summary>
        /// Creates the base station folder, first deleting an existing one if asked to.
        /// </summary>
        /// <returns>The process results</returns>
        protected ProcessRunResult SetupBaseStationsDirectory()
        {
            try
            {
                if (DeleteBaseStationsDirectory && Directory.Exists(CurrentBaseStationPath))
                {
                    Directory.Delete(CurrentBaseStationPath, true);
                }

                if (!Directory.Exists(CurrentBaseStationPath))
                {
                    Directory.CreateDirectory(CurrentBaseStationPath);
                }

                return ProcessRunResult.Success;
            }
            catch (Exception e)
            {
                Error = string.Format("Unable to create base station directory {0}: {1}", CurrentBaseStationPath, e.Message);
                Logger.Error("{0}", Error);
                return ProcessRunResult.Fail;
            }
        }

        /// <summary>
        /// Lists the files in the base station folder
        /// </summary>
        /// <param name="error">Check files error</param>
        /// <returns>True if there is at least one, otherwise false</returns>
        public bool CheckOutputFiles(out string error)
        {
            OutputFiles = Directory.Exists(CurrentBaseStationPath) ? Directory.GetFiles(CurrentBaseStationPath).ToList() : new List<string>();
            error = OutputFiles.Any() ? string.Empty : string.Format("No base station files in {0}", CurrentBaseStationPath);
            return OutputFiles.Any();
        }
    }
}
