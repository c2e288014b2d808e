/*
 * Base class for running the external Blended executable on one input file. Run copies the input
 * into CurrentWorkingFolder, calls the subclass Preprocess, then passes the subclass's
 * GetArguments to a fresh ProcessExecutor and blocks until it stops. Executor events are relayed
 * to LogReceived, and the crash and stderr handlers set Crashed and Error, which decide the
 * result. CheckOutputFiles then asks the subclass for the expected output paths and checks each
 * one. Dispose detaches the handlers and releases the executor.
 */
#nullable enable annotations
using EvriNix.Blended.NetCore.Enums;
using EvriNix.Blended.NetCore.Interface;
using EvriNix.Blended.NetCore.Utils;

namespace EvriNix.Blended.NetCore.Processes
{
    public abstract class AbstractBlendedProcess : IBlendedProcess
    {
        public event LogEvent? LogReceived;

        public string BlendedPath { get; }
        public string InputRDFile { get; }
        public string InputRDFileNameUnique { get; set; }
        public string Error { get; protected set; }
        public IEnumerable<string> OutputFiles { get; private set; }
        /// <summary>
        /// Must be set before Run, because both the copy target and the executor's working folder
        /// come from it; if it is left empty, Path.Combine yields the bare file name, which
        /// resolves against the current directory.
        /// </summary>
        public string CurrentWorkingFolder { get; set; }
        protected ProcessExecutor Executor { get; private set; }
        /// <summary>
        /// The input name without folder or extension, e.g. "C:\data\drive1.rd3" gives "drive1";
        /// subclasses use it to build Blended arguments and expected output names.
        /// </summary>
        public string FileSpec { get; }

        /// <summary>
        /// A new list is built on each access, so changes a caller makes to the returned list are
        /// not kept.
        /// </summary>
        protected List<string> ConfigFileExtensions =>
            new()
            {
                ".ata",
                ".att",
                ".fwcfg",
                ".gap",
                ".gpa",
                ".hwcfg",
                ".lrf",
                ".lva",
                ".nsa",
                ".nsp",
                ".nsva",
                ".nsvp",
                ".wsp",
                ".wsa",
                ".vat",
                ".vaa",
                ".seg",
            };

        /// <summary>
        /// Set only by the crash handler during RunBlended, which resets it before each start.
        /// </summary>
        public bool Crashed { get; private set; }

        internal AbstractBlendedProcess(string blendedPath, string inputRDFile)
        {
            BlendedPath = blendedPath;
            InputRDFile = inputRDFile;
            OutputFiles = new List<string>();
            Error = string.Empty;
            InputRDFileNameUnique = string.Empty;
            CurrentWorkingFolder = string.Empty;
            FileSpec = Path.GetFileNameWithoutExtension(inputRDFile);
        }

        /// <summary>
        /// Logs input if handlers are registered
        /// </summary>
        /// <param name="logLevel">Prioritization of message</param>
        /// <param name="messageFormat">Message to log</param>
        /// <param name="objects">Object parameters to replace in messageFormat</param>
        protected void Log(LogLevel logLevel, string messageFormat, params object?[] objects)
        {
            // Executor supplies the process name, so this may only be called once Run has created
            // it; messageFormat is filled through string.Format, so braces in a literal message
            // must be doubled.
            LogReceived?.Invoke(Executor.ProcessName, logLevel, string.Format(messageFormat, objects));
        }

        /// <summary>
        /// Appends four fixed option lines to the end of an existing config file and returns true;
        /// a missing file or any I/O exception is logged as an error and gives false, leaving the
        /// file untouched in the missing case.
        /// </summary>
        protected bool AddGxIxOptions(string configFile)
        {
            try
            {
                if (File.Exists(configFile))
                {
                    using (var fs = File.Open(configFile, FileMode.Append, FileAccess.Write, FileShare.Read))
                    using (var sw = new StreamWriter(fs))
                    {
                        sw.WriteLine("-rcvgpspos_off");
                        sw.WriteLine("-rcvgpsvel_off");
                        sw.WriteLine("-rawgpspos_on");
                        sw.WriteLine("-rawgpsvel_on");
                    }
                    return true;
                }
                LogReceived?.Invoke(Executor.ProcessName, LogLevel.Error, string.Format("Configuration file {0} does not exist!", configFile));
                return false;
            }
            catch (Exception e)
            {
                LogReceived?.Invoke(Executor.ProcessName, LogLevel.Error, string.Format("Error while adding Gx/Ix commands in config file {0}: {1}", configFile, e.Message));
                return false;
            }

        }

