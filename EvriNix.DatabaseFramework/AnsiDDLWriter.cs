/*
 * Builds SQL DDL as lists of statement strings for creating, altering and dropping tables, columns
 * and unique or primary keys, then joins such lists into one script. Names are quoted through the
 * connection's DelimitName and column types come from GetLocalDatatypeName; most members are
 * virtual, so a subclass can change single pieces of syntax. Altering a table first reconciles the
 * new definition against the existing one. It then drops keys and columns that are gone, adds new
 * columns and modifies mismatched ones. Statements are returned as text rather than run, though
 * dropping a system-named primary key or changing its state reads the catalog to find the key's
 * real name.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace EvriNix.DatabaseFramework
{
    public class AnsiDDLWriter : IDDLWriter
    {
        /// <summary>
        /// Supplies name delimiting, literal formatting and catalog lookups to every statement
        /// built here.
        /// </summary>
        protected IDatabaseConnection Connection { get; }

        public AnsiDDLWriter(IDatabaseConnection connection)
        {
            Connection = connection;
        }

        #region IDDLWriter Members

        /// <summary>
        /// Returns empty, so Concatenate adds no database-selection statement unless a subclass
        /// overrides this.
        /// </summary>
        public virtual string SetDatabaseStatement(string dbName)
        {
            return string.Empty;
        }

        /// <summary>
        /// Empty here, so Concatenate separates statements only with the terminator and blank
        /// lines.
        /// </summary>
        public virtual string StatementDelimiter => string.Empty;

        public virtual string StatementTerminator => ";";

        /// <summary>
        /// Length 0 on a string means unbounded, so String with length 0 gives NVARCHAR(MAX) and
        /// with 50 gives NVARCHAR(50). Numeric with length 10 and scale 2 gives NUMERIC(10,2),
        /// while scale 0 or less gives NUMERIC(10). Any other type throws
        /// NotImplementedDataTypeException.
        /// </summary>
        public virtual string GetLocalDatatypeName(SchemaDataType type, int length, int scale)
        {
            if (type == SchemaDataType.String)
            {
                if (length == 0)
                {
                    return "NVARCHAR(MAX)";
                }
                return string.Format("NVARCHAR({0})", length);
            }
            if (type == SchemaDataType.DateTime)
            {
                return "DATETIME";
            }

            if (type == SchemaDataType.Numeric)
            {
                if (scale > 0)
                {
                    return string.Format("NUMERIC({0},{1})", length, scale);
                }
                return string.Format("NUMERIC({0})", length);
            }

            throw new NotImplementedDataTypeException(type);
        }

        /// <summary>
        /// Produces the delimited name, a tab, the type, a tab, then NOT NULL or nothing.
        /// forceNullable leaves out NOT NULL, so a column can be added or changed before its nulls
        /// are filled and tightened later.
        /// </summary>
        public virtual string CreateTableColumnDDL(ColumnDef column, bool forceNullable = false)
        {
            var nullable = string.Empty;
            if (!column.Nullable && !forceNullable)
            {
                nullable = "NOT NULL";
            }
            return string.Format("{0}\t{1}\t{2}", Connection.DelimitName(column.Name), GetLocalDatatypeName(column.DataType, column.Length, column.Scale), nullable);
        }

        /// <summary>
        /// Override point for dialect-specific CREATE TABLE options; the base ignores options.
        /// </summary>
        protected virtual string CreateTableSyntax(TableDef table, CreateTableOptions options)
        {
            return string.Format("CREATE TABLE {0}", Connection.DelimitName(table.Owner, table.Name));
        }

        /// <summary>
        /// When asSelect is non-empty, the CREATE ... AS form is emitted, and columns and
        /// postColumnStatements are ignored. When dropFirst is set, the drop statements come first
        /// so the list runs in order.
        /// </summary>
        protected virtual List<string> CreateTable(TableDef table, bool dropFirst, IEnumerable<string> postColumnStatements, CreateTableOptions options = CreateTableOptions.None, string asSelect = null)
        {
            var statements = new List<string>();
            if (dropFirst)
            {
                statements.AddRange(Drop(table));
            }

            var create = string.Empty;
            if (string.IsNullOrEmpty(asSelect))
            {
                create = string.Format("{0} \n(\n", CreateTableSyntax(table, options));

                var columns = table.PhysicalColumns;
                // Columns are separated by a comma and newline. postColumnStatements are each
                // appended after a comma, so they sit inside the same parentheses.
                for (int i = 0; i < columns.Count(); i++)
                {
                    if (i > 0)
                    {
                        create += ",\n";
                    }
                    create += CreateTableColumnDDL(columns.ElementAt(i));
                }

                if (postColumnStatements != null && postColumnStatements.Count() > 0)
                {
                    foreach (var stmt in postColumnStatements)
                    {
                        create += ",\n" + stmt;
                    }
                }
                create += ")";
            }
            else
            {
                create = string.Format("{0}\nAS\n{1}", CreateTableSyntax(table, options), asSelect);
            }

            statements.Add(create);
            return statements;
        }

        /// <summary>
        /// No post-column statements are passed, so each key becomes its own ALTER TABLE statement
        /// after the CREATE.
        /// </summary>
        public virtual IList<string> Create(TableDef table, bool dropFirst, CreateTableOptions options = CreateTableOptions.None)
        {
            var statements = CreateTable(table, dropFirst, null, options);
            foreach (var key in table.Keys)
            {
                statements.AddRange(Create(key));
            }
            return statements;
        }

        /// <summary>
        /// Order is fixed: drop keys and removed columns, then add new columns, then modify
        /// mismatched ones. A null table on either side yields an empty list.
        /// </summary>
        protected virtual IList<string> Alter(TableDef newTable, TableDef existingTable, IEnumerable<ColumnDef> columnsMissingInNew, IEnumerable<ColumnDef> columnsMissingInExisting, IEnumerable<ColumnDef> mismatchedColumns)
        {
            var statements = new List<string>();
            
            if (newTable == null || existingTable == null)
            {
                return statements;
            }

            if (columnsMissingInNew.Count() > 0)
            {
                // Records keys already dropped, so a key covering two removed columns is dropped
                // only once.
                var dropKeys = new List<UniqueKey>();
                foreach (var column in columnsMissingInNew)
                {
                    //drop any key that contains the column to be removed on the schema
                    var ownerKeys = existingTable.KeysWithColumn(column.Name);
                    if (ownerKeys != null && ownerKeys.Count() > 0)
                    {
                        foreach (var key in ownerKeys)
                        {
                            if (!dropKeys.Contains(key))
                            {
                                statements.AddRange(Drop(key));
                                dropKeys.Add(key);
                            }
                        }
                    }

                    // Each removed column is dropped after the keys holding it, so no key still
                    // refers to it.
                    statements.AddRange(Drop(newTable, column));
                }
            }

            if (columnsMissingInExisting.Count() > 0)
            {
                foreach (var column in columnsMissingInExisting)
                {
                    statements.AddRange(Create(newTable, column));
                }
            }

            if (mismatchedColumns.Count() > 0)
            {
                // Mismatched columns are matched by name against the existing table's physical
                // columns.
                statements.AddRange(AddOrModifyColumns(newTable, mismatchedColumns, existingTable.PhysicalColumns));
            }

            return statements;
        }

        /// <summary>
        /// With no existing table, the whole table is created without dropping. If ReconcileTable
        /// returns true, the tables match and the list is empty; otherwise it fills the three
        /// column lists used for the alter.
        /// </summary>
        public virtual IList<string> Alter(TableDef newTable, TableDef existingTable)
        {
            if (existingTable == null)
            {
                return Create(newTable, false);
            }

            List<ColumnDef> columnsMissingInNew = new List<ColumnDef>();
            List<ColumnDef> columnsMissingInExisting = new List<ColumnDef>();
            List<ColumnDef> mismatchedColumns = new List<ColumnDef>();

            string message = string.Empty;
            if (!newTable.ReconcileTable(existingTable, ref columnsMissingInNew, ref columnsMissingInExisting, ref mismatchedColumns, out message))
            {
                return Alter(newTable, existingTable, columnsMissingInNew, columnsMissingInExisting, mismatchedColumns);
            }

            return new List<string>();
        }

        /// <summary>
        /// Emits one DROP TABLE; keys are not dropped separately.
        /// </summary>
        public virtual IList<string> Drop(TableDef table)
        {
            return new List<string>(new [] { string.Format("DROP TABLE {0}", Connection.DelimitName(table.Owner, table.Name)) });
        }

        /// <summary>
        /// Builds one UPDATE that fills a key column before it becomes NOT NULL. With a
        /// single-column key every row gets a distinct ROW_NUMBER, ordered by all other columns.
        /// With a composite key each null row gets the max of its group (0 if none) plus its
        /// distinct ROW_NUMBER.
        /// </summary>
        public string UpdateSqlKeyColumnDefault(TableDef table, string keyColumnToUpdate, UniqueKey key)
        {
            var tablename = Connection.DelimitName(key.TableOwner, key.TableName);
            
            // Example: for table (Id, A, B) with key (Id), the subquery selects A c0, B c1 and a
            // row number ordered by A, B. The ON clause matches each row by A and B, including
            // nulls.
            if (key.Columns.Count() == 1)
            {
                //key only has this column so the column itself has to be the key
                var update = string.Format("UPDATE {0}\nSET {1} = rownumber\nFROM {0}\n", tablename, keyColumnToUpdate);
                // Other columns are aliased c0, c1, ... so the join back to the table can match
                // rows on every non-key column, a null matching a null.
                var subSelect = "JOIN (\nSELECT ";
                var on = " ON ";
                var order = "ORDER BY ";
                var col = 0;

                foreach (var column in table.PhysicalColumns)
                {
                    if (column.Name != keyColumnToUpdate)
                    {
                        if (col > 0)
                        {
                            subSelect += ", ";
                            order += ", ";
                            on += " AND ";
                        }
                        var columnname = Connection.DelimitName(column.Name);
                        subSelect += string.Format("{0} c{1}", columnname, col);
                        on += string.Format("({0} = s.c{1} OR ({0} IS NULL AND s.c{1} IS NULL))", columnname, col);
                        order += columnname;
                        col++;
                    }
                }
                
                // ROW_NUMBER starts at 1, so the key column receives values 1..n across the table.
                subSelect += string.Format(", ROW_NUMBER() over ({0}) rownumber\nFROM {1}) s", order, tablename);
                update += subSelect + on;
                return update;
            }
            else
            {
                // t3 numbers every row, ordered by the key column. t2 holds, for each combination
                // of the other key columns, the highest existing value of the column. Only rows
                // where the column is null are updated. Example: key (Grp, Seq) updating Seq,
                // where Grp 1 has max Seq 5; a null row with row number 3 gets 8.
                var update = string.Format("UPDATE t3\nSET {1} = t2.MAX_{1} + t3.rownumber\nFROM (SELECT *, ROW_NUMBER() OVER (ORDER BY {1}) rownumber FROM {0}) t3\n", tablename, keyColumnToUpdate);
                var subSelect = "JOIN (\nSELECT ";
                var group = "GROUP BY ";
                var on = "ON ";
                var where = string.Format("WHERE {0} is null", keyColumnToUpdate);

                var col = 0;
                foreach (var column in key.Columns)
                {
                    if (!column.Equals(keyColumnToUpdate))
                    {
                        if (col > 0)
                        {
                            subSelect += ",";
                            group += ",";
                            on += " AND ";
                        }
                        var columnname = Connection.DelimitName(column);
                        // Aliases use the raw column name, so column Grp is exposed as t2.in_Grp.
                        subSelect += string.Format("{0} in_{1}", columnname, column);
                        group += columnname;
                        on += string.Format("(t2.in_{0} = {1} OR (t2.in_{0} IS NULL AND {1} IS NULL))", column, columnname);
                        col++;
                    }
                }
                
                // COALESCE gives 0 for a group holding only nulls, so those rows get just their
                // row number.
                subSelect += string.Format(", COALESCE(MAX({0}), 0) MAX_{1} FROM {2} t1\n{3}) t2\n", Connection.DelimitName(keyColumnToUpdate), keyColumnToUpdate, tablename, group);
                update += subSelect + on + "\n" + where;
                return update;
            }
        }

        /// <summary>
        /// existingColumn may be null, in which case the column is added rather than altered.
        /// </summary>
        protected virtual IList<string> AddOrModifyColumn(TableDef table, ColumnDef newColumn, ColumnDef existingColumn)
        {
            return AddOrModifyColumns(table, new List<ColumnDef>(new [] { newColumn }), new List<ColumnDef>(new [] { existingColumn }));
        }

        /// <summary>
        /// For each new column, existing is looked up by name and null entries are skipped. A
        /// missing column is added as nullable. A changed key column follows the key path. Any
        /// other change is altered to a nullable type. Afterwards, a non-nullable column outside
        /// the key path has its nulls set to its default literal and is then made NOT NULL.
        /// Example: adding non-nullable Qty with default 0 gives ADD as nullable, UPDATE ... SET
        /// Qty = 0 WHERE Qty is null, then ALTER COLUMN ... NOT NULL.
        /// </summary>
        protected virtual IList<string> AddOrModifyColumns(TableDef table, IEnumerable<ColumnDef> newColumns, IEnumerable<ColumnDef> existingColumns)
        {
            var statements = new List<string>();
            var tableName = Connection.DelimitName(table.Owner, table.Name);
            foreach (var newColumn in newColumns)
            {
                var keyPathDone = false;
                var isKeyColumn = false;
                IEnumerable<UniqueKey> keys = new List<UniqueKey>();
                
                //;new column can't be nullable
                //so we need to:
                //- update all null values to the new column default
                //- alter the column to NOT NULL
                var existing = existingColumns.FirstOrDefault(c => c != null && c.Name == newColumn.Name);
                if (existing != null)
                {
                    keys = table.KeysWithColumn(existing.Name);
                    isKeyColumn = keys != null && keys.Count() > 0;
                }

                if (existing != null)
                {
                    // The block runs when the type differs, when a NOT NULL column becomes
                    // nullable, or when a key column's nullability changes either way. A non-key
                    // column going from nullable to NOT NULL with the same type skips it but is
                    // still filled and tightened below.
                    if ((newColumn.DataType != existing.DataType)
                        || (((!existing.Nullable && newColumn.Nullable) || (isKeyColumn && existing.Nullable != newColumn.Nullable))))
                    {
                        if (isKeyColumn)
                        {
                            if (keys.Count() > 1)
                            {
                                //can't handle this; nulling out a column involved in an index in > 1 indexes/constraints
                                throw new NotImplementedException("Change nullable column to non-null for column with > 1 unique keys not supported!");
                            }
                            var key = keys.ElementAt(0);
                            // Nulls are filled with distinct values first. The key is then dropped
                            // around the column change, which is written with its final
                            // nullability, and recreated afterwards.
                            var update = UpdateSqlKeyColumnDefault(table, existing.Name, key);
                            statements.Add(update);
                            statements.AddRange(Drop(key));
                            statements.Add(string.Format("ALTER TABLE {0} ALTER COLUMN {1}", tableName, CreateTableColumnDDL(newColumn)));
                            statements.AddRange(Create(key));
                            keyPathDone = true;
                        }
                        else
                        {
                            // Forced nullable here; the NOT NULL step, if any, follows once nulls
                            // are filled.
                            statements.Add(string.Format("ALTER TABLE {0} ALTER COLUMN {1}", tableName, CreateTableColumnDDL(newColumn, true)));
                        }
                    }
                }
                else
                {
                    statements.Add(string.Format("ALTER TABLE {0} ADD {1}", tableName, CreateTableColumnDDL(newColumn, true)));
                }

                // Skipped after the key path, which already emitted the final ALTER COLUMN.
                if (!newColumn.Nullable && !keyPathDone)
                {
                    statements.Add(string.Format("UPDATE {0} SET {1} = {2} WHERE {1} is null", tableName, Connection.DelimitName(newColumn.Name), Connection.Literal(newColumn.DefaultValue, newColumn.DataType)));
                    statements.Add(string.Format("ALTER TABLE {0} ALTER COLUMN {1}", tableName, CreateTableColumnDDL(newColumn)));
                }
            }
            return statements;
        }

        public IList<string> Create(TableDef table, ColumnDef column)
        {
            // Passing null means no existing column matches, so this always emits ADD.
            return AddOrModifyColumn(table, column, null);
        }

        public IList<string> Alter(TableDef table, ColumnDef newColumnDef, ColumnDef currentColumnDef)
        {
            //This is the same as create, ddl supports overwriting a column
            return AddOrModifyColumn(table, newColumnDef, currentColumnDef);
        }

        public IList<string> Drop(TableDef table, ColumnDef column)
        {
            return new List<string>(new [] { string.Format("ALTER TABLE {0} DROP COLUMN {1}", Connection.DelimitName(table.Owner, table.Name), Connection.DelimitName(column.Name)) });
        }

        /// <summary>
        /// System-named keys leave out CONSTRAINT and a name, so the database assigns one. Key
        /// columns are written as stored, without DelimitName. Example: named key PK_T as primary
        /// key on A, B gives ADD  CONSTRAINT with the delimited PK_T, then PRIMARY KEY (A, B).
        /// </summary>
        public virtual IList<string> Create(UniqueKey key)
        {
            var statements = new List<string>();
            
            var create = string.Format("ALTER TABLE {0} ADD  ", Connection.DelimitName(key.TableOwner, key.TableName));
            if (key.IsSystemNamed)
            {
                if (key.IsPrimaryKey)
                {
                    create += "PRIMARY KEY (";
                }
                else
                {
                    create += "UNIQUE (";
                }
            }
            else
            {
                create += string.Format("CONSTRAINT {0} {1} (", Connection.DelimitName(key.KeyName), key.IsPrimaryKey ? "PRIMARY KEY" : "UNIQUE");
            }

            for (int i = 0; i < key.Columns.Count(); i++)
            {
                if (i > 0)
                {
                    create += ", ";
                }
                create += key.Columns[i];
            }
            create += ")";


            statements.Add(create);
            return statements;
        }

        /// <summary>
        /// Replaces a key by dropping it and then creating it again.
        /// </summary>
        public virtual IList<string> Alter(UniqueKey key)
        {
            var statements = new List<string>();
            statements.AddRange(Drop(key));
            statements.AddRange(Create(key));
            return statements;
        }

        /// <summary>
        /// Other keys are dropped by their KeyName. For a system-named primary key, the first
        /// system-named primary key in the catalog for that table supplies the name. If none is
        /// found, the list is empty.
        /// </summary>
        public virtual IList<string> Drop(UniqueKey key)
        {
            var statements = new List<string>();

            if (key.IsPrimaryKey && key.IsSystemNamed)
            {
                //We cannot support querying for the named system generated primary key to drop, so we need to query the database for it
                UniqueKey pk = null;
                var keys = Connection.Catalog.GetKeys(key.TableOwner, key.TableName);
                if (keys != null && keys.Count() > 0)
                {
                    foreach (var k in keys)
                    {
                        if (k.IsSystemNamed && k.IsPrimaryKey)
                        {
                            pk = k;
                            break;
                        }
                    }
                }

                if (pk == null)
                {
                    return statements;
                }
                key = pk;
            }
            statements.Add(string.Format("ALTER TABLE {0} DROP CONSTRAINT {1}", Connection.DelimitName(key.TableOwner, key.TableName), Connection.DelimitName(key.KeyName)));

            return statements;
        }

        /// <summary>
        /// Finds a system-named primary key in the catalog the same way as Drop. The key name is
        /// used as the index name, which is rebuilt when enabled is true and disabled otherwise.
        /// </summary>
        public virtual IList<string> ChangeState(UniqueKey key, bool enabled)
        {
            var statements = new List<string>();

            if (key.IsPrimaryKey && key.IsSystemNamed)
            {
                //We cannot support querying for the named system generated primary key to drop, so we need to query the database for it
                UniqueKey pk = null;
                var keys = Connection.Catalog.GetKeys(key.TableOwner, key.TableName);
                if (keys != null && keys.Count() > 0)
                {
                    foreach (var k in keys)
                    {
                        if (k.IsSystemNamed && k.IsPrimaryKey)
                        {
                            pk = k;
                            break;
                        }
                    }
                }

                if (pk == null)
                {
                    return statements;
                }
                key = pk;
            }

            if (enabled)
            {
                statements.Add(string.Format("ALTER INDEX {0} ON {1} REBUILD", Connection.DelimitName(key.KeyName), Connection.DelimitName(key.TableOwner, key.TableName)));
            }
            else
            {
                statements.Add(string.Format("ALTER INDEX {0} ON {1} DISABLE", Connection.DelimitName(key.KeyName), Connection.DelimitName(key.TableOwner, key.TableName)));
            }

            return statements;
        }

        /// <summary>
        /// Adds the database statement and a blank line when there is one. Each statement gets the
        /// terminator unless its last non-whitespace character already equals it. Example: "CREATE
        /// TABLE t (...)" and "DROP TABLE u;" give "CREATE TABLE t (...);\n\nDROP TABLE u;\n\n". A
        /// statement that is empty or only whitespace makes Substring throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public virtual string Concatenate(string databaseName, IEnumerable<string> ddl)
        {
            string statement = string.Empty;
            if (!string.IsNullOrEmpty(databaseName))
            {
                statement = SetDatabaseStatement(databaseName);
            }
            if (!string.IsNullOrEmpty(statement))
            {
                statement = statement + "\n\n";
            }

            for (int i = 0; i < ddl.Count(); i++)
            {
                if (i > 0)
                {
                    if (!string.IsNullOrEmpty(StatementDelimiter))
                    {
                        statement += StatementDelimiter + "\n\n";
                    }
                }
                var s = ddl.ElementAt(i).TrimEnd(new [] { ' ', '\t', '\n', '\r' });
                if (s.Substring(s.Length - 1) != StatementTerminator)
                {
                    // The untrimmed text is appended, so trailing whitespace stays before the
                    // added terminator.
                    statement += ddl.ElementAt(i) + StatementTerminator + "\n\n";
                }
                else
                {
                    statement += ddl.ElementAt(i) + "\n\n";
                }
            }
            return statement;
        }

        public virtual string Upsert(string updateStatement, string insertStatement)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
