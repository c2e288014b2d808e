/*
 * Entry point: wraps one console logger in a BaseLogger, runs the command-line application with
 * it, and returns that application's result as the process exit code. The logger is disposed once
 * the run ends.
 */
using EvriNix.NavSolve.Common.Interface;
using EvriNix.NavSolve.Common.Processes;
using EvriNix.NavSolve.Common.Utils;
using EvriNix.NavSolve.Common.XPlatform;
using EvriNix.DatabaseFramework;
using EvriNix.DatabaseFramework.SQLite;

namespace NAVsolveNetCore
{
    class Program
    {
        #region Private Variables

        private static NAVSolveCmdApplication App;
        private static ILog ConsoleLogging = new ConsoleLog(1, false);

        private static int Main(string[] args)
        {
            int ret = 0;
            using (ILog log = new BaseLogger(new ILog[] { ConsoleLogging }))
            {
                App = new NAVSolveCmdApplication(log);
                ret = App.Run(args);
            }
            return ret;
        }
        #endregion Private Variables
    }
}
