using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvriNix.DatabaseFramework {
    /// <summary>
    /// Owns the native connection; dispose it to release it.
    /// </summary>
    public interface IDatabaseConnection : IDisposable {
        string ConnectionString { get; }
        ConnectionParams Parameters { get; }

        IDatabaseCatalog Catalog { get; }
        IDDLWriter DDLWriter { get; }
        IDDLReader DDLReader { get; }
        ISQLWriter SQLWriter { get; }

        string CurrentCatalog { get; }

        /// <summary>
        /// Rows changed by the last statement run.
        /// </summary>
        int RowsAffected { get; }
        bool Connected { get; }
        /// <summary>
        /// When true, a missing table or other object is not treated as an error.
        /// </summary>
        bool IgnoreMissingObjects { get; set; }
        bool HasTransaction { get; }
        string DatabaseType { get; }

        IDatabaseLogger Log { get; }
        bool EnforcesDataTypes { get; }

        /// <summary>
        /// Must be called before use; onError is optional and receives SQL errors.
        /// </summary>
        void Instantiate(ConnectionParams parms, IDatabaseLogger log, SqlErrorEventHandler onError = null);
        void Reconnect();
        void Close();

        #region Database object name delimiting
        /// <summary>
        /// Quotes a name in the native syntax; the two-argument form qualifies child with parent.
        /// </summary>
        string DelimitName(string name);
        string DelimitName(string parent, string child);
        string[] UndelimitName(string fullyQualifiedName);
        /// <summary>
        /// Returns how many parts were found; part2 is set only for a qualified name.
        /// </summary>
        int UndelimitName(string fullyQualifiedName, out string part1, out string part2);
        #endregion

        #region SQL Literals
        /// <summary>
        /// Renders a value as a SQL literal using the column's type.
        /// </summary>
        string Literal(object value, SchemaDataType dataType);
        string ParameterRef(string parameterName);
        string Like(string searchString);
        #endregion

        #region Query Execution

        /// <summary>
        /// Execute a query and discard any results coming from it
        /// </summary>
        /// <param name="query"></param>
        bool ExecuteNonQuery(string query);
        /// <summary>
        /// The parameterized forms keep values out of the SQL text.
        /// </summary>
        bool ExecuteNonQuery(string query, List<DatabaseParameter> parameters);
        /// <summary>
        /// Execute a query and return results as an IDatabaseResult, which can be iterated over to look at each row
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        IDatabaseResult ExecuteQuery(string query);
        IDatabaseResult ExecuteQuery(string query, List<DatabaseParameter> parameters);
        /// <summary>
        /// True when the query returns at least one row.
        /// </summary>
        bool ExecuteExists(string query, List<DatabaseParameter> parameters);
        /// <summary>
        /// Returns the first value of the first row.
        /// </summary>
        object ExecuteSingletonQuery(string query);
        object ExecuteSingletonQuery(string query, List<DatabaseParameter> parameters);
        #endregion

        #region Transactions

        /// <summary>
        /// Begin a transaction
        /// </summary>
        /// <param name="exceptionIfInTransaction">If true, and we are already in a transaction, an InvalidOperationException is thrown. If false, the transaction begin operation is skipped, and we return FALSE.</param>
        /// <returns>True if a transaction has been successfully started, false if BeginTransaction is called but a transaction has already started. Typically, this can be ignored, as no transaction more only start a new one if one isn't already in place.</returns>
        bool BeginTransaction(bool exceptionIfInTransaction = true);
        /// <summary>
        /// Valid only after BeginTransaction returned true or HasTransaction is set.
        /// </summary>
        void CommitTransaction();
        void RollbackTransaction();

        #endregion

        #region Backup database to target DB, including schema and objects
        /// <summary>
        /// Simple backup routine that copies the database to a backup database.
        /// </summary>
        /// <param name="targetDatabaseName">Target database. If not specified, name will be database_backup_[timestamp]</param>
        /// <returns></returns>
        string Backup(string targetDatabaseName = null);
        /// <summary>
        /// Returns the name of the backup database that was created.
        /// </summary>
        Task<string> BackupAsync(string targetDatabaseName = null);
        #endregion
    } // interface IDatabaseConnection
} // namespace EvriNix.DatabaseFramework
