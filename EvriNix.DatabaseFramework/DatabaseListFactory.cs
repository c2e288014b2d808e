/*
 * Builds the collections that loaded object graphs are put into. Create chooses between a
 * collection made by the database's reflected table manager for a requested type and a plain
 * List<T> fallback. CreateFrom calls Create and then copies each source item in through the base
 * class's AddToList. A copy of the factory shares the same Database reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvriNix.DatabaseFramework
{
    public class DatabaseListFactory : BaseDatabaseListFactory, IDatabaseListFactory
    {
        #region Public Properties

        public IDatabase Database { get; set; }

        #endregion

        #region Public Methods

        //This is the method that will be called within the object graph manager to construct collections during
        //the load process.
        public IEnumerable<T> Create<T>(Type preferredListType)
        {
            // The test is by type name, so any generic type named Dictionary with two type
            // parameters falls back to List<T>. Any array type or a null request does the same.
            if (preferredListType != null &&
                preferredListType.Name != "Dictionary`2" && !preferredListType.IsArray )
            {
                // The as cast yields null if the created collection does not implement
                // IEnumerable<T>.
                return Database.ReflectedTableManager.CollectionFactory.CreateCollection(preferredListType) as IEnumerable<T>;
            }
            else
            {
                return new List<T>();
            }
        }

        public IEnumerable<T> CreateFrom<T>(IEnumerable<T> listFrom, Type preferredListType)
        {
            IEnumerable<T> newCollection = Create<T>(preferredListType);

            // A null or empty source gives back the empty collection from Create.
            if (listFrom != null && listFrom.Count() > 0)
            {
                foreach (T item in listFrom)
                {
                    AddToList(newCollection, item);
                }
            }
            return newCollection;
        }
        #endregion

        public ICopyableObject Copy()
        {
            return new DatabaseListFactory(this);
        }

        #region Constructor

        public DatabaseListFactory()
        {
        }

        public DatabaseListFactory(DatabaseListFactory other) : this()
        {
            Database = other?.Database;
        }
        #endregion
    }

}
