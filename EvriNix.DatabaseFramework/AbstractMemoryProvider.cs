/*
 * Keeps objects of type T in the base class's in-memory caches instead of a database.
 * Single-object Insert, Update and Delete hand the object to UpdateCache with the matching
 * CrudOperation and then call TriggerDataUpdate. The bulk overloads set IsInBulkMode, run each
 * object through the virtual single-object call, count the successes and clear the flag at the
 * end. Reads pick a cache by IsIndexableByIdOnly: IdCache keyed by int ID, otherwise IndexCache
 * keyed by DatabaseObjectIndex. Members tied to SQL, constraints or previews return empty, zero,
 * null or true without touching the cache.
 */
namespace EvriNix.DatabaseFramework
{
	using System;
	using System.Collections.Generic;
	using System.Linq;


	public abstract class AbstractMemoryProvider<T> : BaseAbstractObjectProvider<T> where T : class, IDatabaseObject
    {
        /// <summary>
        /// Each of the four *LiteralSql methods returns string.Empty whatever object is passed; the
        /// object is not read.
        /// </summary>
        public string InsertLiteralSql(IDatabaseObject obj)
        {
            return string.Empty;
        }
        
        public string DeleteLiteralSql(IDatabaseObject obj)
        {
            return string.Empty;
        }
        
        public string UpdateLiteralSql(IDatabaseObject obj)
        {
            return string.Empty;
        }
        
        public string UpsertLiteralSql(IDatabaseObject obj)
        {
            return string.Empty;
        }
        
        /// <summary>
        /// Passes null as the base's second argument; tableManager and extendedTypeInfo may be left
        /// null and are handed on unchanged.
        /// </summary>
        public AbstractMemoryProvider(IDatabase database, ITableManager tableManager = null, DbTypeInfo extendedTypeInfo = null) : base(database, null, tableManager, extendedTypeInfo)
        {
        }


        /// <summary>
        /// Copy constructor; newDatabase and newTableManager are optional and are passed to the
        /// base as given, null included.
        /// </summary>
        public AbstractMemoryProvider(AbstractMemoryProvider<T> toCopy, IDatabase newDatabase = null, ITableManager newTableManager = null) : base(toCopy, newDatabase, newTableManager)
        {
        }


        public override T Get(int id, List<IDatabaseObject> parentList, bool loadChildObjects = true)
        {
            // When IsIndexableByIdOnly is false, an int lookup throws
            // InvalidProviderOperationException instead of returning null.
            if (this.IsIndexableByIdOnly)
            {
                return this.GetFromCache(id);
            }
            else
            {
                throw new InvalidProviderOperationException(string.Format("Object type {0} cannot be indexed by ID only - no single-column primary key defined!", this.DatabaseObjectType));
            }
        }


        public override T Get(DatabaseObjectIndex index, List<IDatabaseObject> parentList, bool loadChildObjects = true)
        {
            // The index lookup has no IsIndexableByIdOnly check, so it goes to GetFromCache for
            // every type.
            return this.GetFromCache(index);
        }


        public virtual IDatabaseResult GetAsResult(int id, List<IDatabaseObject> parentList = null)
        {
            return null;
        }


        public virtual IDatabaseResult GetAsResult(DatabaseObjectIndex index, List<IDatabaseObject> parentList = null)
        {
            return null;
        }


	    public override bool Insert(List<IDatabaseObject> parentList, IDatabaseObject obj, bool upsertChildren = true)
	    {
		    // Cache first, notification second: TriggerDataUpdate runs only after UpdateCache has
		    // returned. The result is true whenever no exception is thrown.
		    this.UpdateCache(obj as T, CrudOperation.Insert);
            this.TriggerDataUpdate(CrudOperation.Insert);
            return true;
	    }


	    public override int Insert(IDatabaseObject parent, IEnumerable<IDatabaseObject> objs, bool requireTransaction, bool upsertChildren = true, bool exitOnFirstFailure = true)
	    {
            // The flag stays set while every object goes through the virtual single-object Insert,
            // so a subclass override of that overload runs for each item.
            this.IsInBulkMode = true;

            int numInserted = 0;

            foreach (IDatabaseObject obj in objs)
            {
                // A new one-element list is built per object, so anything added to a parent list
                // while one object is inserted does not reach the next.
                List<IDatabaseObject> parentList = new List<IDatabaseObject> { parent };

			    // The return value counts successful inserts only; with exitOnFirstFailure set,
			    // the first false ends the loop and later objects are not tried.
			    if (this.Insert(parentList, obj, upsertChildren) == true)
                {
                    numInserted++;
                }
                else
                {
                    if (exitOnFirstFailure == true)
                        break;
                }
            }

            this.IsInBulkMode = false;

            return numInserted;
	    }


	    public override bool Update(List<IDatabaseObject> listParents, IDatabaseObject obj, bool noUpdateChildren)
		{
            // Same cache-then-notify order as Insert, using CrudOperation.Update.
            this.UpdateCache(obj as T, CrudOperation.Update);
            this.TriggerDataUpdate(CrudOperation.Update);
            return true;
        }


