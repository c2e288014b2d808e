/*
 * Per-type data access for database objects: a provider exposes its object type, TableDef, table
 * manager and database, and offers get, insert, update, delete, preview and literal-SQL forms,
 * plus random object creation, unique-key indexes and parent/child wiring. Most read and write
 * methods have Task-returning twins, which return IDatabaseObject instead of T and, for previews,
 * a string instead of a bool with an out message. Change notification runs through
 * DataUpdateEventHandler subscribers and TriggerDataUpdate with a CrudOperation.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvriNix.DatabaseFramework {
    /// <summary>
    /// T is covariant, so a provider for a class implementing IDatabaseObject can be used as the
    /// IDatabaseObjectProvider&lt;IDatabaseObject&gt; that IDatabase hands out; for that to compile
    /// T may appear only in return positions, which is why every object parameter is typed
    /// IDatabaseObject.
    /// </summary>
    public interface IDatabaseObjectProvider<out T> where T : IDatabaseObject {
        bool InitiatesTransaction { get; set; }

        void ClearCache();

        Type DatabaseObjectType { get; }
        DbTypeInfo ExtendedTypeInfo { get; set; }
        bool IsIndexableByIdOnly { get; }
        bool IsUpdatable { get; }
        bool IsInBulkMode { get; set; }
        bool CreateDummyParents { get; }
        bool OverrideHardcodeLimit { get; set; }
        TableDef Table { get; }
        ITableManager TableManager { get; }
        IDatabase Database { get; }
        bool AutoCacheUniqueIndexes { get; set; }

        /// <summary>
        /// Create a new object
        /// </summary>
        /// <param name="id">Database ID (-1 indicates not present)</param>
        /// <param name="parentList">Required for objects that have parent columns</param>
        /// <param name="loadChildObjects">Whether we should load any child (foreign key) objects</param>
        /// <returns></returns>
        T Get(int id, List<IDatabaseObject> parentList, bool loadChildObjects = true);
        T Get(int id, bool loadChildObjects = true);
        /// <summary>
        /// A call such as Get(5) matches this overload and Get(int, bool) alike; C# picks this one
        /// because it needs no default filled in, so the loadChildObjects default of the
        /// two-parameter form never applies to a one-argument call.
        /// </summary>
        T Get(int id);

        /// <summary>
        /// Find an object using an index and create a typed instance from it
        /// </summary>
        /// <param name="index"></param>
        /// <param name="parentList"></param>
        /// <param name="loadChildObjects"></param>
        /// <returns></returns>
        T Get(DatabaseObjectIndex index, List<IDatabaseObject> parentList, bool loadChildObjects = true);
        T Get(DatabaseObjectIndex index, bool loadChildObjects = true);
        T Get(DatabaseObjectIndex index);

        /// <summary>
        /// Returns row data as an IDatabaseResult rather than a typed object; unlike Get,
        /// parentList is optional here and defaults to null.
        /// </summary>
        IDatabaseResult GetAsResult(int id, List<IDatabaseObject> parentList = null);
        IDatabaseResult GetAsResult(DatabaseObjectIndex index, List<IDatabaseObject> parentList = null);

        /// <summary>
        /// Insert can be called either with an optional parent list (which is mandatory if we're inserting into an object
        /// that has a parent column), or just the object itself - in the first case, the object can not have a parent column
        /// and any others will break the integrity of the database
        /// </summary>
        /// <param name="parentList"></param>
        /// <param name="obj"></param>
        bool Insert(IDatabaseObject obj, bool upsertChildren = true);
        /// <summary>
        /// Single-object Insert returns bool while the IEnumerable overloads return a count;
        /// upsertChildren defaults to true in every Insert.
        /// </summary>
        bool Insert(List<IDatabaseObject> parentList, IDatabaseObject obj, bool upsertChildren = true);
        /// <summary>
        /// Bulk insert, if CanUpsert - updating existing objects in the database if we have them
        /// </summary>
        /// <param name="objs">Objects to insert or update, if CanUpsert</param>
        /// <param name="upsertChildren">Insert or update any objects held as columns within the object</param>
        /// <param name="exitOnFirstFailure">Cancel the bulk insert if one of the inserts fails for any reason</param>
        /// <returns>The number of objects inserted/updated</returns>
        int Insert(IEnumerable<IDatabaseObject> objs, bool upsertChildren = true, bool exitOnFirstFailure = true);
        int Insert(IDatabaseObject parent, IEnumerable<IDatabaseObject> objs, bool upsertChildren = true, bool exitOnFirstFailure = true);
        /// <summary>
        /// With positional bools, Insert(parent, objs, a, b) binds a and b to upsertChildren and
        /// exitOnFirstFailure in the overload above, since that one needs no default filled in;
        /// requireTransaction is reached only with five positional arguments or by naming it.
        /// </summary>
        int Insert(IDatabaseObject parent, IEnumerable<IDatabaseObject> objs, bool requireTransaction, bool upsertChildren = true, bool exitOnFirstFailure = true);
        /// <summary>
        /// Same rule without a parent: Insert(objs, a, b) goes to the three-parameter overload, so
        /// requireTransaction needs four positional arguments or a named argument.
        /// </summary>
        int Insert(IEnumerable<IDatabaseObject> objs, bool requireTransaction, bool upsertChildren = true, bool exitOnFirstFailure = true);

        bool PreviewInsert(IDatabaseObject obj, out string errorMessage);
        bool PreviewInsert(IEnumerable<IDatabaseObject> objs, out string errorMessage);

        string InsertLiteralSql(IDatabaseObject obj);

        /// <summary>
        /// noUpdateChildren is named in the negative, unlike Insert's upsertChildren: it defaults
        /// to false here where upsertChildren defaults to true, and the bulk and listParents forms
        /// require it.
        /// </summary>
        bool Update(IDatabaseObject obj, bool noUpdateChildren = false);
        /// <summary>
        /// exitOnFirstFailure defaults to true in bulk Insert, Update and Delete alike.
        /// </summary>
        int Update(IEnumerable<IDatabaseObject> objs, bool noUpdateChildren, bool exitOnFirstFailure = true);
        bool Update(List<IDatabaseObject> listParents, IDatabaseObject obj, bool noUpdateChildren);

        bool PreviewUpdate(IDatabaseObject obj, out string errorMessage);
        bool PreviewUpdate(IEnumerable<IDatabaseObject> objs, out string errorMessage);

        string UpdateLiteralSql(IDatabaseObject obj);
        string UpsertLiteralSql(IDatabaseObject obj);

        bool Delete(IDatabaseObject obj);
        int Delete(IEnumerable<IDatabaseObject> objs, bool exitOnFirstFailure = true);

        bool PreviewDelete(IDatabaseObject obj, out string errorMessage);
        bool PreviewDelete(IEnumerable<IDatabaseObject> objs, out string errorMessage);

        bool DeleteAll(bool deleteChildTables = true);

        string DeleteLiteralSql(IDatabaseObject obj);

        /// <summary>
        /// loadChildObjects defaults to true in every provider GetAll, whereas IDatabase.GetAll
        /// defaults it to false. A bare null first argument matches several reference-type
        /// overloads, so cast it to the intended type.
        /// </summary>
        IEnumerable<T> GetAll(bool loadChildObjects = true, System.Type parentPropertyType = null);
        IEnumerable<T> GetAll(List<IDatabaseObject> parentList, bool loadChildObjects = true, System.Type parentPropertyType = null);
        IEnumerable<T> GetAll(IDatabaseObject parent, bool loadChildObjects = true, System.Type parentPropertyType = null);
        IEnumerable<T> GetAll(WhereClause whereClause, bool loadChildObjects = true, System.Type parentPropertyType = null);
        /// <summary>
        /// Takes the IDataObjectFilter that CreateFilter returns.
        /// </summary>
        IEnumerable<T> GetAll(IDataObjectFilter filter, bool loadChildObjects = true, System.Type parentPropertyType = null);
        IEnumerable<T> GetAll(List<IDatabaseObject> parentList, WhereClause whereClause, bool loadChildObjects = true, System.Type parentPropertyType = null);
        IEnumerable<T> GetAll(IDatabaseObject parent, WhereClause whereClause, bool loadChildObjects = true, System.Type parentPropertyType = null);

        int GetCountAll();

        int GetNextOrdinal(IDatabaseObject parent);
        int GetNextId();

        T CreateInstance();
        /// <summary>
        /// currentDepth is passed by ref, so a change the callee makes is seen by the caller,
        /// letting nested calls for child objects share one depth count alongside maxDepth;
        /// RandomizeObject takes the same pair.
        /// </summary>
        T CreateRandom(int index, IEnumerable<IDatabaseObject> parentList, IDatabaseObjectRandomizer<IDatabaseObject> randomizer, int percentNulls, int maxDepth, ref int currentDepth);
        void RandomizeObject(IDatabaseObject obj, IEnumerable<IDatabaseObject> parentList, IDatabaseObjectRandomizer<IDatabaseObject> randomizer, int maxDepth, ref int currentDepth);

        T GetRandom();

        #region Database objects can be indexed by their own unique key. This is to make references to objects in the database possible without objects.

        IDatabaseObject GetSuitableParent(IEnumerable<IDatabaseObject> parentList, DbTypeInfo parentType, int parentId);
        int GetId(DatabaseObjectIndex index);
        /// <summary>
        /// CreateIndexes returns a sequence and can leave out the primary key, ignorePrimaryKey
        /// defaulting to false; the CreateIndex overloads choose one key with no key given, by key
        /// name or by UniqueKey.
        /// </summary>
        IEnumerable<DatabaseObjectIndex> CreateIndexes(IDatabaseObject obj, bool ignorePrimaryKey = false);
        DatabaseObjectIndex CreateIndex(IDatabaseObject obj);
        DatabaseObjectIndex CreateIndex(IDatabaseObject obj, string keyName);
        DatabaseObjectIndex CreateIndex(IDatabaseObject obj, UniqueKey key);

        IEnumerable<DatabaseObjectIndex> GetCachedIndexes(IDatabaseObject obj);
        List<DatabaseObjectIndex> GetAllCachedIndexes();

        #endregion

        /// <summary>
        /// Returns the statements as text where ChangeConstraintsState returns bool for the same
        /// enable flag.
        /// </summary>
        IEnumerable<string> ChangeConstraintsStateDDL(bool enable);
        bool ChangeConstraintsState(bool enable);

        void Initialize();

        #region Methods that need to deal with complex member types, where objects can be held as columns themselves.

        /// <summary>
        /// The ColumnDef picks which member holds the children; IDatabase.GetChildProviders maps
        /// such ColumnDefs to the provider of each child type.
        /// </summary>
        IEnumerable<IDatabaseObject> GetChildObjects(IDatabaseObject obj, ColumnDef column);
        /// <summary>
        /// Given an object with a parent column, this method attempts to find the parent
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        IDatabaseObject GetContainingParentObject(IDatabaseObject obj, ColumnDef column);

        /// <summary>
        /// Sets any children of this object that have ErDb_ParentColumn attributes to a ref to this object
        /// </summary>
        /// <param name="parentObject"></param>
        /// <param name="listParents"></param>
        /// <param name="recurse"></param>
        void SetParentColumns(IDatabaseObject childObject, IDatabaseObject parentObject, List<IDatabaseObject> listParents, bool recurse = false);
        void SetParentColumns(IDatabaseObject childObject, IDatabaseObject parentObject, bool recurse = false);
        /// <summary>
        /// With one object the argument is the parent, so its own children get their parent columns
        /// set; recurse defaults to false in all three overloads.
        /// </summary>
        void SetParentColumns(IDatabaseObject parentObject, bool recurse = false);

        #endregion

        #region Copying

        /// <summary>
        /// isCaseSensitive defaults to false; the result feeds GetAll and GetAllAsync.
        /// </summary>
        IDataObjectFilter CreateFilter(string searchString, bool isCaseSensitive = false);
        IDatabaseObjectProvider<T> Copy(IDatabase newDatabase = null, ITableManager newTableManager = null);

        #endregion

        #region Async methods

        /// <summary>
        /// Async reads return IDatabaseObject instead of T because T is declared out and
        /// Task&lt;TResult&gt; is a class with an invariant type parameter, so Task&lt;T&gt; cannot
        /// appear here; callers wanting T must cast.
        /// </summary>
        Task<IEnumerable<IDatabaseObject>> GetAllAsync(bool loadChildObjects = true, System.Type parentPropertyType = null);
        Task<IEnumerable<IDatabaseObject>> GetAllAsync(List<IDatabaseObject> parentList, bool loadChildObjects = true, System.Type parentPropertyType = null);
        Task<IEnumerable<IDatabaseObject>> GetAllAsync(IDatabaseObject parent, bool loadChildObjects = true, System.Type parentPropertyType = null);
        Task<IEnumerable<IDatabaseObject>> GetAllAsync(WhereClause whereClause, bool loadChildObjects = true, System.Type parentPropertyType = null);
        Task<IEnumerable<IDatabaseObject>> GetAllAsync(IDataObjectFilter filter, bool loadChildObjects = true, System.Type parentPropertyType = null);
        Task<IEnumerable<IDatabaseObject>> GetAllAsync(List<IDatabaseObject> parentList, WhereClause whereClause, bool loadChildObjects = true, System.Type parentPropertyType = null);
        Task<IEnumerable<IDatabaseObject>> GetAllAsync(IDatabaseObject parent, WhereClause whereClause, bool loadChildObjects = true, System.Type parentPropertyType = null);
        Task<IDatabaseObject> GetAsync(int id, List<IDatabaseObject> parentList, bool loadChildObjects = true);
        Task<IDatabaseObject> GetAsync(int id, bool loadChildObjects = true);
        Task<IDatabaseObject> GetAsync(int id);
        Task<IDatabaseObject> GetAsync(DatabaseObjectIndex index, List<IDatabaseObject> parentList, bool loadChildObjects = true);
        Task<IDatabaseObject> GetAsync(DatabaseObjectIndex index, bool loadChildObjects = true);
        Task<IDatabaseObject> GetAsync(DatabaseObjectIndex index);
        Task<int> GetCountAllAsync();
        /// <summary>
        /// The requireTransaction Insert overloads have no async form.
        /// </summary>
        Task<bool> InsertAsync(IDatabaseObject obj, bool upsertChildren = true);
        Task<bool> InsertAsync(List<IDatabaseObject> parentList, IDatabaseObject obj, bool upsertChildren = true);
        Task<int> InsertAsync(IEnumerable<IDatabaseObject> objs, bool upsertChildren = true, bool exitOnFirstFailure = true);
        Task<int> InsertAsync(IDatabaseObject parent, IEnumerable<IDatabaseObject> objs, bool upsertChildren = true, bool exitOnFirstFailure = true);
        Task<bool> UpdateAsync(IDatabaseObject obj, bool noUpdateChildren = false);
        Task<int> UpdateAsync(IEnumerable<IDatabaseObject> objs, bool noUpdateChildren, bool exitOnFirstFailure = true);
        Task<bool> UpdateAsync(List<IDatabaseObject> listParents, IDatabaseObject obj, bool noUpdateChildren);
        Task<bool> DeleteAsync(IDatabaseObject obj);
        Task<int> DeleteAsync(IEnumerable<IDatabaseObject> objs, bool exitOnFirstFailure = true);
        Task<bool> DeleteAllAsync(bool deleteChildTables = true);
        /// <summary>
        /// Previews return Task&lt;string&gt; instead of a bool with an out message because async
        /// methods cannot declare out parameters.
        /// </summary>
        Task<string> PreviewInsertAsync(IDatabaseObject obj);
        Task<string> PreviewInsertAsync(IEnumerable<IDatabaseObject> objs);
        Task<string> PreviewUpdateAsync(IDatabaseObject obj);
        Task<string> PreviewUpdateAsync(IEnumerable<IDatabaseObject> objs);
        Task<string> PreviewDeleteAsync(IDatabaseObject obj);
        Task<string> PreviewDeleteAsync(IEnumerable<IDatabaseObject> objs);

        #endregion

        #region Provider methods

        /// <summary>
        /// Public, so code outside the provider can also announce a CrudOperation to subscribers.
        /// </summary>
        void TriggerDataUpdate(CrudOperation operation);
        void SubscribeToDataUpdate(DataUpdateEventHandler handler);
        void UnsubscribeFromDataUpdate(DataUpdateEventHandler handler);

        #endregion
    } // interface IDatabaseObjectProvider<out T> where T : IDatabaseObject
} // namespace EvriNix.DatabaseFramework
