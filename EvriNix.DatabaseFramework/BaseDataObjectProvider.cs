/*
 * Supplies a generic object provider for IDatabaseObject types that creates new instances already
 * tied to the provider's database and type information, and that can copy itself onto another
 * database or table manager. Everything else comes from AbstractDataProvider.
 */
namespace EvriNix.DatabaseFramework
{
    /// <summary>
    /// A base IDatabaseObjectProvider implementation to make it easier to implement an object
    /// provider for an IDatabaseObject derivative in DatabaseFramework.dll.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class BaseDataObjectProvider<T> : AbstractDataProvider<T>, IDatabaseObjectProvider<T>
        where T : class, IDatabaseObject, new()
    {
        public BaseDataObjectProvider(IDatabase database, IDatabaseConnection conn)
            : base(database, conn)
        {
        }
        /// <summary>
        /// Passes null in the base argument slot before the type info, so this form differs from
        /// the two-argument one only by supplying extended type info.
        /// </summary>
        public BaseDataObjectProvider(IDatabase database, IDatabaseConnection conn, DbTypeInfo extendedTypeInfo)
            : base(database, conn, null, extendedTypeInfo)
        {
        }

        public BaseDataObjectProvider(BaseDataObjectProvider<T> toCopy, IDatabase newDatabase = null, ITableManager newTableManager = null)
            : base(toCopy, newDatabase, newTableManager)
        {
        }

        public override T CreateInstance()
        {
            // Each new object gets this provider's Database and ExtendedTypeInfo before it is
            // returned, so an object made here starts with the provider's type info, not one built
            // from its own runtime type.
            T obj = new T();
            obj.Database = this.Database;
            obj.ExtendedTypeInfo = ExtendedTypeInfo;
            return obj;
        }

        public IDatabaseObjectProvider<T> Copy(IDatabase newDatabase = null, ITableManager newTableManager = null)
        {
            // Goes through the copy constructor; null arguments are handed to the base copy
            // constructor unchanged.
            return new BaseDataObjectProvider<T>(this, newDatabase, newTableManager);
        }
    }
}
