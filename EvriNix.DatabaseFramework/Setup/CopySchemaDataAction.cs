using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;

namespace EvriNix.DatabaseFramework.Setup
{
    /// <summary>
    /// Action for copying all data (and schema) from a source database to a target database. Note: this action only performs an INSERT - 
    /// it does not perform an upsert - therefore this class is not suitable for bringing two schemas up to date with each other
    /// </summary>
    public class CopySchemaDataAction : IDatabaseSetupAction
    {
        /// <summary>
        /// Object to perform logging
        /// </summary>
        protected IDatabaseLogger Logger { get; }

        /// <summary>
        /// Source database
        /// </summary>
        protected IDatabase SourceDatabase { get; }

        /// <summary>
        /// Target connection
        /// </summary>
        protected IDatabaseConnection TargetConnection { get; }

        /// <summary>
        /// Target database
        /// </summary>
        protected IDatabase TargetDatabase { get; }

        /// <summary>
        /// Optional filename to output DML to instead of performing SQL against database
        /// </summary>
        public string OutputFilename { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logger">Used for logging: if null, logging is not performed and this method returns silently</param>
        /// <param name="srcDatabase">Source database to copy from</param>
        /// <param name="tgtDatabase">Target database to copy to</param>
        /// <param name="tgtConnection">Connection to target database</param>
        /// <param name="outputFilename">If provided, DML is output to this file instead of performing the copy against the target database</param>
        public CopySchemaDataAction(IDatabaseLogger logger, IDatabase srcDatabase, IDatabase tgtDatabase, IDatabaseConnection tgtConnection, string outputFilename)
        {
            Logger = logger;
            SourceDatabase = srcDatabase;
            TargetDatabase = tgtDatabase;
            TargetConnection = tgtConnection;
            OutputFilename = outputFilename;
        }

        /// <summary>
        /// Performs all objects in source database being copied/scripted to the target database
        /// </summary>
        /// <param name="isUpgrade">Whether the action should be performed as an upgrade</param>
        /// <param name="createScript">Whether DML should be created instead of performing a copy</param>
        /// <param name="DDL">Output variable for DDL (if createScript is true)</param>
        /// <returns>True if all copies succeeded without any errors</returns>
        private bool PerformObjectAction(bool isUpgrade, bool createScript, out string DDL)
        {
            string result = string.Empty;
            int successCount = 0;
            int failureCount = 0;
            int loopCount = 0;
            if (!createScript)
            {
                // A direct copy runs inside one target transaction so it can be undone as a whole
                // at the end.
                TargetConnection.BeginTransaction(true);
            }
            foreach (IDatabaseObjectProvider<IDatabaseObject> srcProvider in SourceDatabase.GetAllProviders())
            {
                List<string> scriptStrings = new List<string>();
                DbTypeInfo type = srcProvider.ExtendedTypeInfo;

                IDatabaseObjectProvider<IDatabaseObject> provider = TargetDatabase.GetObjectProvider(type);
                // The hardcoded limit is lifted so the whole table is copied.
                provider.OverrideHardcodeLimit = true;
                if (createScript)
                {
                    Logger?.Info("Generating DML for type {0}...", type);
                }
                else
                {
                    Logger?.Info("Performing copy for type {0}...", type);
                }

                IEnumerable<IDatabaseObject> objs = srcProvider.GetAll(false);
                List<IDatabaseObject> insertableObjs = new List<IDatabaseObject>();
                foreach (IDatabaseObject obj in objs)
                {
                    // Without upgrade every source row is inserted; with upgrade only rows missing
                    // from the target or different there.
                    bool addObject = !isUpgrade;
                    if (isUpgrade)
                    {
                        IDatabaseObject existingObj = null;
                        // Rows are matched by Id or by index, depending on what the target
                        // provider supports.
                        if (provider.IsIndexableByIdOnly)
                        {
                            existingObj = provider.Get(obj.Id, false);
                        }
                        else
                        {
                            existingObj = provider.Get(obj.Index, false);
                        }

                        if (existingObj == null || !DatabaseObjectCompare.DbObjectsEqual(obj, existingObj, false))
                        {
                            addObject = true;
                        }
                    }

                    if (addObject)
                    {
                        insertableObjs.Add(obj);
                    }
                }

                if (insertableObjs.Count() > 0)
                {
                    if (createScript)
                    {
                        // Build up a list of upsert statements which fetches the identity of the list on the target database
                        foreach (IDatabaseObject obj in insertableObjs)
                        {
                            if (isUpgrade)
                            {
                                // In upgrade mode the script uses upserts, since rows may already
                                // exist in the target.
                                scriptStrings.Add(srcProvider.UpsertLiteralSql(obj));
                            }
                            else
                            {
                                scriptStrings.Add(srcProvider.InsertLiteralSql(obj));
                            }
                            successCount++;
                        }
                    }
                    else
                    {
                        // now add each of these list items to the target database
                        foreach (IDatabaseObject obj in insertableObjs)
                        {
                            try
                            {
                                // A false return counts as a failure just like an exception, so
                                // the copy is rolled back at the end.
                                if (provider.Insert(obj, false))
                                {
                                    successCount++;
                                }
                                else
                                {
                                    failureCount++;
                                }
                            }
                            catch (Exception e)
                            {
                                Logger?.Error(e, "Exception");
                                failureCount++;
                            }
                        }
                    }
                }

                if (createScript)
                {
                    // Only the first block of statements names the target database; later blocks
                    // are added without it.
                    string targetDatabase = loopCount == 0 ? TargetDatabase.ConnectionParameters.Database : string.Empty;
                    result += SourceDatabase.DDLWriter.Concatenate(targetDatabase, scriptStrings) + "\n";
                }

                loopCount++;
            }

            // Any single failure rolls back the whole copy, so the target is left all-or-nothing.
            if (!createScript && TargetConnection.HasTransaction)
            {
                if (failureCount == 0)
                {
                    TargetConnection.CommitTransaction();
                }
                else
                {
                    TargetConnection.RollbackTransaction();
                }
            }
            if (failureCount == 0)
            {
                Logger?.Info("{0} total statements {1} successfully.", successCount, (createScript ? "generated" : "executed"));
            }
            else
            {
                Logger?.Warn("{0} statements {1} successfully, {2} errors", successCount, (createScript ? "generated" : "executed"), failureCount);
            }

            DDL = result;
            return failureCount == 0;
        }

        /// <summary>
        /// Performs this action
        /// </summary>
        /// <param name="isUpgrade">Whether to perform as an upgrade (very much system dependent, do not rely on right now)</param>
        /// <returns>Integer indication of success</returns>
        public int Perform(bool isUpgrade)
        {
            string ddl = string.Empty;

            if (string.IsNullOrEmpty(OutputFilename))
            {
                // perfom copy action directly against target db
                if (PerformObjectAction(isUpgrade, false, out ddl))
                {
                    return (int)ExitCode.Success;
                }
                else
                {
                    return (int)ExitCode.Failure;
                }
            }
            else
            {
                try
                {
                    // CreateNew throws if the file exists, so an existing script is never
                    // overwritten; that is reported as a file write failure.
                    using (FileStream fs = File.Open(OutputFilename, FileMode.CreateNew, FileAccess.Write, FileShare.Read))
                    {
                        using (StreamWriter sw = new StreamWriter(fs))
                        {
                            // perform copy action collating DDL in ddl variable
                            PerformObjectAction(isUpgrade, true, out ddl);

                            // write out the DDL to disk
                            sw.Write(ddl);
                        }
                        Logger?.Info("Output file '{0}' created", OutputFilename);
                        return (int)ExitCode.Success;
                    }
                }
                catch (Exception e)
                {
                    Logger?.Error("Output file could not be opened - error: {0}", e.Message);
                    return (int)ExitCode.FileWriteFailed;
                }
            }
        }
    }
}
