using System;
using System.Collections.Generic;
using System.Linq;

namespace EvriNix.DatabaseFramework.SQLite
{
    /// <summary>
    /// Implementation for generating Sqlite DDL.
    /// </summary>
    internal class SQLiteDDLWriter : AnsiDDLWriter, IDDLWriter
    {
        #region - Sqlite implementation -

        /// <summary>
        /// Gets the statement delimiter for the target database product.  
        /// This is the separator string used in between SQL statements 
        /// in order to put all generated DDL into a single statement string.
        /// </summary>
        public override string StatementDelimiter
        {
            get
            {
                return "GO";
            }
        }

        /// <summary>
        /// SQLite has no statement for switching database (the database is the file that is
        /// opened), so an empty string is returned and Concatenate adds no database header.
        /// </summary>
        /// <param name="dbName">The name of the database</param>
        /// <returns>An empty string.</returns>
        public override string SetDatabaseStatement(string dbName)
        {
            return string.Empty;
        }

        #endregion Sqlite implementation

        #region - Constructor -

        /// <summary>
        /// Constructor that accepts the Sqlite connection as the only parameter.
        /// </summary>
        /// <param name="connection">The instance of the Sqlite database connection that created this instance.</param>
        public SQLiteDDLWriter(IDatabaseConnection connection)
            : base(connection)
        {
        }

        #endregion Constructor

        #region - DDL Generation -

        protected override string CreateTableSyntax(TableDef table, CreateTableOptions options)
        {
            // The Temporary flag adds TEMPORARY; without it the format leaves a double space,
            // which SQL tolerates.
            return string.Format("CREATE {0} TABLE {1}", ((options & CreateTableOptions.Temporary) == CreateTableOptions.Temporary ? "TEMPORARY" : string.Empty), Connection.DelimitName(table.Owner, table.Name));
        }

        /// <summary>
        /// Every key is emitted as an inline table constraint, because SQLite cannot add them with
        /// ALTER TABLE later.
        /// </summary>
        public override IList<string> Create(TableDef table, bool dropFirst, CreateTableOptions options = CreateTableOptions.None)
        {
            List<string> constraints = new List<string>();

            foreach (var key in table.Keys)
            {
                constraints.AddRange(Create(key));
            }

            //  only the unique and primary key constraints are created with the table
            return CreateTable(table, dropFirst, constraints, options, null);

        }


        public override IList<string> Create(UniqueKey key)
        {
            List<string> constraints = new List<string>();

            string strConstraint = "CONSTRAINT ";

            // An unnamed key gets the name of its table followed by _PK or _UK; that name must
            // stay unique per table.
            if (string.IsNullOrEmpty(key.KeyName) || key.KeyName == "<SYSTEM_NAMED>")
            {
                //  not got a name - generate it
                if (key.IsPrimaryKey)
                {
                    strConstraint += Connection.DelimitName(key.TableName + "_PK");
                }
                else
                {
                    strConstraint += Connection.DelimitName(key.TableName + "_UK");
                }
            }
            else
            {
                //  provide the name - we'll assume the user knows what they are doing
                strConstraint += Connection.DelimitName(key.KeyName);
            }
            strConstraint += " ";

            if (key.IsPrimaryKey)
            {
                strConstraint += "PRIMARY KEY (";
            }
            else
            {
                strConstraint += "UNIQUE (";
            }

            for (int i = 0; i < key.Columns.Count(); i++)
            {
                if (i > 0)
                {
                    strConstraint += ", ";
                }

                // Column names are added without delimiting, so names that need quoting have to
                // arrive already quoted.
                strConstraint += key.Columns[i];
            }

            strConstraint += ")";
            constraints.Add(strConstraint);

            return constraints;
        }

        /// <summary>
        /// Produces a DDL statement to drop a table.
        /// </summary>
        /// <param name="table">The TableDef instance describing a table to drop.</param>
        /// <returns>An IList of SQL statements that can be executed to drop the table.</returns>
        public override IList<string> Drop(TableDef table)
        {
            // Only the name is used here, not the owner, so the statement targets the unqualified
            // table.
            return new List<string>() { string.Format("drop table if exists {0}", Connection.DelimitName(table.Name)) };
        }

