namespace EvriNix.DatabaseFramework.SQLite
{
    /// <summary>
    /// Implementation of the SQL writer object.  The reference implementation adheres to the ANSI SQL standard.
    /// </summary>
    internal class SQLiteSQLWriter : AnsiSQLWriter, ISQLWriter
    {
        #region - Constructor -

        /// <summary>
        /// Adds nothing to the ANSI writer; SQLite uses the base SQL generation unchanged.
        /// </summary>
        public SQLiteSQLWriter(IDatabaseConnection connection)
            : base(connection)
        {
        }

        #endregion constructor
    }
}
