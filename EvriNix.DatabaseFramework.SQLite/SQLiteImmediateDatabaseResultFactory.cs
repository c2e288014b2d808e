using System.Linq;
using Microsoft.Data.Sqlite;

namespace EvriNix.DatabaseFramework.SQLite
{
    /// <summary>
    /// Factory class to create an immediate result set
    /// </summary>
    internal class SQLiteImmediateDatabaseResultFactory : IDatabaseResultFactory
    {
        /// <summary>
        /// Creates a result set from a SqliteDataReader
        /// </summary>
        /// <param name="objectToCreateFrom"></param>
        /// <returns></returns>
        public IDatabaseResult Create(object objectToCreateFrom)
        {
            // Only SqliteDataReader is accepted; any other object, including null, throws.
            if (objectToCreateFrom is SqliteDataReader)
            {
                return new SQLiteImmediateDatabaseResult(objectToCreateFrom as SqliteDataReader);
            }

            throw new DatabaseLayerException("Internal error: invalid data object passed to result set!");
        }
    }
}
