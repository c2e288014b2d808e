/*
 * Builds the single database object for this library: one connection shared by three providers for
 * services, base stations and ephemeris sources. It adds the "rinexsql" schema at 2.1.0 to the
 * base target versions, and Instance runs VersionCheck against them before handing the object out.
 * The constructor is private, so callers reach the providers through Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvriNix.DatabaseFramework;
using EvriNix.BaseStationUtilities.DataModel;

namespace EvriNix.BaseStationUtilities.Database
{
    public class RinexDatabase : DatabaseCore, IRinexDatabase
    {
        public IBaseStationProvider BaseStations { get; }
        public IRinexServiceProvider Services { get; }
        public IEphemerisSourceProvider EphemerisSources { get; }

        public override Dictionary<string, SchemaVersionInfo> TargetVersions
        {
            get
            {
                // Built on the first read and cached, so the "rinexsql" entry is added only once
                // however often the property is read.
                if (_TargetVersions == null)
                {
                    _TargetVersions = base.TargetVersions;
                    _TargetVersions.Add("rinexsql", new SchemaVersionInfo(2, 1, 0));
                }
                return _TargetVersions;
            }
        }

        private Dictionary<string, SchemaVersionInfo> _TargetVersions;

        private static IRinexDatabase _Instance;
        /// <summary>
        /// Created lazily and checked on first access. A failed version check throws and leaves
        /// no instance, so the next call checks again. Not guarded for concurrent first access.
        /// </summary>
        public static IRinexDatabase Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new RinexDatabase(RinexDatabaseConnection.Instance);

                    List<string> error_messages;

                    if (!_Instance.VersionCheck(out error_messages))
                    {
                        _Instance = null;
                        throw new Exception(string.Join("\n", error_messages));
                    }
                }

                return _Instance;
            }
        }

        private RinexDatabase(IDatabaseConnection connection) : base(connection)
        {
            // Each provider gets this database and the same connection; the cast results are what
            // callers see through the three interface properties.
            Services = AddBaseObjectProvider(new RinexServiceProvider(this, connection)) as IRinexServiceProvider;
            BaseStations = AddBaseObjectProvider(new BaseStationProvider(this, connection)) as IBaseStationProvider;
            EphemerisSources = AddBaseObjectProvider(new EphemerisSourceProvider(this, connection)) as IEphemerisSourceProvider;
        }
    }
}
