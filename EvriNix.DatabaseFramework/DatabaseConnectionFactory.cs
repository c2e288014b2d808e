/*
 * Builds a database connection for a ConnectionParams by looking up, in SupportedDatabaseTypes,
 * the driver assembly name and connection type name for its DatabaseType. The assembly is loaded
 * from the entry assembly's directory and cached per type. The connection type is created through
 * its parameterless constructor and then initialized with Instantiate. Load and initialization
 * failures are wrapped in DatabaseInitializationException, and CreateFromConfig takes the
 * parameters and logger from DatabaseFrameworkConfigurator.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace EvriNix.DatabaseFramework
{
    public class DatabaseConnectionFactory
    {
        /// <summary>
        /// Cache keyed by database type, so each driver assembly is loaded at most once per
        /// process; it is safe to use from several threads.
        /// </summary>
        private static ConcurrentDictionary<string, Assembly> loadedDatabaseAssemblies = new ConcurrentDictionary<string, Assembly>();

        public static IDatabaseConnection Create(ConnectionParams connectionParams, IDatabaseLogger log, SqlErrorEventHandler onError = null)
        {
            // An unsupported type skips all lookups and throws InvalidDatabaseTypeException at the
            // end.
            if (SupportedDatabaseTypes.SupportedTypes().Contains(connectionParams.DatabaseType))
            {
                Assembly assembly = null;
                string assemblyName = SupportedDatabaseTypes.AssemblyNames[connectionParams.DatabaseType];

                // check whether we have cached the matching DbConnection assembly
                if (loadedDatabaseAssemblies.ContainsKey(connectionParams.DatabaseType))
                    assembly = loadedDatabaseAssemblies[connectionParams.DatabaseType];
                else
                {
                    // construct the assembly path of matching DbConnection class
                    string path = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), assemblyName + ".dll");
                    // The path is the entry assembly's directory plus the assembly name and
                    // ".dll"; any load error is rethrown with that path and the original exception
                    // attached.
                    try
                    {
                        // Load assembly
                        assembly = Assembly.LoadFile(path);
                    }
                    catch (Exception e)
                    {
                        throw new DatabaseInitializationException($"Unable to load assembly \"{path}\": {e.Message}", e);
                    }
                    // If another thread cached an assembly for this type first, GetOrAdd returns
                    // that one, so all callers keep using the first stored assembly.
                    assembly = loadedDatabaseAssemblies.GetOrAdd(connectionParams.DatabaseType, assembly);
                }
                if (assembly != null)
                {
                    string typeName = SupportedDatabaseTypes.ConnectionTypes[connectionParams.DatabaseType];
                    // Get type for matching DbConnection class
                    Type driverType = assembly.GetType(typeName);
                    if (driverType != null)
                    {
                        // create an instance of type "DbConnection"
                        IDatabaseConnection db = Activator.CreateInstance(driverType) as IDatabaseConnection;
                        // The as cast gives null when the created type does not implement
                        // IDatabaseConnection, which leads to the "Could not create an instance"
                        // error.
                        if (db != null)
                        {
                            try
                            {
                                // Instantiate receives the parameters, logger and optional error
                                // handler; any exception from it is wrapped, so callers only see
                                // DatabaseInitializationException here.
                                db.Instantiate(connectionParams, log, onError);
                            }
                            catch (Exception e)
                            {
                                throw new DatabaseInitializationException($"Error initializing database: {e.Message}", e);
                            }
                            return db;
                        }
                        throw new DatabaseInitializationException($"Could not create an instance of class \"{typeName}\"");
                    }
                    throw new DatabaseInitializationException($"Could not find type \"{typeName}\" from assembly \"{assemblyName}\".");
                }
                throw new DatabaseInitializationException($"Assembly \"{connectionParams.DatabaseType}\" not found for database type \"{assemblyName}\"");
            }
            throw new InvalidDatabaseTypeException(connectionParams.DatabaseType);
        }

        public static IDatabaseConnection CreateFromConfig(SqlErrorEventHandler onSqlError)
        {
            // The logger is checked before the connection parameters, so with both missing the
            // logger error is raised.
            if (DatabaseFrameworkConfigurator.Logger == null) throw new DatabaseInitializationException("Logger not set in configuration!");
            if (DatabaseFrameworkConfigurator.ConnectionParameters == null) throw new DatabaseInitializationException("No connection parameters set in DatabaseFrameworkConfigurator!");
            // Options are written onto the shared ConnectionParameters object itself, so the
            // configured options, or DatabaseOptions.Default when none are set, stay on it after
            // this call.
            if (DatabaseFrameworkConfigurator.Options != null) DatabaseFrameworkConfigurator.ConnectionParameters.Options = DatabaseFrameworkConfigurator.Options;
            else DatabaseFrameworkConfigurator.ConnectionParameters.Options = DatabaseOptions.Default;

            return DatabaseConnectionFactory.Create(DatabaseFrameworkConfigurator.ConnectionParameters, DatabaseFrameworkConfigurator.Logger, onSqlError);
        }
    }
}
