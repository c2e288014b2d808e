/*
 * Runs one outside program per call on a thread-pool task and reports its lines and its end
 * through events. RunAsync sets the running flag and hands off to Execute. Execute builds the
 * start info, routes both output streams to OnLine, starts the program and blocks until it exits.
 * Every stdout and stderr line goes into one shared buffer, which is passed whole to the success
 * or crash event. The process field is shared with Kill, so cancellation and Dispose reach
 * whichever program is current; Execute's finally clears it and the running flag.
 */
using System.Diagnostics;
using System.Text;
using EvriNix.Blended.NetCore.Enums;

namespace EvriNix.Blended.NetCore.Utils
{
    /// <summary>
    /// Runs an outside program once per RunAsync call. Set WorkingFolder and Arguments first, then
    /// poll Running. A non-zero exit code is reported as a crash. Dispose ends a program that is
    /// still running; the executor can be run again afterwards.
    /// </summary>
    public class ProcessExecutor : IDisposable
    {
        public event ProcessOutputEvent OnProcessStdOutEvent;
        public event ProcessOutputEvent OnProcessStdErrEvent;
        public event ProcessExitEvent OnProcessSuccessEvent;
        public event ProcessExitEvent OnProcessCrashEvent;
        public event LogEvent OnLogEvent;

        public string ProcessName { get; }
        public string WorkingFolder { get; set; }
        public IEnumerable<string> Arguments { get; set; }
        public bool Running => running;

        private readonly string processPath;
        private readonly bool redirectStandardOutput;
        private readonly bool redirectStandardError;
        private readonly bool createNoWindow;
        /// <summary>
        /// Volatile because the worker task writes it while callers polling Running read it from
        /// other threads.
        /// </summary>
        private volatile bool running;
        private Process process;

        public ProcessExecutor(string path, bool redirectStandardOutput, bool redirectStandardError, bool createNoWindow)
        {
            processPath = path;
            ProcessName = Path.GetFileNameWithoutExtension(path);
            this.redirectStandardOutput = redirectStandardOutput;
            this.redirectStandardError = redirectStandardError;
            this.createNoWindow = createNoWindow;
            WorkingFolder = string.Empty;
            Arguments = new List<string>();
        }

        /// <summary>
        /// Returns at once; Running is true from the call until the program has ended. Cancelling
        /// the token kills the program and its children.
        /// </summary>
        public Task RunAsync(CancellationToken token)
        {
            // Set before Task.Run so that a poll straight after this call already sees true, even
            // before the task has begun.
            running = true;
            return Task.Run(() => Execute(token));
        }

        private void Execute(CancellationToken token)
        {
            StringBuilder output = new StringBuilder();
            try
            {
                ProcessStartInfo info = new ProcessStartInfo(processPath)
                {
                    WorkingDirectory = WorkingFolder,
                    UseShellExecute = false,
                    RedirectStandardOutput = redirectStandardOutput,
                    RedirectStandardError = redirectStandardError,
                    CreateNoWindow = createNoWindow
                };
                // ArgumentList passes each entry as its own argument and quotes it as needed, so a
                // space inside one entry does not split it.
                foreach (string argument in Arguments)
                {
                    info.ArgumentList.Add(argument);
                }

                process = new Process { StartInfo = info };
                // The two handlers can run at the same time on different threads, which is why
                // OnLine locks the shared buffer.
                process.OutputDataReceived += (s, e) => OnLine(e.Data, output, OnProcessStdOutEvent);
                process.ErrorDataReceived += (s, e) => OnLine(e.Data, output, OnProcessStdErrEvent);
                OnLogEvent?.Invoke(ProcessName, LogLevel.Debug, string.Format("Starting {0} {1}", processPath, string.Join(" ", info.ArgumentList)));
                process.Start();
                if (redirectStandardOutput)
                {
                    // Reading starts only for streams that were redirected, because
                    // BeginOutputReadLine throws on a stream that is not redirected.
                    process.BeginOutputReadLine();
                }
                if (redirectStandardError)
                {
                    process.BeginErrorReadLine();
                }

                // If the token is already cancelled, Register runs Kill at once. Disposing the
                // registration after the exit stops a later cancel from calling Kill.
                using (token.Register(Kill))
                {
                    process.WaitForExit();
                }

                int returnCode = process.ExitCode;
                // For example, exit code 0 raises the success event, while exit code 3 raises the
                // crash event with 3 and the collected output.
                if (returnCode == 0)
                {
                    OnProcessSuccessEvent?.Invoke(ProcessName, returnCode, output.ToString());
                }
                else
                {
                    OnProcessCrashEvent?.Invoke(ProcessName, returnCode, output.ToString());
                }
            }
            catch (Exception e)
            {
                OnLogEvent?.Invoke(ProcessName, LogLevel.Error, string.Format("Error running {0}: {1}", processPath, e.Message));
                // Here -1 marks a failure to start or run the program, and the exception message
                // takes the place of the program's output.
                OnProcessCrashEvent?.Invoke(ProcessName, -1, e.Message);
            }
            finally
            {
                // This runs on every path, so Running turns false only after the success or crash
                // event has fired.
                process?.Dispose();
                process = null;
                running = false;
            }
        }

        private void OnLine(string line, StringBuilder output, ProcessOutputEvent handler)
        {
            // A null line marks the end of that stream, so it is not recorded.
            if (line != null)
            {
                lock (output)
                {
                    output.AppendLine(line);
                }
                handler?.Invoke(ProcessName, line);
            }
        }

        private void Kill()
        {
            try
            {
                // The argument true kills the whole tree of child processes. When no program is
                // running the field is null and nothing happens.
                process?.Kill(true);
            }
            catch (Exception e)
            {
                OnLogEvent?.Invoke(ProcessName, LogLevel.Warn, string.Format("Could not stop {0}: {1}", processPath, e.Message));
            }
        }

        public void Dispose()
        {
            Kill();
        }
    }
}
