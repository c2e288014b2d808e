/*
 * Produces database-specific DDL text. The low-level members give a local datatype name, a
 * database-switch statement, the statement delimiter and one column clause. Table, column and
 * unique-key operations return lists of statements, which Concatenate can join for a named
 * database.
 */
using System.Collections.Generic;

namespace EvriNix.DatabaseFramework {
    public interface IDDLWriter {
        #region Database Specific Methods and Properties
        string GetLocalDatatypeName(SchemaDataType type, int length, int scale);
        string SetDatabaseStatement(string dbName);
        string StatementDelimiter { get; }

        string CreateTableColumnDDL(ColumnDef column, bool forceNullable);
        #endregion

        #region Create, Alter and Drop TableDefs
        /// <summary>
        /// dropFirst defaults to false and options to None; Temporary is the only non-zero
        /// CreateTableOptions flag.
        /// </summary>
        IList<string> Create(TableDef table, bool dropFirst = false, CreateTableOptions options = CreateTableOptions.None);
        /// <summary>
        /// Argument order matters: the new definition comes before the current one, as in the
        /// column Alter below.
        /// </summary>
        IList<string> Alter(TableDef newTable, TableDef currentTable);
        IList<string> Drop(TableDef table);
        #endregion

        #region Create, Alter and Drop individual ColumnDefs
        IList<string> Create(TableDef table, ColumnDef column);
        IList<string> Alter(TableDef table, ColumnDef newColumnDef, ColumnDef currentColumnDef);
        IList<string> Drop(TableDef table, ColumnDef column);
        #endregion

        #region Create, Alter and Drop Unique Keys
        IList<string> Create(UniqueKey key);
        IList<string> Alter(UniqueKey key);
        IList<string> Drop(UniqueKey key);
        IList<string> ChangeState(UniqueKey key, bool enabled);
        #endregion

        #region Concatenate many DDL statements into a single statement
        string Concatenate(string databaseName, IEnumerable<string> ddl);
        #endregion

        #region Intelligent insert/update statement (CASE) for bulk loaders such as Informix' "Dbload"
        string Upsert(string updateStatement, string insertStatement);
        #endregion
    } // interface IDDLWriter
} // namespace EvriNix.DatabaseFramework
