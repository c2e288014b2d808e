using System;
using System.IO;

using EvriNix.NavSolve.Common.Interface;
using EvriNix.NavSolve.Common.Enums;

namespace EvriNix.NavSolve.Common.Processes
{
    /// <summary>
    /// Class for preparation of working files before executing other processes
    /// </summary>
    internal class PreProcess
    {
        /// <summary>
        /// Selected working folder for this RD file
        /// </summary>
        public string CurrentWorkingFolder { get; set; }

        /// <summary>
        /// Reference to the console logger to write to the console log
        /// </summary>
        public ILog Logger { get; }

        /// <summary>
        /// The Input .rd file to pre-process
        /// </summary>
        public string InputRDFile { get; }

        /// <summary>
        /// Unique filename for the RD file being processed
        /// </summary>
        public string InputRDFileNameUnique { get; }

        /// <inheritdoc/>
        internal PreProcess(ILog logger, string inputRDFile, string inputRDFileNameUnique)
        {
            Logger = logger;
            InputRDFile = inputRDFile;
            InputRDFileNameUnique = inputRDFileNameUnique;

            CurrentWorkingFolder = string.Empty;
        }

        /// <summary>
        /// Preprocess the working file
        /// </summary>
        /// <param name="workingFolder">For each process set the process working folder</param>
        /// <returns>The process RunResult</returns>
        internal ProcessRunResult Run(string workingFolder)
        {
            try
            {
                // CreateDirectory also creates missing parent folders, and calling it on a folder
                // that already exists does not fail. The Exists checks only skip that redundant
                // call.
                if (!Directory.Exists(workingFolder))
                {
                    Directory.CreateDirectory(workingFolder);
                }

                // Each RD file gets its own subfolder named by its unique name, so files that
                // share a base name cannot collide.
                CurrentWorkingFolder = Path.Combine(workingFolder, InputRDFileNameUnique);

                if (!Directory.Exists(CurrentWorkingFolder))
                {
                    Directory.CreateDirectory(CurrentWorkingFolder);
                }

                return ProcessRunResult.Success;
            }
            catch(Exception e)
            {
                // Only the root folder is named in the log, even when creating the per-file
                // subfolder is what failed.
                Logger.Fatal("Unable to create working directory {0}, exception: {1}", workingFolder, e.Message);
                return ProcessRunResult.Fail;
            }
        }
    }
}
