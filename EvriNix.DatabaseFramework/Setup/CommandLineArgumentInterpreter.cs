/*
 * Turns the key/value dictionary built from command-line switches into a single setup action. One
 * pass over the keys fills local source, target, export and output settings and sets at most one
 * of the three action flags. Defaults and the required target fields are then checked, and a
 * target connection and database are built. A source pair is built only for copy. The chosen flag
 * decides whether a copy, DDL-script, schema-execution or export action is returned, and the
 * upgrade flag is passed back through the out parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvriNix.DatabaseFramework.Setup
{
    /// <summary>
    /// Static utility class for converting a collection of command line arguments to a list of instructions
    /// </summary>
    public static class CommandLineArgumentInterpreter
    {
        /// <summary> 
        /// Create a list of instructions to be used programmatically to perform actions on a given database
        /// </summary>
        /// <param name="args">List of recognized command line arguments</param>
        /// <param name="databaseFactory">Used to create instance of IDatabase from connection instance</param>
        /// <param name="isUpgrade">Should the resulting actions be performed as an upgrade (only applicable to certain commands)</param>
        /// <param name="logger">Instance of logger (or null if not available)</param>
        /// <param name="errorList"></param>
        /// <param name="onSqlError"></param>
        /// <returns>Collection of actions that can be called sequentially</returns>
        public static IDatabaseSetupAction InterpretArguments(Dictionary<string, string> args, out bool isUpgrade,
            IDatabaseFactory databaseFactory, IDatabaseLogger logger, SqlErrorEventHandler onSqlError, IEnumerable<string> errorList)
        {
            // Source settings matter only when copy is chosen. An unset type later defaults to
            // SqlServer, and an unset port stays 0.
            string srcType = string.Empty;
            string srcHost = string.Empty;
            string srcInstance = string.Empty;
            int srcPort = 0;
            string srcDatabase = string.Empty;
            string srcUserId = string.Empty;
            string srcPassword = string.Empty;

            string targetType = string.Empty;
            string targetHost = string.Empty;
            string targetInstance = string.Empty;
            int targetPort = 0;
            string targetDatabase = string.Empty;
            string targetUserId = string.Empty;
            string targetPassword = string.Empty;

            // Export settings; an exportId of 0 counts as unset and is rejected when export is
            // chosen.
            string exportTable = string.Empty;
            int exportId = 0;

            string outputFilename = string.Empty;

            // Action flags are set by the key alone, so any value given after '=' for these keys
            // is ignored.
            bool upgrade = false;
            bool schemaCheck = false;
            bool copy = false;
            bool export = false;

            // Keys are matched exactly as given, so case matters. Any key not listed below throws
            // instead of being skipped.
            foreach (string param in args.Keys.ToList())
            {
                string val = args[param];
                if (param == "schemacheck")
                {
                    // Exclusivity is checked as each flag arrives. With schemacheck and copy both
                    // present, whichever key the dictionary yields second is the one that throws.
                    if (copy || export)
                    {
                        throw new ArgumentException("Arguments can only contain one of: schemacheck, copy, export");
                    }

                    schemaCheck = true;
                }
                else if (param == "copy")
                {
                    if (schemaCheck || export)
                    {
                        throw new ArgumentException("Arguments can only contain one of: schemacheck, copy, export");
                    }

                    copy = true;
                }
                else if (param == "export")
                {
                    if (copy || schemaCheck)
                    {
                        throw new ArgumentException("Arguments can only contain one of: schemacheck, copy, export");
                    }

                    export = true;
                }
                else if (param == "upgrade")
                {
                    upgrade = true;
                }
                else if (param == "t_tgt")
                {
                    targetType = val;
                }
                else if (param == "h_tgt")
                {
                    targetHost = val;
                }
                else if (param == "i_tgt")
                {
                    targetInstance = val;
                }
                else if (param == "p_tgt")
                {
                    // A port that fails to parse aborts the whole interpretation rather than
                    // falling back to 0.
                    if (!int.TryParse(val, out targetPort))
                    {
                        throw new ArgumentException("Port should be numeric!");
                    }
                }
                else if (param == "d_tgt")
                {
                    targetDatabase = val;
                }
                else if (param == "u_tgt")
                {
                    targetUserId = val;
                }
                else if (param == "pwd_tgt")
                {
                    targetPassword = val;
                }
                else if (param == "t_src")
                {
                    srcType = val;
                }
                else if (param == "h_src")
                {
                    srcHost = val;
                }
                else if (param == "i_src")
                {
                    srcInstance = val;
                }
                else if (param == "p_src")
                {
                    if (!int.TryParse(val, out srcPort))
                    {
                        throw new ArgumentException("Port should be numeric!");
                    }
                }
                else if (param == "d_src")
                {
                    srcDatabase = val;
                }
                else if (param == "u_src")
                {
                    srcUserId = val;
                }
                else if (param == "pwd_src")
                {
                    srcPassword = val;
                }
                else if (param == "o")
                {
                    outputFilename = val;
                }
                else if (param == "export_table")
                {
                    exportTable = val;
                }
                else if (param == "export_id")
                {
                    if (!int.TryParse(val, out exportId))
                    {
                        throw new ArgumentException("Invalid export_id argument: expecting numeric");
                    }
                }
                else
                {
                    throw new ArgumentException(string.Format("Unrecognized parameter: {0}", param));
                }
            }

            // Defaulting runs before validation, so a missing type is treated as SqlServer, which
            // then requires a host and an instance.
            if (string.IsNullOrEmpty(targetType))
            {
                targetType = SupportedDatabaseTypes.SqlServer;
            }
            if (string.IsNullOrEmpty(srcType))
            {
                srcType = SupportedDatabaseTypes.SqlServer;
            }

            // SQLite is exempt from the host and instance checks. For example, t_tgt=SQLite with
            // only d_tgt passes them, while the same arguments without t_tgt fail here on the
            // host.
            if (string.IsNullOrEmpty(targetHost) && targetType != SupportedDatabaseTypes.SQLite)
            {
                throw new ArgumentException("Target Hostname must be specified!");
            }

            if (string.IsNullOrEmpty(targetInstance) && targetType != SupportedDatabaseTypes.SQLite)
            {
                throw new ArgumentException("Target Instance must be specified!");
            }

            // Target checks run before the action flags are looked at. A command line with no
            // action and no target database therefore reports the missing database, not the
            // missing action.
            if (string.IsNullOrEmpty(targetDatabase))
            {
                throw new ArgumentException("Target Database name must be specified!");
            }

            if (copy || schemaCheck || export)
            {
                // The target connection is created before any source or export argument is
                // validated, so an ArgumentException thrown further down comes after this
                // connection already exists.
                IDatabaseConnection targetConnection = DatabaseConnectionFactory.Create(new ConnectionParams(targetType, targetHost, targetInstance, targetPort, targetDatabase, targetUserId, targetPassword), logger, onSqlError);
                if (!copy)
                {
                    // set 'IgnoreMissingObjects' to true on the target connection since we are only dealing with the schema, we don't need the data
                    targetConnection.IgnoreMissingObjects = true;
                }
                // The source connection and database stay null for schemacheck and export; only
                // CopySchemaDataAction receives them.
                IDatabaseConnection srcConnection = null;
                IDatabase targetDb = databaseFactory.Create(targetConnection);
                IDatabase srcDb = null;

                if (copy)
                {
                    // Source host, instance and database are validated only on the copy path, with
                    // the same SQLite exemption as the target.
                    if (string.IsNullOrEmpty(srcHost) && srcType != SupportedDatabaseTypes.SQLite)
                    {
                        throw new ArgumentException("Source Hostname must be specified!");
                    }

                    if (string.IsNullOrEmpty(srcInstance) && srcType != SupportedDatabaseTypes.SQLite)
                    {
                        throw new ArgumentException("Source Instance must be specified!");
                    }

                    if (string.IsNullOrEmpty(srcDatabase))
                    {
                        throw new ArgumentException("Source Database name must be specified!");
                    }

                    // The source connection shares the logger and SQL error handler with the
                    // target, so errors from both databases reach the same handlers.
                    srcConnection = DatabaseConnectionFactory.Create(new ConnectionParams(srcType, srcHost, srcInstance, srcPort, srcDatabase, srcUserId, srcPassword), logger, onSqlError);
                    srcDb = databaseFactory.Create(srcConnection);
                }

                // isUpgrade is assigned only here, and every path that skips this line throws
                // before returning.
                isUpgrade = upgrade;

                if (copy)
                {
                    // For copy, outputFilename selects scripting DML to a file instead of
                    // inserting into the target; an empty value means a direct copy inside a
                    // target transaction.
                    return new CopySchemaDataAction(logger, srcDb, targetDb, targetConnection, outputFilename);
                }

                if (schemaCheck)
                {
                    // The same o key switches schemacheck between writing DDL to a file and
                    // executing it on the target. In the second case, errorList is handed on for
                    // reporting failed commands.
                    if (!string.IsNullOrEmpty(outputFilename))
                    {
                        return new CreateSchemaDDLAction(logger, targetDb, targetConnection, outputFilename);
                    }

                    return new CreateSchemaTablesAction(logger, targetDb, targetConnection, errorList);
                }

                if (export)
                {
                    // Export reads from the database described by the target settings, not the
                    // source ones. Its table, id and output file are checked only after the target
                    // connection and database already exist.
                    if (string.IsNullOrEmpty(exportTable))
                    {
                        throw new ArgumentException("Export Table must be specified!");
                    }
                    if (exportId == 0)
                    {
                        throw new ArgumentException("Export Table must be specified!");
                    }
                    if (string.IsNullOrEmpty(outputFilename))
                    {
                        throw new ArgumentException("Output filename must be specified!");
                    }

                    // The action looks up the type by this table name when it is performed, so an
                    // unknown table is reported through its exit code, not by an exception here.
                    return new ExportObjectAction(targetDb, exportTable, exportId, outputFilename);
                }
            }
            else
            {
                // Reached when none of schemacheck, copy or export was given, after the target
                // arguments have already passed validation.
                throw new ArgumentException("No action specified: copy, chemacheck or export must be specified!");
            }

            throw new ArgumentException("No action specified: copy, chemacheck or export must be specified!");
        }
    }
}
