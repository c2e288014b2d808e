/*
 * Read-only record of one log message: a numeric level, a text line and its parameters, all fixed
 * by the constructor.
 */
using EvriNix.NavSolve.Common.Enums;

namespace EvriNix.NavSolve.Common.DataModel
{
    public class LogEntry
    {
        public int Level { get; }

        public string Line { get; }

        public object[] Parameters { get; }

        public LogEntry(int level, string line, object[] parameters)
        {
            Level = level;
            Line = line;
            Parameters = parameters;
        }
    }
}
