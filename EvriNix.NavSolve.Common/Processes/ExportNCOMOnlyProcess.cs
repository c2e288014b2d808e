/*
 * Moves each queued input file to a generated .ncom output path without changing its contents,
 * then lets a caller confirm the outputs exist. Run walks the settings' input files in order and
 * pairs each with the unique output name at the same index. It copies the file, deletes the source
 * and records the destination, then publishes that list as OutputFiles. CheckOutputFiles reads
 * OutputFiles, so it has something to check only after Run has finished.
 */
using System;
using System.IO;
using System.Linq;
using EvriNix.NavSolve.Common.DataModel;
using EvriNix.NavSolve.Common.Enums;
using EvriNix.NavSolve.Common.Interface;

namespace EvriNix.NavSolve.Common.Processes
{
    internal class ExportNCOMOnlyProcess : AbstractExportProcess, IExportProcess, INAVSolveProcess
    {
        public string Error { get; private set; }

        public System.Collections.Generic.IEnumerable<string> OutputFiles { get; private set; }

        internal ExportNCOMOnlyProcess(ILog logger, ExportSettingsModel model) : base(logger, model)
        {
        }

        /// <summary>
        /// Returns Fail with Error set when there are no inputs, UserTerminated when cancellation
        /// is seen before a file, and Success otherwise. An exception from building the path,
        /// copying or deleting propagates out and leaves OutputFiles unassigned.
        /// </summary>
        public ProcessRunResult Run(System.Threading.CancellationToken token)
        {
            var result = ProcessRunResult.NotRun;
            var outputFilenames = new System.Collections.Generic.List<string>();

            if (SettingsModel.InputFiles != null && SettingsModel.InputFiles.Count() > 0)
            {
                for (int i = 0; i < SettingsModel.InputFiles.Count(); i++)
                {
                    // Cancellation is checked only between files, so a move in progress completes;
                    // OutputFiles then lists just the files moved so far.
                    if (token.IsCancellationRequested)
                    {
                        result = ProcessRunResult.UserTerminated;
                        break;
                    }

                    var inputFilename = SettingsModel.InputFiles.ElementAt(i);
                    // Assumes OutputFilenamesUnique holds an entry for every input index; a
                    // shorter list throws here.
                    var uniqueFilename = SettingsModel.OutputFilenamesUnique[i];
                    var fullOutputFilename = GetFullOutputFilename(inputFilename, uniqueFilename, "ncom");

                    if (string.IsNullOrEmpty(fullOutputFilename))
                    {
                        Logger.Fatal("Full output filename is null or empty!");
                        throw new ArgumentException("Internal error generating full output filename.");
                    }

                    CreateOutputDirectory(fullOutputFilename);

                    // Move the file
                    File.Copy(inputFilename, fullOutputFilename);
                    // Deleting only after Copy returns keeps the source when the copy throws; Copy
                    // without overwrite also throws if the destination already exists.
                    File.Delete(inputFilename);

                    Logger.Debug("File {0} successfully converted", fullOutputFilename);
                    outputFilenames.Add(fullOutputFilename);
                }

                if (result != ProcessRunResult.UserTerminated)
                {
                    result = ProcessRunResult.Success;
                }
            }
            else
            {
                Error = "No files to export!";
                result = ProcessRunResult.Fail;
            }

            OutputFiles = outputFilenames;

            return result;
        }

        /// <summary>
        /// Returns false only when a listed output is missing; every problem found is joined into
        /// error with semicolons. A null or empty list yields true with an empty error.
        /// </summary>
        public bool CheckOutputFiles(out string error)
        {
            var result = true;

            var errorString = string.Empty;

            if (OutputFiles != null && OutputFiles.Count() > 0)
            {
                foreach (var outputFile in OutputFiles)
                {
                    //Check in output file has been created
                    if (File.Exists(outputFile))
                    {
                        //Check file not 0 bytes
                        var fi = new FileInfo(outputFile);
                        if (fi.Length == 0)
                        {
                            if (!string.IsNullOrEmpty(errorString))
                            {
                                errorString += ";";
                            }
                            errorString += $"Output {outputFile} is 0 bytes";
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(errorString))
                        {
                            errorString += ";";
                        }
                        errorString += $"Output {outputFile} does not exist";
                        result = false;
                    }
                }
            }

            error = errorString;
            return result;
        }
    }
}
