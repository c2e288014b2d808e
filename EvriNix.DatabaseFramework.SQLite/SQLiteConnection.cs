using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace EvriNix.DatabaseFramework.SQLite
{
    /// <summary>
    /// Class that handles all interactions with the physical Sqlite database.
    /// </summary>
    internal class SQLiteConnection : AbstractDatabaseConnection
    {
        #region - Properties -

        /// <summary>
        /// Both semaphores have a maximum count of 1, so each works as a mutex; releasing one that
        /// is already free throws SemaphoreFullException.
        /// </summary>
        private SemaphoreSlim TransactionSemaphore { get; set; }

        private SemaphoreSlim QuerySemaphore { get; set; }

        private SqliteTransaction Transaction { get; set; }

        private int TransactionThread { get; set; }

        protected SqliteConnection Connection { get; private set; }

        /// <summary>
        /// Gets the database type that the connection implementation handles.
        /// </summary>
        public override string DatabaseType
        {
            get
            {
                return SupportedDatabaseTypes.SQLite;
            }
        }

        /// <summary>
        /// Gets the local dat file where the SQLite database will reside.
        /// </summary>
        public string DataFilename { get; private set; }

        /// <summary>
        /// Gets whether the database enforces column data types.
        /// </summary>
        public override bool EnforcesDataTypes
        {
            get
            {
                return false;
            }
        }

        #endregion Properties

        #region - IDatabase implementation -

        /// <summary>
        /// Instantiates the database connection class
        /// </summary>
        /// <param name="parms">The parameters to be used in connecting to the database.</param>
        /// <param name="onError">The delegate to handle connection errors.</param>
        public override void Instantiate(ConnectionParams parms, IDatabaseLogger log, SqlErrorEventHandler onError = null)
        {
            base.Instantiate(parms, log, onError);

            // Created with no free slot so that no transaction can begin before Connect has
            // finished; the release at the end of Instantiate opens it.
            TransactionSemaphore = new SemaphoreSlim(0, 1);
            QuerySemaphore = new SemaphoreSlim(0, 1);
            QuerySemaphore.Release();

            DataFilename = parms.Database;

            Connect(onError);
            TransactionSemaphore.Release();
        }

        /// <summary>
        /// Connects to the Sqlite database using the stored connection string.
        /// </summary>
        /// <param name="onError">The event handler handling connection errors</param>
        private void Connect(SqlErrorEventHandler onError = null)
        { 

            // The file is created empty beforehand so that opening always targets an existing
            // file.
            if (!File.Exists(DataFilename))
            {
                File.Create(DataFilename).Close();
            }

            LogInfo("Attempting to connect to database using connection string \"{0}\"...", ConnectionString);

            // Open connection.
            Connection = new SqliteConnection(ConnectionString);

            try
            {
                // An open failure is reported and logged but not rethrown; Connected stays false
                // and the helpers below are not created.
                Connection.Open();

                Connected = true;
            }
            catch (SqliteException ex)
            {
                if (onError != null)
                {
                    onError.Invoke(this, "CONNECT", ex.Message);
                }

                LogException(ex, "Error connecting to database");
            }

            //  Initialise the connection
            if (Connected)
            {
                Catalog = new SQLiteCatalog(this);
                DDLWriter = new SQLiteDDLWriter(this);
                DDLReader = new SQLiteDDLReader(this);
                SQLWriter = new SQLiteSQLWriter(this);

                // Cleared because Backup calls Connect again after Close, and no transaction may
                // survive the reconnect.
                Transaction = null;

                // Explicitly changing case_sensitive_like pragma.
                ExecuteNonQuery("PRAGMA case_sensitive_like = True");

                LogInfo("Successfully connected to database");

                CurrentCatalog = string.Empty;
                ResultFactory = new SQLiteImmediateDatabaseResultFactory();

                //  register SQLiteDataTypes
                foreach (var field in ReflectionHelper.GetStaticFields(typeof(SQLiteDataType), typeof(SchemaDataType)))
                {
                    // The fields are static, so the instance passed to GetValue is ignored.
                    SchemaDataType dataType = field.GetValue(new SQLiteDataType()) as SchemaDataType;

                    //  need to use the id, as reflection does not consume the parameters to the registration method :o(
                    SchemaDataType.Get(dataType.Id, SupportedDatabaseTypes.SQLite);
                }
            }
        }

        /// <summary>
        /// Reconnects to the database (if it's not connected).
        /// </summary>
        public override void Reconnect()
        {
            if (!Connected)
            {
                // try to reconnect...

                Connect(OnError);
            }
        }

        /// <summary>
        /// Gets the value of the property indicating whether a transaction is in progress.
        /// </summary>
        /// 
        /// <returns>
        /// True if a transaction is open, false otherwise.
        /// </returns>
        public override bool HasTransaction
        {
            get { return Transaction != null; }
        }

        /// <summary>
        /// Executes a query (generally fetch type queey such as select).
        /// </summary>
        /// <param name="query">The query to run.</param>
        /// <param name="parameters">The vector of parameters to be substituted for bind markers in the SQL sequentially</param>
        public override IDatabaseResult ExecuteQuery(string query, List<DatabaseParameter> parameters)
        {
            RowsAffected = 0;

            // Every query is serialised through this semaphore, and it must be released on both
            // the success path and the error path.
            QuerySemaphore.Wait();
            IDatabaseResult result = null;

            try
            {
                LogDebug("Executing query: {0}", query.Replace('\n', ' '));

                using (var cmd = CreateCommand(query, parameters))
                {

                    if (Transaction != null)
                    {
                        cmd.Transaction = Transaction;
                    }

                    using (var rd = cmd.ExecuteReader())
                    {
                        // The reader is copied completely into memory here, so the result stays
                        // usable after the reader is disposed.
                        result = ResultFactory.Create(rd);
                    }

                    RowsAffected = result.RowCount;
                }

                QuerySemaphore.Release();
            }
            catch (Exception ex)
            {
                LogException(ex, "Error executing query {0}: {1}", query, ex.Message);

                // The semaphore is released before rolling back and before calling the error
                // handler, so neither of those can block on it.
                QuerySemaphore.Release();

                // A failed query rolls back the whole open transaction, so a later
                // CommitTransaction will throw.
                if (Transaction != null)
                {
                    RollbackTransaction();
                }

                // When an error handler is set, the exception is swallowed and null is returned
                // instead.
                if (OnError != null)
                {
                    OnError(this, query, ex.Message);
                }
                else
                {
                    throw new QueryException(query, ex.Message, ex);
                }
            }

            // debug this
            if (result != null)
            {
                LogDebug("Query returned with {0} rows", result.RowCount);
            }

            return result;
        }

        /// <summary>
        /// Creates an SqliteCommand with all parameters and bind markers.
        /// </summary>
        /// <param name="query">The query string.</param>
        /// <param name="parameters">The parameter vector.</param>
        /// <returns></returns>
        protected SqliteCommand CreateCommand(string query, List<DatabaseParameter> parameters)
        {
            // The command is null when there is no open connection, and setting the transaction or
            // executing it then throws.
            var cmd = Connection?.CreateCommand();

            if (cmd != null)
            {
                cmd.CommandText = query;

                // The parameters list must not be null, because it is iterated directly.
                foreach (var p in parameters)
                {
                    cmd.Parameters.Add(CreateParameter(p));
                }
            }

            return cmd;
        }

        protected SqliteParameter CreateParameter(DatabaseParameter parameter)
        {
            // A null value is sent as DBNull, because a parameter with a null value is rejected
            // when the command runs.
            if (parameter.Value == null)
            {
                return new SqliteParameter(parameter.Name, DBNull.Value);
            }

            return new SqliteParameter(parameter.Name, parameter.Value);
        }

        /// <summary>
        /// Executes a fetch or modify query.
        /// </summary>
        /// <param name="query"></param>
        /// <param name="parameters">The vector of parameters to be substituted for bind markers in the SQL sequentially</param>
        /// <returns>
        /// Returns true if query runs successfully, false otherwise.
        /// </returns>
        public override bool ExecuteNonQuery(string query, List<DatabaseParameter> parameters)
        {
            RowsAffected = 0;
            bool result = false;

            // Every exception is caught below, so this semaphore is released on the error path too.
            QuerySemaphore.Wait();

            try
            {
                LogDebug("Executing non-query: {0}", query.Replace('\n', ' '));

                using var cmd = CreateCommand(query, parameters);

                if (Transaction != null)
                {
                    cmd.Transaction = Transaction;
                }

                RowsAffected = cmd.ExecuteNonQuery();

                result = true;

                QuerySemaphore.Release();
            }
            catch (Exception ex)
            {
                LogException(ex, "Error executing non-query {0}: {1}", query, ex.Message);

                QuerySemaphore.Release();

                if (Transaction != null)
                {
                    RollbackTransaction();
                }

                if (OnError != null)
                {
                    OnError(this, query, ex.Message);
                }
                else
                {
                    int nSQLiteErrorCode = -1;
                    // Takes the number after "SQLite Error " and before the colon. For "SQLite
                    // Error 19: UNIQUE constraint failed", 19 is a constraint error; any message
                    // that does not parse gives -1.
                    if (ex.Message.StartsWith("SQLite Error ") && !int.TryParse(ex.Message.Split("SQLite Error ")[1].Split(":")[0], out nSQLiteErrorCode))
                        nSQLiteErrorCode = -1;
                    switch (nSQLiteErrorCode)
                    { 
                        case 19:
                            throw new ConstraintViolationException(query, ex.Message, ex);
                        default:
                            throw new QueryException(query, ex.Message, ex);
                    }
                }
            }

            // debug this
            if (RowsAffected >= 0)
            {
                LogDebug("{0} rows affected", RowsAffected);
            }

            return result;
        }

        public override bool BeginTransaction(bool exceptionIfInTransaction = true)
        {
            // The semaphore stays held until a commit, rollback or Close, so a call on another
            // thread waits here for its turn. A nested call on the thread that holds the
            // transaction does not wait, and throws or returns false.
            if (Transaction == null || TransactionThread != Environment.CurrentManagedThreadId)
            {
                TransactionSemaphore.Wait();
            }

            if (Transaction != null)
            {
                if (exceptionIfInTransaction)
                {
                    throw new TransactionException("Transaction already started!");
                }

                return false;
            }

            try
            {
                Transaction = Connection.BeginTransaction();
                TransactionThread = Environment.CurrentManagedThreadId;
            }
            catch
            {
                TransactionSemaphore.Release();
                throw;
            }

            return true;
        }

        public override void CommitTransaction()
        {
            if (Transaction == null)
            {
                throw new TransactionException("No transaction to commit!");
            }

            // The semaphore is released only after a successful commit; if Commit throws,
            // Transaction and the semaphore stay held.
            Transaction.Commit();

            Transaction = null;

            TransactionSemaphore.Release();
        }

        public override void RollbackTransaction()
        {
            if (Transaction == null)
            {
                throw new TransactionException("No transaction to rollback!");
            }

            Transaction.Rollback();

            Transaction = null;

            TransactionSemaphore.Release();
        }

        /// <summary>
        /// Closes the database connection.
        /// </summary>
        public override void Close()
        {
            // Disposing an open transaction without committing it discards its changes, and
            // TransactionSemaphore is released so a later BeginTransaction can proceed.
            if (Transaction != null)
            {
                Transaction.Dispose();
                Transaction = null;
                TransactionSemaphore.Release();
            }

            if (Connection != null && Connection.State == ConnectionState.Open)
            {
                Connection.Close();

                Connection.Dispose();

                Connection = null;
                Connected = false;
            }
            // Together with ClearAllPools, this releases pooled handles so that the file can be
            // copied or deleted.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // This next call is important to release file lock in SQLite file.  
            //  Without it, Visual Studio can't compile the project, as it trashes the test database 
            //  after the tests have run, but before the subsequent compile is called.
            SqliteConnection.ClearAllPools();
        }

        /// <summary>
        /// Creates a backup of the database.
        /// </summary>
        /// <param name="targetDatabaseName">(optional) The target database name, which, if not specified, equates to the name of the current database with the datetime prepended to the name.</param>
        /// <returns>The name of the created backup database.</returns>
        public override string Backup(string targetDatabaseName = null)
        {
            string strTargetDirectory = string.Empty;
            string strTargetExtension = string.Empty;
            string strTargetFile = string.Empty;
            if (string.IsNullOrEmpty(targetDatabaseName))
            {
                // A null or empty target name produces, for example, data.db becoming
                // data.db_20240131_142501.bak in the same directory.
                strTargetDirectory = Path.GetDirectoryName(Parameters.Database);
                strTargetExtension = Path.GetExtension(Parameters.Database);
                strTargetFile = Path.GetFileNameWithoutExtension(Parameters.Database);
                DateTime dtNow = DateTime.Now;
                strTargetExtension = string.Format("{0}_{1:D4}{2:D2}{3:D2}_{4:D2}{5:D2}{6:D2}.bak", strTargetExtension, dtNow.Year, dtNow.Month, dtNow.Day, dtNow.Hour, dtNow.Minute, dtNow.Second);
            }
            else
            {
                strTargetDirectory =  Path.GetDirectoryName(targetDatabaseName);
                if (string.IsNullOrEmpty(strTargetDirectory))
                    strTargetDirectory = Path.GetDirectoryName(Parameters.Database);
                strTargetExtension = Path.GetExtension(targetDatabaseName);
                if (string.IsNullOrEmpty(strTargetExtension))
                    strTargetExtension = Path.GetExtension(Parameters.Database);
                strTargetFile = Path.GetFileNameWithoutExtension(targetDatabaseName);
                if (string.IsNullOrEmpty(strTargetFile))
                    strTargetFile = targetDatabaseName;
            }
            string result = Path.Combine(strTargetDirectory, strTargetFile);
            // ChangeExtension replaces the existing extension, so a computed value such as
            // ".db_..._.bak" becomes the final suffix.
            result = Path.ChangeExtension(result, strTargetExtension);
            // The connection must be closed before the copy so the file is complete and not
            // locked.
            Close();

            // Copy the database to the new location with the new name.
            if (File.Exists(result))
            {
                bool blnIsDeletedSuccessfully = false;
                int num_tries = 0;
                // The delete is tried up to six times in total, one second apart, before the
                // IOException is thrown.
                while (!blnIsDeletedSuccessfully)
                {
                    try
                    {
                        File.Delete(result);
                        blnIsDeletedSuccessfully = true;
                    }
                    catch (Exception deletionexception)
                    {
                        if (num_tries < 5)
                        {
                            Thread.Sleep(1000);
                        }
                        else
                        {
                            throw new IOException("Could not delete file after 5 attempts", deletionexception);
                        }
                    }
                    num_tries += 1;
                }
            }
            File.Copy(Parameters.Database, result);

            // The connection is reopened even when an explicit target is given, so the caller
            // stays connected to the original file.
            Connect(OnError);

            return result;
        }

        #endregion IDatabase implementation
    }
}
