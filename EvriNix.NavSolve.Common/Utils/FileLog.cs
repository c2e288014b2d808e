using EvriNix.NavSolve.Common.Interface;
using System;
using System.IO;

namespace EvriNix.NavSolve.Common.Utils
{
    /// <summary>
    /// An implementation of ILog that writes the log information to a file. This
    /// is used to provide logging from sub-processes used within the application.
    /// </summary>
    /// <seealso cref="EvriNix.NavSolve.Common.Interface.ILog" />
    public class FileLog : ILog, IDisposable
    {
        private int _WritesSinceLastFlush { get; set; }

        /// <summary>
        /// Gets or sets the log level.
        /// </summary>
        /// <value>
        /// The log level.
        /// </value>
        public int LogLevel { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to suppress level text in log entries.
        /// </summary>
        /// <value>
        ///   <c>true</c> to suppress level text; otherwise, <c>false</c>.
        /// </value>
        public bool SuppressLevelText { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to retain log files between runs.
        /// </summary>
        /// <value>
        ///   <c>true</c> to retain log files; otherwise, <c>false</c> to overwrite existing log files.
        /// </value>
        public bool RetainLogs { get; set; }

        /// <summary>
        /// Gets or sets how often to flush the log file to disk. (WriteLine calls between flushes).
        /// </summary>
        public int FlushFrequency { get; set; }

        /// <summary>
        /// The log level strings
        /// </summary>
        private readonly string[] LogLevelStrings =
        {
            "DEBUG",
            "INFO",
            "WARNING",
            "ERROR",
            "FATAL"
        };

        #region File Stream Handling

        private FileStream _FileStream;
        private TextWriter _Writer;
        private bool disposedValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileLog" /> class.
        /// </summary>
        /// <param name="fileName">Name of the file to write log messages to.</param>
        /// <param name="flushFrequency">Number of WriteLine calls between flushes.</param>
        public FileLog(string fileName, int flushFrequency = 10)
        {
            FlushFrequency = flushFrequency;

            // Deleting first means each session starts with an empty file rather than appending to
            // an earlier one.
            if (File.Exists(fileName))
                File.Delete(fileName);

            // FileShare.Read lets other processes read the log while this session holds it open
            // for writing.
            _FileStream = File.Open(fileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read);
            _Writer = new StreamWriter(_FileStream);

            string sessionMessage = $" New Session Log: {DateTime.Now} ";
            // The dashed rule is two characters wider than the session line, e.g. a 35-character
            // message gives 37 dashes. These heading lines are not counted towards the flush
            // interval.
            string heading = string.Empty.PadRight(sessionMessage.Length + 2, '-');
            _Writer.WriteLine(heading);
            _Writer.WriteLine(sessionMessage);
            _Writer.WriteLine(heading);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileLog" /> class that writes to an open
        /// writer, such as the console, with no session heading.
        /// </summary>
        /// <param name="writer">The writer to write log messages to.</param>
        protected FileLog(TextWriter writer)
        {
            _Writer = writer;
        }

        #endregion File Stream Handling

        /// <summary>
        /// Logs a message.
        /// </summary>
        /// <param name="level">The log level of the message.</param>
        /// <param name="line">The message containing format definitions.</param>
        /// <param name="parameters">The parameters of the message.</param>
        private void Log(int level, string line, params object[] parameters)
        {
            // Levels are 1-based (1 Debug to 5 Fatal), so the text is found at index level-1.
            // Messages below LogLevel or above 5 are dropped: a LogLevel of 1 or less passes
            // everything, and 6 passes nothing. After Dispose the null writer also blocks writing.
            if (level >= LogLevel && level <= LogLevelStrings.Length && _Writer != null)
            {
                // The line is always run through string.Format, even with no parameters. Literal
                // braces in it must be escaped or a FormatException is thrown.
                _Writer.WriteLine("{0}{1}", SuppressLevelText ? string.Empty : LogLevelStrings[level - 1] + ": ", string.Format(line, parameters));
                _WritesSinceLastFlush++;

                // The flush runs only once the count exceeds FlushFrequency. With the default of
                // 10 that is every 11th message. A value of 0 or less disables counted flushes, so
                // data reaches disk only when the buffer fills or on Dispose.
                if (FlushFrequency > 0 && _WritesSinceLastFlush > FlushFrequency)
                {
                    _Writer.Flush();
                    _WritesSinceLastFlush = 0;
                }
            }
        }

        /// <summary>
        /// Bind this plug-in Log to another plug-in Log so a single log is used for all plug-ins.
        /// </summary>
        public void Bind(ILog logger)
        {
            // This always throws, so callers must not try to bind a FileLog to another log.
            throw new NotImplementedException("FileLog does not support event subscription.");
        }

        /// <summary>
        /// Logs a debug message.
        /// </summary>
        /// <param name="line">The message containing format definitions.</param>
        /// <param name="parameters">The parameters to substitute into the message.</param>
        public void Debug(string line, params object[] parameters)
        {
            Log(1, line, parameters);
        }

        /// <summary>
        /// Logs an info message.
        /// </summary>
        /// <param name="line">The message containing format definitions.</param>
        /// <param name="parameters">The parameters to substitute into the message.</param>
        public void Info(string line, params object[] parameters)
        {
            Log(2, line, parameters);
        }

        /// <summary>
        /// Logs a warning message.
        /// </summary>
        /// <param name="line">The message containing format definitions.</param>
        /// <param name="parameters">The parameters to substitute into the message.</param>
        public void Warn(string line, params object[] parameters)
        {
            Log(3, line, parameters);
        }

        /// <summary>
        /// Logs an error message.
        /// </summary>
        /// <param name="line">The message containing format definitions.</param>
        /// <param name="parameters">The parameters to substitute into the message.</param>
        public void Error(string line, params object[] parameters)
        {
            Log(4, line, parameters);
        }

        /// <summary>
        /// Logs a fatal message.
        /// </summary>
        /// <param name="line">The message containing format definitions.</param>
        /// <param name="parameters">The parameters to substitute into the message.</param>
        public void Fatal(string line, params object[] parameters)
        {
            Log(5, line, parameters);
        }

        #region IDisposable Support

        /// <summary>
        /// Dispose the object.
        /// </summary>
        /// <param name="disposing">true if managed objects are to be disposed, otherwise false.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // dispose managed state
                    if (_Writer != null)
                    {
                        // The writer is disposed before the stream so its buffered text is flushed
                        // into the still-open stream.
                        _Writer.Dispose();
                        _Writer = null;
                    }
                    if (_FileStream != null)
                    {
                        _FileStream.Dispose();
                        _FileStream = null;
                    }
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Dispose of the object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Support
    }
}
