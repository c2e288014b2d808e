/*
 * Copies user-selected local RINEX base station files into the base station directory prepared by
 * the base class, and decompresses Hatanaka-compressed .crx copies. Run acts only when the base
 * station option is LocalFiles or Both. It folds each file's outcome into one ProcessRunResult,
 * with Error holding the first warning message.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;

using EvriNix.NavSolve.Common.Interface;
using EvriNix.NavSolve.Common.Enums;
using EvriNix.NavSolve.Common.DataModel;

using EvriNix.BaseStationUtilities;
using EvriNix.BaseStationUtilities.NetCore;

namespace EvriNix.NavSolve.Common.Processes
{
    /// <summary>
    /// Concrete class for copying local files for Rinex stage of the workflow
    /// </summary>
    internal class RinexCopyProcess : AbstractRinexProcess, IRinexProcess
    {
        /// <inheritdoc/>
        internal RinexCopyProcess(ILog logger, RinexSettingsModel model, bool deleteBaseStationDirectory)
            : base(logger, model, deleteBaseStationDirectory)
        {

        }

        /// <summary>
        /// Run the process for copying local base station files
        /// </summary>
        /// <param name="cancelToken">Cancellation token when requesting a user terminate</param>
        /// <returns>The process results</returns>
        public ProcessRunResult Run(CancellationToken cancelToken)
        {
            // If only auto-download base station option, return as warning because wrong process ran
            if (SettingsModel.BaseStationOption == BaseStationOption.LocalFiles ||
                SettingsModel.BaseStationOption == BaseStationOption.Both)
            {
                Error = string.Empty;

                // A null or empty list returns Warning before the base station directory is set
                // up.
                if (SettingsModel.RinexFiles != null && SettingsModel.RinexFiles.Count() > 0)
                {
                    // Any result other than Success skips the copy loop and is returned unchanged.
                    ProcessRunResult result = SetupBaseStationsDirectory();
                    
                    if (result == ProcessRunResult.Success)
                    {
                        foreach (string file in SettingsModel.RinexFiles)
                        {
                            // Checked before each file. Cancelling replaces any earlier Warning or
                            // Fail with UserTerminated and leaves the remaining files uncopied.
                            if(cancelToken.IsCancellationRequested)
                            {
                                result = ProcessRunResult.UserTerminated;
                                break;
                            }
                            else
                            {
                                if (File.Exists(file))
                                {
                                    // Don't manipulate the original file name
                                    string rinexFilename = Path.GetFileName(file);
                                    // The copy keeps only the source file name, so two sources
                                    // with the same name from different folders end up as one
                                    // destination, and the later one wins.
                                    string destinationFile = Path.Combine(CurrentBaseStationPath, rinexFilename);

                                    // File.Copy without the overwrite flag throws when the
                                    // destination exists, so an earlier copy is removed first.
                                    if (File.Exists(destinationFile))
                                    {
                                        File.Delete(destinationFile);
                                    }

                                    try
                                    {
                                        File.Copy(file, destinationFile);

                                        // check if it's a RINEX file that needs decompressing
                                        if (Path.GetExtension(destinationFile).ToLower() == ".crx")
                                        {
                                            // The extension is lowered before comparison, so .CRX
                                            // matches too. A failed decompression is only logged
                                            // and leaves result unchanged.
                                            if (!RINEXUtilities.ConvertHatanakaCompressedRINEX(new FileInfo(destinationFile), out _, out string error))
                                            {
                                                Logger.Warn("Failed to decompress file {0}: {1}", rinexFilename, error);
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.Error("Unable to copy file \"{0}\" to \"{1}\"; error = {2}", file, destinationFile, e.Message);
                                        // A failed copy does not stop the loop; later files are
                                        // still tried.
                                        result = ProcessRunResult.Fail;
                                    }
                                }
                                else
                                {
                                    string message = string.Format("Base station file not found: {0}", file);

                                    Logger.Warn(message);

                                    // Only the first problem sets Warning and Error, and Fail is
                                    // never lowered back to Warning. For example, take a missing
                                    // file a, a file b whose copy throws, and a good file c. The
                                    // result goes from Warning to Fail, and Fail is returned with
                                    // Error still naming a.
                                    if (result == ProcessRunResult.Success)
                                    {
                                        result = ProcessRunResult.Warning;
                                        Error = message;
                                    }
                                }
                            }
                        }
                    }

                    return result;
                }
                else
                {
                    Error = "No RINEX files specified";
                    return ProcessRunResult.Warning;
                }
            }

            // Reached for any option other than LocalFiles or Both; no files are copied.
            Error = "RinexCopyProcess: Wrong process executed for given base station option.";
            return ProcessRunResult.Warning;
        }
    }
}