        public override int Update(IEnumerable<IDatabaseObject> objs, bool noUpdateChildren, bool exitOnFirstFailure = true)
        {
            this.IsInBulkMode = true;

            int numUpdated = 0;

            foreach (IDatabaseObject obj in objs)
            {
                // Calls the two-argument Update, so a subclass override of that overload, such as
                // a hard-coded check, handles each item.
                if (this.Update(obj, noUpdateChildren) == true)
                {
                    numUpdated++;
                }
                else
                {
                    if (exitOnFirstFailure == true)
                        break;
                }
            }

            this.IsInBulkMode = false;

            return numUpdated;
        }


	    public override bool Delete(IDatabaseObject obj)
	    {
            this.UpdateCache(obj as T, CrudOperation.Delete);
            this.TriggerDataUpdate(CrudOperation.Delete);
            return true;
        }


	    public override int Delete(IEnumerable<IDatabaseObject> objs, bool exitOnFirstFailure = true)
	    {
            this.IsInBulkMode = true;

            int numDeleted = 0;
		    bool retVal = true;

            foreach (IDatabaseObject obj in objs)
            {
			    // A false from Delete ends the loop only when exitOnFirstFailure is set; the
			    // return value counts deletions, not attempts.
			    bool deleteOk = this.Delete(obj);

			    retVal &= deleteOk;

                if (deleteOk == true)
                {
                    numDeleted++;
                }
                else
                {
                    if (exitOnFirstFailure == true)
                        break;
                }
            }
            
            this.IsInBulkMode = false;

            return numDeleted;
        }


        public override bool DeleteAll(bool deleteChildTables = true)
        {
            // Empties the cache in one ClearCache call and reports success.
            this.ClearCache();
            return true;
        }


        public override int GetCountAll()
        {
            // Counts under _CacheLock, the same lock GetAll holds while it walks the keys.
            lock (this._CacheLock)
            {
                if (this.IsIndexableByIdOnly)
                {
                    return this.IdCache.Count();
                }
                else
                {
                    return this.IndexCache.Count();
                }
            }
        }
        

        public override IEnumerable<T> GetAll(List<IDatabaseObject> parentList, WhereClause whereClause = null, bool loadChildObjects = true, Type parentPropertyType = null)
        {
            lock (this._CacheLock)
            {
                // The result collection comes from the database's ListFactory, created for
                // parentPropertyType, and is filled while the lock is held.
                IEnumerable<T> retVal = this.Database.ListFactory.Create<T>(parentPropertyType);

                if (this.IsIndexableByIdOnly)
                {
                    // Each cached key is turned back into its object through GetFromCache, giving
                    // one entry per key.
                    foreach (int id in this.IdCache.Keys)
                    {
                        this.Database.ListFactory.AddToList<T>(retVal, this.GetFromCache(id));
                    }
                }
                else
                {
                    foreach (DatabaseObjectIndex index in this.IndexCache.Keys)
                    {
                        this.Database.ListFactory.AddToList<T>(retVal, this.GetFromCache(index));
                    }
                }

                return retVal;
            }
        }


        public virtual int GetNextOrdinal(IDatabaseObject parent)
        {
            return 0;
        }


        /// <summary>
        /// Returns the next free key: the greater of the highest cached key + 1 and minId. With keys
        /// {3, 7} and minId 1000 this gives 1000; with keys {1200} it gives 1201.
        /// </summary>
        protected override int GetNextId(int minId)
        {
            // Only a table with exactly one primary key column can get a numeric ID; any other
            // shape throws SchemaTableNotUpdatableException.
            if (this.Table != null && this.Table.PrimaryKey != null && this.Table.PrimaryKey.Columns.Count == 1)
            {
                // Starting at 0 means an empty IdCache yields Math.Max(1, minId): 1 for minId 0,
                // 1000 for minId 1000.
                int max = 0;

                foreach (int key in this.IdCache.Keys)
                {
                    if (key > max)
                    {
                        max = key;
                    }
                }

                return Math.Max(max + 1, minId);
            }
            else
            {
                throw new SchemaTableNotUpdatableException(this.ExtendedTypeInfo);
            }
        }


        public int GetId(DatabaseObjectIndex index)
        {
            return 0;
        }


        public IEnumerable<string> ChangeConstraintsStateDDL(bool enable)
        {
            return new List<string>();
        }


        public bool ChangeConstraintsState(bool enable)
        {
            return true;
        }


        public virtual void Initialize()
        {
            // Do nothing
        }


        /// <summary>
        /// Each of the three Preview methods reports success with an empty message for any input.
        /// </summary>
        public override bool PreviewInsert(IEnumerable<IDatabaseObject> objs, out string errorMessage)
        {
            errorMessage = string.Empty;
            return true;
        }


        public override bool PreviewUpdate(IEnumerable<IDatabaseObject> objs, out string errorMessage)
        {
            errorMessage = string.Empty;
            return true;
        }


        public override bool PreviewDelete(IEnumerable<IDatabaseObject> objs, out string errorMessage)
        {
            errorMessage = string.Empty;
            return true;
        }
    }
}
