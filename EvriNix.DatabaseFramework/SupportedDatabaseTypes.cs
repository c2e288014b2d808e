/*
 * Central table of database-type keys, each mapped to a display name, an assembly name and a
 * connection type name. SupportedTypes returns the keys of DisplayTypes, so a key counts as
 * supported only when it appears there. SchemaDataType registration checks database types against
 * that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvriNix.DatabaseFramework
{
    public static class SupportedDatabaseTypes
    {
        public static readonly String SqlServer = "SQLSERVER";
        public static readonly String SQLite = "SQLITE";

        public static readonly Dictionary<String, String> DisplayTypes = new Dictionary<string, string>()
        {
            { SqlServer, "Microsoft SQL Server" },
            { SQLite, "SQLite" }
        };

        public static readonly Dictionary<String, String> AssemblyNames = new Dictionary<string, string>()
        {
            { SqlServer, "EvriNix.DatabaseFramework.SqlServer" + ".NetCore" },
            { SQLite, "EvriNix.DatabaseFramework.SqlLite" + ".NetCore" }
        };

        public static readonly Dictionary<string, string> ConnectionTypes = new Dictionary<string, string>()
        {
            { SqlServer, "EvriNix.DatabaseFramework.SqlServer.SqlServerConnection" },
            { SQLite, "EvriNix.DatabaseFramework.SQLite.SQLiteConnection" }
        };

        /// <summary>
        /// ToList builds a new list on each call, so callers can change it without touching
        /// DisplayTypes.
        /// </summary>
        public static List<String> SupportedTypes()
        {
            return DisplayTypes.Keys.ToList();
        }
    }
}
