/*
 * Gives reference types a generic provider whose new instances carry the provider's type
 * information and database. It reports IsHardcoded as true and can copy itself for another
 * database or table manager.
 */
namespace EvriNix.DatabaseFramework
{
    /// <summary>
    /// A base IDatabaseReferenceTypeProvider implementation to make it easier to implement an object
    /// provider for an IDatabaseReferenceType derivative in DatabaseFramework.dll. 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class BaseReferenceTypeProvider<T> : AbstractReferenceTypeProvider<T>, IDatabaseReferenceTypeProvider<T>
        where T : class, IDatabaseReferenceType, new()
    {
        public BaseReferenceTypeProvider(IDatabase database, IDatabaseConnection conn)
            : base(database, conn)
        {
        }
        public BaseReferenceTypeProvider(BaseReferenceTypeProvider<T> toCopy, IDatabase newDatabase = null, ITableManager newTableManager = null)
            : base(toCopy, newDatabase, newTableManager)
        {
        }

        public override T CreateInstance()
        {
            T obj = new T();
            obj.ExtendedTypeInfo = this.ExtendedTypeInfo;
            obj.Database = Database;
            return obj;
        }

        /// <summary>
        /// Returns true for every instance, whatever T is.
        /// </summary>
        public override bool IsHardcoded => true;

        public IDatabaseObjectProvider<T> Copy(IDatabase newDatabase = null, ITableManager newTableManager = null)
        {
            // Goes through the copy constructor; null arguments are handed to the base unchanged.
            return new BaseReferenceTypeProvider<T>(this, newDatabase, newTableManager);
        }
    }
}
