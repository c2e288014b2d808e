/*
 * Builds collections for loaded object graphs, falling back to ObservableCollection<T>. Create
 * asks the reflected table manager's collection factory for a requested type. CreateFrom passes
 * the source items straight to that factory, or else fills the fallback collection through the
 * base class's AddToList. A copy of the factory shares the same Database reference.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.Linq;

namespace EvriNix.DatabaseFramework
{
    public class DatabaseObservableCollectionFactory : BaseDatabaseListFactory, IDatabaseListFactory
    {
        #region Public Properties

        public IDatabase Database { get; set; }

        #endregion

        #region Public Methods

        //This is the method that will be called within the object graph manager to construct collections during
        //the load process.
        public IEnumerable<T> Create<T>(Type preferredListType)
        {
            // A null request, a two-parameter generic named Dictionary, or a one-parameter generic
            // named IEnumerable falls back to ObservableCollection<T>. Arrays are not excluded
            // here, unlike in CreateFrom.
            if (preferredListType != null &&
                preferredListType.Name != "Dictionary`2" && preferredListType.Name != "IEnumerable`1")
            {
                return Database.ReflectedTableManager.CollectionFactory.CreateCollection(preferredListType) as IEnumerable<T>;
            }
            else
            {
                return new ObservableCollection<T>();
            }
        }

        public IEnumerable<T> CreateFrom<T>(IEnumerable<T> listFrom, Type preferredListType)
        {
            // Arrays are also excluded here, so an array request gets an ObservableCollection
            // filled from listFrom.
            if (preferredListType != null &&
                preferredListType.Name != "Dictionary`2" && preferredListType.Name != "IEnumerable`1" && !preferredListType.IsArray)
            {
                return Database.ReflectedTableManager.CollectionFactory.CreateCollection(preferredListType, listFrom) as IEnumerable<T>;
            }
            else
            {
                IEnumerable<T> newCollection = Create<T>(null);

                // A null or empty source gives an empty ObservableCollection.
                if (listFrom != null && listFrom.Count() > 0)
                {
                    foreach (T item in listFrom)
                    {
                        AddToList(newCollection, item);
                    }
                }
                return newCollection;
            }
        }
        #endregion

        public ICopyableObject Copy()
        {
            return new DatabaseObservableCollectionFactory(this);
        }

        #region Constructor

        public DatabaseObservableCollectionFactory()
        {
        }

        public DatabaseObservableCollectionFactory(DatabaseObservableCollectionFactory other) : this()
        {
            Database = other?.Database;
        }
        #endregion
    }

}
