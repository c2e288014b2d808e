using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace EvriNix.DatabaseFramework.SQLite
{
    /// <summary>
    /// Represents an immediate data result set from a Sqlite query.
    /// </summary>
    internal class SQLiteImmediateDatabaseResult : ImmediateDatabaseResult, IDatabaseResult
    {
        #region - Constructor -

        /// <summary>
        /// Initialises a new instance of the <see cref="SQLiteImmediateDatabaseResult" /> class from a SqliteDataReader.
        /// </summary>
        /// <param name="reader">The sqlite data reader instance to fetch data from</param>
        internal SQLiteImmediateDatabaseResult(SqliteDataReader reader) : base()
        {
            // -1 puts the cursor before the first row, so the first Next() moves to row 0.
            CurrentRow = -1;

            Columns = new List<string>();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                Columns.Add(reader.GetName(i));
            }

            Data = new List<object[]>();

            while (reader.Read())
            {
                // The reader's values are taken as they are, so database nulls appear as DBNull
                // rather than null.
                object[] row = new object[reader.FieldCount];

                for (int i = 0; i < reader.FieldCount; i++)
                {
                    row[i] = reader[i];
                }

                Data.Add(row);
                ++RowCount;
            }

            reader.Close();
        }

        #endregion Constructor
    }
}