        /// <summary>
        /// Produces a local data type name from a SchemaDataType, and specified length and scale.
        /// </summary>
        /// <param name="type">The schema data type.</param>
        /// <param name="length">The length of the data type.</param>
        /// <param name="scale">The scale of the data type.</param>
        /// <returns>The local data type name.</returns>
        public override string GetLocalDatatypeName(SchemaDataType type, int length, int scale)
        {
            if (type == SchemaDataType.String && length == 0)
            {
                // Length 0 means unbounded, which becomes a length of 65535.
                return base.GetLocalDatatypeName(type, 65535, 0);
            }
            else if (type == SchemaDataType.Binary ||
                     type == SchemaDataType.DateTime ||
                     type == SchemaDataType.Numeric ||
                     type == SchemaDataType.String)
            {
                return base.GetLocalDatatypeName(type, length, scale);
            }
            else
            {
                //  need to consider user defined types...

                if (length > 0)
                {
                    // A scale is written only for types derived from Numeric; otherwise only the
                    // length is written.
                    if (scale > 0 && type.IsInheritedFrom(SchemaDataType.Numeric))
                    {
                        return string.Format("{0}({1},{2})", type.Name, length, scale);
                    }
                    else
                    {
                        return string.Format("{0}({1})", type.Name, length);
                    }
                }
                else
                {
                    return type.Name;
                }
            }
        }

        /// <summary>
        /// Gets the Upsert DDL statement for the target database.
        /// </summary>
        /// <param name="updateStatement">The update statement.</param>
        /// <param name="insertStatement">The insert statement.</param>
        /// <returns>The singleton join of both SQL statements; the insert does nothing when the row
        /// already exists.</returns>
        public override string Upsert(string updateStatement, string insertStatement)
        {
            return string.Format("{0}{1}\n{2}\nON CONFLICT DO NOTHING{1}\n", updateStatement, StatementTerminator, insertStatement);
        }

        protected override IList<string> Alter(TableDef newTable, TableDef existingTable, IEnumerable<ColumnDef> columnsMissingInNew, IEnumerable<ColumnDef> columnsMissingInExisting, IEnumerable<ColumnDef> mismatchedColumns)
        {
            List<string> statements = new List<string>();

            if (newTable == null)
            {
                return statements;
            }

            if (existingTable == null)
            {
                return Create(newTable, true);
            }

            // Any difference in columns rebuilds the table through a temporary copy, because the
            // order is fixed: copy, drop, create, refill, drop copy.
            bool isAlteringTableBehindTheScenes = (columnsMissingInNew.Count() > 0 || columnsMissingInExisting.Count() > 0 || mismatchedColumns.Count() > 0);

            if (isAlteringTableBehindTheScenes)
            {
                //  Create a temp table
                TableDef tempTable = new TableDef(existingTable, "temp_" + existingTable.Name);

                string strSelectAll = Connection.SQLWriter.SelectAllSql(existingTable);

                // The temporary table is filled from a select of every row in the existing table,
                // before the original is dropped.
                statements.AddRange(CreateTable(tempTable, true, null, CreateTableOptions.Temporary, strSelectAll));

                //  Drop the current table

                statements.AddRange(Drop(existingTable));

                //  Create the new table

                statements.AddRange(Create(newTable, true));

                //  Insert the data from the temp table
                var fields = new List<ColumnDef>();

                //  we want to insert from the temp table - we actually need to copy less columns
                foreach (var col in tempTable.Columns)
                {
                    // Columns that are absent from the new table are left out of the insert list.
                    if (!columnsMissingInNew.Contains(col))
                    {
                        //  that's all were not copying across
                        fields.Add(col);
                    }
                }

                statements.Add(Connection.SQLWriter.InsertSql(newTable, null, Connection.SQLWriter.SelectAllSql(tempTable, false, null, columnsMissingInExisting, columnsMissingInNew), fields));

                //  Drop the temp table
                statements.AddRange(Drop(tempTable));
            }

            return statements;
        }

        #endregion DDL Generation
    }
}
