/*
 * Logging sink passed to IDatabaseConnection.Instantiate, with one method per severity; each takes
 * a format line plus params arguments, and one Error overload also takes the exception.
 */
using System;

namespace EvriNix.DatabaseFramework {
    public interface IDatabaseLogger {
        void Debug(string logLine, params object[] parameters);
        void Info(string logLine, params object[] parameters);
        void Error(Exception ex, string logLine, params object[] parameters);
        void Error(string logLine, params object[] parameters);
        void Warn(string logLine, params object[] parameters);
        void Fatal(string logLine, params object[] parameters);
    } // IDatabaseLogger
} // namespace EvriNix.DatabaseFramework
