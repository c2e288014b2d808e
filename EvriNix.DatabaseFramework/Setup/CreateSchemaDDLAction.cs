using System.IO;

namespace EvriNix.DatabaseFramework.Setup
{
    /// <summary>
    /// Action that outputs the schema DDL for creating the schema in the target database. Note this signals this schema on your target database
    /// and does not upsert any changes unless command instrcuting the upgrade action. DDL for all tables is placed sequentially in the output file
    /// </summary>
    public class CreateSchemaDDLAction : IDatabaseSetupAction
    {
        /// <summary>
        /// Object to perform logging
        /// </summary>
        protected IDatabaseLogger Logger { get; }

        /// <summary>
        /// Database for which to output the DDL for schema creation
        /// </summary>
        protected IDatabase Database { get; }

        /// <summary>
        /// Connection object for database
        /// </summary>
        protected IDatabaseConnection Connection { get; }

        /// <summary>
        /// Output file for DDL
        /// </summary>
        public string OutputFilename { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logger">Used for logging: if null, logging is not performed and this method returns silently</param>
        /// <param name="database">Database for which to output the DDL for schema creation</param>
        /// <param name="connection">Connection object for database</param>
        /// <param name="outputFilename">Output file for DDL</param>
        public CreateSchemaDDLAction(IDatabaseLogger logger, IDatabase database, IDatabaseConnection connection, string outputFilename)
        {
            Logger = logger;
            Database = database;
            Connection = connection;
            OutputFilename = outputFilename;
        }

        /// <summary>
        /// Performs this action
        /// </summary>
        /// <param name="isUpgrade">Whether to perform as an upgrade (very much system dependent, do not rely on right now)</param>
        /// <returns>Integer indication of success</returns>
        public int Perform(bool isUpgrade)
        {
            // CreateNew refuses a file that exists; that, or a file that cannot be created, leaves
            // the stream null.
            FileStream fs = null;
            try
            {
                fs = File.Open(OutputFilename, FileMode.CreateNew, FileAccess.Write, FileShare.Read);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
            }
            if (fs != null)
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    // The DDL is produced for the database named in the connection settings.
                    sw.Write(Database.CreateSchemaDDL(Database.ConnectionParameters.Database, isUpgrade));
                }
                fs.Close();

                Logger?.Info("Output file '{0}' created", OutputFilename);
                return (int)ExitCode.Success;
            }
            else
            {
                Logger?.Error("Output file could not be opened!");
                return (int)ExitCode.FileWriteFailed;
            }
        }
    }
}
