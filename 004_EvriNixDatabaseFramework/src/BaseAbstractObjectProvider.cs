#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace EvriNix.DatabaseFramework
{
    /// <summary>
    /// The base class from which all concrete Database implementations will derived. The class provides
    /// methods enabling default base data access.
    /// </summary>
    /// <remarks>
    /// <code>Database.GetObjectProvider()</code> will always make a new object provider instance so resource use should be carefully considered.
    /// To make use of the cache of this base object provider, get new instances from the same <see cref="IDatabase"/> object (statically or dynamically).
    /// </remarks>
    /// <typeparam name="T">A subtype of <see cref="IDatabaseObject"/> directly associated with a table definition in the <see cref="IDatabase"/> instance.</typeparam>
    public abstract partial class BaseAbstractObjectProvider<T>
        where T : class, IDatabaseObject
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="database">The database instance.</param>
        /// <param name="connection">The database connection.</param>
        /// <param name="tableManager">
        /// If this is null, the concrete database's reflected table manager will be used,
        /// otherwise this will be used. A table manager is required to provide the marshaling meta-data
        /// required to create instances of the underlying object that the provider is providing access
        /// to - e.g. data row to object property mapping.
        /// </param>
        /// <param name="extendedTypeInfo">
        /// Null during normal usage, unless a provider for a virtual type is needed. Only set to some other
        /// value in relation to ad hoc database access (e.g. against a configuration table).
        /// </param>
        public BaseAbstractObjectProvider(IDatabase database, IDatabaseConnection connection,
            ITableManager tableManager = null, DbTypeInfo extendedTypeInfo = null)
        {
            // The connection must be assigned first, because the last step of construction reads
            // its parameter options to seed AutoCacheUniqueIndexes.
            this.Connection = connection;
            this.Database = database;
            this.InitiatesTransaction = true;

            if (tableManager != null)
            {
                this.TableManager = tableManager;
            }
            else
            {
                // A null table manager falls back to the database's reflected table manager, so
                // the database argument must not be null here.
                this.TableManager = database.ReflectedTableManager;
            }

            if (extendedTypeInfo != null)
            {
                this.ExtendedTypeInfo = extendedTypeInfo;
            }
            else
            {
                // Without extended type info the provider describes the plain type T; the table
                // definition is then looked up for that type.
                this.ExtendedTypeInfo = new DbTypeInfo(typeof(T));
            }

            // The table definition drives every later mapping, key and cache decision, so it is
            // resolved once here and kept for the provider's lifetime.
            this.Table = this.TableManager.GetTableDef(this.ExtendedTypeInfo);

            // A missing table or one with no columns is rejected up front, so later code can read
            // this.Table.Columns and keys without null checks on the table itself.
            if (this.Table == null || this.Table.Columns.Count() == 0)
            {
                throw new SchemaException(
                    string.Format("Unable to load table definition for type {0} using Reflection!",
                    this.DatabaseObjectType));
            }

            // The id-only flag is computed lazily from the table, so it starts unloaded and is
            // filled on first read of IsIndexableByIdOnly.
            this._IsIndexableByIdOnly_Loaded = false;

            this.IndexCache = new Dictionary<DatabaseObjectIndex, T>();
            this.IndexesCache = new Dictionary<T, List<DatabaseObjectIndex>>();

            // InitiatesTransaction is set to true a second time here; both assignments give the
            // same value.
            this.InitiatesTransaction = true;

            this.OverrideHardcodeLimit = false;

            this.IsInBulkMode = false;

            // Assigning through the property setter runs its logic, but since the backing field
            // starts false no cache clearing can happen at this point.
            this.AutoCacheUniqueIndexes = this.Connection.Parameters.Options.AutoIndexCaching;
        }

        /// <summary>
        /// Constructor that takes an existing provider as input to copy from.
        /// </summary>
        /// <param name="toCopy">The object provider to copy from.</param>
        /// <param name="newDatabase">
        /// The database instance to use for the new provider. Usually <paramref name="toCopy"/>'s database instance,
        /// but this can also be used to enforce that the same database instance is used across a set of providers.
        /// </param>
        /// <param name="newTableManager">The table manager to use for the new provider.</param>
        public BaseAbstractObjectProvider(BaseAbstractObjectProvider<T> toCopy,
            IDatabase newDatabase = null, ITableManager newTableManager = null)
        {
            // The copy shares the source provider's connection object rather than opening a new
            // one.
            this.Connection = toCopy.Connection;

            if (newDatabase == null)
            {
                this.Database = toCopy.Database;
            }
            else
            {
                this.Database = newDatabase;
            }

            this.InitiatesTransaction = toCopy.InitiatesTransaction;

            if (newTableManager == null)
            {
                this.TableManager = toCopy.TableManager;
            }
            else
            {
                this.TableManager = newTableManager;
            }

            this.ExtendedTypeInfo = toCopy.ExtendedTypeInfo;
            
            // The table definition is looked up again through the chosen table manager, so a
            // replacement table manager can yield a different table for the same type info.
            this.Table = this.TableManager.GetTableDef(this.ExtendedTypeInfo);

            if (this.Table == null || this.Table.Columns.Count() == 0)
            {
                throw new SchemaException(
                    string.Format(
                    "Unable to load table definition for type {0} using Reflection!",
                    this.DatabaseObjectType));
            }

            // The lazy id-only flag is reset so it is recomputed against the table just loaded,
            // not taken from the source.
            this._IsIndexableByIdOnly_Loaded = false;
            
            // The caches are new dictionaries holding the same entries, so adding or removing
            // entries in one provider does not affect the other, while the cached objects
            // themselves are shared.
            this.IndexCache = new Dictionary<DatabaseObjectIndex, T>(toCopy.IndexCache);
            // The index lists stored as values are shared with the source provider, not
            // duplicated.
            this.IndexesCache = new Dictionary<T, List<DatabaseObjectIndex>>(toCopy.IndexesCache);

            this.OverrideHardcodeLimit = toCopy.OverrideHardcodeLimit;

            this.IsInBulkMode = toCopy.IsInBulkMode;

            // Copied last and through the setter; the backing field starts false, so this
            // assignment cannot trigger ClearCache.
            this.AutoCacheUniqueIndexes = toCopy.AutoCacheUniqueIndexes;

            // never copy any event callbacks, because these will define functionality of the controls that use the instance
        }

        /// <summary>
        /// Constructor for a virtual table provider, i.e. where generic virtual database objects are to be returned
        /// for any ad hoc table query (e.g. from the results of a join query).
        /// </summary>
        /// <param name="table">The table definition.</param>
        /// <param name="database">The database instance.</param>
        /// <param name="connection">The database connection.</param>
        /// <param name="useCache">Whether or not caching should be used for this table</param>
        public BaseAbstractObjectProvider(TableDef table,
            IDatabase? database, IDatabaseConnection connection, bool useCache)
        {
            this.Connection = connection;
            // With no database supplied a new DatabaseCore is built over the connection, so the
            // virtual table manager always comes from a non-null database.
            this.Database = database ?? new DatabaseCore(connection);

            this.InitiatesTransaction = true;

            this.TableManager = this.Database.VirtualTableManager;

            // Virtual providers always describe VirtualDatabaseObject, whatever T is, so
            // DatabaseObjectType reports that type.
            this.ExtendedTypeInfo = new DbTypeInfo(typeof(VirtualDatabaseObject));

            // The table is taken as given instead of being looked up, which is why the validity
            // check below is the only guard.
            this.Table = table;

            if (this.Table == null || this.Table.Columns.Count() == 0)
            {
                throw new SchemaException(
                    string.Format("Unable to load table definition for type {0} using Reflection!",
                    this.DatabaseObjectType));
            }

            this._IsIndexableByIdOnly_Loaded = false;

            this.IndexCache = new Dictionary<DatabaseObjectIndex, T>();
            this.IndexesCache = new Dictionary<T, List<DatabaseObjectIndex>>();

            this.InitiatesTransaction = true;

            this.OverrideHardcodeLimit = false;

            this.IsInBulkMode = false;

            // Only this constructor sets UseCache; the other two leave it at the field default of
            // true.
            this.UseCache = useCache;

            // Options can be null for ad hoc virtual connections; in that case unique-index
            // caching defaults to on.
            if (this.Connection.Parameters.Options != null)
            {
                this.AutoCacheUniqueIndexes = this.Connection.Parameters.Options.AutoIndexCaching;
            }
            else
            {
                this.AutoCacheUniqueIndexes = true;
            }
        }

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether to automatically cache all instances upon 
        /// first <see cref="GetAll"/> call. Cache entries are evicted upon <see cref="ClearCache"/> call,
        /// or if cached object is invalidated.
        /// <para>Defaults to the parameter setting in the database.</para>
        /// </summary>
        /// <remarks>
        /// If object has no unique indexes, nothing will be cached with this setting.
        /// </remarks>
        public bool AutoCacheUniqueIndexes
        {
            get => this._AutoCacheUniqueIndexes;

            // Switching caching from on to off clears all caches first, so no stale entries
            // survive while caching is disabled; switching on does nothing extra.
            set
            {
                if (this._AutoCacheUniqueIndexes && !value)
                {
                    this.ClearCache();
                }

                this._AutoCacheUniqueIndexes = value;
            }
        }

        private bool _AutoCacheUniqueIndexes;

        /// <summary>
        /// Gets a value indicating whether or not instances returned from this object provider can be updated.
        /// </summary>
        public bool IsUpdatable
        {
            get
            {
                if (!this._IsUpdatable_Loaded)
                {
                    // Updatable needs a primary key with at least one column and at least one more
                    // column besides, since an update must set something other than the key; a
                    // two-column table with a one-column key qualifies.
                    this._IsUpdatable = this.Table != null
                                        && this.Table.PrimaryKey != null
                                        && this.Table.Columns != null
                                        && this.Table.PrimaryKey.Columns.Count > 0
                                        && this.Table.Columns.Count() > 1;

                    // The result is cached after the first read, so later schema changes to
                    // this.Table are not seen.
                    this._IsUpdatable_Loaded = true;
                }

                return this._IsUpdatable;
            }
        }
        private bool _IsUpdatable;
        private bool _IsUpdatable_Loaded;

        /// <summary>
        /// Gets a value indicating whether or not instances returned from this object provider can be 
        /// uniquely identified by their value for the single primary key.
        /// </summary>
        public bool IsIndexableByIdOnly
        {
            get
            {
                if (!this._IsIndexableByIdOnly_Loaded)
                {
                    // Id-only indexing needs exactly one primary key column of a numeric data
                    // type; a composite key or a text key makes this false.
                    this._IsIndexableByIdOnly = this.Table != null
                        && this.Table.PrimaryKey != null
                        && this.Table.PrimaryKey.Columns.Count() == 1
                        && this.Table.GetColumn(this.Table.PrimaryKey.Columns[0]).DataType
                            .IsInheritedFrom(SchemaDataType.Numeric);

                    this._IsIndexableByIdOnly_Loaded = true;
                }

                return this._IsIndexableByIdOnly;
            }
        }
        private bool _IsIndexableByIdOnly;
        private bool _IsIndexableByIdOnly_Loaded;

        /// <summary>
        /// Gets or sets a value indicating whether or not to override the intentional primary key retrieval
        /// limit (default is 999 primary key values). The reason for the limit is so that select operations
        /// are synchronous by default. Only override this for large data queries, e.g. initial database
        /// scans/caching.
        /// </summary>
        public virtual bool OverrideHardcodeLimit { get; set; }

        /// <summary>
        /// Gets a value indicating whether or not this instance type are once-off generated programmatically for
        /// marshaling to and from the database as opposed to being instances created by the caller.
        /// </summary>
        public virtual bool CreateDummyParents => false;

        /// <summary>
        /// Gets the hash set for indexed cache. Changes to this have to be synchronized.
        /// </summary>
        protected Dictionary<DatabaseObjectIndex, T> IndexCache { get; }

        /// <summary>
        /// Gets the hash set for written indexes cache. Changes to this have to be synchronized.
        /// </summary>
        protected Dictionary<T, List<DatabaseObjectIndex>> IndexesCache { get; }

        /// <summary>
        /// Gets the hash set for Id cache. Changes to this have to be synchronized.
        /// </summary>
        protected Dictionary<int, T> IdCache
        {
            get
            {
                // The id cache is only created for providers indexable by id alone; otherwise this
                // getter returns null, so callers must check IsIndexableByIdOnly first.
                if (this._idCache == null && this.IsIndexableByIdOnly)
                {
                    this._idCache = new Dictionary<int, T>();
                }
                return this._idCache;
            }
        }

        /// <summary>
        /// Defaults to true; only the virtual-table constructor changes it.
        /// </summary>
        private bool _UseCache = true;
        private Dictionary<int, T> _idCache;

        /// <summary>
        /// Gets the lock object used for object cache synchronization.
        /// </summary>
        protected readonly object _CacheLock = new object();

        #endregion

        #region Cache operators

        /// <summary>
        /// Retrieves an item from the cache by id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>
        /// The item object if found in cache; otherwise null.
        /// </returns>
        protected T GetFromCache(int id)
        {
            // The lock is reentrant, so the nested call to GetFromCache by index below can take it
            // again on the same thread.
            lock (this._CacheLock)
            {
                if (this.IsIndexableByIdOnly)
                {
                    var ret = default(T);
                    // The id cache returns its entry without checking IsInvalidated, unlike the
                    // index cache.
                    if (this.IdCache.ContainsKey(id))
                    {
                        ret = this.IdCache[id];
                    }

                    if (ret != null)
                    {
                        return ret;
                    }
                }

                // A miss in the id cache falls back to the index cache; CreateIndex(int) throws
                // when the provider is not id-indexable, which is why this path is only reached
                // after that check or for id-indexable types.
                return this.GetFromCache(this.CreateIndex(id));
            }
        }

        /// <summary>
        /// Retrieves an item from the cache by index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>
        /// The item object if found in cache; otherwise null.
        /// </returns>
        protected T GetFromCache(DatabaseObjectIndex index)
        {
            // Callers updating the cache hold the same lock, so a lookup never sees a half-applied
            // update.
            lock (this._CacheLock)
            {
                var ret = default(T);
                if (this.IndexCache.ContainsKey(index))
                {
                    // An entry that has been invalidated is treated as absent, returning null, but
                    // it stays in the dictionary until replaced or cleared.
                    if (!this.IndexCache[index].IsInvalidated)
                    {
                        ret = this.IndexCache[index];
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// Clears all cached items.
        /// </summary>
        public void ClearCache()
        {
            lock (this._CacheLock)
            {
                // The id and index caches are only cleared when caching is enabled, while the
                // per-object index lists depend only on AutoCacheUniqueIndexes.
                if (this.UseCache)
                {
                    if (this.IsIndexableByIdOnly)
                    {
                        this.IdCache.Clear();
                    }

                    this.IndexCache.Clear();
                }

                if (this.AutoCacheUniqueIndexes)
                {
                    this.IndexesCache.Clear();
                }
            }
        }

        /// <summary>
        /// Updates the object cache with the provided item.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="operation">The operation.</param>
        protected void UpdateCache(T obj, CrudOperation operation)
        {
            lock (this._CacheLock)
            {
                if (this.IsIndexableByIdOnly)
                {
                    // The existing entry is removed before re-adding, because Dictionary.Add
                    // throws on a duplicate key.
                    if (this.GetFromCache(obj.Id) != null)
                    {
                        // A failed removal right after a successful lookup means the cache changed
                        // in between, which is reported as a concurrency fault.
                        if (!this.IdCache.Remove(obj.Id))
                        {
                            throw new DatabaseConcurrencyException(
                                "UpdateCache: Cannot remove item (Type={0}, Id={1}) from IdCache",
                                this.ExtendedTypeInfo,
                                obj.Id);
                        }
                    }

                    // A delete only removes the entry; any other operation re-adds the object and
                    // marks it valid again.
                    if (operation != CrudOperation.Delete)
                    {
                        obj.IsInvalidated = false;
                        this.IdCache.Add(obj.Id, obj);
                    }
                }

                // GetFromCache skips invalidated entries, so an invalidated entry is not removed
                // here and the Add below would then throw on the duplicate key.
                if (this.GetFromCache(obj.Index) != null)
                {
                    if (!this.IndexCache.Remove(obj.Index))
                    {
                        throw new DatabaseConcurrencyException(
                            "UpdateCache: Cannot remove item (Type={0}, Index={1}) from IndexCache",
                            this.ExtendedTypeInfo,
                            obj.Index);
                    }
                }

                if (operation != CrudOperation.Delete)
                {
                    obj.IsInvalidated = false;
                    this.IndexCache.Add(obj.Index, obj);
                }

                if (this.AutoCacheUniqueIndexes)
                {
                    if (this.IndexesCache.ContainsKey(obj))
                    {
                        this.IndexesCache.Remove(obj);
                    }

                    if (operation != CrudOperation.Delete)
                    {
                        // The index list is rebuilt from the object's current key values, so it
                        // reflects any key change made by the operation.
                        this.IndexesCache.Add(obj, this.CreateIndexes(obj).ToList());
                    }
                }
            }
        }

        /// <summary>
        /// Gets a collection of cached indexes for given item. Requires prior caching of all objects.
        /// </summary>
        /// <param name="obj">The item.</param>
        /// <returns>An <see cref="IEnumerable{DatabaseObjectIndex}"/> of indexes of given item.</returns>
        public IEnumerable<DatabaseObjectIndex> GetCachedIndexes(IDatabaseObject obj)
        {
            lock (this._CacheLock)
            {
                // Only objects of type T can be looked up, since the index-list cache is keyed by
                // T.
                if (!(obj is T))
                {
                    throw new InvalidSchemaObjectException(obj.ExtendedTypeInfo,
                        string.Format("Expecting type {0}", typeof(T)));
                }

                if (this.AutoCacheUniqueIndexes)
                {
                    var itemCasted = obj as T;
                    if (this.IndexesCache.ContainsKey(itemCasted))
                    {
                        return this.IndexesCache[itemCasted];
                    }
                }

                // With caching off or no entry for the object, an empty list is returned rather
                // than null.
                return new List<DatabaseObjectIndex>();
            }
        }

        /// <summary>
        /// Gets all indexes that are currently cached.
        /// </summary>
        /// <remarks>
        /// Requires prior caching of all objects.
        /// </remarks>
        /// <returns>A <see cref="List{DatabaseObjectIndex}"/> of all cached indexes.</returns>
        public List<DatabaseObjectIndex> GetAllCachedIndexes()
        {
            lock (this._CacheLock)
            {
                var ret = new List<DatabaseObjectIndex>();
                // When index lists are not cached, or none exist yet, every row is loaded without
                // children and its indexes computed; with caching on this also fills the cache for
                // the next call.
                if (!this.AutoCacheUniqueIndexes || this.IndexesCache.Count() == 0)
                {
                    foreach (var item in this.GetAll(false))
                    {
                        var indexes = this.CreateIndexes(item);
                        ret.AddRange(indexes);
                        if (this.AutoCacheUniqueIndexes)
                        {
                            // This Add would throw if an object equal to one already cached came
                            // back, but the branch is only taken when the cache is empty or
                            // caching is off.
                            this.IndexesCache.Add(item, indexes.ToList());
                        }
                    }

                    return ret;
                }

                foreach (var item in this.IndexesCache.Keys)
                {
                    ret.AddRange(this.IndexesCache[item]);
                }

                return ret;
            }
        }

        #endregion

        #region Cache objects

        /// <summary>
        /// <para>Gets the type of any <see cref="IDatabaseObject"/> that would be returned/stored for this provider.</para>
        /// <para>This will be the actual type of the underlying object (so not the parameterized type <see cref="T"/>).</para>
        /// <para>The actual type is taken from the extended type info of the provider, so that if the underlying object
        /// is a virtual database object with non-set <see cref="IVirtualDatabaseObject.Type"/> the actual type will be
        /// that virtual object type.</para>
        /// <para>The actual type is relevant because the provider could virtually instantiate alternative object
        /// types as representations of the corresponding underlying row type in its table.</para>
        /// </summary>
        public Type DatabaseObjectType
        {
            get
            {
                // Extended type info is set by every constructor, so the typeof(T) fallback only
                // applies if it is later set to null.
                if (this.ExtendedTypeInfo != null)
                {
                    return this.ExtendedTypeInfo.DataType;
                }
                else
                {
                    return typeof(T);
                }
            }
        }

        /// <summary>
        /// Gets or sets the extended type info of this provider.
        /// </summary>
        public DbTypeInfo ExtendedTypeInfo { get; set; }

        /// <summary>
        /// Gets a value indicating whether or not this provider enforces referential integrity constraints, i.e.
        /// will raise an exception if a child object being deleted, inserted or updated fails to correctly reference
        /// a parent object or complies with the foreign key respond-with-null-or-cascade settings. Foreign key
        /// instructions defined in the schema in code are ignored if a table manager cannot retrieve foreign key info
        /// from the underlying database and no foreign key attributes defined in code.
        /// </summary>
        protected virtual bool EnforceForeignKeys
        {
            get { return false; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the editing/CRUD methods of this object provider will
        /// implicitly initiate a database transaction before processing any commands. Although this is the safest
        /// and defacto default setting, it can cause performance issues as a single transaction is created per
        /// Insert/Update/Delete operation. Setting this to false will let the top-level transaction initiator
        /// decide. Raising any event above this object in the editing control stack will cause that control to
        /// automatically initiate a transaction instead. This allows the derived object Insert/Update/Select
        /// implementers to use the base class' methods - due to transaction initiation at the first-raised event -
        /// and avoid dealing with database transaction initiation.
        /// </summary>
        public virtual bool InitiatesTransaction { get; set; }

        #endregion

        #region Private properties

        /// <summary>
        /// Gets the connection to the database.
        /// </summary>
        protected IDatabaseConnection Connection { get; }

        /// <summary>
        /// Gets the database instance.
        /// </summary>
        public IDatabase Database { get; }

        /// <summary>
        /// Gets the table definition.
        /// </summary>
        public TableDef Table { get; }

        /// <summary>
        /// Gets a value indicating whether or not any CRUD operations are executed in bulk mode, i.e. in a tightly
        /// linked loop. Controls what DataUpdate events are raised.
        /// </summary>
        public bool IsInBulkMode { get; set; }

        /// <summary>
        /// Gets whether or not the underlying object provider should cache objects.
        /// </summary>
        protected virtual bool UseCache
        {
            get => this._UseCache;
            private set => this._UseCache = value;
        }

        /// <summary>
        /// Gets the table manager.
        /// </summary>
        public ITableManager TableManager { get; }

        #endregion
    }
}
