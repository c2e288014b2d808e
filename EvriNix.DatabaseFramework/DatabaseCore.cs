using System;
using System.IO;
using System.Xml.Serialization;
using System.Linq;
using System.Data;
using System.Xml;
using System.Collections.Generic;
using System.Reflection;
using System.Data.Common;
using System.Threading.Tasks;
using EvriNix.DatabaseFramework.Setup;
using EvriNix.DatabaseFramework.Serialization;
using EvriNix.Graphs;

namespace EvriNix.DatabaseFramework
{
    /// <summary>
    /// Class providing the Core code for a Database Framework-based database. Should be further
    /// extended in an implemented layer. Generally, one of these objects will exist to deal
    /// with the database tables; a small number of them may exist to deal with Virtual Tables;
    /// but no more than one at a time should have a connection.
    /// </summary>
    public class DatabaseCore : 
        IDatabase, ISchemaManager, IDisposable
    {
        #region Public Declarations

        #region Properties

        /// <summary>
        /// Gets a list of all versioning information for the schemas required by this database.
        /// </summary>
        public virtual Dictionary<string, SchemaVersionInfo> TargetVersions { get; } = new Dictionary<string, SchemaVersionInfo>();

        /// <summary>
        /// Creates an IListFactory for the database. This should be used whenever creating lists
        /// of objects. Defaults to returning a DatabaseListFactory but another factory can be
        /// supplied in the constructor.
        /// </summary>
        public IDatabaseListFactory ListFactory { get; }

        /// <summary>
        /// A standard variable that should be used for everywhere that it is required within a
        /// single database framework instance.
        /// </summary>
        public Random Randomizer { get; }

        /// <summary>
        /// Returns a DDLWriter appropriate for the underlying database. Creates instances of
        /// IDDLWriter.
        /// </summary>
        public IDDLWriter DDLWriter
        {
            get
            {
                if (Connection != null)
                {
                    return Connection.DDLWriter;
                }

                return null;
            }
        }

        /// <summary>
        /// Returns a DDLReader appropriate for the underlying database. Creates instances of
        /// IDDLReader.
        /// </summary>
        public IDDLReader DDLReader
        {
            get
            {
                if (Connection != null)
                {
                    return Connection.DDLReader;
                }

                return null;
            }
        }

        /// <summary>
        /// Returns an SQLWriter appropriate for the underlying database. Creates instances of
        /// ISQLWriter.
        /// </summary>
        public ISQLWriter SQLWriter
        {
            get
            {
                if (Connection != null)
                {
                    return Connection.SQLWriter;
                }

                return null;
            }
        }

        /// <summary>
        /// Returns the initialisation parameters ConnectionParams object associated with this
        /// database object.
        /// </summary>
        public ConnectionParams ConnectionParameters
        {
            get
            {
                if (Connection != null)
                {
                    return Connection.Parameters;
                }
            
                return null;
            }
        }

        /// <summary>
        /// Returns a boolean indicating whether this schema has Database Versioning mechanism in
        /// place. This is decided by whether TargetVersions contains at least one element during
        /// the constructor of DatabaseCore. Once overriden in the constructor of an implementing
        /// layer, any future dynamically defined versions of DatabaseCore created through the
        /// copy constructor will also override this property correctly.
        /// </summary>
        public bool HasVersioning { get; }

        /// <summary>
        /// Gets a list of the current versions of the database. These are all determined at
        /// initialisation of the database by interrogating the underlying versioning table of the
        /// database. This provides a complete history of the current versions, allowing for
        /// multi-schema versioning. Returns null if the database is not versioned.
        /// </summary>
        public Dictionary<string, SchemaVersionInfo> CurrentVersions
        {
            get
            {
                if (HasVersioning && SchemaVersionInfos != null)
                {
                    return SchemaVersionInfos.CurrentVersions;
                }

                return null;
            }
        }

        /// <summary>
        /// Returns a reference to the appropriate provider for versioning information for this
        /// database, if there is one.
        /// </summary>
        public ISchemaVersionInfoProvider SchemaVersionInfos { get; }

        /// <summary>
        /// Returns a collection of all DbTypeInfo objects which have been registered as existing
        /// types in the database layer, either through generic programming or explicitly through
        /// AddObjectProvider.
        /// </summary>
        public IEnumerable<DbTypeInfo> RegisteredObjectTypes
        {
            get
            {
                if (_RegisteredObjectTypes == null)
                {
                    _RegisteredObjectTypes = new List<DbTypeInfo>();
                }

                return _RegisteredObjectTypes;
            }
        }

        /// <summary>
        /// Gets an instance of Graph<IDatabaseObjectProvider<IDatabaseObject>> which can be
        /// queried to determine the order of insertion on this database for any given set of
        /// objects.
        /// </summary>
        public Graph<IDatabaseObjectProvider<IDatabaseObject>> SchemaGraph
        {
            get
            {
                // The graph is built once, on first access, and kept. Providers registered after
                // that point are missing from it.
                if (_SchemaGraph == null)
                {
                    _SchemaGraph = GetSchemaTree();
                }

                return _SchemaGraph;
            }
        }

        /// <summary>
        /// Returns a reference to the ReflectedTableManager object for the database.
        /// </summary>
        public ITableManager ReflectedTableManager { get; }

        /// <summary>
        /// Returns a reference to the VirtualTableManager object for the database. Only has
        /// objects added if other layers inheriting from this class use virtual tables.
        /// </summary>
        public ITableManager VirtualTableManager { get; }

        /// <summary>
        /// Gets a collection of references to the ITableManager objects on this database.
        /// </summary>
        protected IEnumerable<ITableManager> TableManagers { get; }
        
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the next ID available on the specified table for insertion. Takes the current
        /// maximum ID on the specified sequence column in the specified table. Returns 0 if the
        /// table is empty; raises an exception if there is a connection issue of any kind.
        /// </summary>
        /// <param name="seq_name">Name of the sequence column to get the maximum ID of.</param>
        /// <param name="seq_table">Name of the table containing the specified sequence column.</param>
        public virtual int GetNextId(string seq_name, string seq_table)
        {
            // Returns 0 when the table is not in the current catalog, so no query is sent for a
            // table not yet created.
            if (Connection.Catalog.GetTables(Connection.CurrentCatalog).Count(t => t.Name == seq_table) == 0)
            {
                return 0;
            }

            var strCmd = SQLWriter.GetAggregateSql<int>(AnsiSQLFunctions.Max, seq_name, seq_table);
            var dataRec = Connection.ExecuteQuery(strCmd);
            // Stays 0 when the query returns no result or no row.
            int seq = 0;

            if (dataRec != null && dataRec.Next())
            {
                // The next id is the maximum plus one, so a maximum of 41 gives 42. A value that
                // does not parse falls back to 0 and gives 1.
                seq = DataParsers.ParseInt(dataRec.RowData[0], 0) + 1;
            }

            return seq;
        }

        /// <summary>
        /// Gets the minimum ID on the specified sequence column in the specified table. Returns 0
        /// if the table is empty; raises an exception if there is a connection issue of any kind.
        /// </summary>
        /// <param name="seq_name">Name of the sequence column to get the minimum ID of.</param>
        /// <param name="seq_table">Name of the table containing the specified sequence column.</param>
        public int GetMinId(string seq_name, string seq_table)
        {
            // Unlike GetNextId, there is no table-existence check and no plus one; the minimum
            // itself is returned, or 0.
            string strCmd = SQLWriter.GetAggregateSql<int>(AnsiSQLFunctions.Min, seq_name, seq_table);
            IDatabaseResult dataRec = Connection.ExecuteQuery(strCmd);
            var seq = 0;

            if (dataRec != null && dataRec.Next())
            {
                seq = DataParsers.ParseInt(dataRec.RowData[0], 0);
            }

            return seq;
        }

        /// <summary>
        /// Gets an Object Provider which is registered on this object to manage the database
        /// representation of the type that has been passed in. If there is no object provider
        /// registered for the type passed in, throws an InvalidSchemaObjectException with the
        /// message "No Object Provider registered for this type".
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public IDatabaseObjectProvider<IDatabaseObject> GetObjectProvider(DbTypeInfo type)
        {
            // A null type throws as well, rather than returning null.
            if (type != null && ObjectProviders.ContainsKey(type))
            {
                return ObjectProviders[type];
            }

            throw new InvalidSchemaObjectException(type, "No Object Provider registered for this type!");
        }

        /// <summary>
        /// Similar to GetObjectProvider(Type type), except uses the database name of the type
        /// rather than the type object itself to identify the correct object provider. Throws an
        /// exception if there is no Object Provider registered for that name.
        /// </summary>
        /// <param name="typeName"></param>
        /// <returns></returns>
        public IDatabaseObjectProvider<IDatabaseObject> GetObjectProvider(string typeName)
        {
            IDatabaseObjectProvider<IDatabaseObject> returnProv = null;
            if (!string.IsNullOrEmpty(typeName))
            {
                // A linear search by table name: the first match in dictionary order wins, and a
                // null, empty or unknown name throws.
                foreach (DbTypeInfo t in ObjectProviders.Keys)
                {
                    if (ObjectProviders[t].Table.Name == typeName)
                    {
                        returnProv = ObjectProviders[t];
                        break;
                    }
                }
            }

            if (returnProv == null)
            {
                throw new InvalidSchemaObjectException(string.Format("No Object Provider registered for type {0}", typeName));
            }

            return returnProv;
        }

        /// <summary>
        /// Returns an ITypeInfo object for each type that is currently registered as an
        /// IDatabaseObject within the entire database layer.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<DbTypeInfo> GetAllObjectTypes()
        {
            return ObjectProviders.Keys.ToList();
        }

        /// <summary>
        /// Returns a collection of IDatabaseObjectProvider objects, one for every single
        /// IDatabaseObject type registered in the database layer.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IDatabaseObjectProvider<IDatabaseObject>> GetAllProviders()
        {
            IEnumerable<IDatabaseObjectProvider<IDatabaseObject>> returnList = ListFactory.Create<IDatabaseObjectProvider<IDatabaseObject>>();
            foreach (DbTypeInfo type in GetAllObjectTypes())
            {
                ListFactory.AddToList(returnList, GetObjectProvider(type));
            }

            return returnList;
        }

        /// <summary>
        /// Returns a collection of IDatabaseObjectProvider objects, one for every registered
        /// IDatabaseObject type registered in the database layer that implements
        /// IDatabaseReferenceType.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IDatabaseObjectProvider<IDatabaseObject>> GetAllReferenceProviders()
        {
            IEnumerable<IDatabaseObjectProvider<IDatabaseObject>> returnList = ListFactory.Create<IDatabaseObjectProvider<IDatabaseObject>>();
            foreach (DbTypeInfo type in GetAllObjectTypes())
            {
                // GetInterfaces includes inherited interfaces, so indirect implementers count too.
                if (type.DataType.GetInterfaces().Contains(typeof(IDatabaseReferenceType)))
                {
                    ListFactory.AddToList(returnList, GetObjectProvider(type));
                }
            }

            return returnList;
        }

        /// <summary>
        /// Returns a given object randomizer registered for the database.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public IDatabaseObjectRandomizer<IDatabaseObject> GetObjectRandomizer(DbTypeInfo type)
        {
            // A type registered without a randomizer throws here, including the versioning type.
            if (ObjectRandomizers.ContainsKey(type))
            {
                return ObjectRandomizers[type];
            }

            throw new InvalidSchemaObjectException(type, "No Object Provider registered for this type!");
        }

        /// <summary>
        /// copies all entries from all IDatabaseReferenceType derived tables in this database (reference tables) to the target database, if they exist there
        /// </summary>
        public int CopyReferenceTables(IDatabase target)
        {
            int cnt = 0;
            foreach (IDatabaseObjectProvider<IDatabaseObject> prov in GetAllReferenceProviders())
            {
                // Child tables are not copied for reference tables.
                cnt += CopyTable(prov, target, false);
            }

            return cnt;
        }

        /// <summary>
        /// copies all entries from a given table (including non-duplicate child tables) to the target database, if they exist there
        /// </summary>
        protected int CopyTable(IDatabaseObjectProvider<IDatabaseObject> prov, IDatabase target, bool copyChildTables = true)
        {
            IEnumerable<IDatabaseObject> objs = prov.GetAll(copyChildTables);
            IDatabaseObjectProvider<IDatabaseObject> targetProv = target.GetObjectProvider(prov.ExtendedTypeInfo);
            int cnt = 0;
            // The override is on only around the copy, so hard-coded reference tables take rows.
            targetProv.OverrideHardcodeLimit = true;
            foreach (IDatabaseObject obj in objs)
            {
                // Only inserts the target reports as successful are counted; a failed row does not
                // stop the copy.
                if (targetProv.Insert(obj, copyChildTables))
                {
                    cnt++;
                }
            }
            targetProv.OverrideHardcodeLimit = false;

            return cnt;
        }

        /// <summary>
        /// copies all entries from a particular table (including non-duplicate child tables) to the target database, if they exist there
        /// </summary>
        public int CopyTable(DbTypeInfo objectType, IDatabase target, bool copyChildTables = true)
        {
            IDatabaseObjectProvider<IDatabaseObject> prov = GetObjectProvider(objectType);
            return CopyTable(prov, target, copyChildTables);
        }

        /// <summary>
        /// deletes all entries in all tables - depending on your order of foreign keys this may fail due to integrity checks
        /// </summary>
        public bool ClearAllTables()
        {
            bool success = true;
            // Providers run in registration order, not foreign-key order. &= keeps going after a
            // failure so that every table is tried.
            foreach (IDatabaseObjectProvider<IDatabaseObject> prov in GetAllProviders())
            {
                success &= prov.DeleteAll(false);
            }

            return success;
        }

        /// <summary>
        /// Creates a virtual DDL list in the database. Default implementation simply extends
        /// CreateSchemaDDLList(asList, upgrade) but can be overridden if required.
        /// </summary>
        /// <returns></returns>
        public virtual IEnumerable<string> CreateSchemaDDLList(bool upgrade)
        {
            // The public overload always asks for scripts split into separate commands.
            return CreateSchemaDDLList(true, upgrade);
        }  

        /// <summary>
        /// Creates a virtual DDL list in the database. This list contains the SQL instructions
        /// that would be required to create / upgrade the database to a state that would be
        /// consolidated by the current DatabaseFramework object. If the hardcoded reference types
        /// that the target database expects are not already in the database then they will be
        /// present in this SQL. This is the very least needed to meet the expectations of the
        /// database framework; if there are any other NOT NULL columns then this will not appear
        /// until the type has at least one instance in the database.
        /// </summary>
        /// <returns></returns>
        public string CreateSchemaDDL(string targetDatabase, bool upgrade)
        {
            // Passes asList false so the embedded scripts stay whole. When there is no DDL, an
            // empty string is returned and Concatenate is not called.
            var ddl = CreateSchemaDDLList(false, upgrade);
            if (ddl == null || ddl.Count() == 0)
            {
                return string.Empty;
            }

            return Connection.DDLWriter.Concatenate(targetDatabase, ddl);
        }

        /// <summary>
        /// Gets a reference to an ISerializer providing the type of serialization required.
        /// Should be overridden by the layer higher up.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public virtual IDatabaseObjectSerializer<IDatabaseObject> GetSerializer(SerializerType type, DbTypeInfo objectType)
        {
            // Serializers are cached per type and kind. Only Xml is built; other kinds return null
            // and are not cached. A virtual table (a list of plain values under a parent column)
            // holds VirtualDatabaseObject rows.
            if (objectType.ParentTable != null || ReflectionHelper.TypeImplements(objectType.DataType, typeof(IDatabaseObject)))
            {
                DatabaseObjectSerializerIndex index = new DatabaseObjectSerializerIndex(objectType, type);
                if (Serializers.ContainsKey(index))
                {
                    return Serializers[index];
                }

                IDatabaseObjectSerializer<IDatabaseObject> serializer = null;

                if (type == SerializerType.Xml)
                {
                    serializer = new XmlDatabaseObjectSerializer<IDatabaseObject>(this, GetObjectProvider(objectType));
                    Serializers.Add(index, serializer);
                }

                return serializer;
            }

            throw new InvalidDatabaseObjectTypeException(typeof(IDatabaseObject), objectType);
        }

        /// <summary>
        /// does the version of this schema pass
        /// </summary>
        /// <param name="errorMessages"></param>
        /// <returns></returns>
        public bool VersionCheck(out List<string> errorMessages)
        {
            return VersionCheck(TargetVersions, out errorMessages);
        }

        /// <summary>
        /// Called during construction of the schema layer. Checks for the name of the schema
        /// versioning table and the list of targetVersions. If there are values present and those
        /// versions are not the same, either fails if a version that is older than the current
        /// version is passed in; or updates the database if a version is passed in that is newer
        /// than the current version.
        /// </summary>
        public bool VersionCheck(Dictionary<string, SchemaVersionInfo> versionsToCompareTo, out List<string> errorMessages)
        {
            return VersionCheck(versionsToCompareTo, false, out errorMessages);
        }

        /// <summary>
        /// Called during construction of the schema layer. Checks for the name of the schema
        /// versioning table and the list of targetVersions. If there are values present and those
        /// versions are not the same, either fails if a version that is older than the current
        /// version is passed in; or updates the database if a version is passed in that is newer
        /// than the current version.
        /// </summary>
        public bool VersionCheck(Dictionary<string, SchemaVersionInfo> versionsToCompareTo, bool isBackup, out List<string> errorMessages)
        {
            // Returns false at the first schema whose target is null or whose stored version is
            // newer than the target; nothing is upgraded in those cases.
            bool success = false;
            errorMessages = new List<string>();

            if (HasVersioning)
            {
                List<string> schemaVersionsUpdated = new List<string>();
                bool needsABackup = false;

                foreach (string schema in versionsToCompareTo.Keys)
                {
                    SchemaVersionInfo currentVersion = GetCurrentVersion(schema);
                    if (versionsToCompareTo[schema] == null)
                    {
                        string message = string.Format("Internal error for schema {0}: null TargetVersion returned", schema);
                        errorMessages.Add(message);
                        return false;
                    }

                    // A stored version newer than the target is a hard failure, because this code
                    // never downgrades.
                    if (currentVersion != null && currentVersion > versionsToCompareTo[schema])
                    {
                        errorMessages.Add(string.Format("Database file for schema {0} is too new (version {1}): software expects version {2}", schema, currentVersion, versionsToCompareTo[schema]));
                        return false;
                    }

                    // A missing stored version (a new schema) and an older one both mean the
                    // schema must be created or upgraded.
                    if (currentVersion == null || currentVersion < versionsToCompareTo[schema])
                    {
                        // A backup is needed only when at least one schema already had a stored
                        // version. Creating schemas from nothing needs none.
                        needsABackup |= (currentVersion != null);
                        schemaVersionsUpdated.Add(schema);
                    }
                }

                if (schemaVersionsUpdated.Count() > 0)
                {
                    bool doneABackup = true;
                    // isBackup is set when the database being checked is itself a backup copy, as
                    // in Import, so no second backup is taken.
                    if (needsABackup && !isBackup)
                    {
                        try
                        {
                            // An empty or null result from Backup counts as a failed backup. A
                            // thrown exception's message goes into errorMessages.
                            doneABackup = !string.IsNullOrEmpty(Connection.Backup());
                        }
                        catch (Exception e)
                        {
                            errorMessages.Add(e.Message);
                            doneABackup = false;
                        }
                    }

                    success = doneABackup;

                    // Schemas are upgraded only after a successful backup, or when none was
                    // needed; after a failed backup no schema is touched and the check fails.
                    if (doneABackup)
                    {
                        foreach (string schema in schemaVersionsUpdated)
                        {
                            // The version is read before the run so it can be written back if the
                            // run fails.
                            SchemaVersionInfo currentVersion = GetCurrentVersion(schema);
                            List<string> tmpErrors = new List<string>();
                            // CreateSchema works on the whole database, not on one schema, so it
                            // runs once for each schema that needs upgrading.
                            if (CreateSchema(out tmpErrors))
                            {
                                // Once any schema fails, success stays false for the rest of the
                                // loop, but later schemas are still attempted.
                                success &= SetCurrentVersion(versionsToCompareTo[schema]);
                                if (!success)
                                {
                                    string message = string.Format("Internal error for schema {0}: version table update failed!", schema);
                                    errorMessages.Add(message);
                                }
                            }
                            else
                            {
                                if (currentVersion != null)
                                {
                                    // The schema DDL ends by writing the target versions, so after
                                    // a failed run the version read beforehand is put back.
                                    SetCurrentVersion(currentVersion);
                                }

                                string message = string.Format("Database upgrade failed for schema {0}: check log file for details.", schema);
                                errorMessages.Add(message);
                                success = false;
                            }
                        }

                        return success;
                    }
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return true;
            }

            return success;
        }

        /// <summary>
        /// Creates the schema represented by this object. If this is a new database connection,
        /// creates the schema from scratch; if this is an old database then used DDLReaders to
        /// compare against the hardcoded tables in this database and perform the alter sql
        /// required.
        /// </summary>
        public bool CreateSchema()
        {
            List<string> createError = new List<string>();
            return CreateSchema(out createError);
        }

        /// <summary>
        /// Creates the schema represented by this object. If this is a new database connection,
        /// creates the schema from scratch; if this is an old database then used DDLReaders to
        /// compare against the hardcoded tables in this database and perform the alter sql
        /// required. Returns a boolean indicating success; and returns a List of strings
        /// containing errors as an out parameter.
        /// </summary>
        public bool CreateSchema(out List<string> errorList)
        {
            errorList = new List<string>();
            var tableCreator = new CreateSchemaTablesAction(Connection.Log, this, Connection, errorList);
            SetupErrors result = (SetupErrors)tableCreator.Perform(true);

            // NoCommands means there was nothing to change, which counts as success.
            if (result == SetupErrors.NoCommands || result == SetupErrors.Success)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a boolean indicating whether the specified type has a corresponding table in
        /// the database.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public bool TableExists(Type type)
        {
            return TableExists(new DbTypeInfo(type));
        }

        /// <summary>
        /// Returns a boolean indicating whether the specified type has a corresponding table in
        /// the database.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public bool TableExists(DbTypeInfo type)
        {
            IDatabaseObjectProvider<IDatabaseObject> prov = GetObjectProvider(type);
            // An unregistered type throws from GetObjectProvider rather than returning false.
            return (prov != null && Connection.Catalog.TableExists(prov.Table.Name));
        }

        #endregion

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Initialises the Schema object with an existing connection. Does not inherit from an
        /// existing assembly.
        /// </summary>
        /// <param name="connection"></param>
        public DatabaseCore(IDatabaseConnection connection, IDatabaseListFactory listFactory = null)
            :this(connection, null, listFactory)
        {
        }

        /// <summary>
        /// Initialises the Schema object with an existing connection and source Assembly to draw
        /// any embedded SQL from.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="inheritingAssembly"></param>
        public DatabaseCore(IDatabaseConnection connection, Assembly inheritingAssembly, IDatabaseListFactory listFactory = null)
        {
            // The base dictionary starts empty. Because TargetVersions is virtual, any entries
            // read below come from an override in a derived class.
            TargetVersions = new Dictionary<string, SchemaVersionInfo>();
            ObjectProviders = new Dictionary<DbTypeInfo, IDatabaseObjectProvider<IDatabaseObject>>();
            ObjectRandomizers = new Dictionary<DbTypeInfo, IDatabaseObjectRandomizer<IDatabaseObject>>();
            if (listFactory != null)
            {
                ListFactory = listFactory;
            }
            else
            {
                ListFactory = new DatabaseListFactory();
            }

            ListFactory.Database = this;

            if (inheritingAssembly == null)
            {
                // GetExecutingAssembly is the assembly that holds DatabaseCore, so a derived
                // layer's embedded SQL is read only when its assembly is passed in.
                InheritingAssembly = Assembly.GetExecutingAssembly();
            }
            else
            {
                InheritingAssembly = inheritingAssembly;
            }

            Serializers = new Dictionary<DatabaseObjectSerializerIndex, IDatabaseObjectSerializer<IDatabaseObject>>();

            ReflectedTableManager = new ReflectedTableManager(this);
            VirtualTableManager = new VirtualTableManager(this);
            // Virtual tables are tried before reflected ones in every TableDef and type lookup.
            TableManagers = new List<ITableManager>() { VirtualTableManager, ReflectedTableManager };

            // A null connection is allowed and skips the versioning setup; a connection that is
            // not connected throws.
            Connection = connection;
            if (Connection != null)
            {
                // The seed mixes the connection's hash with the clock, so instances created close
                // together get different sequences.
                Randomizer = new Random(connection.GetHashCode() ^ DateTime.Now.GetHashCode());
                if (Connection.Connected)
                {
                    // Versioning is enabled only when targets exist at construction, and
                    // HasVersioning cannot change afterwards.
                    if (TargetVersions.Count() > 0)
                    {
                        // if versioning is required on this schema object
                        SchemaVersionInfos = new DatabaseSchemaVersionInfoProvider(this, connection);
                        // The versioning provider is registered like any other, so its table takes
                        // part in schema creation. It gets no randomizer.
                        AddObjectProvider(typeof(SchemaVersionInfo), SchemaVersionInfos);
                        HasVersioning = true;
                        foreach (string schema in TargetVersions.Keys)
                        {
                            // Each target is stamped with its key so SetCurrentVersion can locate
                            // it through version.Schema.
                            TargetVersions[schema].Schema = schema;
                            GetCurrentVersion(schema);
                        }
                    }
                }
                else
                {
                    throw new NoIDatabaseConnectionException();
                }
            }
            else
            {
                Randomizer = new Random(GetHashCode() ^ DateTime.Now.GetHashCode());
            }
        }

        /// <summary>
        /// Returns a new schema object copying the registered providers, table definitions and
        /// randomizers of an existing one.
        /// </summary>
        /// <param name="toCopy"></param>
        public DatabaseCore(DatabaseCore toCopy)
        {
            // The connection is shared with toCopy.
            Connection = toCopy.Connection;
            ReflectedTableManager = new ReflectedTableManager(this);
            VirtualTableManager = new VirtualTableManager(this);
            TableManagers = new List<ITableManager>() { VirtualTableManager, ReflectedTableManager };
            // The new dictionary holds the same SchemaVersionInfo instances as toCopy, so the
            // Schema and Id values set on them later are seen by both.
            TargetVersions = new Dictionary<string, SchemaVersionInfo>(toCopy.TargetVersions);
            ObjectProviders = new Dictionary<DbTypeInfo, IDatabaseObjectProvider<IDatabaseObject>>();
            ObjectRandomizers = new Dictionary<DbTypeInfo, IDatabaseObjectRandomizer<IDatabaseObject>>();

            foreach (DbTypeInfo type in toCopy.GetAllObjectTypes())
            {
                TableDef tableDef = toCopy.GetTableDef(type);
                ITableManager tableMgr;
                IDatabaseObjectProvider<IDatabaseObject> existingProvider = toCopy.GetObjectProvider(type);
                // Each table is re-homed in the new manager of the same kind, so virtual tables
                // stay virtual.
                if (existingProvider.TableManager is ReflectedTableManager)
                {
                    tableMgr = ReflectedTableManager;
                }
                else
                {
                    tableMgr = VirtualTableManager;
                }

                TableDef newTableDef = new TableDef(tableDef, tableMgr);
                tableMgr.AddToCache(type, newTableDef);
                IDatabaseObjectProvider<IDatabaseObject> newProvider = existingProvider.Copy(this, tableMgr);
                AddObjectProvider(type, newProvider);
                // The versioning type has no randomizer registered, so it is taken as
                // SchemaVersionInfos instead of asking toCopy for one.
                if (type.DataType == typeof(SchemaVersionInfo))
                {
                    SchemaVersionInfos = newProvider as ISchemaVersionInfoProvider;
                }
                else
                {
                    ObjectRandomizers.Add(type, toCopy.GetObjectRandomizer(type).Copy(this));
                }
                _CachedTableDefs[type] = newTableDef;
                TypesCache[newTableDef.Name] = type;
                if (!string.IsNullOrEmpty(newTableDef.FriendlyName))
                {
                    _CachedFriendlyNameTypes.Add(newTableDef.FriendlyName, type);
                }
            }

            ListFactory = toCopy.ListFactory.Copy() as IDatabaseListFactory;
            ListFactory.Database = this;

            if (toCopy != null)
            {
                InheritingAssembly = toCopy.InheritingAssembly;
                // The entries are the same serializer instances toCopy created, each one built
                // with toCopy and one of its providers.
                Serializers = new Dictionary<DatabaseObjectSerializerIndex, IDatabaseObjectSerializer<IDatabaseObject>>(toCopy.Serializers);
            }

            if (Connection != null)
            {
                Randomizer = new Random(Connection.GetHashCode() ^ DateTime.Now.GetHashCode());
                if (Connection.Connected)
                {
                    if (TargetVersions.Count() > 0)
                    {
                        // if versioning is required on this schema object
                        if (SchemaVersionInfos == null)
                        {
                            // only create the versioning provider if the copied providers did not already include one
                            SchemaVersionInfos = new DatabaseSchemaVersionInfoProvider(this, Connection);
                            AddObjectProvider(typeof(SchemaVersionInfo), SchemaVersionInfos);
                        }

                        HasVersioning = true;
                        foreach (string schema in TargetVersions.Keys)
                        {
                            TargetVersions[schema].Schema = schema;
                            GetCurrentVersion(schema);
                        }
                    }
                }
                else
                {
                    throw new NoIDatabaseConnectionException();
                }
            }
            else
            {
                Randomizer = new Random(GetHashCode() ^ DateTime.Now.GetHashCode());
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Pulls back a description of all of the tables on the schema as objects representing
        /// simplifications of their SQL-CLI definitions. These do not include actual database
        /// records.
        /// </summary>
        /// <returns></returns>
        public Schema SchemaInfo()
        {
            List<TableDef> tables = new List<TableDef>();
            List<ForeignKeyColumn> fcols = new List<ForeignKeyColumn>();
         
            foreach (DbTypeInfo type in ObjectProviders.Keys)
            {
                IDatabaseObjectProvider<IDatabaseObject> provider = GetObjectProvider(type);
                TableDef tableDef = GetTableDef(type);
                // Keys are collected from every table's list, so a key mirrored into its parent's
                // list appears once for each side.
                tables.Add(tableDef);
                foreach (ForeignKeyColumn parentKey in tableDef.ForeignKeyColumns)
                {
                    fcols.Add(parentKey);
                }
            }

            return new Schema(tables, fcols);
        }

        /// <summary>
        /// Returns the resource as a UTF8 encoded string.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <returns></returns>
        private string ReadEmbeddedSqlFile(string resourceName)
        {
            string fileText = string.Empty;
            // Names come from GetManifestResourceNames. StreamReader uses a byte-order mark if
            // present and reads UTF-8 otherwise.
            using (Stream stream = InheritingAssembly.GetManifestResourceStream(resourceName))
            {
                using (StreamReader sr = new StreamReader(stream))
                {
                    fileText = sr.ReadToEnd();
                }
            }

            return fileText;
        }

        /// <summary>
        /// Returns a collection of strings representing paths to all of the resources contained
        /// within the assembly that have the component .SQL
        /// </summary>
        /// <returns></returns>
        private IEnumerable<string> GetAllEmbeddedSqlFiles()
        {
            // The ".sql" suffix is matched without case; a name of four characters or fewer is
            // skipped.
            return InheritingAssembly.GetManifestResourceNames().Where(item => item.Length > 4 && item.Substring(item.Length - 4).ToUpper() == ".SQL");
        }

        /// <summary>
        /// Breaks the given SQL file into a List of strings containing an executable unit of SQL
        /// for each command.
        /// </summary>
        /// <param name="sqlFile"></param>
        /// <returns></returns>
        private IEnumerable<string> SplitEmbeddedSqlCommands(string sqlFile)
        {
            List<string> returnList = new List<string>();
            // Splitting on '\n' and trimming only spaces leaves tabs and any trailing '\r' in
            // place. The delimiter test still works because it compares only the start of a line.
            string[] sqlLines = sqlFile.Split(new char[] { '\n' });
            string curCommand = string.Empty;
            foreach (string line in sqlLines)
            {
                string trimmedLine = line.TrimStart(' ').TrimEnd(' ');

                // Only lines that start with "--" are dropped; a comment after code on the same
                // line is kept.
                if (trimmedLine.Length >= 2 && trimmedLine.Substring(0, 2) == "--")
                {
                    // this is a comment, ignore it!
                    continue;
                }

                // Any line starting with the delimiter, compared without case, ends the current
                // command, and the rest of that line is dropped. Two delimiter lines in a row
                // yield an empty command.
                if (trimmedLine.Length >= Connection.DDLWriter.StatementDelimiter.Length && trimmedLine.Substring(0, Connection.DDLWriter.StatementDelimiter.Length).ToUpper() == Connection.DDLWriter.StatementDelimiter.ToUpper())
                {
                    returnList.Add(curCommand);
                    curCommand = string.Empty;
                    continue;
                }

                curCommand += (trimmedLine + "\n");
            }

            // Text after the last delimiter still forms a command. E.g. with delimiter D,
            // "A\nD\nB\n" gives "A\n" and "B\n\n"; the extra break comes from the empty last line.
            if (!string.IsNullOrEmpty(curCommand))
            {
                returnList.Add(curCommand);
            }

            return returnList;
        }

        /// <summary>
        /// Private helper function used to recursively build up the tree of parent/child
        /// relationships in the tree.
        /// </summary>
        private void BuildSchemaTree(IDatabaseObjectProvider<IDatabaseObject> current,
            Graph<IDatabaseObjectProvider<IDatabaseObject>> graph, List<string> includedTables)
        {
            // includedTables stops a table from being visited twice, which also ends the recursion
            // on foreign-key cycles.
            if (current != null && !includedTables.Contains(current.Table.Name))
            {
                graph.AddVertex(current);
                if (!includedTables.Contains(current.Table.Name))
                {
                    includedTables.Add(current.Table.Name);
                    if (current.Table.ForeignKeyColumns != null && current.Table.ForeignKeyColumns.Count() > 0)
                    {
                        foreach (ForeignKeyColumn column in current.Table.ForeignKeyColumns)
                        {
                            // Tables hold keys from both sides. Only keys where this table is the
                            // child add edges, so each link is added once, from the child's side.
                            if (column.ChildTableName == current.Table.Name)
                            {
                                // A self-referencing key becomes a loop edge on the vertex.
                                if (column.ChildTableName == column.ParentTableName)
                                {
                                    // recursive!
                                    graph.AddEdge(current, current);
                                    continue;
                                }

                                // The parent lookup is limited to registered types; an unknown
                                // parent table throws SchemaObjectTypeNotFoundException.
                                DbTypeInfo parentType = GetTypeFromTableName(column.ParentTableName, RegisteredObjectTypes);
                                if (parentType != null)
                                {
                                    IDatabaseObjectProvider<IDatabaseObject> parentProvider = GetObjectProvider(parentType);
                                    if (parentProvider != null)
                                    {
                                        if (!includedTables.Contains(column.ParentTableName))
                                        {
                                            // The parent is built first so that its vertex exists
                                            // before the edge below is added.
                                            BuildSchemaTree(parentProvider, graph, includedTables);
                                        }

                                        // Edges run from parent to child. When two tables
                                        // reference each other and one direction is already
                                        // present, no reverse edge is added, so the pair never
                                        // forms a two-vertex cycle.
                                        if (!graph.ContainsEdge(current, parentProvider) &&
                                            !graph.ContainsEdge(parentProvider, current))
                                        {
                                            graph.AddEdge(parentProvider, current);
                                        }
                                    }
                                    else
                                    {
                                        throw new SchemaObjectProviderNotFoundException(parentType);
                                    }
                                }
                                else
                                {
                                    throw new SchemaObjectTypeNotFoundException(column.ParentTableName);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a traversable Graph which indicates the parent/child relationships in this
        /// database, based on the foreign key references.
        /// </summary>
        /// <returns></returns>
        protected Graph<IDatabaseObjectProvider<IDatabaseObject>> GetSchemaTree()
        {
            var tree = new Graph<IDatabaseObjectProvider<IDatabaseObject>>();

            List<string> includedTables = new List<string>();
            // Every provider starts a walk; providers already reached through a child are skipped
            // by includedTables.
            foreach (IDatabaseObjectProvider<IDatabaseObject> prov in GetAllProviders())
            {
                BuildSchemaTree(prov, tree, includedTables);
            }

            return tree;
        }

        /// <summary>
        /// Returns a list of all providers in the order that the data needs to be inserted into
        /// the database for data to be imported.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IDatabaseObjectProvider<IDatabaseObject>> GetProvidersInInsertOrder()
        {
            // Builds one ordering from all paths of the foreign-key graph, with each provider
            // placed ahead of every provider that follows it on some path. Edges run from parent
            // to child, so parents come first.
            List<IDatabaseObjectProvider<IDatabaseObject>> returnList = new List<IDatabaseObjectProvider<IDatabaseObject>>();

            // A fresh graph is built on every call instead of using the cached SchemaGraph, so
            // providers registered after SchemaGraph was first read are included.
            Graph<IDatabaseObjectProvider<IDatabaseObject>> tree = GetSchemaTree();

            if (tree != null)
            {
                IEnumerable<Graph<IDatabaseObjectProvider<IDatabaseObject>>> components = tree.GetConnectedComponents();
                List<Sequence<IDatabaseObjectProvider<IDatabaseObject>>> allPaths = new List<Sequence<IDatabaseObjectProvider<IDatabaseObject>>>();

                foreach (var component in components)
                {
                    allPaths.AddRange(component.ComputeAllPaths());
                }

                IList<IDatabaseObjectProvider<IDatabaseObject>> globalList = new List<IDatabaseObjectProvider<IDatabaseObject>>();
                
                foreach (var path in allPaths)
                {
                    List<IDatabaseObjectProvider<IDatabaseObject>> localList = new List<IDatabaseObjectProvider<IDatabaseObject>>();
                    // Walking the path backwards and skipping repeats keeps only the last
                    // occurrence of each provider, and Reverse below restores path order. E.g. the
                    // path A, B, A, C becomes B, A, C.
                    var localPath = path.ToList();
                    for (int i = localPath.Count() - 1; i >= 0; i--)
                    {
                        var curVertex = localPath.ElementAt(i);
                        if (!localList.Contains(curVertex))
                        {
                            localList.Add(curVertex);
                        }
                    }

                    localList.Reverse();

                    for (int i = 0; i < localList.Count(); i++)
                    {
                        var newItem = localList[i];

                        // A provider already placed by an earlier path keeps its position; later
                        // paths only place new providers around it.
                        if (!globalList.Contains(newItem))
                        {
                            // The last provider of a path has nothing after it that it must
                            // precede, so it is appended.
                            if (i == localList.Count() - 1)
                            {
                                globalList.Add(newItem);
                            }
                            else
                            {
                                // A new provider is inserted before the earliest-placed provider
                                // that follows it on the same path. E.g. with global [C] and path
                                // A, B, C: A goes to index 0, giving [A, C], then B goes before C
                                // at index 1, giving [A, B, C]. When no later provider has been
                                // placed yet, globalIndex stays at Count and Insert appends.
                                int globalIndex = globalList.Count();
                                for (int j = i + 1; j < localList.Count(); j++)
                                {
                                    var futureItem = localList[j];
                                    var futureIndex = globalList.IndexOf(futureItem);
                                    if (futureIndex >= 0 && futureIndex < globalIndex)
                                    {
                                        globalIndex = futureIndex;
                                    }
                                }

                                if (globalIndex == -1)
                                {
                                    globalList.Add(newItem);
                                }
                                else
                                {
                                    globalList.Insert(globalIndex, newItem);
                                }
                            }

                        }
                    }
                }

                for (int i = globalList.Count() - 1; i >= 0; i--)
                {
                    var vertex = globalList.ElementAt(i);
                    if (!returnList.Contains(vertex))
                    {
                        returnList.Add(vertex);
                    }
                }

                returnList.Reverse();
            }

            return returnList;
        }

        /// <summary>
        /// Gets a listing of child providers and the referential columns that they refer to.
        /// </summary>
        /// <returns></returns>
        public Dictionary<ColumnDef, IDatabaseObjectProvider<IDatabaseObject>> GetChildProviders(IDatabaseObject obj)
        {
            return GetChildProviders(obj.ExtendedTypeInfo);
        }

        /// <summary>
        /// Returns a dictionary of ColumnDef/IDatabaseObjectProvider pairs, where the ColumnDef
        /// is the container column linking the object provider to the type object for any table
        /// which contains a referential link to the table of which the object is a member. Only
        /// foreign keys with a parent container column are included.
        /// </summary>
        /// <returns></returns>
        public Dictionary<ColumnDef, IDatabaseObjectProvider<IDatabaseObject>> GetChildProviders(DbTypeInfo type)
        {
            var returnDict = new Dictionary<ColumnDef, IDatabaseObjectProvider<IDatabaseObject>>();

            IDatabaseObjectProvider<IDatabaseObject> objectProv = GetObjectProvider(type);
            if (objectProv != null && objectProv.Table != null && objectProv.Table.ForeignKeyColumns.Count() > 0)
            {
                foreach (ForeignKeyColumn column in objectProv.Table.ForeignKeyColumns)
                {
                    // if this foreign key is referencing the object provider passed in
                    if (column.ParentOwner == objectProv.Table.Owner && column.ParentTableName == objectProv.Table.Name && !string.IsNullOrEmpty(column.ParentContainerColumn))
                    {
                        ColumnDef containerColumn = objectProv.Table.GetColumn(column.ParentContainerColumn);

                        var childProv = GetObjectProvider(column.ChildTableName);
                        if (childProv == null)
                        {
                            throw new SchemaException(string.Format("Invalid table name for foreign key: {0}", column.ChildTableName));
                        }

                        returnDict.Add(containerColumn, childProv);
                    }

                }
            }

            return returnDict;
        }

        private IEnumerable<IDatabaseObject> GetObjectsWithParent(IEnumerable<IDatabaseObject> objects, IDatabaseObject parent)
        {
            List<IDatabaseObject> retVal = new List<IDatabaseObject>();

            if (objects != null && objects.Count() > 0)
            {
                foreach (IDatabaseObject obj in objects)
                {
                    TableDef childTableDef = GetTableDef(obj.ExtendedTypeInfo);
                    foreach (ColumnDef col in childTableDef.GetForeignKeyChildColumns())
                    {
                        object objValue = childTableDef.TableManager.GetProperty(obj.ExtendedTypeInfo, col).GetValue(obj, false);
                        if (objValue is IDatabaseObject)
                        {
                            // == on object compares references, so only the very instance passed
                            // as parent matches, not an equal copy.
                            if (objValue == parent)
                            {
                                retVal.Add(obj);
                            }
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Recursive method; depending on the search mode, expand an object graph by searching
        /// for related parents or children.
        /// </summary>
        /// <param name="obj"></param>
        private void ExpandObjectGraph(IDatabaseObject obj, Graph<IDatabaseObject> graph, ObjectGraphSearchType searchType, IEnumerable<IDatabaseObject> objectsToInclude)
        {
            IDatabaseObjectProvider<IDatabaseObject> prov = GetObjectProvider(obj.ExtendedTypeInfo);
            TableDef tableDef = prov.Table;

            if (searchType == ObjectGraphSearchType.SearchForReferencingObjects)
            {
                // we're searching downwards, populating
                // all the objects that we reference
                foreach (ForeignKeyColumn fkCol in prov.Table.ForeignKeyColumns)
                {
                    // Only keys where this table is the parent, which are the mirrored entries,
                    // lead to referencing rows.
                    if (fkCol.ParentOwner == tableDef.Owner && fkCol.ParentTableName == tableDef.Name)
                    {
                        DbTypeInfo curType = GetTypeFromTableName(fkCol.ChildTableName);
                        if (curType == null)
                        {
                            throw new SchemaObjectTypeNotFoundException(fkCol.ChildTableName);
                        }

                        IDatabaseObjectProvider<IDatabaseObject> childProv = GetObjectProvider(curType);
                        Type objType = string.IsNullOrEmpty(fkCol.ParentContainerColumn) ? prov.ExtendedTypeInfo.DataType : null;

                        var referencingObjects = childProv.GetAll(obj, false, objType);
                        if (referencingObjects == null)
                        {
                            referencingObjects = new List<IDatabaseObject>();
                        }
                        if (objectsToInclude != null)
                        {
                            // In-memory objects from the requested set that point at obj are
                            // added, so children not yet read back from the database still appear.
                            referencingObjects = referencingObjects.Union(GetObjectsWithParent(objectsToInclude, obj));
                        }

                        if (referencingObjects != null && referencingObjects.Count() > 0)
                        {
                            foreach (IDatabaseObject referencingObj in referencingObjects)
                            {
                                if (referencingObj != null)
                                {
                                    // A vertex already in the graph has been expanded, so only the
                                    // edge is added; this is what ends the recursion on cycles.
                                    // Edges run from the referencing object to obj.
                                    if (graph.ContainsVertex(referencingObj))
                                    {
                                        if (!graph.ContainsEdge(referencingObj, obj))
                                        {
                                            // we've already searched this vertex; just link it to the current vertex
                                            graph.AddEdge(referencingObj, obj);
                                        }
                                    }
                                    else
                                    {
                                        // we've found a new object. Search it recursively
                                        graph.AddVertex(referencingObj);
                                        graph.AddEdge(referencingObj, obj);
                                        ExpandObjectGraph(referencingObj, graph, searchType, objectsToInclude);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (searchType == ObjectGraphSearchType.SearchForReferencedObjects)
            {
                // we're searching upwards, populating all the objects
                // that are referenced by the table we have

                IEnumerable<ColumnDef> columns = prov.Table.GetForeignKeyChildColumns();
                if (columns != null && columns.Count() > 0)
                {
                    foreach (ColumnDef col in columns)
                    {
                        IPropertyInfo prop = prov.TableManager.GetProperty(obj, col);
                        var parentObjects = prov.GetChildObjects(obj, col);
                        if (parentObjects != null && parentObjects.Count() > 0)
                        {
                            foreach (IDatabaseObject parentObj in parentObjects)
                            {
                                if (parentObj != null)
                                {
                                    // Edges here run from the referenced object to obj. A known
                                    // vertex is only linked, not searched again.
                                    if (graph.ContainsVertex(parentObj))
                                    {
                                        if (!graph.ContainsEdge(parentObj, obj))
                                        {
                                            // we've already searched this vertex; just link it to the current vertex
                                            graph.AddEdge(parentObj, obj);
                                        }
                                    }
                                    else
                                    {
                                        // we've found a new object. Search it recursively
                                        graph.AddVertex(parentObj);
                                        graph.AddEdge(parentObj, obj);
                                        ExpandObjectGraph(parentObj, graph, searchType, objectsToInclude);
                                    }
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Returns an IEnumerable collection of all IDatabaseObjects that are reachable via the
        /// targetted search mode. SearchForReferencingObjects is used to get all referring
        /// objects from the object provider that this object belongs to - i.e. the table that
        /// references this object in the database. SearchForReferencedObjects is used to get all
        /// the referenced objects - i.e. the dependent tables that this object depends on for its
        /// completeness. Internally uses ExpandObjectGraph to recursively search the database
        /// for the required objects.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="searchType"></param>
        /// <returns></returns>
        public Graph<IDatabaseObject> GetObjectGraph(IDatabaseObject obj, ObjectGraphSearchType searchType)
        {
            Graph<IDatabaseObject> returnGraph = new Graph<IDatabaseObject>();
            if (obj != null)
            {
                returnGraph.AddVertex(obj);
                ExpandObjectGraph(obj, returnGraph, searchType, null);
            }

            return returnGraph;
        }

        /// <summary>
        /// Returns an IEnumerable collection of all IDatabaseObjects that are reachable via the
        /// targetted search mode. SearchForReferencingObjects is used to get all referring
        /// objects from the object provider that this object belongs to - i.e. the table that
        /// references this object in the database. SearchForReferencedObjects is used to get all
        /// the referenced objects - i.e. the dependent tables that this object depends on for its
        /// completeness. Internally uses ExpandObjectGraph to recursively search the database
        /// for the required objects.
        /// </summary>
        /// <param name="objects"></param>
        /// <param name="searchType"></param>
        /// <returns></returns>
        public Graph<IDatabaseObject> GetObjectGraph(IEnumerable<IDatabaseObject> objects, ObjectGraphSearchType searchType)
        {
            Graph<IDatabaseObject> returnGraph = new Graph<IDatabaseObject>();
            if (objects != null && objects.Count() > 0)
            {
                foreach (IDatabaseObject obj in objects)
                {
                    returnGraph.AddVertex(obj);
                    // The whole list is passed as objectsToInclude, so in-memory links among the
                    // given objects are followed too.
                    ExpandObjectGraph(obj, returnGraph, searchType, objects);
                }
            }

            return returnGraph;
        }

        /// <summary>
        /// Returns the TableDef corresponding to a given object. Basically an alias for
        /// GetTableDef(obj.ExtendedTypeInfo).
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="cacheOnly"></param>
        /// <returns></returns>
        public TableDef GetTableDef(IDatabaseObject obj, bool cacheOnly = false)
        {
            return GetTableDef(obj.ExtendedTypeInfo, cacheOnly);
        }

        /// <summary>
        /// Returns a schema object definition for a particular type. Cached in the database for
        /// efficiency. If this is the first time the table has been requested, will search
        /// through the table managers which represent different sources for the
        /// TableDef - via .NET Reflection or from manually defined code in an implementing layer
        /// (vTables).
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public TableDef GetTableDef(DbTypeInfo type, bool cacheOnly = false)
        {
            lock (_CachedTableDefsLock)
            {
                // The lock guards the cache across threads. A null result is not cached, so the
                // next call searches again.
                if (_CachedTableDefs.ContainsKey(type))
                {
                    return _CachedTableDefs[type];
                }

                TableDef retDef = null;
                // The first manager that knows the type wins.
                foreach (ITableManager mgr in TableManagers)
                {
                    retDef = mgr.GetTableDef(type, cacheOnly);
                    if (retDef != null)
                    {
                        break;
                    }
                }

                if (retDef != null)
                {
                    if (!_CachedTableDefs.ContainsKey(type))
                    {
                        _CachedTableDefs.Add(type, retDef);
                    }

                    return retDef;
                }

                return null;
            }
        }

        /// <summary>
        /// Returns information about a given .NET type (via DbTypeInfo) based on its database
        /// representation in the form of a string representing the table (or frequently
        /// synonomously, virtual table or type) name. If the type has not already been resolved
        /// by the database layer, will search the registered objects in the database layer for
        /// those that are valid ('resolvable') in the underlying database schema and return the
        /// first match that implies the table name. If no match is found, returns null.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public DbTypeInfo GetTypeFromTableName(string tableName, IEnumerable<DbTypeInfo> existingTypes = null)
        {
            lock (TypesCacheLock)
            {
                if (existingTypes == null)
                {
                    existingTypes = new List<DbTypeInfo>();
                }

                // A cached type is returned only when no filter is given or the filter contains
                // it; otherwise the managers are asked with the filter.
                if (TypesCache.ContainsKey(tableName))
                {
                    if (existingTypes.Count() == 0 || existingTypes.Contains(TypesCache[tableName]))
                    {
                        return TypesCache[tableName];
                    }
                }

                DbTypeInfo retType = null;
                foreach (ITableManager mgr in TableManagers)
                {
                    retType = mgr.GetTypeFromTableName(tableName, existingTypes);
                    if (retType != null)
                    {
                        break;
                    }
                }

                if (retType != null)
                {
                    TypesCache.TryAdd(tableName, retType);
                    return retType;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets a type from the friendly name attribute of the DatabaseColumnSerializable
        /// database column and a table manager from that. Generally this only works if all
        /// column properties have friendly names, or at least there's only one per table. Only
        /// properties with friendly names are considered for equivalence.
        /// </summary>
        /// <param name="friendlyName"></param>
        /// <returns></returns>
        public DbTypeInfo GetTypeFromFriendlyName(string friendlyName)
        { 
            lock (_CachedFriendlyNameTypesLock)
            {
                // Only hits are cached, so an unknown name is searched again on every call.
                if (_CachedFriendlyNameTypes.ContainsKey(friendlyName))
                {
                    return _CachedFriendlyNameTypes[friendlyName];
                }

                DbTypeInfo retType = null;
                foreach (ITableManager mgr in TableManagers)
                {
                    retType = mgr.GetTypeFromFriendlyName(friendlyName);
                    if (retType != null)
                    {
                        break;
                    }
                }

                if (retType != null)
                {
                    _CachedFriendlyNameTypes.Add(friendlyName, retType);
                    return retType;
                }

                return null;
            }
        }

        /// <summary>
        /// Converts a List that contains objects of mixed types into a Dictionary where each
        /// object in the list has been distributed to correspond to a list of objects of the same
        /// type (i.e. the same IDatabaseObjectProvider).
        /// </summary>
        /// <param name="objects"></param>
        /// <returns></returns>
        public Dictionary<IDatabaseObjectProvider<IDatabaseObject>, List<IDatabaseObject>> GroupObjectsByProvider(IEnumerable<IDatabaseObject> objects)
        {
            Dictionary<IDatabaseObjectProvider<IDatabaseObject>, List<IDatabaseObject>> returnDict
                = new Dictionary<IDatabaseObjectProvider<IDatabaseObject>, List<IDatabaseObject>>();

            if (objects != null && objects.Count() > 0)
            {
                foreach (IDatabaseObject o in objects)
                {
                    // Each object's provider must be registered, or GetObjectProvider throws.
                    // Within a group, objects keep their input order.
                    IDatabaseObjectProvider<IDatabaseObject> prov = GetObjectProvider(o.ExtendedTypeInfo);
                    if (returnDict.ContainsKey(prov))
                    {
                        returnDict[prov].Add(o);
                    }
                    else
                    {
                        List<IDatabaseObject> list = new List<IDatabaseObject>() { o };
                        returnDict.Add(prov, list);
                    }
                }
            }

            return returnDict;
        }

        /// <summary>
        /// Gets a collection containing all the data stored in every table on this schema.
        /// Returns an instance of a collection defined by the schema implementation.
        /// </summary>
        /// <param name="loadChildObjects"></param>
        /// <param name="preferredReturnListType"></param>
        /// <returns></returns>
        public IEnumerable<IDatabaseObject> GetAll(bool loadChildObjects = false, Type preferredReturnListType = null)
        {
            IEnumerable<IDatabaseObject> retVal = ListFactory.Create<IDatabaseObject>(preferredReturnListType);
            foreach (IDatabaseObjectProvider<IDatabaseObject> prov in GetAllProviders())
            {
                var subVals = prov.GetAll(loadChildObjects);
                if (subVals != null)
                {
                    foreach (IDatabaseObject subVal in subVals)
                    {
                        ListFactory.AddToList(retVal, subVal);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Defines how to construct a task to asynchronously achieve the same thing as GetAll.
        /// </summary>
        /// <param name="loadChildObjects"></param>
        /// <param name="preferredReturnListType"></param>
        /// <returns></returns>
        public async Task<IEnumerable<IDatabaseObject>> GetAllAsync(bool loadChildObjects = false, Type preferredReturnListType = null)
        {
            // Runs the synchronous GetAll on a pool thread, with no cancellation.
            return await Task.Run<IEnumerable<IDatabaseObject>>(() =>
            {
                return GetAll(loadChildObjects, preferredReturnListType);
            });
        }

        /// <summary>
        /// Inserts the class into the database along with any child objects. Foreign Keys which
        /// are constrained to point to this item in a given column have that item set, so that
        /// anything pointing to this object can do so in the database. Runs exclusively within a
        /// database transaction for the length of time it takes to insert.
        /// </summary>
        /// <param name="listObjects"></param>
        /// <returns></returns>
        public bool Insert(IEnumerable<IDatabaseObject> listObjects, bool verifyInsert = false)
        {
            bool result = true;
            Dictionary<IDatabaseObjectProvider<IDatabaseObject>, List<IDatabaseObject>> groupedObjects = GroupObjectsByProvider(listObjects);
            var sortedProviders = GetProvidersInInsertOrder();

            // All providers insert inside one transaction, parents before children.
            Connection.BeginTransaction(true);

            foreach (var prov in sortedProviders)
            {
                if (groupedObjects.ContainsKey(prov))
                {
                    // The override is on only around this call.
                    prov.OverrideHardcodeLimit = true;
                    // A provider counts as failed when fewer objects are inserted than it was
                    // given. Later providers are still attempted, but the transaction is rolled
                    // back.
                    result &= (prov.Insert(groupedObjects[prov], false, true, true) == groupedObjects[prov].Count());
                    prov.OverrideHardcodeLimit = false;
                }
            }

            if (result)
            {
                if (verifyInsert)
                {
                    foreach (IDatabaseObject obj in listObjects)
                    {
                        IDatabaseObjectProvider<IDatabaseObject> prov = GetObjectProvider(obj.ExtendedTypeInfo);
                        IDatabaseObject returnObj = null;
                        // Each object is read back by id or by index, depending on the provider,
                        // and compared member by member. One mismatch rolls back every insert.
                        returnObj = prov.IsIndexableByIdOnly ? prov.Get(obj.Id) : prov.Get(obj.Index);

                        if (!obj.MemberwiseEquals(returnObj, true))
                        {
                            result = false;
                            break;
                        }
                    }

                    if (result)
                    {
                        Connection.CommitTransaction();
                    }
                    else if (Connection.HasTransaction)
                    {
                        Connection.RollbackTransaction();
                    }
                }
                else
                {
                    // saves verification query
                    Connection.CommitTransaction();
                }
            }
            else if (Connection.HasTransaction)
            {
                Connection.RollbackTransaction();
            }

            return result;
        }

        /// <summary>
        /// Defines how to construct a task to asynchronously achieve the same thing as Insert(IEnumerable<IDatabaseObject>, bool).
        /// </summary>
        /// <param name="listObjects"></param>
        /// <returns></returns>
        public async Task<bool> InsertAsync(IEnumerable<IDatabaseObject> listObjects, bool verifyInsert = false)
        {
            return await Task.Run<bool>(() =>
            {
                return Insert(listObjects, verifyInsert);
            });
        }

        /// <summary>
        /// Clones this database layer to a new file. Connection to the new file is passed via the
        /// ConnectionParams object passed in to the method. The schema is created in the target
        /// database, and the objects passed in are inserted together with every object that
        /// references them or is referenced by them.
        /// </summary>
        /// <param name="otherConnectionParams"></param>
        public bool Export(ConnectionParams otherConnectionParams, IEnumerable<IDatabaseObject> objects)
        {
            using (IDatabaseConnection newConn = DatabaseConnectionFactory.Create(otherConnectionParams, Connection.Log))
            {
                // CreateNewOf builds a layer of the same type on the new connection, so the target
                // has the same providers and schema.
                IDatabase newSchema = ReflectionHelper.CreateNewOf(this, newConn) as IDatabase;
                if (newSchema == null)
                {
                    throw new DatabaseLayerException("Could not create new database!");
                }

                if (newSchema.CreateSchema())
                {
                    List<IDatabaseObject> toInsert = new List<IDatabaseObject>();
                    foreach (IDatabaseObject o in objects)
                    {
                        // Each object brings along everything that references it and everything it
                        // references, so rows linked to it by foreign keys are exported with it.
                        if (!toInsert.Contains(o))
                        {
                            foreach (IDatabaseObject referencingObj in GetObjectGraph(o, ObjectGraphSearchType.SearchForReferencingObjects).GetVertices())
                            {
                                if (!toInsert.Contains(referencingObj))
                                {
                                    toInsert.Add(referencingObj);
                                }
                            }

                            foreach (IDatabaseObject referencedObj in GetObjectGraph(o, ObjectGraphSearchType.SearchForReferencedObjects).GetVertices())
                            {
                                if (!toInsert.Contains(referencedObj))
                                {
                                    toInsert.Add(referencedObj);
                                }
                            }
                        }
                    }

                    // Insert orders the set by foreign keys itself, so the order of toInsert does
                    // not matter.
                    return newSchema.Insert(toInsert);
                }

                return false;
            }
        }

        /// <summary>
        /// Defines how to construct a task to asynchronously achieve the same thing as Export(ConnectionParams, IEnumerable<IDatabaseObject>).
        /// </summary>
        /// <param name="otherConnectionParams"></param>
        /// <param name="objects"></param>
        /// <returns></returns>
        public async Task<bool> ExportAsync(ConnectionParams otherConnectionParams, IEnumerable<IDatabaseObject> objects)
        {
            return await Task.Run<bool>(() =>
            {
                return Export(otherConnectionParams, objects);
            });
        }

        /// <summary>
        /// Imports every record from a target database into the current database, failing if the
        /// target database is not conformant on the Object Providers in the local and target
        /// databases (e.g. this method will not work if one database has a table that the other
        /// database does not have defined).
        /// </summary>
        /// <returns></returns>
        public bool Import(ConnectionParams otherConnectionParams)
        {
            // ImportLock lets only one import run at a time on this instance.
            lock (ImportLock)
            {
                // initially, back up the other database
                // so that we have it for reference in case of failure

                // the newSchema and oldSchema have different versions;
                // this is only the backup

                ConnectionParams newConnParams = otherConnectionParams.Copy() as ConnectionParams;
                // The source is backed up first and the import reads from the backup. Any version
                // upgrade below therefore changes the copy, and the source database is left as it
                // was.
                using (IDatabaseConnection originalDbConn = DatabaseConnectionFactory.Create(otherConnectionParams, Connection.Log))
                {
                    // Backup returns the name used as the database of the copy. An empty result
                    // means no copy exists, and the import stops with false.
                    newConnParams.Database = originalDbConn.Backup();
                    if (string.IsNullOrEmpty(newConnParams.Database))
                    {
                        return false;
                    }
                }

                // now, import from the new database

                // as there may be versioning issues in the imported database (i.e.
                // the user has attempted to import a database from a previous version of
                // a Schema)

                using (IDatabaseConnection newConn = DatabaseConnectionFactory.Create(newConnParams, Connection.Log))
                {
                    IDatabase otherSchema = ReflectionHelper.CreateNewOf(this, newConn) as IDatabase;
                    if (otherSchema == null)
                    {
                        throw new DatabaseLayerException("Could not create new database!");
                    }

                    List<string> compatibilityMessages = new List<string>();
                    // The import goes ahead when the copy is unversioned or its check against this
                    // database's TargetVersions passes. isBackup is true because the copy is
                    // itself a backup and needs no further one. The check may upgrade the copy's
                    // schema before anything is read from it.
                    if (!otherSchema.HasVersioning || otherSchema.HasVersioning && otherSchema.VersionCheck(TargetVersions, true, out compatibilityMessages))
                    {
                        // GetAll(true) loads child objects too. Grouping is done by this database,
                        // so the groups are keyed by this database's providers and can be matched
                        // against sortedProviders below.
                        Dictionary<IDatabaseObjectProvider<IDatabaseObject>, List<IDatabaseObject>> groupedObjects = GroupObjectsByProvider(otherSchema.GetAll(true));

                        #region First, calculate all ID offsets that are required

                        Dictionary<DbTypeInfo, int> translations = new Dictionary<DbTypeInfo, int>();
                        foreach (IDatabaseObjectProvider<IDatabaseObject> prov in groupedObjects.Keys)
                        {
                            // The offset per type is one less than the local next id. E.g. a next
                            // id of 42 gives 41, so imported ids 1, 2, 3 become 42, 43, 44.
                            int baseID = prov.GetNextId() - 1;
                            translations.Add(prov.ExtendedTypeInfo, baseID);
                        }

                        List<IDatabaseObject> translatedObjects = new List<IDatabaseObject>();
                        var sortedProviders = GetProvidersInInsertOrder();

                        foreach (IDatabaseObjectProvider<IDatabaseObject> prov in sortedProviders)
                        {
                            // The versioning table is skipped; this database keeps its own version
                            // rows.
                            if (!(prov is ISchemaVersionInfoProvider) && groupedObjects.ContainsKey(prov))
                            {
                                foreach (IDatabaseObject obj in groupedObjects[prov])
                                {
                                    // The referenced-objects graph includes obj itself, so every
                                    // imported object is shifted together with everything it
                                    // points to.
                                    foreach (IDatabaseObject refObj in GetObjectGraph(obj, ObjectGraphSearchType.SearchForReferencedObjects).GetVertices())
                                    {
                                        // translatedObjects stops an object reached from several
                                        // graphs from being shifted twice; it is matched by
                                        // reference, as Equals compares ids that are being shifted.
                                        // Types with no offset, meaning no rows were imported for
                                        // them, keep their ids.
                                        if (!translatedObjects.Exists(t => ReferenceEquals(t, refObj)) && translations.ContainsKey(refObj.ExtendedTypeInfo))
                                        {
                                            refObj.Id += translations[refObj.ExtendedTypeInfo];
                                            translatedObjects.Add(refObj);
                                        }
                                    }
                                }
                            }
                        }

                        #endregion

                        #region Then insert the new objects
                        
                        // All inserts run in one transaction, parents before children, and a short
                        // count rolls back everything inserted so far.
                        Connection.BeginTransaction(true);
                        foreach (IDatabaseObjectProvider<IDatabaseObject> prov in sortedProviders)
                        {
                            // always skip adding the SchemaVersionInfo -
                            // we don't need it, and actually we are going
                            // to be supplemented by the new database's
                            // copy of the same thing.
                            if (!(prov is ISchemaVersionInfoProvider) && groupedObjects.ContainsKey(prov))
                            {
                                prov.OverrideHardcodeLimit = true;
                                if (prov.Insert(groupedObjects[prov], false, true, true) != groupedObjects[prov].Count())
                                {
                                    // The override is reset before returning, so the provider does
                                    // not keep it.
                                    prov.OverrideHardcodeLimit = false;
                                    if (Connection.HasTransaction)
                                    {
                                        Connection.RollbackTransaction();
                                    }
                                    return false;
                                }
                                prov.OverrideHardcodeLimit = false;
                            }
                        }

                        if (Connection.HasTransaction)
                        {
                            Connection.CommitTransaction();
                        }

                        return true;

                        #endregion
                    }

                    // This is reached only when the version check failed, and its messages become
                    // the exception text.
                    if (compatibilityMessages != null && compatibilityMessages.Count() > 0)
                    {
                        throw new SchemaException(string.Format("Cannot import database: {0}", compatibilityMessages.ConcatenateAll("\n")));
                    }

                    throw new SchemaException("Cannot import database due to unknown versioning error");

                }
            }
        }

        /// <summary>
        /// Defines how to construct a task to asynchronously achieve the same thing as Import(ConnectionParams).
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ImportAsync(ConnectionParams otherConnectionParams)
        {
            return await Task.Run<bool>(() =>
            {
                return Import(otherConnectionParams);
            });
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Removes the temporary objects held by any temporary object providers when disposing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Temporary objects are removed only on an explicit Dispose. The finalizer path
                // skips this, because providers may already have been collected.
                if (disposing)
                {
                    foreach (IDatabaseObjectProvider<IDatabaseObject> prov in GetAllProviders())
                    {
                        if (prov is ITemporaryDatabaseObjectProvider<ITemporaryDatabaseObject>)
                        {
                            (prov as ITemporaryDatabaseObjectProvider<ITemporaryDatabaseObject>).DeleteTemporaryObjects();
                        }
                    }
                }

                // Marks the object as disposed, so a second call does nothing.
                disposedValue = true;
            }
        }

        ~DatabaseCore()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Private Definitions
        private List<DbTypeInfo> _RegisteredObjectTypes = new List<DbTypeInfo>();
        private Graph<IDatabaseObjectProvider<IDatabaseObject>> _SchemaGraph;
        private bool disposedValue;
        private Dictionary<DbTypeInfo, TableDef> _CachedTableDefs = new Dictionary<DbTypeInfo, TableDef>();
        private object _CachedTableDefsLock = new object();
        private Dictionary<string, DbTypeInfo> TypesCache = new Dictionary<string, DbTypeInfo>();
        private object TypesCacheLock = new object();
        private Dictionary<string, DbTypeInfo> _CachedFriendlyNameTypes = new Dictionary<string, DbTypeInfo>();
        private object _CachedFriendlyNameTypesLock = new object();
        private object ImportLock = new object();
        #endregion

        #region Properties

        /// <summary>
        /// Gets a reference to a dictionary of all those objects that have been registered with
        /// the current database layer, keyed off the .NET type.
        /// </summary>
        private Dictionary<DbTypeInfo, IDatabaseObjectProvider<IDatabaseObject>> ObjectProviders { get; }

        /// <summary>
        /// Gets a dictionary of Object Randomizers, keyed off the .NET type that it is an
        /// implementation of IDatabaseObject for.
        /// </summary>
        private Dictionary<DbTypeInfo, IDatabaseObjectRandomizer<IDatabaseObject>> ObjectRandomizers { get; }

        /// <summary>
        /// Gets a reference to the active connection in the database.
        /// </summary>
        protected IDatabaseConnection Connection { get; }

        /// <summary>
        /// Gets a reference to the assembly from which embedded SQL scripts can be imported.
        /// </summary>
        protected Assembly InheritingAssembly { get; }

        /// <summary>
        /// Gets a dictionary of serializers that have been instantiated on this object.
        /// </summary>
        protected Dictionary<DatabaseObjectSerializerIndex, IDatabaseObjectSerializer<IDatabaseObject>> Serializers { get; }
        #endregion

        #region Methods

        /// <summary>
        /// Looks up the current version for the specified schema. If versioning is not required,
        /// always returns null.
        /// </summary>
        /// <param name="schema"></param>
        /// <returns></returns>
        private SchemaVersionInfo GetCurrentVersion(string schema)
        {
            // Returns null while the versioning table is absent, so a new database is treated as
            // one to create, with no backup.
            if (HasVersioning && TableExists(typeof(SchemaVersionInfo)) && SchemaVersionInfos != null)
            {
                return SchemaVersionInfos.GetCurrentVersion(schema);
            }

            return null;
        }

        private bool SetCurrentVersion(SchemaVersionInfo version)
        {
            // Returns true when there is nothing to record. Otherwise the write is confirmed by
            // reading it back through CurrentVersions. version.Schema must be set, which both
            // constructors do for every target.
            return !HasVersioning || SchemaVersionInfos == null ||
                (SchemaVersionInfos.SetCurrentVersion(version.Schema, version) &&
                CurrentVersions[version.Schema] == version);
        }

        /// <summary>
        /// Registers an object provider in the schema for the given .NET type.
        /// </summary>
        protected void AddObjectProvider(Type type, IDatabaseObjectProvider<IDatabaseObject> provider)
        {
            DbTypeInfo extType = new DbTypeInfo(type);
            provider.ExtendedTypeInfo = extType;
            AddObjectProvider(extType, provider);
        }

        /// <summary>
        /// Registers the object provider of the type specified. TypeInfo should generally be an
        /// object conforming to IDatabaseObject - it should have the .NET Type property set to
        /// the same IDatabaseObject implementation, and can have no friendly name or row
        /// factories. The database representation is extracted from the IDatabaseObjectProvider
        /// passed in to the method. As it requires TypeInfo, therefore, it is expected that this
        /// function will not be used outside of the schema core code - derived classes should
        /// therefore use AddObjectProvider(Type type, IDatabaseObjectProvider<IDatabaseObject>).
        ///
        /// Additionally, in this method the referential integrity of the database is constructed.
        /// The existing data types in the database are linked by their foreign key columns, and
        /// then any foreign columns required by any hard coded data in this database schema are
        /// created and then linked accordingly.
        /// </summary>
        protected void AddObjectProvider(DbTypeInfo type, IDatabaseObjectProvider<IDatabaseObject> provider)
        {
            // Registering a provider rebuilds the foreign-key links across every provider
            // registered so far. Providers may therefore be added in any order: a reference to a
            // table that is not yet known stays pending and is resolved by a later call.
            provider.ExtendedTypeInfo = type;
            ObjectProviders.Add(type, provider);
            if (!RegisteredObjectTypes.Contains(type))
            {
                _RegisteredObjectTypes.Add(type);
            }
            
            // First pass over all providers. It fills in missing child columns on keys that point
            // at the new table, then resolves any pending parent references on each table.
            foreach (DbTypeInfo t in ObjectProviders.Keys)
            {
                IDatabaseObjectProvider<IDatabaseObject> curProv = ObjectProviders[t];
                if (curProv.Table.ForeignKeyColumns.Count() > 0)
                {
                    foreach (ForeignKeyColumn fkeyCol in curProv.Table.ForeignKeyColumns)
                    {
                        // Only keys whose child is the table just registered are completed here.
                        // Keys for other children were completed when those children were
                        // registered.
                        if (fkeyCol.ChildTableName == provider.Table.Name)
                        {
                            // A key that already names its child columns is left as it is.
                            if (fkeyCol.ChildColumns == null || fkeyCol.ChildColumns.Count() == 0)
                            {
                                string childCol = string.Empty;
                                foreach (ColumnDef c in provider.Table.PhysicalColumns)
                                {
                                    IPropertyInfo propInfo = provider.TableManager.GetProperty(provider.ExtendedTypeInfo, c);
                                    // The first pass accepts a column marked as containing parent
                                    // whose property has the parent's exact type. It also accepts
                                    // any column whose property type the parent type implements.
                                    // Two matches are ambiguous and throw, so at most one column
                                    // is picked.
                                    if ((c.IsContainingParent && propInfo.PropertyType == curProv.DatabaseObjectType) || ReflectionHelper.TypeImplements(curProv.DatabaseObjectType, propInfo.PropertyType))
                                    {
                                        if (!string.IsNullOrEmpty(childCol))
                                        {
                                            throw new SchemaException(string.Format("Ambiguous foreign key: both {0} and {1} are marked as valid containing parents", childCol, c.Name));
                                        }

                                        childCol = c.Name;
                                    }
                                }

                                // This fallback runs only when no column qualified above. It
                                // matches on property type alone, and two matches again throw; the
                                // message names [SchemaLinkHint] as the way to choose.
                                if (string.IsNullOrEmpty(childCol))
                                {
                                    // if we don't have an explicit container column set
                                    // use the property type of the object which this links to

                                    foreach (ColumnDef c in provider.Table.PhysicalColumns)
                                    {
                                        IPropertyInfo propInfo = provider.TableManager.GetProperty(provider.ExtendedTypeInfo, c);
                                        if (propInfo.PropertyType == curProv.DatabaseObjectType || ReflectionHelper.TypeImplements(curProv.DatabaseObjectType, propInfo.PropertyType))
                                        {
                                            if (!string.IsNullOrEmpty(childCol))
                                            {
                                                throw new SchemaException(string.Format("Ambiguous foreign key: both {0} and {1} is of the correct parent type but neither has been prioritised. Mark the required property using a [SchemaLinkHint] to prioritise.", childCol, c.Name));
                                            }

                                            childCol = c.Name;
                                        }
                                    }
                                }

                                // Every key that points at this table must end up with exactly one
                                // child column, or registration fails.
                                if (string.IsNullOrEmpty(childCol))
                                {
                                    throw new SchemaException(string.Format("Badly formed foreign key: cannot determine child column for key between {0} and {1}", fkeyCol.ParentTableName, fkeyCol.ChildTableName));
                                }

                                // The chosen column is written into the key object itself, which
                                // may also sit in the parent table's list.
                                fkeyCol.ChildColumns = new string[] { childCol };
                            }
                        }
                    }
                }

                if (curProv.Table.UnresolvedParentReferences.Count() > 0)
                {
                    List<ColumnDef> resolved = new List<ColumnDef>();
                    foreach (ColumnDef col in curProv.Table.UnresolvedParentReferences.Keys)
                    {
                        DbTypeInfo parentType = curProv.Table.UnresolvedParentReferences[col];
                        // cacheOnly is true, so a parent whose TableDef is not cached yet stays
                        // unresolved and is tried again on a later registration.
                        TableDef parentTableDef = GetTableDef(parentType, true);

                        if (parentTableDef != null)
                        {
                            // The generated key names exactly one parent column, so only a
                            // single-column primary key can back it.
                            if (parentTableDef.PrimaryKey.Columns.Count() == 1)
                            {
                                // The same key object is added to both the child's and the
                                // parent's list. The mirroring pass below then finds it already
                                // present and adds no copy.
                                ForeignKeyColumn fkey = new ForeignKeyColumn(parentTableDef.Owner, parentTableDef.Name, parentTableDef.PrimaryKey.Columns[0], string.Empty, curProv.Table.Owner, curProv.Table.Name, col.Name);
                                curProv.Table.ForeignKeyColumns.Add(fkey);
                                parentTableDef.ForeignKeyColumns.Add(fkey);
                                resolved.Add(col);
                            }
                            else
                            {
                                throw new SchemaException(string.Format("Table {0} either has no primary key or a multi-column primary key but a single-column foreign key reference from table {1}", parentTableDef.Name, curProv.Table.Name));
                            }
                        }
                    }

                    // Resolved columns are removed after the loop, because the dictionary cannot
                    // change while its keys are being enumerated.
                    if (resolved.Count() > 0)
                    {
                        foreach (ColumnDef col in resolved)
                        {
                            curProv.Table.UnresolvedParentReferences.Remove(col);
                        }
                    }
                }
            }

            // Second pass: each key a table holds as child is mirrored into the parent table's
            // list, unless a key with the same child owner, table and columns is already there.
            // Parent tables therefore list keys from both sides, which is why BuildSchemaTree,
            // GetChildProviders and ExpandObjectGraph check which side a key is on.
            foreach (DbTypeInfo t in ObjectProviders.Keys)
            {
                TableDef table = ObjectProviders[t].Table;
                if (table.ForeignKeyColumns.Count() > 0)
                {
                    foreach (ForeignKeyColumn fkCol in table.ForeignKeyColumns)
                    {
                        if (fkCol.ChildOwner == table.Owner && fkCol.ChildTableName == table.Name)
                        {
                            // A parent table with no resolvable type is skipped here;
                            // BuildSchemaTree throws for it later.
                            DbTypeInfo parentInfo = GetTypeFromTableName(fkCol.ParentTableName);
                            if (parentInfo != null)
                            {
                                TableDef parentTableDef = GetTableDef(parentInfo);
                                ForeignKeyColumn alreadyAdded = parentTableDef.ForeignKeyColumns.FirstOrDefault(f => f.ChildOwner == fkCol.ChildOwner && f.ChildTableName == fkCol.ChildTableName && DatabaseObjectCompare.ListsEqual(f.ChildColumns, fkCol.ChildColumns));
                                if (alreadyAdded == null)
                                {
                                    parentTableDef.ForeignKeyColumns.Add(fkCol.Copy() as ForeignKeyColumn);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers an object randomizer in the schema. This object is extracted from the
        /// IDatabaseObjectRandomizer passed in to the method. Provides a laymans way of inserting
        /// random rows into the database.
        /// </summary>
        protected void AddObjectRandomizer(Type type, IDatabaseObjectRandomizer<IDatabaseObject> randomizer)
        {
            AddObjectRandomizer(new DbTypeInfo(type), randomizer);
        }

        /// <summary>
        /// Registers an object randomizer in the schema. This object is extracted from the
        /// IDatabaseObjectRandomizer passed in to the method. Provides a laymans way of inserting
        /// random rows into the database.
        /// </summary>
        protected void AddObjectRandomizer(DbTypeInfo type, IDatabaseObjectRandomizer<IDatabaseObject> randomizer)
        {
            ObjectRandomizers.Add(type, randomizer);
        }

        /// <summary>
        /// Used to define an IDatabaseObjectProvider within a database layer. If no provider is
        /// passed in, a BaseDataObjectProvider<T> is created for the type. The provider and a
        /// randomizer for the type are registered, and the provider is returned.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="prov"></param>
        /// <returns></returns>
        protected IDatabaseObjectProvider<T> AddBaseObjectProvider<T>(IDatabaseObjectProvider<T> prov = null) where T : class, IDatabaseObject, new()
        {
            DbTypeInfo t = new DbTypeInfo(typeof(T));
            IDatabaseObjectProvider<T> returnProv = null;
            if (prov == null)
            {
                returnProv = new BaseDataObjectProvider<T>(this, Connection, t);
            }
            else
            {
                returnProv = prov;
            }
            AddObjectProvider(t, returnProv);
            AddObjectRandomizer(t, new DatabaseObjectRandomizer<T>(this));
            return returnProv;
        }
            
        /// <summary>
        /// used by implementing classes to create vTables
        /// </summary>
        public IDatabaseObjectProvider<IVirtualDatabaseObject> AddVirtualObjectProvider(DbTypeInfo virtualType)
        {
            IDatabaseObjectProvider<IVirtualDatabaseObject> returnProv = new VirtualDatabaseObjectProvider(this, Connection, virtualType);
            AddObjectProvider(virtualType, returnProv);
            AddObjectRandomizer(virtualType, new DatabaseObjectRandomizer<VirtualDatabaseObject>(this, 50, virtualType));
            return returnProv;
        }

        /// <summary>
        /// Defines an object provider of reference types which can be used for reference-only
        /// tables (i.e. tables resulting from a type deriving from IDatabaseReferenceType).
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        protected IDatabaseReferenceTypeProvider<T> AddBaseReferenceTypeProvider<T>() where T : class, IDatabaseReferenceType, new()
        {
            DbTypeInfo t = new DbTypeInfo(typeof(T));
            IDatabaseReferenceTypeProvider<T> returnProv = new BaseReferenceTypeProvider<T>(this, Connection);
            AddObjectProvider(t, returnProv);
            AddObjectRandomizer(t, new DatabaseObjectRandomizer<T>(this));
            return returnProv;
        }

        /// <summary>
        /// Registers an object provider that supports temporary objects for the current database.
        /// Temporary objects are only cached in memory, but can be used internally and relationally
        /// within the database layer, removing the need to maintain caches of data externally and
        /// allowing complex in-memory operations.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="prov"></param>
        /// <returns></returns>
        protected ITemporaryDatabaseObjectProvider<T> AddBaseTemporaryObjectProvider<T>(ITemporaryDatabaseObjectProvider<T> prov = null) where T : class, ITemporaryDatabaseObject, new()
        {
            DbTypeInfo type = new DbTypeInfo(typeof(T));
            ITemporaryDatabaseObjectProvider<T> returnProv = null;
            if (prov == null)
            {
                returnProv = new BaseTemporaryDatabaseObjectProvider<T>(this, Connection, type);
            }
            else
            {
                returnProv = prov;
            }

            AddObjectProvider(type, returnProv);
            AddObjectRandomizer(type, new DatabaseObjectRandomizer<T>(this));

            return returnProv;
        }

        /// <summary>
        /// Creates a virtual DDL list in the database. Defaults to returning all SQL returned by
        /// the DatabaseCore to construct this schema as well as series of statements which insert
        /// reference data in the existing tables. Includes all table creation statements
        /// and any hardcoded reference lists (i.e. if an IDatabaseReferenceType is being used as a
        /// default value in a column definition, that IDatabaseReferenceType's reference table
        /// will be populated using insert statements).
        /// </summary>
        /// <param name="asList"></param>
        protected virtual IEnumerable<string> CreateSchemaDDLList(bool asList, bool upgrade)
        {
            // The result is ordered as follows: table DDL and reference data for each type, then
            // the embedded SQL scripts, then the version-row writes. Stored versions therefore
            // change only after everything else in the list.
            List<string> ddlList = new List<string>();
            List<string> updateVersioningList = new List<string>();
            List<TableDef> existingTables = new List<TableDef>();
            foreach (DbTypeInfo type in GetAllObjectTypes())
            {
                TableDef tableDef = GetTableDef(type);
                // This sets the owner on the cached TableDef itself.
                tableDef.Owner = Connection.CurrentCatalog;
                IEnumerable<string> newTableDdl = null;
                if (upgrade)
                {
                    // An upgrade compares each table with its live definition in the current
                    // catalog and gives Alter the existing table as found there.
                    TableDef existingTable = Connection.Catalog.GetTable(Connection.CurrentCatalog, tableDef.Name);
                    existingTables.Add(existingTable);
                    newTableDdl = Connection.DDLWriter.Alter(tableDef, existingTable);
                }
                else
                {
                    newTableDdl = Connection.DDLWriter.Create(tableDef);
                }

                if (newTableDdl != null && newTableDdl.Count() > 0)
                {
                    ddlList.AddRange(newTableDdl);
                }

                if (type.Equals(typeof(SchemaVersionInfo)) && HasVersioning)
                {
                    // New version rows take consecutive ids starting at the table's next id. E.g.
                    // a next id of 5 with two new schemas gives rows 5 and 6.
                    int id = SchemaVersionInfos.GetNextId();
                    foreach (string s in TargetVersions.Keys)
                    {
                        // A schema with a stored version has its row updated, matched by
                        // VER_SCHEMA; a schema without one gets a new row.
                        if (CurrentVersions != null && GetCurrentVersion(s) != null)
                        {
                            WhereClause wClause = new WhereClause();
                            wClause.SubClauses.Add(new SimpleWhereCondition(tableDef.GetColumn("VER_SCHEMA"), WhereComparisonOperator.Equals, s, WhereValueType.Literal));
                            string currentVersionUpdateSql = Connection.SQLWriter.UpdateSql(tableDef, TargetVersions[s], wClause);
                            if (!string.IsNullOrEmpty(currentVersionUpdateSql))
                            {
                                updateVersioningList.Add(currentVersionUpdateSql);
                            }
                        }
                        else
                        {
                            TargetVersions[s].Id = id;
                            updateVersioningList.Add(Connection.SQLWriter.InsertSql(tableDef, TargetVersions[s]));
                            id++;
                        }
                    }
                }
                else if (type.DataType.GetInterfaces().Contains(typeof(IDatabaseReferenceType)))
                {
                    IDatabaseReferenceTypeProvider<IDatabaseReferenceType> referenceProvider = GetObjectProvider(type) as IDatabaseReferenceTypeProvider<IDatabaseReferenceType>;
                    if (referenceProvider != null)
                    {
                        IEnumerable<IDatabaseObject> referencesInDatabase = null;
                        // Rows already in the database are read only when the table exists;
                        // otherwise every code-defined reference is inserted.
                        bool tableAlreadyExisted = Connection.Catalog.TableExists(referenceProvider.Table);
                        if (tableAlreadyExisted)
                        {
                            referencesInDatabase = referenceProvider.GetAll(true);
                        }
                        else
                        {
                            referencesInDatabase = new List<IDatabaseObject>();
                        }
                        IEnumerable<IDatabaseReferenceType> referencesInCode = referenceProvider.GetBaseData();

                        List<int> baseIds = new List<int>();
                        if (referencesInCode != null && referencesInCode.Count() > 0)
                        {
                            foreach (IDatabaseReferenceType refObj in referencesInCode)
                            {
                                // On upgrade, an existing row is rewritten only when it differs
                                // from the code value. Outside an upgrade, every code reference
                                // produces an insert.
                                if (tableAlreadyExisted && upgrade && referenceProvider.Get(refObj.Id) != null)
                                {
                                    IDatabaseReferenceType existingReference = referenceProvider.Get(refObj.Id);
                                    if (!refObj.MemberwiseEquals(existingReference, false))
                                    {
                                        string updateRef = referenceProvider.UpdateLiteralSql(refObj).Replace("\n", " ");
                                        ddlList.Add(updateRef);
                                    }
                                }
                                else
                                {
                                    string insertRef = referenceProvider.InsertLiteralSql(refObj).Replace("\n", " ");
                                    ddlList.Add(insertRef);
                                }

                                baseIds.Add(refObj.Id);
                            }

                            // For hardcoded reference tables, rows whose ids are not in the code
                            // data are deleted, so the table ends up holding only code-defined
                            // ids.
                            if (referenceProvider.IsHardcoded)
                            {
                                foreach (IDatabaseObject itemToDelete in referencesInDatabase.Where(item => !baseIds.Contains(item.Id)))
                                {
                                    string deleteRef = referenceProvider.DeleteLiteralSql(itemToDelete).Replace("\n", " ");
                                    ddlList.Add(deleteRef);
                                }
                            }
                        }
                        // The rows read above are cached but rewritten by these statements.
                        referenceProvider.ClearCache();
                    }
                }
            }

            foreach (string sqlResource in GetAllEmbeddedSqlFiles())
            {
                string sqlCommands = ReadEmbeddedSqlFile(sqlResource);
                // With asList, each script is split into single commands; otherwise a whole script
                // is one entry.
                if (asList)
                {
                    foreach (string commandText in SplitEmbeddedSqlCommands(sqlCommands))
                    {
                        ddlList.Add(commandText);
                    }
                }
                else
                {
                    ddlList.Add(sqlCommands);
                }
            }

            if (updateVersioningList.Count() > 0)
            {
                ddlList.AddRange(updateVersioningList);
            }

            return ddlList;
        }
        #endregion
    }
}
