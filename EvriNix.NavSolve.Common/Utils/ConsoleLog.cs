using System;

namespace EvriNix.NavSolve.Common.Utils
{
    /// <summary>
    /// An implementation of ILog that writes the log information to the console, in the same form
    /// as the FileLog.
    /// </summary>
    /// <seealso cref="EvriNix.NavSolve.Common.Interface.ILog" />
    public class ConsoleLog : FileLog
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConsoleLog" /> class.
        /// </summary>
        /// <param name="logLevel">The lowest level of message to show.</param>
        /// <param name="suppressLevelText">The SuppressLevelText value.</param>
        public ConsoleLog(int logLevel, bool suppressLevelText) : base(Console.Out)
        {
            LogLevel = logLevel;
            SuppressLevelText = suppressLevelText;
        }
    }
}
