using EvriNix.Blended.NetCore.Enums;
using EvriNix.Blended.NetCore.Interface;
using EvriNix.NavSolve.Common.Interface;
using System;

namespace EvriNix.NavSolve.Common.Utils
{
    /// <summary>
    /// Wrapper around an BlendedProcess object which logs the output of the process using a logger.
    /// </summary>
    public class BlendedProcessWrapper : IDisposable
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="BlendedProcessWrapper"/>.
        /// </summary>
        /// <param name="logger">Logger to log all process messages with</param>
        /// <param name="process">Blended Process Object</param>
        public BlendedProcessWrapper(ILog logger, IBlendedProcess process)
        {
            Logger = logger;
            Process = process;
            // Subscribing lets the process hold a reference to this wrapper until Dispose removes
            // the handler. The process itself is never disposed here.
            Process.LogReceived += Process_LogReceived;
        }

        public ILog Logger { get; }

        public IBlendedProcess Process { get; }

        private void Process_LogReceived(string process, LogLevel logLevel, string message)
        {
            // Levels not listed below are dropped without being logged. The process name is not
            // included in the output.
            switch (logLevel)
            {
                case LogLevel.Debug:
                    // The engine text is passed as an argument to "{0}", so braces inside it are
                    // not read as format items.
                    Logger.Debug("{0}", message);
                    break;

                case LogLevel.Info:
                    Logger.Info("{0}", message);
                    break;

                case LogLevel.Warn:
                    Logger.Warn("{0}", message);
                    break;

                case LogLevel.Error:
                    Logger.Error("{0}", message);
                    break;

                case LogLevel.Fatal:
                    Logger.Fatal("{0}", message);
                    break;
            }
        }

        #region IDisposable Support

        private bool disposedValue;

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
                    if (Process != null)
                    {
                        // Detaching the handler stops the process from calling into this wrapper
                        // after disposal. The process stays usable by its owner.
                        Process.LogReceived -= Process_LogReceived;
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