        public bool CheckOutputFiles(out string error)
        {
            bool success = true;
            string err = string.Empty;

            // By default it is always .ncom but can be overridden at the implementation level
            OutputFiles = GetExpectedOutputFiles(CurrentWorkingFolder, ".ncom");
            // A null or empty list skips the checks, so the method returns true with an empty
            // error.
            if (OutputFiles != null && OutputFiles.Count() > 0)
            {
                foreach (var file in OutputFiles)
                {
                    if (File.Exists(file))
                    {
                        FileInfo fi = new FileInfo(file);
                        if (fi.Length == 0)
                        {
                            // Messages are joined with ';', e.g. a missing a.ncom and an empty
                            // b.ncom give "Output a.ncom does not exist;Output b.ncom is 0 bytes"
                            // and false.
                            if (!string.IsNullOrEmpty(err))
                            {
                                err += ";";
                            }

                            err += String.Format("Output {0} is 0 bytes", file);
                            success = false;
                        }
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(err))
                        {
                            err += ";";

                        }
                        err += String.Format("Output {0} does not exist", file);
                        success = false;
                    }
                }
            }

            error = err;
            return success;
        }

        public bool Run(CancellationToken token)
        {
            this.Error = string.Empty;
            // A new executor is made on every run, so handlers attached by an earlier RunBlended
            // stay on the previous instance rather than being added twice to this one.
            this.Executor = new ProcessExecutor(BlendedPath, true, true, true);

            // Copy the input RD3 file to the input folder needed by Blended
            string filename = Path.GetFileName(InputRDFile);
            string fullpath = Path.Combine(CurrentWorkingFolder, filename);
            // File.Copy without overwrite throws when the target exists, so any stale copy from an
            // earlier run is removed first. An input already in the working folder is used as it is.
            bool inPlace = Path.GetFullPath(fullpath) == Path.GetFullPath(InputRDFile);
            if (File.Exists(fullpath) && !inPlace)
            {
                File.Delete(fullpath);
            }
            try
            {
                if (!inPlace)
                {
                    File.Copy(InputRDFile, fullpath);
                }
            }
            catch (Exception ex)
            {
                // A copy failure stops the run before Preprocess, with the exception message left
                // in Error.
                this.Error = ex.Message;
                return false;
            }

            bool rcReturn;

            // Call the RC specific preprocess before running blended
            rcReturn = Preprocess(token);

            // If cancellation is requested after a successful Preprocess, Blended is not started
            // and rcReturn stays true.
            if (rcReturn && !token.IsCancellationRequested)
            {
                if (RunBlended(GetArguments(), token))
                {
                    rcReturn = true;
                }
                else
                {
                    rcReturn = false;
                }
            }
            return rcReturn;
        }

        /// <summary>
        /// RC implementation specific preprocessing that must be performed before running Blended
        /// </summary>
        /// <returns>True on success, false on fail. The frame being processed will be skipped on fail.</returns>
        protected abstract bool Preprocess(CancellationToken cancelToken);
        /// <summary>
        /// RC implementation specific blended arguments
        /// </summary>
        /// <returns>The command line arguments needed to be passed to the Blended process</returns>
        protected abstract IEnumerable<string> GetArguments();

        public abstract IEnumerable<string> GetExpectedOutputFiles(string folder, string extension, string appendChar = "");

