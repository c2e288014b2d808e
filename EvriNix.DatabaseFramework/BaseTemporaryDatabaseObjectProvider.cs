/*
 * Extends the base object provider for objects that can be flagged as temporary. Its one added
 * operation fetches all objects through GetAll, keeps those with IsTemporary set, and passes them
 * to Delete, returning Delete's result.
 */
using System.Collections.Generic;
using System.Linq;

namespace EvriNix.DatabaseFramework
{
    /// <summary>
    /// A base ITemporaryDatabaseObjectProvider implementation to make it easier to implement an object
    /// provider for a ITemporaryDatabaseObject derivative in DatabaseFramework.dll
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class BaseTemporaryDatabaseObjectProvider<T> : BaseDataObjectProvider<T>, ITemporaryDatabaseObjectProvider<T>
        where T : class, ITemporaryDatabaseObject, new()
    {
        public BaseTemporaryDatabaseObjectProvider(IDatabase database, IDatabaseConnection conn)
            : base(database, conn)
        {
        }
        public BaseTemporaryDatabaseObjectProvider(IDatabase database, IDatabaseConnection conn, DbTypeInfo extendedTypeInfo)
            : base(database, conn, extendedTypeInfo)
        {
        }

        /// <summary>
        /// Accepts any BaseDataObjectProvider&lt;T&gt; to copy from, not only a temporary-object
        /// provider.
        /// </summary>
        public BaseTemporaryDatabaseObjectProvider(BaseDataObjectProvider<T> toCopy, IDatabase newDatabase = null, ITableManager newTableManager = null)
            : base(toCopy, newDatabase, newTableManager)
        {
        }


        public int DeleteTemporaryObjects()
        {
            // The filter runs in memory on GetAll's results, and Where is deferred, so it is
            // evaluated only when Delete enumerates the sequence.
            IEnumerable<T> temporaries = GetAll().Where(delegate(T obj) { return obj.IsTemporary; });

            return Delete(temporaries);
        }
    }
}
