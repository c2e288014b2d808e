#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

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
            // starts false no cache clearing can happen at this point. Memory providers have no
            // connection; like ad hoc virtual connections they default to on.
            this.AutoCacheUniqueIndexes = this.Connection?.Parameters.Options.AutoIndexCaching ?? true;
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

                // The entry is looked up directly, not through GetFromCache, so an invalidated
                // entry is removed too and the Add below does not throw on the duplicate key.
                if (this.IndexCache.ContainsKey(obj.Index))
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

        /// <summary>
        /// Instantiates an in-memory representation of the type <see cref="T"/>.
        /// </summary>
        /// <returns>An instantiated object of type <see cref="T"/>.</returns>
        public abstract T CreateInstance();

        /// <summary>
        /// Inserts the given <see cref="IDatabaseObject"/> and if <paramref name="upsertChildren"/>
        /// (or generally making initial inserts marshaled to rows from object data) propagates also upserts child
        /// entities into non-guarded child object providers. Guarded child object providers are defined as
        /// child object providers that will not be used for inserts.
        /// </summary>
        /// <param name="parentList">The chain of parents.</param>
        /// <param name="obj">The object to insert.</param>
        /// <param name="upsertChildren">Whether or not to upsert (i.e. also insert or update when existent) child objects.</param>
        public abstract bool Insert(List<IDatabaseObject> parentList, IDatabaseObject obj, bool upsertChildren = true);

        /// <summary>
        /// Inserts a collection of <see cref="IDatabaseObject"/> instances in a single transaction if
        /// <paramref name="requireTransaction"/> is true, or in a sequence otherwise.
        /// </summary>
        /// <param name="parent">The parent object to insert them as child objects of - can be null.</param>
        /// <param name="objs">The objects.</param>
        /// <param name="requireTransaction">Whether or not to require a wrapping transaction.</param>
        /// <param name="upsertChildren">Whether or not to upsert (i.e. also insert or update when existent) child objects.</param>
        /// <param name="exitOnFirstFailure">Whether or not to exit the sequence of inserts of the first failure.</param>
        /// <returns>The total number of succesfully inserted entities.</returns>
        public abstract int Insert(
            IDatabaseObject parent,
            IEnumerable<IDatabaseObject> objs,
            bool requireTransaction,
            bool upsertChildren = true,
            bool exitOnFirstFailure = true);

        /// <summary>
        /// Updates an <see cref="IDatabaseObject"/> and its child objects - if <paramref name="noUpdateChildren"/> is false.
        /// </summary>
        /// <param name="listParents">The marshaling parent stack.</param>
        /// <param name="obj">The object.</param>
        /// <param name="noUpdateChildren">Whether or not to only update the object itself.</param>
        /// <returns>Whether or not at least one row was updated. An object always has at least one row in any given
        /// database table, so the return value indicates that no concurrency issue occurred.</returns>
        public abstract bool Update(List<IDatabaseObject> listParents, IDatabaseObject obj, bool noUpdateChildren);

        /// <summary>
        /// Updates a collection of <see cref="IDatabaseObject"/> instances in a single transaction if
        /// in a sequence otherwise.
        /// </summary>
        /// <param name="objs">The objects.</param>
        /// <param name="noUpdateChildren">Whether or not to update child entities (in general marshal to data).</param>
        /// <param name="exitOnFirstFailure">Whether or not to exit the sequence of updates of the first failure.</param>
        /// <returns>The total number of succesfully updated entities.</returns>
        public abstract int Update(IEnumerable<IDatabaseObject> objs, bool noUpdateChildren, bool exitOnFirstFailure = true);

        /// <summary>
        /// Retrieves all <see cref="IDatabaseObject"/> entities of type <see cref="T"/>, with optional parent information list,
        /// an optional <see cref="WhereClause"/> object, a flag for loading child objects then marshaled from data,
        /// and the parent (holder) property type.
        /// </summary>
        /// <param name="parentList">The parent entity chain.</param>
        /// <param name="whereClause">The optional <see cref="WhereClause"/> object.</param>
        /// <param name="loadChildObjects">Whether or not to load child entities (in general marshal from data).</param>
        /// <param name="parentPropertyType">The property type that holds the list to return - if used for internal child object loading.</param>
        /// <returns>A collection of <see cref="IDatabaseObject"/> instances.</returns>
        public abstract IEnumerable<T> GetAll(
            List<IDatabaseObject> parentList,
            WhereClause whereClause = null,
            bool loadChildObjects = true,
            Type parentPropertyType = null);

        /// <summary>
        /// Retrieves an instance of type <see cref="T"/> using it's storage/distinct key, optionally marshaled with all child data.
        /// </summary>
        /// <param name="id">The key.</param>
        /// <param name="parentList">The parent entity chain.</param>
        /// <param name="loadChildObjects">Whether or not to load child entities (in general marshal from data).</param>
        /// <returns>An <see cref="IDatabaseObject"/> instance of type <see cref="T"/>.</returns>
        public abstract T Get(int id, List<IDatabaseObject> parentList, bool loadChildObjects = true);

        /// <summary>
        /// Retrieves an instance of type <see cref="T"/> using an <see cref="DatabaseObjectIndex"/> object, optionally marshaled with all child data.
        /// </summary>
        /// <param name="index">The <see cref="DatabaseObjectIndex"/> object endcoding a query key.</param>
        /// <param name="parentList">The parent entity chain.</param>
        /// <param name="loadChildObjects">Whether or not to load child entities (in general marshal from data).</param>
        /// <returns>An <see cref="IDatabaseObject"/> instance of type <see cref="T"/>.</returns>
        public abstract T Get(DatabaseObjectIndex index, List<IDatabaseObject> parentList, bool loadChildObjects = true);

        /// <summary>
        /// Retrieves the number of entities of type <see cref="T"/> are in the underlying table.
        /// </summary>
        /// <returns>The integer number of entities.</returns>
        public abstract int GetCountAll();

        /// <summary>
        /// Deletes the provided <see cref="IDatabaseObject"/> instance, including any child entities.
        /// </summary>
        /// <param name="obj">The object to delete.</param>
        /// <returns>Whether or not at least one row was updated. An object always has at least one row in any given
        /// database table, so the return value indicates that no concurrency issue occurred.</returns>
        public abstract bool Delete(IDatabaseObject obj);

        /// <summary>
        /// Deletes a collection of <see cref="IDatabaseObject"/> instances in a single transaction if
        /// in a sequence otherwise.
        /// </summary>
        /// <param name="objs">The objects.</param>
        /// <param name="exitOnFirstFailure">Whether or not to exit the sequence of deletes of the first failure.</param>
        /// <returns>The total number of succesfully updated entities.</returns>
        public abstract int Delete(IEnumerable<IDatabaseObject> objs, bool exitOnFirstFailure = true);

        /// <summary>
        /// Deletes all data from the underlying table in the database, optionally including child entities.
        /// </summary>
        /// <param name="deleteChildTables">Whether or not to delete data from child tables.</param>
        public abstract bool DeleteAll(bool deleteChildTables = true);

        /// <summary>
        /// Gets the next available primary/distinct index for a potential new entity using a provided minimum entity index.
        /// </summary>
        /// <param name="minId">Minimum index to consider.</param>
        /// <returns>The next free row index, or -1 if no no single numeric distinct key value can be defined.</returns>
        protected abstract int GetNextId(int minId);

        /// <summary>
        /// Gets the lowest index currently in this object's underlying table - typically 0 or 1 - or -1 if none exist.
        /// </summary>
        public abstract int GetMinId();

        /// <summary>
        /// Previews insertion of any <see cref="IDatabaseObject"/> instances.
        /// </summary>
        /// <param name="objs">The instances.</param>
        /// <param name="errorMessage">An output error message variable.</param>
        /// <returns>True if no data errors are expected to occur on insert; False otherwise.</returns>
        public abstract bool PreviewInsert(IEnumerable<IDatabaseObject> objs, out string errorMessage);

        /// <summary>
        /// Previews updating any <see cref="IDatabaseObject"/> instances.
        /// </summary>
        /// <param name="objs">The instances.</param>
        /// <param name="errorMessage">An output error message variable.</param>
        /// <returns>True if no data errors are expected to occur on update; False otherwise.</returns>
        public abstract bool PreviewUpdate(IEnumerable<IDatabaseObject> objs, out string errorMessage);

        /// <summary>
        /// Previews deletion of any <see cref="IDatabaseObject"/> instances.
        /// </summary>
        /// <param name="objs">The instances.</param>
        /// <param name="errorMessage">An output error message variable.</param>
        /// <returns>True if no data errors are expected to occur on delete; False otherwise.</returns>
        public abstract bool PreviewDelete(IEnumerable<IDatabaseObject> objs, out string errorMessage);

        /// <summary>
        /// Sets the parent columns for a given child <see cref="IDatabaseObject"/> and any of its corresponding
        /// child objects.
        /// </summary>
        /// <param name="childObject">The child object.</param>
        /// <param name="parentObject">The parent object.</param>
        /// <param name="listParents">The marshaling parent list.</param>
        /// <param name="recurse">Whether or not to also find and set parent columns for all child objects of the child
        /// objects (hence recursing the call).</param>
        public void SetParentColumns(
            IDatabaseObject childObject,
            IDatabaseObject parentObject,
            List<IDatabaseObject> listParents,
            bool recurse = false)
        {
            // An object already on the parent chain is skipped, which stops endless recursion
            // through cyclic parent and child references.
            if (!listParents.Contains(childObject))
            {
                if (childObject != null && parentObject != null)
                {
                    // A child with no type info or database takes this provider's, which the
                    // provider lookup below depends on.
                    if (childObject.ExtendedTypeInfo == null)
                    {
                        childObject.ExtendedTypeInfo = this.ExtendedTypeInfo;
                    }

                    if (childObject.Database == null)
                    {
                        childObject.Database = this.Database;
                    }

                    var childTable = this.Database.GetObjectProvider(childObject.ExtendedTypeInfo).Table;
                    if (childTable != null)
                    {
                        // Only foreign keys whose parent is this table and whose child is the
                        // child's table are applied; each child column's property is set to the
                        // parent object itself.
                        foreach (var fk in this.Table.ForeignKeyColumns)
                        {
                            if (fk.ParentTableName == this.Table.Name && fk.ChildTableName == childTable.Name)
                            {
                                foreach (var columnName in fk.ChildColumns)
                                {
                                    var column = childTable.GetColumn(columnName);
                                    childTable.TableManager.GetProperty(
                                        childObject.ExtendedTypeInfo,
                                        column).SetValue(childObject, parentObject);
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new InvalidSchemaObjectException(
                            childObject.ExtendedTypeInfo,
                            "Unable to find table definition");
                    }
                }

                // Recursion runs even when parentObject is null, which is how the single-object
                // overload walks an object's own children.
                if (recurse)
                {
                    var columnsToProviders = this.Database.GetChildProviders(this.ExtendedTypeInfo);
                    foreach (var column in columnsToProviders.Keys)
                    {
                        var property = this.TableManager.GetProperty(childObject, column);

                        var childObjectProvider = columnsToProviders[column];
                        var childObjectChildren =
                            this.GetChildObjects(childObject, column);

                        if (childObjectChildren != null
                            && childObjectChildren.Count() > 0)
                        {
                            foreach (var cObject in childObjectChildren)
                            {
                                // The child is pushed on the parent chain only for the recursive
                                // call and popped after, so the list is left as it was on return.
                                listParents.Add(childObject);
                                childObjectProvider.SetParentColumns(cObject, childObject, listParents, recurse);
                                listParents.Remove(childObject);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the parent columns for a given child <see cref="IDatabaseObject"/> and any of its corresponding
        /// child objects.
        /// </summary>
        /// <param name="childObject">The child object.</param>
        /// <param name="parentObject">The parent object.</param>
        /// <param name="recurse">Whether or not to also find and set parent columns for all child objects of the child
        /// objects (hence recursing the call).</param>
        public void SetParentColumns(IDatabaseObject childObject, IDatabaseObject parentObject, bool recurse = false)
        {
            // A fresh parent list is used, so no object counts as already visited.
            this.SetParentColumns(childObject, parentObject, new List<IDatabaseObject>(), recurse);
        }

        /// <summary>
        /// Sets the parent columns for a given child <see cref="IDatabaseObject"/> and any of its corresponding
        /// child objects.
        /// </summary>
        /// <param name="obj">The object to recursively find and set the parent columns for.</param>
        /// <param name="recurse">Whether or not to also find and set parent columns for all child objects of the child
        /// objects (hence recursing the call).</param>
        public void SetParentColumns(IDatabaseObject obj, bool recurse = false)
        {
            // With no parent only the recursive descent does work, since the parent assignment
            // needs both objects.
            this.SetParentColumns(obj, null, new List<IDatabaseObject>(), recurse);
        }

        #region Internal methods

        /// <summary>
        /// Upsert child objects, i.e. insert of child columns does not exist, updating others.
        /// </summary>
        /// <param name="parentList">The chain of parents.</param>
        /// <param name="obj">The base object to process child entities for.</param>
        /// <param name="callingOperation">The calling operation (upsert or update).</param>
        /// <returns>True on success, false on failure</returns>
        protected virtual bool UpsertChildObjects(
            List<IDatabaseObject> parentList,
            IDatabaseObject obj,
            CrudOperation callingOperation)
        {
            // Each child column is handled with its own provider; the loop stops after the first
            // column whose write fails, so success holds that failure.
            var columnsToProviders = this.Database.GetChildProviders(obj);
            var success = true;
            foreach (var column in columnsToProviders.Keys)
            {
                var property = this.TableManager.GetProperty(obj, column);

                var childProvider = columnsToProviders[column];
                // The rows currently stored for this parent are read before any writes, so the
                // later delete step can compare them with what was kept.
                var currentlyInDbChildObjects = childProvider.GetAll(obj, false, property.PropertyType);

                var idsOfKept = new List<int>();

                bool originalTransactionInitiationValue = childProvider.InitiatesTransaction;
                // The child provider must not start its own transaction, so its writes join the
                // caller's transaction; the original value is restored at the end.
                childProvider.InitiatesTransaction = false;

                if (this.IsInBulkMode)
                {
                    childProvider.IsInBulkMode = true;
                }

                // These are the children currently held in memory on the parent object, as opposed
                // to the stored rows read above.
                var childObjects = this.GetChildObjects(obj, column);
                if (childObjects != null && childObjects.Count() > 0)
                {
                    // add insert/update records
                    foreach (var cObject in childObjects)
                    {
                        if (cObject != null)
                        {
                            cObject.ExtendedTypeInfo = childProvider.ExtendedTypeInfo;
                            // Parent foreign key columns are set before the write so the child row
                            // points at this object.
                            this.SetParentColumns(cObject, obj, false);

                            if (cObject != null)
                            {
                                // A child already on the parent chain is updated without its own
                                // children, which prevents re-entering an object being processed
                                // higher up.
                                if (parentList.Contains(cObject))
                                {
                                    success = childProvider.Update(parentList, cObject, true);
                                }
                                else
                                {
                                    success = childProvider.Insert(parentList, cObject);
                                }

                                if (!success)
                                {
                                    break;
                                }

                                // The child's id is recorded after the write, so an id assigned
                                // during insert is what gets kept.
                                idsOfKept.Add(cObject.Id);
                            }
                        }
                    }

                    // In bulk mode the child provider's own events are expected to be held back,
                    // so one update event is raised here for the whole batch.
                    if (this.IsInBulkMode)
                    {
                        childProvider.TriggerDataUpdate(callingOperation);
                    }
                }

                // if in update mode, delete records from the table that need to be removed
                if (success && callingOperation == CrudOperation.Update && (currentlyInDbChildObjects != null && currentlyInDbChildObjects.Count() > 0))
                {
                    foreach (var currentInDb in currentlyInDbChildObjects)
                    {
                        // Matching is by Id alone, so two child rows with equal ids count as the
                        // same row.
                        if (!idsOfKept.Contains(currentInDb.Id))
                        {
                            success &= childProvider.Delete(currentInDb);

                            if (!success)
                            {
                                break;
                            }
                        }
                    }

                    if (this.IsInBulkMode)
                    {
                        childProvider.TriggerDataUpdate(CrudOperation.Delete);
                    }
                }

                // Bulk mode is reset to false, not to its earlier value, so a child provider that
                // was already in bulk mode leaves it.
                childProvider.IsInBulkMode = false;

                // reset transaction initiation if object provider is provided by database
                childProvider.InitiatesTransaction = originalTransactionInitiationValue;

                if (!success)
                {
                    break;
                }
            }

            return success;
        }

        /// <summary>
        /// Deletes child objects.
        /// </summary>
        /// <param name="obj">The base object to process child entities for.</param>
        /// <returns>True on success, false on failure</returns>
        protected virtual bool DeleteChildObjects(IDatabaseObject obj)
        {
            var success = true;
            var columnsToProviders = this.Database.GetChildProviders(obj);
            foreach (var column in columnsToProviders.Keys)
            {
                var childProvider = columnsToProviders[column];

                bool originalTransactionInitiationValue = childProvider.InitiatesTransaction;
                childProvider.InitiatesTransaction = false;

                if (this.IsInBulkMode)
                {
                    childProvider.IsInBulkMode = true;
                }

                // Only children held in memory on the object are deleted, not rows stored in the
                // database that the object no longer holds.
                var childObjects = this.GetChildObjects(obj, column);
                if (childObjects != null && childObjects.Count() > 0)
                {
                    foreach (var cObject in childObjects)
                    {
                        if (cObject != null)
                        {
                            success &= childProvider.Delete(cObject);

                            if (!success)
                            {
                                break;
                            }
                        }
                    }

                    // The delete event is raised whenever children existed, whether or not the
                    // provider is in bulk mode.
                    childProvider.TriggerDataUpdate(CrudOperation.Delete);
                }

                childProvider.InitiatesTransaction = originalTransactionInitiationValue;

                childProvider.IsInBulkMode = false;
            }

            return success;
        }

        /// <summary>
        /// Gets the child objects from a base object given a certain column.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="column">The column (property) name.</param>
        /// <returns>An <see cref="IEnumerable{IDatabaseObject}"/> of child objects.</returns>
        public IEnumerable<IDatabaseObject> GetChildObjects(IDatabaseObject obj, ColumnDef column)
        {
            var property = this.TableManager.GetProperty(obj, column);
            IEnumerable<IDatabaseObject> childObjects = null;
            if (ReflectionHelper.IsCollectionType(property.PropertyType))
            {
                // Dictionaries are matched by generic type name, so any generic type named
                // Dictionary`2 is treated this way.
                if (property.PropertyType.Name == "Dictionary`2")
                {
                    childObjects = this.TableManager.CollectionFactory.CreateListFromDictionary(property.GetValue(obj)) as IEnumerable<IDatabaseObject>;
                }
                else if (ReflectionHelper.TypeImplements(ReflectionHelper.GetCollectionGenericValueType(property.PropertyType), typeof(IDatabaseObject)))
                {
                    // The cast yields null if the value does not implement
                    // IEnumerable<IDatabaseObject>, and callers treat null as no children.
                    childObjects = property.GetValue(obj) as IEnumerable<IDatabaseObject>;
                }
                else
                {
                    // make "faux" extended type and provider
                    // in order to be able to relate to a row at the moment the instantiating un-synced data object
                    var dataType = new DbTypeInfo(this.ExtendedTypeInfo, this.Table, column, property.PropertyType);
                    // A collection of non-database items is wrapped in virtual objects through a
                    // provider built for this column, so its items can be handled as rows, typed
                    // as that provider's rows. A null collection gives null, like a null list of
                    // database objects.
                    var provider = this.Database.GetObjectProvider(dataType);
                    if (provider != null && property.GetValue(obj) != null)
                    {
                        childObjects = this.TableManager.CollectionFactory.CreateVirtualList(
                            provider.Table,
                            property.GetValue(obj),
                            obj);
                        foreach (var row in childObjects)
                        {
                            row.ExtendedTypeInfo = provider.ExtendedTypeInfo;
                        }
                    }
                }
            }
            else if (ReflectionHelper.TypeImplements(property.PropertyType, typeof(IDatabaseObject)))
            {
                // A single child property becomes a one-item list; the item is null when the
                // property is unset or the wrong type.
                childObjects = new List<IDatabaseObject> { property.GetValue(obj) as IDatabaseObject };
            }

            // Null is returned for properties that are neither collections nor database objects.
            return childObjects;
        }

        /// <summary>
        /// Sets the child objects of an <see cref="IDatabaseObject"/>..
        /// </summary>
        /// <param name="obj">The base object to set sub-entities for.</param>
        /// <param name="column">The property holding sub-entities.</param>
        /// <param name="childObjects">The child entities to set.</param>
        protected void SetChildObjects(
            IDatabaseObject obj,
            ColumnDef column,
            IEnumerable<IDatabaseObject> childObjects)
        {
            var property = this.TableManager.GetProperty(obj, column);

            if (ReflectionHelper.IsCollectionType(property.PropertyType))
            {
                if (property.PropertyType.Name == "Dictionary`2")
                {
                    property.SetValue(
                        obj,
                        this.TableManager.CollectionFactory.CreateDictionary(childObjects));
                }
                else if (!ReflectionHelper.TypeImplements(
                    ReflectionHelper.GetCollectionGenericValueType(
                        property.PropertyType), typeof(IDatabaseObject)))
                {
                    var list = this.TableManager.CollectionFactory.CreateList(property.PropertyType) as IEnumerable;
                    // Each item is cast to IVirtualDatabaseObject, so passing non-virtual objects
                    // here throws InvalidCastException.
                    foreach (IVirtualDatabaseObject item in childObjects)
                    {
                        // virtual switches -
                        // external types cannot be assigned to a strongly typed collection
                        this.TableManager.CollectionFactory.AddToList(list, item);
                    }

                    property.SetValue(obj, list);
                }
                else if (property.PropertyType.Name == "ObservableCollection`1")
                {
                    var value = this.TableManager.CollectionFactory.CreateObservableCollection(
                        property.PropertyType,
                        childObjects);

                    property.SetValue(obj, value);
                }
                else if (property.PropertyType.IsArray)
                {
                    property.SetValue(
                        obj,
                        this.TableManager.CollectionFactory.CreateArrayFrom(childObjects));
                }
                else
                {
                    // Any other collection type gets the enumerable assigned as is, so the
                    // property type must accept it.
                    property.SetValue(obj, childObjects);
                }
            }
            else
            {
                // For a single-object property only the first child is used and the rest are
                // dropped; an empty sequence clears the property.
                if (childObjects.Count() > 0)
                {
                    property.SetValue(obj, childObjects.ElementAt(0));
                }
                else
                {
                    property.SetValue(obj, null);
                }
            }
        }

        /// <summary>
        /// Gets the object that contains child objects for a given column - containing parent object.
        /// </summary>
        /// <param name="obj">The current instance object.</param>
        /// <param name="column">The column.</param>
        /// <returns>An <see cref="IDatabaseObject"/> instance that contains child objects.</returns>
        public IDatabaseObject GetContainingParentObject(IDatabaseObject obj, ColumnDef column)
        {
            var property = this.TableManager.GetProperty(obj, column);
            IDatabaseObject containingParentObject = null;
            // Null is returned when the property is not a database object type or is unset.
            if (ReflectionHelper.TypeImplements(property.PropertyType, typeof(IDatabaseObject)))
            {
                containingParentObject = property.GetValue(obj) as IDatabaseObject;
            }

            return containingParentObject;
        }

        /// <summary>
        /// Gets a suitable parent object from a list of parent <see cref="IDatabaseObject"/> entities.
        /// </summary>
        /// <param name="parentList">The list of eligible potential parent objects.</param>
        /// <param name="parentType">The parent type info.</param>
        /// <param name="parentId">The parent index.</param>
        /// <returns>The last matching parent in <paramref name="parentList"/> such that the provided
        /// <paramref name="parentId"/> is either 0 or equal to the entity's index.</returns>
        /// <remarks>
        /// Entities must be removed from the parent list when their scope (entire insert/update/delete entity operation) ends.
        /// The provided parent ID is considered "more suitable" if it's > 1 - i.e. if it was found to have been used non-randomly.
        /// </remarks>
        public IDatabaseObject GetSuitableParent(IEnumerable<IDatabaseObject> parentList, DbTypeInfo parentType, int parentId)
        {
            if (parentList != null && parentList.Count() > 0)
            {
                // The list is searched from its end, so the nearest parent, the most recently
                // pushed one, wins.
                for (int i = parentList.Count() - 1; i >= 0; i--)
                {
                    var parent = parentList.ElementAt(i);
                    // A parent matches by equal type info or, for interface types, by implementing
                    // the interface.
                    if ((parentType.Equals(parent.ExtendedTypeInfo))
                        || (parentType.DataType.IsInterface && parent.GetType().GetInterfaces().Contains(parentType.DataType)))
                    {
                        // A parent id of 0 accepts any parent of the right type; a positive id
                        // must match exactly, and a negative id never matches.
                        if ((parentId > 0 && parent.Id == parentId) || parentId == 0)
                        {
                            return parent;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Creates a database object index from an ID only.
        /// </summary>
        /// <param name="id">The item id.</param>
        /// <returns Index>A <see cref="T:DatabaseObjectIndex"/> object.</returns>
        private DatabaseObjectIndex CreateIndex(int id)
        {
            // Only single-column numeric primary keys can be indexed from an int alone.
            if (this.IsIndexableByIdOnly)
            {
                var pairs = new List<KeyValuePair<string, object>>();
                string columnName = this.Table.PrimaryKey.Columns[0];

                // Assumes set to a valid int property.
                pairs.Add(new KeyValuePair<string, object>(columnName, id));
                // The index carries the primary key definition with one pair of column name and
                // id, so it compares equal to an index built from an object with that id.
                return new DatabaseObjectIndex(this.Table.PrimaryKey, pairs);
            }

            throw new InvalidProviderOperationException(string.Format(
                "Object type {0} cannot be indexed by ID only - no single-column primary key defined!",
                this.DatabaseObjectType));
        }

        /// <summary>
        /// Creates a database object index based on the item's primary key data.
        /// </summary>
        /// <param name="obj">The current instance object.</param>
        /// <returns>A <see cref="T:DatabaseObjectIndex"/> object.</returns>
        /// <exception cref="T:EvriNix.DatabaseModel.SchemaException">No primary key found for table ' + this.Table.Name.</exception>
        public DatabaseObjectIndex CreateIndex(IDatabaseObject obj)
        {
            var key = this.Table.PrimaryKey;

            // Objects of tables without a primary key cannot be indexed, so this throws instead of
            // returning null.
            if (key == null)
            {
                throw new SchemaException("No primary key found for table " + this.Table.Name);
            }

            return this.CreateIndex(obj, key);
        }

        /// <summary>
        /// Creates a list of indexes based on all keys for the table.
        /// </summary>
        /// <param name="obj">The current instance object.</param>
        /// <param name="ignorePrimaryKey">Whether the primary key should be ignored</param>
        /// <returns>A <see cref="IEnumerable{DatabaseObjectIndex}"/> object.</returns>
        public IEnumerable<DatabaseObjectIndex> CreateIndexes(IDatabaseObject obj, bool ignorePrimaryKey = false)
        {
            var results = new List<DatabaseObjectIndex>();
            foreach (var key in this.Table.Keys)
            {
                // Every key is included unless ignorePrimaryKey is set, in which case only the
                // primary key is left out.
                if (!ignorePrimaryKey || !key.IsPrimaryKey)
                {
                    results.Add(this.CreateIndex(obj, key));
                }
            }

            return results;
        }

        /// <summary>
        /// Creates a database object index based on the item's key data.
        /// </summary>
        /// <param name="obj">The current instance object.</param>
        /// <param name="keyName">Name of the key.</param>
        /// <returns>A <see cref="T:DatabaseObjectIndex"/> object.</returns>
        /// <exception cref="T:EvriNix.DatabaseModel.SchemaException">No primary key found for table ' + this.Table.Name.</exception>
        public DatabaseObjectIndex CreateIndex(IDatabaseObject obj, string keyName)
        {
            var key = this.Table.GetKeyByName(keyName);

            if (key == null)
            {
                throw new InvalidProviderOperationException(string.Format(
                    "Invalid key {0} for table {1}",
                    keyName,
                    this.Table.Name));
            }

            return this.CreateIndex(obj, key);
        }

        /// <summary>
        /// Creates a database object index on the attributes in a key.
        /// </summary>
        /// <param name="obj">The current instance object.</param>
        /// <param name="key">The uniquekey object.</param>
        /// <returns>A <see cref="T:DatabaseObjectIndex"/> object.</returns>
        /// <exception cref="T:EvriNix.DatabaseModel.SchemaException">Key does not have any columns! ( + Key Name + ) '.</exception>
        public DatabaseObjectIndex CreateIndex(IDatabaseObject obj, UniqueKey key)
        {
            // A null object gives a null index rather than an exception.
            if (obj != null)
            {
                // A key without columns is rejected, since its index would match every object.
                if (key != null && key.Columns != null && key.Columns.Count() > 0)
                {
                    var pairs = new List<KeyValuePair<string, object>>();
                    foreach (string col in key.Columns)
                    {
                        var column = this.Table.GetColumn(col);
                        // Values are read in the key's column order, so two indexes of the same
                        // key compare by matching positions.
                        var value = this.TableManager.GetProperty(obj, column).GetValue(obj, true);
                        pairs.Add(new KeyValuePair<string, object>(col, value));
                    }

                    return new DatabaseObjectIndex(key, pairs);
                }

                // If key itself is null, reading key.KeyName for the message raises
                // NullReferenceException instead.
                throw new InvalidProviderOperationException(string.Format("Key {0} does not have any columns!", key.KeyName));
            }

            return null;
        }

        #endregion

        #region External methods

        /// <summary>
        /// Inserts the given <see cref="IDatabaseObject"/> and if <paramref name="upsertChildren"/>
        /// (or generally making initial inserts marshaled to rows from object data) propagates also upserts child
        /// entities into non-guarded child object providers. Guarded child object providers are defined as
        /// child object providers that will not be used for inserts.
        /// </summary>
        /// <param name="obj">The object to insert.</param>
        /// <param name="upsertChildren">Whether or not to upsert (i.e. also insert or update when existent) child objects.</param>
        public virtual bool Insert(IDatabaseObject obj, bool upsertChildren = true)
        {
            // A new empty parent chain is used so the insert starts with no known ancestors.
            return this.Insert(new List<IDatabaseObject>(), obj, upsertChildren);
        }

        /// <summary>
        /// Inserts a collection of <see cref="IDatabaseObject"/> instances in a single transaction if
        /// <paramref name="objs"/> is true, or in a sequence otherwise.
        /// </summary>
        /// <param name="parent">The parent object to insert them as child objects of - can be null.</param>
        /// <param name="objs">The objects.</param>
        /// <param name="upsertChildren">Whether or not to upsert (i.e. also insert or update when existent) child objects.</param>
        /// <param name="exitOnFirstFailure">Whether or not to exit the sequence of inserts of the first failure.</param>
        /// <returns>The total number of succesfully inserted entities.</returns>
        public virtual int Insert(
            IEnumerable<IDatabaseObject> objs,
            bool upsertChildren = true,
            bool exitOnFirstFailure = true)
        {
            return this.Insert(null, objs, upsertChildren, exitOnFirstFailure);
        }

        /// <summary>
        /// Inserts a collection of <see cref="IDatabaseObject"/> instances in a single transaction if
        /// <paramref name="parent"/> is true, or in a sequence otherwise.
        /// </summary>
        /// <param name="parent">The parent object to insert them as child objects of - can be null.</param>
        /// <param name="objs">The objects.</param>
        /// <param name="upsertChildren">Whether or not to upsert (i.e. also insert or update when existent) child objects.</param>
        /// <param name="exitOnFirstFailure">Whether or not to exit the sequence of inserts of the first failure.</param>
        /// <returns>The total number of succesfully inserted entities.</returns>
        public int Insert(
            IDatabaseObject parent,
            IEnumerable<IDatabaseObject> objs,
            bool upsertChildren = true,
            bool exitOnFirstFailure = true)
        {
            // This overload always asks for a wrapping transaction.
            return this.Insert(parent, objs, true, upsertChildren, exitOnFirstFailure);
        }

        /// <summary>
        /// Inserts a collection of <see cref="IDatabaseObject"/> instances in a single transaction if
        /// <paramref name="requireTransaction"/> is true, or in a sequence otherwise.
        /// </summary>
        /// <param name="objs">The objects.</param>
        /// <param name="requireTransaction">Whether or not to require a wrapping transaction.</param>
        /// <param name="upsertChildren">Whether or not to upsert (i.e. also insert or update when existent) child objects.</param>
        /// <param name="exitOnFirstFailure">Whether or not to exit the sequence of inserts of the first failure.</param>
        /// <returns>The total number of succesfully inserted entities.</returns>
        public int Insert(
            IEnumerable<IDatabaseObject> objs,
            bool requireTransaction,
            bool upsertChildren = true,
            bool exitOnFirstFailure = true)
        {
            return this.Insert(null, objs, requireTransaction, upsertChildren, exitOnFirstFailure);
        }

        /// <summary>
        /// Updates an <see cref="IDatabaseObject"/> and its child objects - if <paramref name="noUpdateChildren"/> is false.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="noUpdateChildren">Whether or not to only update the object itself.</param>
        /// <returns>Whether or not at least one row was updated. An object always has at least one row in any given
        /// database table, so the return value indicates that no concurrency issue occurred.</returns>
        public virtual bool Update(IDatabaseObject obj, bool noUpdateChildren = false)
        {
            return this.Update(new List<IDatabaseObject>(), obj, noUpdateChildren);
        }

        /// <summary>
        /// Retrieves all <see cref="IDatabaseObject"/> entities of type <see cref="T"/>, with optional no parent information
        /// marshaled with child entities.
        /// </summary>
        /// <param name="loadChildObjects">Whether or not to load child entities (in general marshal from data).</param>
        /// <param name="parentPropertyType">The property type that holds the list to return - if used for internal child object loading.</param>
        /// <returns>A collection of <see cref="IDatabaseObject"/> instances.</returns>
        public IEnumerable<T> GetAll(bool loadChildObjects = true, Type parentPropertyType = null)
        {
            return this.GetAll(new List<IDatabaseObject>(), null, loadChildObjects, parentPropertyType);
        }

        /// <summary>
        /// Retrieves all <see cref="IDatabaseObject"/> entities of type <see cref="T"/>, with optional parent information
        /// marshaled with child entities.
        /// </summary>
        /// <param name="whereClause">The optional <see cref="WhereClause"/> object.</param>
        /// <param name="loadChildObjects">Whether or not to load child entities (in general marshal from data).</param>
        /// <param name="parentPropertyType">The property type that holds the list to return - if used for internal child object loading.</param>
        /// <returns>A collection of <see cref="IDatabaseObject"/> instances.</returns>
        public IEnumerable<T> GetAll(WhereClause whereClause, bool loadChildObjects = true, Type parentPropertyType = null)
        {
            return this.GetAll(new List<IDatabaseObject>(), whereClause, loadChildObjects, parentPropertyType);
        }

        /// <summary>
        /// Retrieves all <see cref="IDatabaseObject"/> entities of type <see cref="T"/>, with optional parent-as-single-element information
        /// marshaled with child entities.
        /// </summary>
        /// <param name="parent">The parent entity in the chain - any single instance of entity.</param>
        /// <param name="loadChildObjects">Whether or not to load child entities (in general marshal from data).</param>
        /// <param name="parentPropertyType">The property type that holds the list to return - if used for internal child object loading.</param>
        /// <returns>A collection of <see cref="IDatabaseObject"/> instances.</returns>
        public IEnumerable<T> GetAll(IDatabaseObject parent, bool loadChildObjects, Type parentPropertyType = null)
        {
            return this.GetAll(new List<IDatabaseObject>() { parent }, null, loadChildObjects, parentPropertyType);
        }

        /// <summary>
        /// Retrieves all <see cref="IDatabaseObject"/> entities of type <see cref="T"/>, with optional parent-as-single-element information
        /// marshaled with child entities.
        /// </summary>
        /// <param name="parent">The parent entity in the chain - any single instance of entity.</param>
        /// <param name="whereClause">The optional <see cref="WhereClause"/> object.</param>
        /// <param name="loadChildObjects">Whether or not to load child entities (in general marshal from data).</param>
        /// <param name="parentPropertyType">The property type that holds the list to return - if used for internal child object loading.</param>
        /// <returns>A collection of <see cref="IDatabaseObject"/> instances.</returns>
        public IEnumerable<T> GetAll(IDatabaseObject parent, WhereClause whereClause, bool loadChildObjects, Type parentPropertyType = null)
        {
            return this.GetAll(new List<IDatabaseObject>() { parent }, whereClause, loadChildObjects, parentPropertyType);
        }

        /// <summary>
        /// Retrieves all <see cref="IDatabaseObject"/> entities of type <see cref="T"/>, with optional parent information
        /// and a flag for loading child objects then marshaled from data.
        /// </summary>
        /// <param name="parentList">The parent entity chain.</param>
        /// <param name="loadChildObjects">Whether or not to load child entities (in general marshal from data).</param>
        /// <param name="parentPropertyType">The property type that holds the list to return - if used for internal child object loading.</param>
        /// <returns>A collection of <see cref="IDatabaseObject"/> instances.</returns>
        public virtual IEnumerable<T> GetAll(
            List<IDatabaseObject> parentList,
            bool loadChildObjects = true,
            Type parentPropertyType = null)
        {
            return this.GetAll(parentList, null, loadChildObjects, parentPropertyType);
        }

        /// <summary>
        /// Retrieves all <see cref="IDatabaseObject"/> entities of type <see cref="T"/>, a flag for loading child objects then marshaled from data,
        /// and the parent (holder) property type.
        /// </summary>
        /// <param name="filter"><see cref="DataObjectFilter"/> implementation to filter database entities by.</param>
        /// <param name="loadChildObjects">Whether or not to load child entities (in general marshal from data).</param>
        /// <param name="parentPropertyType">The property type that holds the list to return - if used for internal child object loading.</param>
        /// <returns>A collection of <see cref="IDatabaseObject"/> instances.</returns>
        public virtual IEnumerable<T> GetAll(IDataObjectFilter filter, bool loadChildObjects = true, Type parentPropertyType = null)
        {
            return this.GetAll(filter.GetWhereClause(), loadChildObjects, parentPropertyType);
        }

        /// <summary>
        /// Retrieves an instance of type <see cref="T"/> using it's storage/distinct key, optionally marshaled with all child data.
        /// Does not load child objects by default (<paramref name="loadChildObjects"/>)
        /// </summary>
        /// <param name="id">The key.</param>
        /// <returns>An <see cref="IDatabaseObject"/> instance of type <see cref="T"/>.</returns>
        public T Get(int id)
        {
            // The two-argument call binds to the (int, bool) overload with null converted? No:
            // null selects Get(int, List, bool), so children load by default despite the summary.
            return this.Get(id, null);
        }

        /// <summary>
        /// Retrieves an instance of type <see cref="T"/> using it's storage/distinct key, optionally marshaled with all child data.
        /// </summary>
        /// <param name="id">The key.</param>
        /// <param name="loadChildObjects">Whether or not to load child entities (in general marshal from data).</param>
        /// <returns>An <see cref="IDatabaseObject"/> instance of type <see cref="T"/>.</returns>
        public T Get(int id, bool loadChildObjects = true)
        {
            return this.Get(id, null, loadChildObjects);
        }

        /// <summary>
        /// Retrieves an instance of type <see cref="T"/> using an <see cref="DatabaseObjectIndex"/> object, optionally marshaled with all child data.
        /// </summary>
        /// <param name="index">The <see cref="DatabaseObjectIndex"/> object endcoding a query key.</param>
        /// <param name="loadChildObjects">Whether or not to load child entities (in general marshal from data).</param>
        /// <returns>An <see cref="IDatabaseObject"/> instance of type <see cref="T"/>.</returns>
        public virtual T Get(DatabaseObjectIndex index, bool loadChildObjects = true)
        {
            return this.Get(index, null, loadChildObjects);
        }

        /// <summary>
        /// Retrieves an instance of type <see cref="T"/> using an <see cref="DatabaseObjectIndex"/> object, optionally marshaled with all child data.
        /// </summary>
        /// <param name="index">The <see cref="DatabaseObjectIndex"/> object endcoding a query key.</param>
        /// <returns>An <see cref="IDatabaseObject"/> instance of type <see cref="T"/>.</returns>
        public virtual T Get(DatabaseObjectIndex index)
        {
            return this.Get(index, null, true);
        }

        /// <summary>
        /// Gets a random row as a an instance of type <see cref="T"/>. This method bypasses <see cref="WhereClause"/> creation from <see cref="DatabaseObjectIndex"/>
        /// for increased performance. This method attempts to retrieve a random row 10 times, and if not successful, retrieves the type's max entity.
        /// </summary>
        /// <returns>An instance of type <see cref="T"/></returns>
        public T GetRandom()
        {
            // bypass WhereClause creation from DatabaseObjectIndex for performance
            var ret = default(T);
            // GetNextId returns -1 when no single numeric key exists, making max -2, so the max >
            // 0 check below returns null in that case.
            var max = this.GetNextId() - 1;
            var min = this.GetMinId();
            const int tries = 10;

            if (max > 0)
            {
                int ix = 0;
                while (ix < tries && ret == null)
                {
                    // Random.Next excludes its upper bound, so the highest id is never picked
                    // here, only through the fallback below.
                    int randomId = this.Database.Randomizer.Next(min, max);
                    // Ids of 0 or less are skipped, which also covers GetMinId returning -1 on an
                    // empty table.
                    if (randomId > 0 && randomId <= max)
                    {
                        ret = this.Get(randomId);
                    }

                    ix++;
                }

                // After ten misses the highest id is fetched instead; it can still be null if that
                // row was deleted.
                if (ix == tries && ret == null)
                {
                    // typically where the gap between max and actual IDs is too large due to log deletions
                    ret = this.Get(max);
                }
            }

            return ret;
        }

        /// <summary>
        /// Creates a random instance of this provider's type for insert and update randomized unit tests - not part of framework.
        /// </summary>
        /// <param name="index">The index of the object.</param>
        /// <param name="parentList">The chain of parents.</param>
        /// <param name="randomizer">The randomizer for parent type.</param>
        /// <param name="percentNulls">The chance that a child object is generated.</param>
        /// <param name="maxDepth">The maximum allowed child object depth.</param>
        /// <param name="currentDepth">The child object depth for the current object.</param>
        /// <returns>An object of <see cref="IDatabaseObject"/> type.</returns>
        public virtual T CreateRandom(
            int index,
            IEnumerable<IDatabaseObject> parentList,
            IDatabaseObjectRandomizer<IDatabaseObject> randomizer,
            int percentNulls,
            int maxDepth,
            ref int currentDepth)
        {
            var obj = this.CreateInstance();
            obj.ExtendedTypeInfo = this.ExtendedTypeInfo;
            obj.Database = this.Database;

            foreach (var column in this.Table.PhysicalColumns)
            {
                // set simple properties
                var property = this.TableManager.GetProperty(obj, column);

                // Ordered objects get Ordinal from the index plus one, so the first created object
                // has ordinal 1.
                if (obj is IOrderedDatabaseObject && column.PropertyName == "Ordinal")
                {
                    property.SetValue(obj, index + 1);
                }
                else
                {
                    // try random hierarchy first
                    bool propertyValueSet = false;
                    // A containing-parent column prefers an existing parent of the right type from
                    // the chain, using parent id 0 to accept any.
                    if (column.IsContainingParent)
                    {
                        var parent = this.GetSuitableParent(parentList, property.ExtendedPropertyType, 0);
                        if (parent != null)
                        {
                            property.SetValue(obj, parent);
                            propertyValueSet = true;
                        }
                    }

                    if (!propertyValueSet)
                    {
                        var value = randomizer.GetRandomPropertyValue(this.Table, column, property.PropertyType, parentList);
                        property.SetValue(obj, value);
                    }
                }
            }

            // handle child objects
            var columnsToProviders = this.Database.GetChildProviders(this.ExtendedTypeInfo);

            foreach (var column in columnsToProviders.Keys)
            {
                var property = this.TableManager.GetProperty(obj, column);
                // The depth grows by one for each child column, not once per level, so wide
                // objects reach maxDepth faster.
                currentDepth++;

                // do nulls for random test case creation, dependent on probability
                if (currentDepth < maxDepth && this.Database.Randomizer.Next(1, 100) <= percentNulls)
                {
                    IDatabaseObjectRandomizer<IDatabaseObject> childRandomizer = null;
                    var childDataType = columnsToProviders[column].ExtendedTypeInfo;
                    // A child of this same type reuses the current randomizer instead of asking
                    // the database for one.
                    if (childDataType == this.ExtendedTypeInfo)
                    {
                        childRandomizer = randomizer;
                    }
                    else
                    {
                        childRandomizer = this.Database.GetObjectRandomizer(childDataType);
                    }

                    // The object is added to the parent list before its children are generated so
                    // they can find it as their parent, and it is never removed.
                    this.Database.ListFactory.AddToList(parentList, obj);
                    // Five child objects are requested for each generated child column.
                    var childObjects = childRandomizer.CreatePerformanceTestCases(
                        5,
                        parentList,
                        currentDepth,
                        property.PropertyType,
                        maxDepth);

                    this.SetChildObjects(obj, column, childObjects);
                }
            }

            return obj;
        }

        /// <summary>
        /// Randomizes a provided <see cref="IDatabaseObject"/> typed object - not part of framework.
        /// </summary>
        /// <param name="obj">The object to randomize.</param>
        /// <param name="parentList">The chain of parents.</param>
        /// <param name="randomizer">The randomizer for parent type.</param>
        /// <param name="maxDepth">The maximum allowed child object depth.</param>
        /// <param name="currentDepth">The child object depth for the current object.</param>
        /// <exception cref="InvalidDatabaseObjectTypeException">Provided object type is not type of <see cref="T"/></exception>
        public virtual void RandomizeObject(
            IDatabaseObject obj,
            IEnumerable<IDatabaseObject> parentList,
            IDatabaseObjectRandomizer<IDatabaseObject> randomizer,
            int maxDepth,
            ref int currentDepth)
        {
            if (obj is T)
            {
                foreach (var column in this.Table.PhysicalColumns)
                {
                    // set simple properties
                    // dont set non-editable ones like Id
                    var property = this.TableManager.GetProperty(obj, column);
                    // Primary key columns are never changed, so the object keeps its identity.
                    if (this.Table.PrimaryKey == null || !this.Table.PrimaryKey.Columns.Contains(column.Name))
                    {
                        if (!column.IsContainingParent)
                        {
                            if (!(obj is IOrderedDatabaseObject && column.PropertyName == "Ordinal"))
                            {
                                // The object is on the parent list only while the randomizer picks
                                // one value, so random values can refer to it.
                                this.Database.ListFactory.AddToList(parentList, obj);
                                property.SetValue(
                                    obj,
                                    randomizer.GetRandomPropertyValue(this.Table, column, property.PropertyType, parentList));
                                this.Database.ListFactory.RemoveFromList(parentList, obj);
                            }
                        }
                    }
                }

                // handle child objects
                var columnsToProviders = this.Database.GetChildProviders(obj);

                foreach (var column in columnsToProviders.Keys)
                {
                    var property = this.TableManager.GetProperty(obj, column);

                    var childProvider = columnsToProviders[column];
                    var originalChildObjects = property.GetValue(obj) as IEnumerable<IDatabaseObject>;

                    // Past the depth limit, or when the property holds no collection, the children
                    // are cleared.
                    if (currentDepth >= maxDepth || originalChildObjects == null)
                    {
                        property.SetValue(obj, null);
                    }
                    else
                    {
                        // The new count is the old count shifted by -5 to 4, as the upper bound is
                        // excluded, and is at least 1; for 3 children it ranges from 1 to 7.
                        var count = Math.Max(originalChildObjects.Count()
                                             + this.Database.Randomizer.Next(-5, 5), 1);
                        if (originalChildObjects != null)
                        {
                            var childRandomizer = this.Database.GetObjectRandomizer(childProvider.ExtendedTypeInfo);
                            this.Database.ListFactory.AddToList(parentList, obj);

                            // adjust child objects count
                            if (count < originalChildObjects.Count())
                            {
                                // Surplus children are removed from the end, so the first ones are
                                // kept.
                                for (int i = originalChildObjects.Count() - 1; i >= count; i--)
                                {
                                    this.Database.ListFactory.RemoveFromList(
                                        originalChildObjects,
                                        originalChildObjects.ElementAt(i));
                                }
                            }
                            else if (count > originalChildObjects.Count())
                            {
                                this.Database.ListFactory.AddToList(parentList, obj);
                                // New children are created one level deeper while the current
                                // depth is left unchanged for this object.
                                int nextDepth = currentDepth + 1;
                                for (int i = originalChildObjects.Count(); i < count; i++)
                                {
                                    this.Database.ListFactory.AddToList(
                                        originalChildObjects,
                                        childProvider.CreateRandom(
                                        i,
                                        parentList,
                                        childRandomizer,
                                        childRandomizer.PercentNulls,
                                        maxDepth,
                                        ref nextDepth));
                                }

                                this.Database.ListFactory.RemoveFromList(parentList, obj);
                            }

                            // randomize children
                            currentDepth += 1;
                            for (int i = 0; i < originalChildObjects.Count(); i++)
                            {
                                var childObject = originalChildObjects.ElementAt(i);
                                if (childObject != null)
                                {
                                    childProvider.RandomizeObject(childObject, parentList, childRandomizer, maxDepth, ref currentDepth);
                                }
                            }

                            this.Database.ListFactory.RemoveFromList(parentList, obj);
                        }
                    }
                }
            }
            else
            {
                throw new InvalidDatabaseObjectTypeException(this.DatabaseObjectType, obj.GetType());
            }
        }

        /// <summary>
        /// Gets the next available primary/distinct index for a potential new entity.
        /// </summary>
        /// <returns>The next free row index, or -1 if no no single numeric distinct key value can be defined.</returns>
        public virtual int GetNextId()
        {
            // Ids are searched from 1, so 0 is never returned as a next id.
            return this.GetNextId(1);
        }

        /// <summary>
        /// Creates a <see cref="IDataObjectFilter"/> instance from this data object given a search string.
        /// </summary>
        /// <param name="searchString">The search string.</param>
        /// <param name="isCaseSensitive">Whether or not the search string filter should be case sensitive.</param>
        /// <returns>The created <see cref="IDataObjectFilter"/> instance.</returns>
        public IDataObjectFilter CreateFilter(string searchString, bool isCaseSensitive = false)
        {
            return new SearchStringDataObjectFilter(this.Database, this.ExtendedTypeInfo, isCaseSensitive, searchString);
        }

        #endregion

        /// <summary>
        /// Creates an instance list of parent-specific (object property holder) type,
        /// including handling of dictionaries, collections, and virtual database objects.
        /// </summary>
        /// <param name="parentPropertyType">Property type.</param>
        /// <returns>An IEnumerable instance list.</returns>
        protected virtual IEnumerable<T> CreateList(Type parentPropertyType = null)
        {
            // A null type or dictionary type lets the list factory choose the collection.
            if (parentPropertyType == null || parentPropertyType.Name == "Dictionary`2")
            {
                return this.Database.ListFactory.Create<T>(parentPropertyType);
            }

            if (!ReflectionHelper.TypeImplements(parentPropertyType, typeof(IDatabaseObject)))
            {
                if (!ReflectionHelper.TypeImplements(
                    ReflectionHelper.GetCollectionGenericValueType(parentPropertyType),
                    typeof(IDatabaseObject)))
                {
                    // Collections of non-database items are returned as lists of virtual objects;
                    // the cast to IEnumerable<T> yields null unless T fits.
                    return this.TableManager.CollectionFactory.CreateList(typeof(IVirtualDatabaseObject)) as IEnumerable<T>;
                }

                return this.Database.ListFactory.Create<T>(parentPropertyType);
            }

            return this.TableManager.CollectionFactory.CreateList(parentPropertyType) as IEnumerable<T>;
        }

        /// <summary>
        /// Adds an item to a list, potentially using <see cref="TableManager.CollectionFactory"/>'s synced functionality for virtual database objects.
        /// </summary>
        /// <param name="list">The base list.</param>
        /// <param name="rowObjectData">The instanced <see cref="IDatabaseObject"/> to add.</param>
        protected virtual void AddToList(IEnumerable<T> list, T rowObjectData)
        {
            // Dictionaries are recognised by type name, as in GetChildObjects and SetChildObjects.
            if (list.GetType().Name == "Dictionary`2")
            {
                this.Database.ListFactory.AddToList(list, rowObjectData);
                return;
            }

            if (!ReflectionHelper.TypeImplements(ReflectionHelper.GetCollectionGenericValueType(list.GetType()), typeof(IDatabaseObject)))
            {
                // Lists holding plain values go through the collection factory so the virtual row
                // object is stored as its wrapped value.
                this.TableManager.CollectionFactory.AddToList(list, rowObjectData);
                return;
            }

            this.Database.ListFactory.AddToList(list, rowObjectData);
        }

        /// <summary>
        /// Previews insertion of an <see cref="IDatabaseObject"/>.
        /// </summary>
        /// <param name="obj">The instance.</param>
        /// <param name="errorMessage">An output error message variable.</param>
        /// <returns>True if no data errors are expected to occur on insert; False otherwise.</returns>
        public bool PreviewInsert(IDatabaseObject obj, out string errorMessage)
        {
            return this.PreviewInsert(new List<IDatabaseObject> { obj }, out errorMessage);
        }

        /// <summary>
        /// Previews updating an <see cref="IDatabaseObject"/>.
        /// </summary>
        /// <param name="obj">The instance.</param>
        /// <param name="errorMessage">An output error message variable.</param>
        /// <returns>True if no data errors are expected to occur on update; False otherwise.</returns>
        public bool PreviewUpdate(IDatabaseObject obj, out string errorMessage)
        {
            return this.PreviewUpdate(new List<IDatabaseObject> { obj }, out errorMessage);
        }

        /// <summary>
        /// Previews deletion of an <see cref="IDatabaseObject"/> instances.
        /// </summary>
        /// <param name="obj">The instance.</param>
        /// <param name="errorMessage">An output error message variable.</param>
        /// <returns>True if no data errors are expected to occur on delete; False otherwise.</returns>
        public bool PreviewDelete(IDatabaseObject obj, out string errorMessage)
        {
            return this.PreviewDelete(new List<IDatabaseObject> { obj }, out errorMessage);
        }

        /// <summary>
        /// Async: Retrieves all <see cref="IDatabaseObject"/> entities of type <see cref="T"/>, with optional no parent information
        /// marshaled with child entities.
        /// </summary>
        /// <param name="loadChildObjects">Whether or not to load child entities (in general marshal from data).</param>
        /// <param name="parentPropertyType">The property type that holds the list to return - if used for internal child object loading.</param>
        /// <returns>A collection of <see cref="IDatabaseObject"/> instances.</returns>
        public async Task<IEnumerable<IDatabaseObject>> GetAllAsync(bool loadChildObjects = true, Type parentPropertyType = null)
        {
            // The synchronous call runs on a thread-pool thread; nothing is made cancellable, and
            // provider state is shared with any other threads.
            return await Task.Run(() => { return this.GetAll(loadChildObjects: loadChildObjects, parentPropertyType: parentPropertyType); });
        }

        /// <summary>
        /// Async: Retrieves all <see cref="IDatabaseObject"/> entities of type <see cref="T"/>, with optional parent information
        /// and a flag for loading child objects then marshaled from data.
        /// </summary>
        /// <param name="parentList">The parent entity chain.</param>
        /// <param name="loadChildObjects">Whether or not to load child entities (in general marshal from data).</param>
        /// <param name="parentPropertyType">The property type that holds the list to return - if used for internal child object loading.</param>
        /// <returns>A collection of <see cref="IDatabaseObject"/> instances.</returns>
        public async Task<IEnumerable<IDatabaseObject>> GetAllAsync(List<IDatabaseObject> parentList, bool loadChildObjects = true, Type parentPropertyType = null)
        {
            return await Task.Run(() => { return this.GetAll(parentList, loadChildObjects: loadChildObjects, parentPropertyType: parentPropertyType); });
        }

        /// <summary>
        /// Async: Retrieves all <see cref="IDatabaseObject"/> entities of type <see cref="T"/>, with optional parent-as-single-element information
        /// marshaled with child entities.
        /// </summary>
        /// <param name="parent">The parent entity in the chain - any single instance of entity.</param>
        /// <param name="loadChildObjects">Whether or not to load child entities (in general marshal from data).</param>
        /// <param name="parentPropertyType">The property type that holds the list to return - if used for internal child object loading.</param>
        /// <returns>A collection of <see cref="IDatabaseObject"/> instances.</returns>
        public async Task<IEnumerable<IDatabaseObject>> GetAllAsync(IDatabaseObject parent, bool loadChildObjects = true, Type parentPropertyType = null)
        {
            return await Task.Run(() => { return this.GetAll(parent, loadChildObjects: loadChildObjects, parentPropertyType: parentPropertyType); });
        }

        /// <summary>
        /// Async: Retrieves all <see cref="IDatabaseObject"/> entities of type <see cref="T"/>, with optional parent-as-single-element information
        /// marshaled with child entities.
        /// </summary>
        /// <param name="whereClause">The optional <see cref="WhereClause"/> object.</param>
        /// <param name="loadChildObjects">Whether or not to load child entities (in general marshal from data).</param>
        /// <param name="parentPropertyType">The property type that holds the list to return - if used for internal child object loading.</param>
        /// <returns>A collection of <see cref="IDatabaseObject"/> instances.</returns>
        public async Task<IEnumerable<IDatabaseObject>> GetAllAsync(WhereClause whereClause, bool loadChildObjects = true, Type parentPropertyType = null)
        {
            return await Task.Run(() => { return this.GetAll(whereClause, loadChildObjects: loadChildObjects, parentPropertyType: parentPropertyType); });
        }

        /// <summary>
        /// Async: Retrieves all <see cref="IDatabaseObject"/> entities of type <see cref="T"/>,
        /// a flag for loading child objects then marshaled from data, and the parent (holder) property type.
        /// </summary>
        /// <param name="filter"><see cref="DataObjectFilter"/> implementation to filter database entities by.</param>
        /// <param name="loadChildObjects">Whether or not to load child entities (in general marshal from data).</param>
        /// <param name="parentPropertyType">The property type that holds the list to return - if used for internal child object loading.</param>
        /// <returns>A collection of <see cref="IDatabaseObject"/> instances.</returns>
        public async Task<IEnumerable<IDatabaseObject>> GetAllAsync(IDataObjectFilter filter, bool loadChildObjects = true, Type parentPropertyType = null)
        {
            return await Task.Run(() => { return this.GetAll(filter, loadChildObjects: loadChildObjects, parentPropertyType: parentPropertyType); });
        }

        /// <summary>
        /// Async: Retrieves all <see cref="IDatabaseObject"/> entities of type <see cref="T"/>, with optional parent-as-single-element information
        /// marshaled with child entities.
        /// </summary>
        /// <param name="parentList">The parent entity chain.</param>
        /// <param name="whereClause">The optional <see cref="WhereClause"/> object.</param>
        /// <param name="loadChildObjects">Whether or not to load child entities (in general marshal from data).</param>
        /// <param name="parentPropertyType">The property type that holds the list to return - if used for internal child object loading.</param>
        /// <returns>A collection of <see cref="IDatabaseObject"/> instances.</returns>
        public async Task<IEnumerable<IDatabaseObject>> GetAllAsync(List<IDatabaseObject> parentList, WhereClause whereClause, bool loadChildObjects = true, Type parentPropertyType = null)
        {
            return await Task.Run(() => { return this.GetAll(parentList, whereClause, loadChildObjects: loadChildObjects, parentPropertyType: parentPropertyType); });
        }

        /// <summary>
        /// Async: Retrieves all <see cref="IDatabaseObject"/> entities of type <see cref="T"/>, with optional parent-as-single-element information
        /// marshaled with child entities.
        /// </summary>
        /// <param name="parent">The parent entity in the chain - any single instance of entity.</param>
        /// <param name="whereClause">The optional <see cref="WhereClause"/> object.</param>
        /// <param name="loadChildObjects">Whether or not to load child entities (in general marshal from data).</param>
        /// <param name="parentPropertyType">The property type that holds the list to return - if used for internal child object loading.</param>
        /// <returns>A collection of <see cref="IDatabaseObject"/> instances.</returns>
        public async Task<IEnumerable<IDatabaseObject>> GetAllAsync(IDatabaseObject parent, WhereClause whereClause, bool loadChildObjects = true, Type parentPropertyType = null)
        {
            return await Task.Run(() => { return this.GetAll(parent, whereClause, loadChildObjects: loadChildObjects, parentPropertyType: parentPropertyType); });
        }

        /// <summary>
        /// Async: Retrieves an instance of type <see cref="T"/> using it's storage/distinct key, optionally marshaled with all child data.
        /// </summary>
        /// <param name="id">The key.</param>
        /// <param name="parentList">The parent entity chain.</param>
        /// <param name="loadChildObjects">Whether or not to load child entities (in general marshal from data).</param>
        /// <returns>An <see cref="IDatabaseObject"/> instance of type <see cref="T"/>.</returns>
        public async Task<IDatabaseObject> GetAsync(int id, List<IDatabaseObject> parentList, bool loadChildObjects = true)
        {
            return await Task.Run(() => { return this.Get(id, parentList, loadChildObjects); });
        }

        /// <summary>
        /// Async: Retrieves an instance of type <see cref="T"/> using it's storage/distinct key, optionally marshaled with all child data.
        /// </summary>
        /// <param name="id">The key.</param>
        /// <param name="loadChildObjects">Whether or not to load child entities (in general marshal from data).</param>
        /// <returns>An <see cref="IDatabaseObject"/> instance of type <see cref="T"/>.</returns>
        public async Task<IDatabaseObject> GetAsync(int id, bool loadChildObjects = true)
        {
            return await Task.Run(() => { return this.Get(id, loadChildObjects); });
        }

        /// <summary>
        /// Async: Retrieves an instance of type <see cref="T"/> using it's storage/distinct key, optionally marshaled with all child data.
        /// </summary>
        /// <param name="id">The key.</param>
        /// <returns>An <see cref="IDatabaseObject"/> instance of type <see cref="T"/>.</returns>
        public async Task<IDatabaseObject> GetAsync(int id)
        {
            return await Task.Run(() => { return this.Get(id); });
        }

        /// <summary>
        /// Async: Retrieves an instance of type <see cref="T"/> using an <see cref="DatabaseObjectIndex"/> object, optionally marshaled with all child data.
        /// </summary>
        /// <param name="index">The <see cref="DatabaseObjectIndex"/> object endcoding a query key.</param>
        /// <param name="parentList">The parent entity chain.</param>
        /// <param name="loadChildObjects">Whether or not to load child entities (in general marshal from data).</param>
        /// <returns>An <see cref="IDatabaseObject"/> instance of type <see cref="T"/>.</returns>
        public async Task<IDatabaseObject> GetAsync(DatabaseObjectIndex index, List<IDatabaseObject> parentList, bool loadChildObjects = true)
        {
            return await Task.Run(() => { return this.Get(index, parentList, loadChildObjects); });
        }

        /// <summary>
        /// Async: Retrieves an instance of type <see cref="T"/> using an <see cref="DatabaseObjectIndex"/> object, optionally marshaled with all child data.
        /// </summary>
        /// <param name="index">The <see cref="DatabaseObjectIndex"/> object endcoding a query key.</param>
        /// <param name="loadChildObjects">Whether or not to load child entities (in general marshal from data).</param>
        /// <returns>An <see cref="IDatabaseObject"/> instance of type <see cref="T"/>.</returns>
        public async Task<IDatabaseObject> GetAsync(DatabaseObjectIndex index, bool loadChildObjects = true)
        {
            return await Task.Run(() => { return this.Get(index, loadChildObjects); });
        }

        /// <summary>
        /// Async: Retrieves an instance of type <see cref="T"/> using an <see cref="DatabaseObjectIndex"/> object, optionally marshaled with all child data.
        /// </summary>
        /// <param name="index">The <see cref="DatabaseObjectIndex"/> object endcoding a query key.</param>
        /// <returns>An <see cref="IDatabaseObject"/> instance of type <see cref="T"/>.</returns>
        public async Task<IDatabaseObject> GetAsync(DatabaseObjectIndex index)
        {
            return await Task.Run(() => { return this.Get(index); });
        }

        /// <summary>
        /// Async: Retrieves the number of entities of type <see cref="T"/> are in the underlying table.
        /// </summary>
        /// <returns>The integer number of entities.</returns>
        public async Task<int> GetCountAllAsync()
        {
            return await Task.Run(() => { return this.GetCountAll(); });
        }

        /// <summary>
        /// Async: Inserts the given <see cref="IDatabaseObject"/> and if <paramref name="upsertChildren"/>
        /// (or generally making initial inserts marshaled to rows from object data) propagates also upserts child
        /// entities into non-guarded child object providers. Guarded child object providers are defined as
        /// child object providers that will not be used for inserts.
        /// </summary>
        /// <param name="obj">The object to insert.</param>
        /// <param name="upsertChildren">Whether or not to upsert (i.e. also insert or update when existent) child objects.</param>
        public async Task<bool> InsertAsync(IDatabaseObject obj, bool upsertChildren = true)
        {
            return await Task.Run(() => { return this.Insert(obj, upsertChildren); });
        }

        /// <summary>
        /// Async: Inserts the given <see cref="IDatabaseObject"/> and if <paramref name="upsertChildren"/>
        /// (or generally making initial inserts marshaled to rows from object data) propagates also upserts child
        /// entities into non-guarded child object providers. Guarded child object providers are defined as
        /// child object providers that will not be used for inserts.
        /// </summary>
        /// <param name="parentList">The chain of parents.</param>
        /// <param name="obj">The object to insert.</param>
        /// <param name="upsertChildren">Whether or not to upsert (i.e. also insert or update when existent) child objects.</param>
        public async Task<bool> InsertAsync(List<IDatabaseObject> parentList, IDatabaseObject obj, bool upsertChildren = true)
        {
            return await Task.Run(() => { return this.Insert(parentList, obj, upsertChildren); });
        }

        /// <summary>
        /// Async: Inserts a collection of <see cref="IDatabaseObject"/> instances in a single transaction if
        /// <paramref name="objs"/> is true, or in a sequence otherwise.
        /// </summary>
        /// <param name="objs">The objects.</param>
        /// <param name="upsertChildren">Whether or not to upsert (i.e. also insert or update when existent) child objects.</param>
        /// <param name="exitOnFirstFailure">Whether or not to exit the sequence of inserts of the first failure.</param>
        /// <returns>The total number of succesfully inserted entities.</returns>
        public async Task<int> InsertAsync(
            IEnumerable<IDatabaseObject> objs,
            bool upsertChildren = true,
            bool exitOnFirstFailure = true)
        {
            return await Task.Run(() => { return this.Insert(objs, upsertChildren, exitOnFirstFailure); });
        }

        /// <summary>
        /// Async: Inserts a collection of <see cref="IDatabaseObject"/> instances in a single transaction if
        /// <paramref name="objs"/> is true, or in a sequence otherwise.
        /// </summary>
        /// <param name="parent">The parent object to insert them as child objects of - can be null.</param>
        /// <param name="objs">The objects.</param>
        /// <param name="upsertChildren">Whether or not to upsert (i.e. also insert or update when existent) child objects.</param>
        /// <param name="exitOnFirstFailure">Whether or not to exit the sequence of inserts of the first failure.</param>
        /// <returns>The total number of succesfully inserted entities.</returns>
        public async Task<int> InsertAsync(
            IDatabaseObject parent,
            IEnumerable<IDatabaseObject> objs,
            bool upsertChildren = true,
            bool exitOnFirstFailure = true)
        {
            return await Task.Run(() => { return this.Insert(parent, objs, upsertChildren, exitOnFirstFailure); });
        }

        /// <summary>
        /// Async: Inserts a collection of <see cref="IDatabaseObject"/> instances in a single transaction if
        /// <paramref name="requireTransaction"/> is true, or in a sequence otherwise.
        /// </summary>
        /// <param name="parent">The parent object to insert them as child objects of - can be null.</param>
        /// <param name="objs">The objects.</param>
        /// <param name="requireTransaction">Whether or not to require a wrapping transaction.</param>
        /// <param name="upsertChildren">Whether or not to upsert (i.e. also insert or update when existent) child objects.</param>
        /// <param name="exitOnFirstFailure">Whether or not to exit the sequence of inserts of the first failure.</param>
        /// <returns>The total number of succesfully inserted entities.</returns>
        public async Task<int> InsertAsync(
            IDatabaseObject parent,
            IEnumerable<IDatabaseObject> objs,
            bool requireTransaction,
            bool upsertChildren = true,
            bool exitOnFirstFailure = true)
        {
            return await Task.Run(() => { return this.Insert(parent, objs, requireTransaction, upsertChildren, exitOnFirstFailure); });
        }

        /// <summary>
        /// Async: Updates an <see cref="IDatabaseObject"/> and its child objects - if <paramref name="noUpdateChildren"/> is false.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="noUpdateChildren">Whether or not to only update the object itself.</param>
        /// <returns>Whether or not at least one row was updated. An object always has at least one row in any given
        /// database table, so the return value indicates that no concurrency issue occurred.</returns>
        public async Task<bool> UpdateAsync(IDatabaseObject obj, bool noUpdateChildren = false)
        {
            return await Task.Run(() => { return this.Update(obj, noUpdateChildren); });
        }

        /// <summary>
        /// Async: Updates a collection of <see cref="IDatabaseObject"/> instances in a single transaction if
        /// in a sequence otherwise.
        /// </summary>
        /// <param name="objs">The objects.</param>
        /// <param name="noUpdateChildren">Whether or not to update child entities (in general marshal to data).</param>
        /// <param name="exitOnFirstFailure">Whether or not to exit the sequence of updates of the first failure.</param>
        /// <returns>The total number of succesfully updated entities.</returns>
        public async Task<int> UpdateAsync(IEnumerable<IDatabaseObject> objs, bool noUpdateChildren, bool exitOnFirstFailure = true)
        {
            return await Task.Run(() => { return this.Update(objs, noUpdateChildren, exitOnFirstFailure); });
        }

        /// <summary>
        /// Async: Updates an <see cref="IDatabaseObject"/> and its child objects - if <paramref name="noUpdateChildren"/> is false.
        /// </summary>
        /// <param name="listParents">The marshaling parent stack.</param>
        /// <param name="obj">The object.</param>
        /// <param name="noUpdateChildren">Whether or not to only update the object itself.</param>
        /// <returns>Whether or not at least one row was updated. An object always has at least one row in any given
        /// database table, so the return value indicates that no concurrency issue occurred.</returns>
        public async Task<bool> UpdateAsync(List<IDatabaseObject> listParents, IDatabaseObject obj, bool noUpdateChildren)
        {
            return await Task.Run(() => { return this.Update(listParents, obj, noUpdateChildren); });
        }

        /// <summary>
        /// Async: Deletes the provided <see cref="IDatabaseObject"/> instance, including any child entities.
        /// </summary>
        /// <param name="obj">The object to delete.</param>
        /// <returns>Whether or not at least one row was updated. An object always has at least one row in any given
        /// database table, so the return value indicates that no concurrency issue occurred.</returns>
        public async Task<bool> DeleteAsync(IDatabaseObject obj)
        {
            return await Task.Run(() => { return this.Delete(obj); });
        }

        /// <summary>
        /// Async: Deletes a collection of <see cref="IDatabaseObject"/> instances in a single transaction if
        /// in a sequence otherwise.
        /// </summary>
        /// <param name="objs">The objects.</param>
        /// <param name="exitOnFirstFailure">Whether or not to exit the sequence of deletes of the first failure.</param>
        /// <returns>The total number of succesfully updated entities.</returns>
        public async Task<int> DeleteAsync(IEnumerable<IDatabaseObject> objs, bool exitOnFirstFailure = true)
        {
            return await Task.Run(() => { return this.Delete(objs, exitOnFirstFailure); });
        }

        /// <summary>
        /// Async: Deletes all data from the underlying table in the database, optionally including child entities.
        /// </summary>
        /// <param name="deleteChildTables">Whether or not to delete data from child tables.</param>
        public async Task<bool> DeleteAllAsync(bool deleteChildTables = true)
        {
            return await Task.Run(() => { return this.DeleteAll(deleteChildTables); });
        }

        /// <summary>
        /// Previews insertion of an  <see cref="IDatabaseObject"/> instance.
        /// </summary>
        /// <param name="obj">The object instance.</param>
        /// <returns>
        /// An empty (hence valid) error message string if no data errors are expected to occur on insert; a populated (non-empty) error message string otherwise.
        /// </returns>
        public async Task<string> PreviewInsertAsync(IDatabaseObject obj)
        {
            return await Task.Run(() =>
            {
                string errorMessage;
                // The error text is dropped on success, so callers test for an empty string.
                return this.PreviewInsert(obj, out errorMessage) ? string.Empty : errorMessage;
            });
        }

        /// <summary>
        /// Previews insertion of any <see cref="IDatabaseObject"/> instances.
        /// </summary>
        /// <param name="objs">The instances.</param>
        /// <returns>
        /// An empty (hence valid) error message string if no data errors are expected to occur on insert; a populated (non-empty) error message string otherwise.
        /// </returns>
        public async Task<string> PreviewInsertAsync(IEnumerable<IDatabaseObject> objs)
        {
            return await Task.Run(() =>
            {
                string errorMessage;
                return this.PreviewInsert(objs, out errorMessage) ? string.Empty : errorMessage;
            });
        }

        /// <summary>
        /// Previews updating an  <see cref="IDatabaseObject"/> instance.
        /// </summary>
        /// <param name="obj">The object instance.</param>
        /// <returns>
        /// An empty (hence valid) error message string if no data errors are expected to occur on update; a populated (non-empty) error message string otherwise.
        /// </returns>
        public async Task<string> PreviewUpdateAsync(IDatabaseObject obj)
        {
            return await Task.Run(() =>
            {
                string errorMessage;
                return this.PreviewUpdate(obj, out errorMessage) ? string.Empty : errorMessage;
            });
        }

        /// <summary>
        /// Previews updating of any <see cref="IDatabaseObject"/> instances.
        /// </summary>
        /// <param name="objs">The instances.</param>
        /// <returns>
        /// An empty (hence valid) error message string if no data errors are expected to occur on update; a populated (non-empty) error message string otherwise.
        /// </returns>
        public async Task<string> PreviewUpdateAsync(IEnumerable<IDatabaseObject> objs)
        {
            return await Task.Run(() =>
            {
                string errorMessage;
                return this.PreviewUpdate(objs, out errorMessage) ? string.Empty : errorMessage;
            });
        }

        /// <summary>
        /// Previews deletion of an  <see cref="IDatabaseObject"/> instance.
        /// </summary>
        /// <param name="obj">The object instance.</param>
        /// <returns>
        /// An empty (hence valid) error message string if no data errors are expected to occur on delete; a populated (non-empty) error message string otherwise.
        /// </returns>
        public async Task<string> PreviewDeleteAsync(IDatabaseObject obj)
        {
            return await Task.Run(() =>
            {
                string errorMessage;
                return this.PreviewDelete(obj, out errorMessage) ? string.Empty : errorMessage;
            });
        }

        /// <summary>
        /// Previews deletion of any <see cref="IDatabaseObject"/> instances.
        /// </summary>
        /// <param name="objs">The instances.</param>
        /// <returns>
        /// An empty (hence valid) error message string if no data errors are expected to occur on update; a populated (non-empty) error message string otherwise.
        /// </returns>
        public async Task<string> PreviewDeleteAsync(IEnumerable<IDatabaseObject> objs)
        {
            return await Task.Run(() =>
            {
                string errorMessage;
                return this.PreviewDelete(objs, out errorMessage) ? string.Empty : errorMessage;
            });
        }

        #region Event handlers

        /// <summary>
        /// Gets or sets the Database update event handler.
        /// </summary>
        public DataUpdateEventHandler DataUpdate = null;

        /// <summary>
        /// Triggers the Database update event - i.e. based on current value of DatabaseUpdateEvent.
        /// </summary>
        /// <param name="operation">The current operation.</param>
        public void TriggerDataUpdate(CrudOperation operation)
        {
            // The handler is copied first so a concurrent unsubscribe cannot turn it null between
            // the check and the call.
            var handler = this.DataUpdate;
            if (handler != null)
            {
                DataUpdateEventArgs args = new DataUpdateEventArgs(operation);
                handler(this, args);
            }
        }

        /// <summary>
        /// Subscribes an event handler to the DataUpdate event, which is triggered on CRUD operations.
        /// </summary>
        /// <param name="handler">The event handler to subscribe.</param>
        public void SubscribeToDataUpdate(DataUpdateEventHandler handler)
        {
            // DataUpdate is a public field, so these methods add and remove handlers but do not
            // prevent direct assignment.
            this.DataUpdate += handler;
        }

        /// <summary>
        /// Unsubscribes an event handler from the DataUpdate event.
        /// </summary>
        /// <param name="handler">The event handler to unsubscribe.</param>
        public void UnsubscribeFromDataUpdate(DataUpdateEventHandler handler)
        {
            this.DataUpdate -= handler;
        }

        #endregion
    }
}