        /// <summary>
        /// RC implementation specfic run blended
        /// </summary>
        /// <param name="arguments">Command line arguments to pass to the process</param>
        protected bool RunBlended(IEnumerable<string> arguments, CancellationToken token)
        {
            // Handlers are attached before RunAsync so that no crash, exit or output event raised
            // by the starting process is missed.
            Executor.OnProcessCrashEvent += Process_OnCrash;
            Executor.OnProcessSuccessEvent += Process_OnExit;
            Executor.OnProcessStdOutEvent += Process_OnOutput;
            Executor.OnProcessStdErrEvent += Process_OnError;
            Executor.OnLogEvent += Process_OnLog;
            Executor.WorkingFolder = CurrentWorkingFolder;
            Executor.Arguments = arguments;
            bool success = true;
            this.Crashed = false;
            // RunAsync does not block; the loop below polls Running once a second, so returning
            // can take up to a second after the process ends.
            Executor.RunAsync(token);

            while (Executor.Running)
            {
                Thread.Sleep(1000);
            }
            // Only a crash event makes the run fail; stderr output sets Error but leaves the
            // result true.
            success = !this.Crashed;

            return success;
        }

        private void Process_OnLog(string process, LogLevel logLevel, string output)
        {
            LogReceived?.Invoke(process, logLevel, output);
        }

        private void Process_OnCrash(string process, int returnCode, string output)
        {
            this.Crashed = true;
            // A later stderr line can overwrite this message, because Process_OnError also assigns
            // Error.
            this.Error = string.Format("Crashed - return code {0}", returnCode);
            if (!string.IsNullOrEmpty(output))
            {
                LogReceived?.Invoke(process, LogLevel.Warn, string.Format("{0} : Crashed with return code {1}, Output = {2}", process, returnCode, output));
            }
            else
            {
                LogReceived?.Invoke(process, LogLevel.Warn, string.Format("{0} : Crashed with return code {1}", process, returnCode));
            }
        }

        private void Process_OnExit(string process, int returnCode, string output)
        {
            if (!string.IsNullOrEmpty(output))
            {
                LogReceived?.Invoke(process, LogLevel.Debug, string.Format("{0} : Ended with return code {1}, Output = {2}", process, returnCode, output));
            }
            else
            {
                LogReceived?.Invoke(process, LogLevel.Debug, string.Format("{0} : Ended with return code {1}", process, returnCode));
            }
        }

        private void Process_OnOutput(string process, string output)
        {
            LogReceived?.Invoke(process, LogLevel.Debug, string.Format("{0} : {1}", process, output));
        }

        private void Process_OnError(string process, string error)
        {
            LogReceived?.Invoke(process, LogLevel.Warn, string.Format("{0} : {1}", process, error));
            // Error holds only the most recent stderr line, not all of them.
            this.Error = error;
        }

        /// <summary>
        /// With an empty appendChar the prefix becomes a subfolder, e.g. folder "out", prefix
        /// "run", file "a.ncom" give out/run/a.ncom; with appendChar "_" they give out/run_a.ncom.
        /// </summary>
        protected string ComposeFullOutputFilePath(string folder, string prefix, string appendChar, string filename)
        {
            string fullpath = string.Empty;
            if (string.IsNullOrEmpty(appendChar))
            {
                fullpath = Path.Combine(folder, prefix, filename);
            }
            else
            {
                fullpath = Path.Combine(folder, String.Format("{0}{1}{2}", prefix, appendChar, filename));
            }
            return fullpath;
        }

        #region IDisposable Methods
        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Executor is still null when Run was never called, so there is nothing to
                    // detach.
                    if (Executor != null)
                    {
                        Executor.OnProcessCrashEvent -= Process_OnCrash;
                        Executor.OnProcessSuccessEvent -= Process_OnExit;
                        Executor.OnProcessStdOutEvent -= Process_OnOutput;
                        Executor.OnProcessStdErrEvent -= Process_OnError;
                        Executor.OnLogEvent -= Process_OnLog;
                        Executor.Dispose();
                        // Clearing the reference, together with disposedValue, makes repeated
                        // Dispose calls do nothing.
                        Executor = null;
                    }
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
