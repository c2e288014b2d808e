/*
 * Runs one command-line NAVsolve batch on the worker thread provided by BaseConsoleApplication.
 * RunInternal logs a banner and parses the arguments. It returns early with a command-line error
 * code, or prints the version line or usage. Otherwise it binds an optional file log, configures
 * the base station database connection and runs a BatchProcess with the shared cancellation token,
 * returning that result. Banner builds either the full start-up text or just the version line,
 * from PublicVersion and the entry assembly's informational version.
 */
using EvriNix.NavSolve.Common.Enums;
using EvriNix.NavSolve.Common.Interface;
using EvriNix.NavSolve.Common.Processes;
using EvriNix.NavSolve.Common.Utils;
using EvriNix.NavSolve.Common.XPlatform;
using EvriNix.DatabaseFramework.SQLite;
using EvriNix.DatabaseFramework;
using System;
using System.Diagnostics;
using System.Reflection;
 
namespace NAVsolveNetCore
{
    public class NAVSolveCmdApplication : BaseConsoleApplication
    {
        #region Private Methods

        /// <summary>
        /// Uses only major, minor and build: version 2.3.14 with devId "abc" gives "Version ID:
        /// 2.3.14, Development ID: abc".
        /// </summary>
        private string VersionFullString(System.Version version, string devId)
        {// Used for creating the version line of the banner.
            return string.Format("Version ID: {0}.{1}.{2}, Development ID: {3}", version.Major, version.Minor, version.Build, devId);
        }

        private string MainBanner(System.Version version, string devId)
        {// Create the banner that will appear when the program starts
            int stringLength = 70;
            string topLine = "CONTOSO NAVIGATION SYSTEMS";
            // Centres the title in a 70-character dash line. The 26-character title is left-padded
            // to 26 + (70 - 26) / 2 = 48 characters, then right-padded to 70, giving 22 dashes on
            // each side.
            string lineOne = topLine.PadLeft(topLine.Length + ((stringLength - topLine.Length) / 2), '-').PadRight(stringLength, '-');
            string lineTwo = string.Concat("|  NAVsolve Command-Line Utility".PadRight(stringLength - 1, ' '), "|\n");
            // Box lines are padded to 69 characters and closed with '|' to end at column 70. A
            // longer version text is not cut.
            string lineThree = string.Format("|  {0}", VersionFullString(version, devId));
            string lineFour = string.Empty.PadRight(stringLength, '-');

            return "\n" +
                    lineOne + "\n" +
                    lineTwo +
                    lineThree.PadRight(stringLength - 1, ' ') + "|\n" +
                    lineFour + "\n\n";
        }

        private string Banner(bool versionOnly)
        {// Work out how to show the banner, and return correct banner
            Assembly assemblyInfo = Assembly.GetEntryAssembly();

            // Get version number from assembly
            System.Version version = PublicVersion.Version;

            // Parse out the release version
            string releaseVersion = string.Empty;
            try
            {
                // If the entry assembly has no informational version attribute, the indexing
                // throws and the development ID stays empty.
                releaseVersion = (assemblyInfo.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false)[0] as AssemblyInformationalVersionAttribute).InformationalVersion;
            }
            catch (Exception)
            {
                // Didn't find a version attribute
            }

