/*
 * Disposable logging contract: a numeric level, retain and level-text flags, five severity methods
 * that each take a line plus params arguments, and Bind to attach another ILog.
 */
namespace EvriNix.NavSolve.Common.Interface
{
    public interface ILog : IDisposable
    {
        int LogLevel { get; set; }

        bool RetainLogs { get; set; }

        bool SuppressLevelText { get; set; }

        void Debug(string line, params object[] parameters);
        void Info(string line, params object[] parameters);
        void Warn(string line, params object[] parameters);
        void Error(string line, params object[] parameters);
        void Fatal(string line, params object[] parameters);

        void Bind(ILog logger);
    }

}
