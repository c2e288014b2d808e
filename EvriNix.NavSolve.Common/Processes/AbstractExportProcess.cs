using System;
using System.IO;
using EvriNix.NavSolve.Common.DataModel;
using EvriNix.NavSolve.Common.Interface;

namespace EvriNix.NavSolve.Common.Processes
{
    /// <summary>
    /// Base class for the export stage of the workflow
    /// </summary>
    internal abstract class AbstractExportProcess
    {
        /// <summary>
        /// Reference to the console logger to write to the console log
        /// </summary>
        public ILog Logger { get; }

        /// <summary>
        /// The export settings
        /// </summary>
        public ExportSettingsModel SettingsModel { get; }

        /// <inheritdoc/>
        internal AbstractExportProcess(ILog logger, ExportSettingsModel model)
        {
            Logger = logger;
            SettingsModel = model;
        }

        /// <summary>
        /// Output file name in the output folder: the name of the input's folder (the unique name
        /// of its RD file), "_", and the unique name without its extension, e.g. input
        /// "work/log_1/log_1/fwd.ncom" with "fwd.ncom" and "csv" gives "out/log_1_fwd.csv", as the
        /// Blended process predicts it for skipping.
        /// </summary>
        /// <param name="inputFile">The file being exported</param>
        /// <param name="uniqueName">The unique name of the file</param>
        /// <param name="extension">The output extension, without the dot</param>
        /// <returns>The full output file name</returns>
        protected string GetFullOutputFilename(string inputFile, string uniqueName, string extension)
        {
            string prefix = Path.GetFileName(Path.GetDirectoryName(inputFile));
            return Path.Combine(SettingsModel.OutputFolder, $"{prefix}_{Path.GetFileNameWithoutExtension(uniqueName)}.{extension}");
        }

        /// <summary>
        /// Creates the folder of the given file if it does not exist.
        /// </summary>
        /// <param name="file">The file whose folder is needed</param>
        /// <returns>True if the folder exists, otherwise false</returns>
        protected bool CreateOutputDirectory(string file)
        {
            string folder = Path.GetDirectoryName(file);
            try
            {
                if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Error("Unable to create output directory {0}, exception: {1}", folder, e.Message);
                return false;
            }
        }
    }
}
