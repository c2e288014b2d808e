using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriNix.DatabaseFramework.Serialization;
using EvriNix.Graphs;

namespace EvriNix.DatabaseFramework {
    /// <summary>
    /// Central handle on one database: providers, schema, versions, copying and import/export.
    /// </summary>
    public interface IDatabase : ISchemaManager, IDisposable {
        IDatabaseListFactory ListFactory { get; }

        ConnectionParams ConnectionParameters { get; }
        /// <summary>
        /// Shared random source used when generating test data.
        /// </summary>
        Random Randomizer { get; }

        IDDLWriter DDLWriter { get; }
        IDDLReader DDLReader { get; }
        ISQLWriter SQLWriter { get; }

        bool HasVersioning { get; }
        /// <summary>
        /// Keyed by name; compared with TargetVersions by VersionCheck.
        /// </summary>
        Dictionary<string, SchemaVersionInfo> CurrentVersions { get; }
        Dictionary<string, SchemaVersionInfo> TargetVersions { get; }
        ISchemaVersionInfoProvider SchemaVersionInfos { get; }

        IEnumerable<DbTypeInfo> RegisteredObjectTypes { get; }

        /// <summary>
        /// Dependency graph of providers, used to order inserts and deletes.
        /// </summary>
        Graph<IDatabaseObjectProvider<IDatabaseObject>> SchemaGraph { get; }
        ITableManager ReflectedTableManager { get; }
        ITableManager VirtualTableManager { get; }

        #region Virtual object providers (pseudo-database objects)
        /// <summary>
        /// Adds a provider for a type with no physical table.
        /// </summary>
        IDatabaseObjectProvider<IVirtualDatabaseObject> AddVirtualObjectProvider(DbTypeInfo virtualType);
        #endregion

        #region Unique ID generation
        /// <summary>
        /// Draws the next id from the named sequence stored in seq_table.
        /// </summary>
        int GetNextId(string seq_name, string seq_table);
        int GetMinId(string seq_name, string seq_table);
        #endregion

        #region Obtain an IDatabaseObjectProvider for a known type of object on this database

        IDatabaseObjectProvider<IDatabaseObject> GetObjectProvider(DbTypeInfo type);
        /// <summary>
        /// Looks a provider up by type name instead of DbTypeInfo.
        /// </summary>
        IDatabaseObjectProvider<IDatabaseObject> GetObjectProvider(string typeName);
        IEnumerable<DbTypeInfo> GetAllObjectTypes();
        IEnumerable<IDatabaseObjectProvider<IDatabaseObject>> GetAllProviders();
        IEnumerable<IDatabaseObjectProvider<IDatabaseObject>> GetAllReferenceProviders();

        #endregion

        #region Obtain an IDatabaseObjectRandomizer for a type of object on this database

        IDatabaseObjectRandomizer<IDatabaseObject> GetObjectRandomizer(DbTypeInfo type);

        #endregion

        #region Tricks that you can do with a database - copy the reference tables to another, copy table to another

        /// <summary>
        /// Returns the number of rows copied into target.
        /// </summary>
        int CopyReferenceTables(IDatabase target);
        /// <summary>
        /// copyChildTables defaults to true, so dependent tables are copied too.
        /// </summary>
        int CopyTable(DbTypeInfo objectType, IDatabase target, bool copyChildTables = true);

        #endregion

        #region Utilities you can hang on a database - clear out tables, generate DDL...

        /// <summary>
        /// Empties every registered table without dropping it.
        /// </summary>
        bool ClearAllTables();

        /// <summary>
        /// upgrade produces ALTER statements against the existing schema rather than a fresh
        /// CREATE.
        /// </summary>
        IEnumerable<string> CreateSchemaDDLList(bool upgrade);
        string CreateSchemaDDL(string targetDatabase, bool upgrade);

        #endregion

        #region Contained object tracking - list of registered objects, retrieving serializers to deal with them

        IDatabaseObjectSerializer<IDatabaseObject> GetSerializer(SerializerType type, DbTypeInfo objectType);

        #endregion

        #region Version checking

        /// <summary>
        /// Result is false on mismatch, with a message for each difference in errorMessages.
        /// </summary>
        bool VersionCheck(Dictionary<string, SchemaVersionInfo> versionsToCompareTo, out List<string> errorMessages);

