/*
 * Reads and writes schema version rows, keeping the latest known row for each schema name in
 * CurrentVersions. GetCurrentVersion answers from that cache when it can and otherwise queries on
 * the VER_SCHEMA column. SetCurrentVersion writes a row and reloads it past the cache. It caches
 * the reloaded row only when that row equals the object written.
 */
using System.Collections.Generic;
using System.Linq;

namespace EvriNix.DatabaseFramework
{
    public sealed class DatabaseSchemaVersionInfoProvider : AbstractDataProvider<SchemaVersionInfo>, ISchemaVersionInfoProvider
    {
        #region Constructors

        // because of bootstrapping, this provider does not get created by the database just like other providers, instead its passed in to ClassFactory
        // during this bootstrap phase.  This is why it takes the extra IDatabaseConnection parameter.
        public DatabaseSchemaVersionInfoProvider(IDatabase database, IDatabaseConnection connection) : base(database, connection, null, null)
        {
            this.CurrentVersions = new Dictionary<string, SchemaVersionInfo>();
        }
        /// <summary>
        /// The copy starts with an empty version cache rather than toCopy's entries.
        /// </summary>
        public DatabaseSchemaVersionInfoProvider(DatabaseSchemaVersionInfoProvider toCopy, IDatabase newDatabase = null, ITableManager newTableManager = null) : base(toCopy, newDatabase, newTableManager)
        {
            this.CurrentVersions = new Dictionary<string, SchemaVersionInfo>();
        }

        #endregion
        public IDatabaseObjectProvider<SchemaVersionInfo> Copy(IDatabase newDatabase = null, ITableManager newTableManager = null)
        {
            return new DatabaseSchemaVersionInfoProvider(this, newDatabase, newTableManager);
        }
        #region Public Methods

        /// <summary>
        /// New instances carry this provider's type info and database.
        /// </summary>
        public override SchemaVersionInfo CreateInstance()
        {
            return new SchemaVersionInfo() { ExtendedTypeInfo = this.ExtendedTypeInfo, Database = this.Database };
        }

        public Dictionary<string, SchemaVersionInfo> CurrentVersions { get; }

        /// <summary>
        /// This path always checks the cache first, so a null schema name throws
        /// ArgumentNullException from the dictionary.
        /// </summary>
        public SchemaVersionInfo GetCurrentVersion(string schema)
        {
            return GetCurrentVersion(schema, false);
        }

        /// <summary>
        /// Unless ignoreCache is set, a cached entry is returned without a query. Otherwise the
        /// first row returned replaces any cached entry. When no row matches, null is returned and
        /// the cache is left as it was.
        /// </summary>
        private SchemaVersionInfo GetCurrentVersion(string schema, bool ignoreCache)
        {
            if (!ignoreCache && this.CurrentVersions.ContainsKey(schema))
            {
                return this.CurrentVersions[schema];
            }
            WhereClause where = new WhereClause();

            where.SubClauses.Add(new SimpleWhereCondition(Table.GetColumn("VER_SCHEMA"), WhereComparisonOperator.Equals, schema, WhereValueType.Literal));

            IEnumerable<SchemaVersionInfo> results = this.GetAll(where, true);

            if (results != null && results.Count() > 0)
            {
                if (this.CurrentVersions.ContainsKey(schema))
                {
                    this.CurrentVersions.Remove(schema);
                }
                this.CurrentVersions.Add(schema, results.ElementAt(0));
                return results.ElementAt(0);
            }
            return null;
        }

        public bool SetCurrentVersion(string schema, SchemaVersionInfo versionInfo)
        {
            // An existing row's Id is copied onto versionInfo, so the write carries that Id.
            SchemaVersionInfo toUpdate = GetCurrentVersion(schema);
            if (toUpdate != null)
                versionInfo.Id = toUpdate.Id;
            versionInfo.Schema = schema;
            if (Insert(versionInfo, true))
            {
                // The row is read back past the cache. Its cache entry is dropped and put back
                // only when the reloaded object equals versionInfo under ==. Otherwise the method
                // returns false, and the next lookup queries the table again.
                SchemaVersionInfo newVersion = GetCurrentVersion(schema, true);
                if (this.CurrentVersions.ContainsKey(schema))
                {
                    this.CurrentVersions.Remove(schema);
                }
                if (newVersion == versionInfo)
                {
                    this.CurrentVersions.Add(schema, newVersion);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            // When Insert fails, false is returned and the cache keeps whatever the lookup above
            // left in it.
            return false;
        }
        #endregion
    }
}
