/*
 * A singleton database for the V1 data model, built on the shared database core, which registers
 * providers for RINEX files, locally stored base station files and locations. The private
 * constructor gives each provider the same connection and registers it with the core. The file
 * provider reaches the location and local file providers through this database, so all three must
 * be set up here. The target schema versions extend the core's list with a "rinexsql" entry at (1,
 * 0, 0).
 */
using System;
using System.Collections.Generic;
using EvriNix.DatabaseFramework;
using EvriNix.BaseStationUtilities.DataModel.V1;

namespace EvriNix.BaseStationUtilities.Database.V1
{
    public interface IRinexDatabase : IDatabase, ISchemaManager
    {
        IRinexFileProvider Files { get; }
        IRinexLocalBaseStationFileProvider LocalBaseStationFiles { get; }
        IRinexLocationProvider Locations { get; }
    }
    public class RinexDatabase : DatabaseCore, IRinexDatabase
    {
        /// <summary>
        /// Cache for TargetVersions, filled on the first read.
        /// </summary>
        Dictionary<string, SchemaVersionInfo> _TargetVersions;
        /// <summary>
        /// Shared instance, created on demand by Instance.
        /// </summary>
        static IRinexDatabase _Instance;
        public IRinexFileProvider Files { get; }
        public IRinexLocalBaseStationFileProvider LocalBaseStationFiles { get; }
        public IRinexLocationProvider Locations { get; }
        public override Dictionary<string, SchemaVersionInfo> TargetVersions
        {
            get
            {
                // The entry is added once and the cached dictionary returned afterwards; a second
                // Add of the same key would throw.
                if (_TargetVersions == null)
                {
                    _TargetVersions = base.TargetVersions;
                    _TargetVersions.Add("rinexsql", new SchemaVersionInfo(1,0,0));
                }
                return _TargetVersions;
            }
        }
        private RinexDatabase(IDatabaseConnection connection)
            : base(connection)
        {
            // The "as" cast gives null if the registered object does not implement the interface,
            // so each property depends on the provider type used here.
            Files = AddBaseObjectProvider<RinexFile>(new RinexFileProvider(this, connection)) as IRinexFileProvider;
            LocalBaseStationFiles = AddBaseObjectProvider<RinexLocalBaseStationFile>(new RinexLocalBaseStationFileProvider(this, connection)) as IRinexLocalBaseStationFileProvider;
            Locations = AddBaseObjectProvider<RinexLocation>(new RinexLocationProvider(this, connection)) as IRinexLocationProvider;
        }
        /// <summary>
        /// Lazily creates the single instance and checks the schema on first access. A failed check
        /// throws with one error message per line and leaves no instance, so the next read checks
        /// again.
        /// </summary>
        public static IRinexDatabase Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new RinexDatabase(RinexDatabaseConnection.Instance);
                    List<string> ErrorMessages;
                    if (!_Instance.VersionCheck(out ErrorMessages))
                    {
                        _Instance = null;
                        throw new Exception(string.Join("\n", ErrorMessages));
                    }
                }
                return _Instance;
            }
        }
    }
}