        /// <summary>
        /// isBackup compares against a backup copy of the database.
        /// </summary>
        bool VersionCheck(Dictionary<string, SchemaVersionInfo> versionsToCompareTo, bool isBackup, out List<string> errorMessages);

        /// <summary>
        /// Compares CurrentVersions with TargetVersions.
        /// </summary>
        bool VersionCheck(out List<string> errorMessage);

        #endregion

        #region Schema DDL, for table creation etc
        bool CreateSchema();
        /// <summary>
        /// errorList collects each statement that failed.
        /// </summary>
        bool CreateSchema(out List<string> errorList);

        #endregion

        #region Data and object graph retrieval methods
        bool TableExists(DbTypeInfo type);
        /// <summary>
        /// Parents come before children, so foreign keys resolve on insert.
        /// </summary>
        IEnumerable<IDatabaseObjectProvider<IDatabaseObject>> GetProvidersInInsertOrder();
        /// <summary>
        /// Splits a mixed list so each provider handles its own objects.
        /// </summary>
        Dictionary<IDatabaseObjectProvider<IDatabaseObject>, List<IDatabaseObject>> GroupObjectsByProvider(IEnumerable<IDatabaseObject> objects);

        Dictionary<ColumnDef, IDatabaseObjectProvider<IDatabaseObject>> GetChildProviders(IDatabaseObject obj);
        Dictionary<ColumnDef, IDatabaseObjectProvider<IDatabaseObject>> GetChildProviders(DbTypeInfo type);

        /// <summary>
        /// searchType sets the direction the graph walks from obj.
        /// </summary>
        Graph<IDatabaseObject> GetObjectGraph(IDatabaseObject obj, ObjectGraphSearchType searchType);
        Graph<IDatabaseObject> GetObjectGraph(IEnumerable<IDatabaseObject> objects, ObjectGraphSearchType searchType);
        Schema SchemaInfo();
        #endregion

        #region Query retrieval by TableDef and type

        /// <summary>
        /// Retrieve all of the objects of a particular typeOf from the database
        /// </summary>
        /// <param name="loadChildObjects">A parameter to specify false will cause child objects not to be loaded recursively, so that objects are returned shallowly</param>
        /// <returns>An array of database objects</returns>
        IEnumerable<IDatabaseObject> GetAll(bool loadChildObjects = false, Type preferredReturnListType = null);
        Task<IEnumerable<IDatabaseObject>> GetAllAsync(bool loadChildObjects = false, Type preferredReturnListType = null);

        /// <summary>
        /// verifyInsert reads rows back to confirm they were written.
        /// </summary>
        bool Insert(IEnumerable<IDatabaseObject> listObjects, bool verifyInsert = false);
        Task<bool> InsertAsync(IEnumerable<IDatabaseObject> listObjects, bool verifyInsert = false);

        #endregion

        #region Import/export

        /// <summary>
        /// In this instance of a database, pass in a second instance of a database, and all objects of the type
        /// passed in will be passed from this database to the other one - by inserting them if they don't exist
        /// or updating them if they do.
        /// </summary>
        /// <param name="otherConnectionParams"></param>
        /// <param name="objects"></param>
        bool Export(ConnectionParams otherConnectionParams, IEnumerable<IDatabaseObject> objects);
        /// <summary>
        /// Objects that already exist in the target are updated rather than inserted again.
        /// </summary>
        Task<bool> ExportAsync(ConnectionParams otherConnectionParams, IEnumerable<IDatabaseObject> objects);

        /// <summary>
        /// In this instance of a database, pass in a second instance of a database, and all objects of the type
        /// passed in will be passed from the second database to this one - by inserting them if they don't exist
        /// or updating them if they do.
        /// </summary>
        /// <param name="otherConnectionParams"></param>
        bool Import(ConnectionParams otherConnectionParams);
        /// <summary>
        /// Matches Export with the direction reversed: rows come from the other database into this
        /// one.
        /// </summary>
        Task<bool> ImportAsync(ConnectionParams otherConnectionParams);
        #endregion
    } // interface IDatabase : ISchemaManager

    /// <summary>
    /// Event handler to attach in order to receive SQL error notifications.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="query">The query.</param>
    /// <param name="error">The error.</param>
    public delegate void SqlErrorEventHandler(Object sender, String query, String error);
} // namespace EvriNix.DatabaseFramework