            if (versionOnly)
            {
                return VersionFullString(version, releaseVersion);
            }
            else
            {
                return MainBanner(version, releaseVersion) +
                        "The software is protected by copyright of Contoso Navigation Systems at contoso-nav.example. © 2008 - 2019, Contoso Navigation Systems.\n\n" +
                        "Unauthorised use, copying or distribution is not permitted.\n\n" +
                        "Any redistribution of the software must reproduce the above copyright notices, " +
                            "this list of conditions and the following disclaimer in the documentation and/or other materials provided with the distribution\n\n" +
                        "None of the names of the Xiph.org Foundation and The Essential GNSS Project, nor the names of their contributors " +
                            "may be used to endorse or promote this product or products using this software without specific prior written permission.\n\n" +
                        "The software is provided by the copyright holders and contributors “as is” and any express or implied warranties, " +
                            "including, but not limited to, the implied warranties of merchantability and fitness for a particular purpose are disclaimed. " +
                            "In no event shall the copyright holders or contributors be liable for any direct, indirect, incidental, special, " +
                            "exemplary, or consequential damages (including, but not limited to, procurement of substitute goods or services; loss of use, data, or profits; " +
                            "or business interruption) however caused and on any theory of liability, whether in contract, strict liability, " +
                            "or tort (including negligence or otherwise) arising in any way out of the use of this software, " +
                            "even if advised of the possibility of such damage.\n\n";
            }
        }
        #endregion Private Methods
        #region Protected Properties

        /// <summary>
        /// Codes the base class stores when the process is killed or an exception goes unhandled.
        /// </summary>
        protected override int ProcessKilledReturnCode => BatchReturnCodes.ProcessKilled;

        protected override int UnhandledExceptionReturnCode => BatchReturnCodes.UnhandledException;
        #endregion Protected Properties
        #region Public Constructors

        public NAVSolveCmdApplication(ILog logger) : base(logger)
        {
        }
        #endregion Public Constructors
        #region Protected Methods

        /// <summary>
        /// Command-Line entry point.
        /// </summary>
        protected override int RunInternal(string[] args)
        {
            // Shows our banner message
            Logging.Info(Banner(false));

            // Started before parsing and handed to BatchProcess, so the batch timings count from
            // this point.
            Stopwatch startTime = new Stopwatch();
            startTime.Start();

            Logging.Debug("Time - All times mentioned are since start of the application.");
            Logging.Debug("Time - {0}ms: Start of Application.", startTime.ElapsedMilliseconds);

            // Parse our inputs
            CommandLineParser parser = new CommandLineParser(Logging, args);

            // Run returns this method's result, not the ReturnCode property, which the base
            // class's kill and exception handlers also write.
            ReturnCode = BatchReturnCodes.Success;
            if (!parser.Parse())
            {
                Logging.Fatal("Error parsing command-line: {0}", parser.Error);
                System.Console.Out.Write(parser.Usage());
                ReturnCode = BatchReturnCodes.CommandLineError;
                return ReturnCode;
            }

            // These early returns mean Settings, left unset by parsing in these cases, is never
            // read.
            if (parser.VersionCalled)
            {
                System.Console.Out.Write(Banner(true));
                ReturnCode = BatchReturnCodes.Success;
                return ReturnCode;
            }

            if (parser.HelpCalled)
            {
                System.Console.Out.Write(parser.Usage());
                ReturnCode = BatchReturnCodes.Success;
                return ReturnCode;
            }


            // Setup logging to a file if needed
            if (!string.IsNullOrEmpty(parser.Settings.LogFile))
            {
                Logging.Info("File logging enabled.");
                Logging.Bind(new FileLog(parser.Settings.LogFile, 1));
            }

            // Delete all logs so no build up occurs
            Logging.RetainLogs = false;

            Logging.Debug("Time - {0}ms: Arguments parsed - Start of main loop.", startTime.ElapsedMilliseconds);

            // Run NAVsolve batch
            var settings = parser.Settings;
            // Global database settings are assigned before the batch process is created and
            // executed.
            DatabaseFrameworkConfigurator.ConnectionParameters = SQLiteConnectionParameters.Create(Paths.BaseStationDatabase, null);
            DatabaseFrameworkConfigurator.Logger = new DummyDatabaseLogger();
            var batchProcess = new BatchProcess(Logging, settings, startTime);
            // The batch result becomes the exit code. The token is the one that the kill and
            // Ctrl+C handlers cancel.
            return batchProcess.Execute(CancelTokenSource.Token);
        }
        #endregion Protected Methods
    }
}
