using System.Collections.Generic;
using System.Linq;

namespace EvriNix.DatabaseFramework.SQLite
{
    /// <summary>
    /// Catalog for a SQLite file; table definitions are rebuilt by parsing the CREATE statements
    /// stored in sqlite_master.
    /// </summary>
    internal class SQLiteCatalog : BaseDatabaseCatalog, IDatabaseCatalog
    {
        public SQLiteCatalog(IDatabaseConnection conn)
            : base(conn)
        {
        }

        #region - IDatabaseCatalog Members -

        /// <summary>
        /// Gets the ordered list of column names for a view.
        /// </summary>
        /// <param name="schema_name">The view schema name.</param>
        /// <param name="view_name">The view name.</param>
        /// <returns>The ordered list of column names.</returns>
        public List<string> GetViewColumnNames(string schema_name, string view_name)
        {
            // As in GetTable, the schema name is not part of the lookup.
            var query = @"select name from pragma_table_info(@view_name)
order by cid";

            var viewNameParam = new DatabaseParameter("view_name", view_name);

            var parameters = new List<DatabaseParameter>() { viewNameParam };

            var result = Connection.ExecuteQuery(query, parameters);

            List<string> columns = new List<string>();


            // A null result yields an empty list rather than null, so callers can always iterate
            // the return value.
            if (result != null)
            {
                while (result.Next())
                {
                    string columnName = result.RowData[0].ToString();
                    columns.Add(columnName);
                }
            }

            return columns;

        }

        /// <summary>
        /// Attempts to retrieve a table metadata from the SQLite database.
        /// </summary>
        /// <param name="owner">The owner of the table.</param>
        /// <param name="name">The name of the table.</param>
        /// <returns>The TableDef object if the table exists, or null if not.</returns>
        public TableDef GetTable(string owner, string name)
        {
            // The owner argument is not part of the lookup; only the table name and the 'table'
            // type filter the rows.
            var query = @"select sql
from sqlite_master
where name = @table_name
and type = 'table'";

            DatabaseParameter tableNameParam = new DatabaseParameter("table_name", name);
            var parameters = new List<DatabaseParameter>() { tableNameParam };

            TableDef result = null;

            var sqlObject = Connection.ExecuteSingletonQuery(query, parameters);

            if (sqlObject != null)
            {
                // The sql column can be null or empty for some rows, and then no definition is
                // parsed and null is returned.
                string sql = sqlObject.ToString();
                if (!string.IsNullOrEmpty(sql))
                {
                    result = Connection.DDLReader.GetTableDef(sql, null);
                }
            }
            
            return result;
        }

        /// <summary>
        /// Gets the list of Tables.
        /// </summary>
        /// <returns>The list of table definitions.</returns>
        public override List<TableDef> GetTables(string owner)
        {
            // The whole lookup and fill runs under the lock, so two callers for the same owner
            // cannot both add to the cache, which would make Add throw on a duplicate key.
            lock (OwnerTableCacheLock)
            {
                if (OwnerTableCache.ContainsKey(owner))
                {
                    return OwnerTableCache[owner];
                }

                // The owner is not used in this query, so every owner key ends up caching the same
                // full set of tables.
                string query = @"select distinct name
from sqlite_master
      where type = 'table'";


                List<TableDef> tables = new List<TableDef>();

                IDatabaseResult result = Connection.ExecuteQuery(query);

                if (result != null)
                {
                    while (result.Next())
                    {
                        string tableName = result.RowData[0].ToString();
                        // GetTable can return null, so the list may hold null entries for rows
                        // whose stored SQL is empty.
                        tables.Add(GetTable(owner, tableName));
                    }
                }

                // The cached list is returned by reference afterwards, so any change a caller
                // makes to it changes the cache too.
                OwnerTableCache.Add(owner, tables);

                return tables;
            }
        }

        /// <summary>
        /// Gets the keys of a table as parsed from its stored CREATE statement, or null when the
        /// table is not found.
        /// </summary>
        /// <param name="owner">The owner of the table.</param>
        /// <param name="tableName">The name of the table.</param>
        /// <returns>The table's keys.</returns>
        public List<UniqueKey> GetKeys(string owner, string tableName)
        {
            return GetTable(owner, tableName)?.Keys;
        }

        #endregion IDatabaseCatalog members

        #region - Explicit IDatabaseCatalog members

        /// <summary>
        /// Explicit members forward to the base class so they are reachable through the interface
        /// without being exposed on the class itself.
        /// </summary>
        void IDatabaseCatalog.InvalidateCache()
        {
            base.InvalidateCache();
        }

        // explicit here, so we maintain 2 different Exists methods for 2 different interfaces.
        bool IDatabaseCatalog.TableExists(string owner, string name)
        {
            return base.TableExists(owner, name);
        }

        bool IDatabaseCatalog.TableExists(string name)
        {
            return base.TableExists(name);
        }

        bool IDatabaseCatalog.TableExists(TableDef table)
        {
            return base.TableExists(table);
        }

        IEnumerable<ForeignKeyColumn> IDatabaseCatalog.InferRelationships(string owner, RelationshipInferenceRule inferenceRule, List<TableDef> tables)
        {
            return base.InferRelationships(owner, inferenceRule, tables);
        }

        #endregion explicit IDatabaseCatalog members
    }
}
