using EvriNix.NavSolve.Common.DataModel;
using EvriNix.NavSolve.Common.Interface;
using System;
using System.Collections.Generic;

namespace EvriNix.NavSolve.Common.Utils
{
    /// <summary>
    /// An implementation of ILog that passes each message to the logs it holds. Messages below
    /// LogLevel are not passed on. While RetainLogs is true the entries are kept, so a log bound
    /// later still receives what came before.
    /// </summary>
    /// <seealso cref="EvriNix.NavSolve.Common.Interface.ILog" />
    public class BaseLogger : ILog, IDisposable
    {
        private readonly List<ILog> _Logs = new List<ILog>();
        private readonly List<LogEntry> _Entries = new List<LogEntry>();
        private readonly object _Lock = new object();
        private bool _RetainLogs = true;
        private bool disposedValue;

        /// <summary>
        /// Gets or sets the log level; starts at 1 so everything is passed on.
        /// </summary>
        public int LogLevel { get; set; } = 1;

        /// <summary>
        /// Gets or sets a value indicating whether to suppress level text in log entries.
        /// </summary>
        public bool SuppressLevelText { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to keep the log entries for logs bound later.
        /// Setting it false drops the entries kept so far.
        /// </summary>
        public bool RetainLogs
        {
            get => _RetainLogs;
            set
            {
                lock (_Lock)
                {
                    _RetainLogs = value;
                    if (!value)
                    {
                        _Entries.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseLogger" /> class.
        /// </summary>
        /// <param name="logs">The logs to pass messages to.</param>
        public BaseLogger(ILog[] logs)
        {
            _Logs.AddRange(logs);
        }

        /// <summary>
        /// Passes one entry to a log.
        /// </summary>
        private static void Write(ILog log, LogEntry entry)
        {
            switch (entry.Level)
            {
                case 1:
                    log.Debug(entry.Line, entry.Parameters);
                    break;
                case 2:
                    log.Info(entry.Line, entry.Parameters);
                    break;
                case 3:
                    log.Warn(entry.Line, entry.Parameters);
                    break;
                case 4:
                    log.Error(entry.Line, entry.Parameters);
                    break;
                case 5:
                    log.Fatal(entry.Line, entry.Parameters);
                    break;
            }
        }

        /// <summary>
        /// Logs a message.
        /// </summary>
        /// <param name="level">The log level of the message.</param>
        /// <param name="line">The message containing format definitions.</param>
        /// <param name="parameters">The parameters of the message.</param>
        private void Log(int level, string line, params object[] parameters)
        {
            LogEntry entry = new LogEntry(level, line, parameters);
            lock (_Lock)
            {
                if (_RetainLogs)
                {
                    _Entries.Add(entry);
                }

                if (level >= LogLevel)
                {
                    foreach (ILog log in _Logs)
                    {
                        Write(log, entry);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a log; it first receives the entries kept so far.
        /// </summary>
        public void Bind(ILog logger)
        {
            lock (_Lock)
            {
                foreach (LogEntry entry in _Entries)
                {
                    if (entry.Level >= LogLevel)
                    {
                        Write(logger, entry);
                    }
                }
                _Logs.Add(logger);
            }
        }

        /// <summary>
        /// Logs a debug message.
        /// </summary>
        public void Debug(string line, params object[] parameters)
        {
            Log(1, line, parameters);
        }

        /// <summary>
        /// Logs an info message.
        /// </summary>
        public void Info(string line, params object[] parameters)
        {
            Log(2, line, parameters);
        }

        /// <summary>
        /// Logs a warning message.
        /// </summary>
        public void Warn(string line, params object[] parameters)
        {
            Log(3, line, parameters);
        }

        /// <summary>
        /// Logs an error message.
        /// </summary>
        public void Error(string line, params object[] parameters)
        {
            Log(4, line, parameters);
        }

        /// <summary>
        /// Logs a fatal message.
        /// </summary>
        public void Fatal(string line, params object[] parameters)
        {
            Log(5, line, parameters);
        }

        #region IDisposable Support

        /// <summary>
        /// Dispose the object and the logs it holds.
        /// </summary>
        /// <param name="disposing">true if managed objects are to be disposed, otherwise false.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    lock (_Lock)
                    {
                        // Messages logged after this go nowhere.
                        foreach (ILog log in _Logs)
                        {
                            log.Dispose();
                        }
                        _Logs.Clear();
                        _Entries.Clear();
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
