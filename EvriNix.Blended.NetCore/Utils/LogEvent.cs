/*
 * Declares callback signatures for log messages, process exit codes and process output, each
 * carrying the originating process name.
 */
using EvriNix.Blended.NetCore.Enums;

namespace EvriNix.Blended.NetCore.Utils
{
    public delegate void LogEvent(string process, LogLevel logLevel, string message);
    public delegate void ProcessExitEvent(string process, int returnCode, string output);
    public delegate void ProcessOutputEvent(string process, string output);
}
