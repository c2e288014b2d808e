using System;

namespace EvriNix.BaseStationUtilities.NetCore
{
    /// <summary>
    /// Arguments of a log event: a level from 1 (debug) to 5 (fatal) and its message.
    /// </summary>
    public class LogEventArgs : EventArgs
    {
        /// <summary>
        /// The level: 1 debug, 2 information, 3 warning, 4 error, 5 fatal.
        /// </summary>
        public int Level { get; }

        /// <summary>
        /// The message.
        /// </summary>
        public string Message { get; }

        public LogEventArgs(int level, string message)
        {
            Level = level;
            Message = message;
        }
    }
}
