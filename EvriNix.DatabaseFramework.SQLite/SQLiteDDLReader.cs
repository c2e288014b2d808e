using EvriNix.DatabaseFramework.SQLite;

namespace EvriNix.DatabaseFramework.SQLite
{
    /// <summary>
    /// Implements an reader of DDL from the database.  Reverse engineers table definitions from the database.
    /// </summary>
    internal class SQLiteDDLReader : AnsiDDLReader, IDDLReader
    {
        #region - Constructor -

        /// <summary>
        /// Constructor to only needs the connection instance.
        /// </summary>
        /// <param name="connection">The Sqlite connection instance.</param>
        public SQLiteDDLReader(IDatabaseConnection connection)
            : base(connection)
        {
        }

        #endregion Constructor
    }
}
