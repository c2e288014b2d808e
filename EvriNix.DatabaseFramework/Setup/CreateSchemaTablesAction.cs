using System.Collections.Generic;
using System.Linq;

namespace EvriNix.DatabaseFramework.Setup
{
    /// <summary>
    /// Action that performs the schema DDL for creating the schema in the target database. Note this signals this schema on your target database
    /// and does not upsert any changes unless command instrcuting the upgrade action. DDL is executed directly against the database and these commands
    /// are not placed in any transaction - if there are any faults in the schema, there is no chance to rollback and reflect what is in the database
    /// </summary>
    public class CreateSchemaTablesAction : IDatabaseSetupAction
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
        /// Error runing some schema DDL
        /// </summary>
        protected IEnumerable<string> Errors { get; }

        /// <summary>
        /// Output file for DDL
        /// </summary>
        public string OutputFilename { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logger">Used for logging: if null, logging is not performed and this method returns silently</param>
        /// <param name="database">Database for which to create the schema</param>
        /// <param name="connection">Connection object for database</param>
        /// <param name="errorList"></param>
        public CreateSchemaTablesAction(IDatabaseLogger logger, IDatabase database, IDatabaseConnection connection, IEnumerable<string> errorList)
        {
            Logger = logger;
            Database = database;
            Connection = connection;
            Errors = errorList;
        }

        /// <summary>
        /// Performs this action
        /// </summary>
        /// <param name="isUpgrade">Whether to perform as an upgrade (very much system dependent, do not rely on right now)</param>
        /// <returns>Integer indication of success</returns>
        public int Perform(bool isUpgrade)
        {
            // Commands run in order with no transaction, so a failure part way leaves earlier
            // commands applied.
            IEnumerable<string> commands = Database.CreateSchemaDDLList(isUpgrade);

            if (commands != null && commands.Count() > 0)
            {
                bool successful = true;
                int success = 0;
                int i = 0;
                List<string> failedCommands = new List<string>();
                foreach (string command in commands)
                {
                    i++;
                    try
                    {
                        if (Connection.ExecuteNonQuery(command))
                        {
                            success++;
                        }
                        else
                        {
                            successful = false;
                            failedCommands.Add(command);
                        }
                    }
                    catch (QueryException e)
                    {
                        // A query exception stops the run at once; only false returns are
                        // collected for the failure report.
                        throw new SchemaCreateException(e.Query, e.Message, e.InnerException);
                    }
                }

                // clear cached catalog snapshot after any DDL is performed :
                // any new tables which are used in FK relationships will not be found in the cached catalog object
                Connection.Catalog.InvalidateCache();
                if (successful)
                {
                    if (Logger != null)
                        Logger.Info("Success: {0} commands executed.", success);
                    
                    return (int)ExitCode.Success;
                }
                else
                {
                    if (Logger != null)
                        Logger.Error("Failed: {0} commands executed, {1} failed", i, failedCommands.Count());
                    
                    for (int j = 0; j < failedCommands.Count(); j++)
                    {
                        if (Logger != null)
                            Logger.Error("Failed: {0}", failedCommands[j]);
                        
                        // Errors are paired with failed commands by position, and only as far as
                        // the error list reaches.
                        if (j < Errors.Count())
                        {
                            if (Logger != null)
                                Logger.Error("Error: {0}", Errors.ElementAt(j));
                        }
                    }
                    
                    return (int)ExitCode.SchemaCreateFailure;
                }
            }
            else
            {
                // An empty or null command list counts as nothing done.
                if (Logger != null)
                    Logger.Fatal("No schema commands generated - exiting...");
                
                return (int)ExitCode.NoActionsPerformed;
            }
        }
    }
}
