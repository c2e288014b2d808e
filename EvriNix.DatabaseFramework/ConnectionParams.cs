/*
 * Stores the settings needed to reach a database and turns them into a provider-specific
 * connection string. Only the SQL Server and SQLite types are handled, and any other type throws.
 * The SQL Server form picks integrated security when no user name is set. Any extra text in
 * Options.ConnectionStringOptions is appended at the end, and copies duplicate the options through
 * their own Copy method.
 */
using System.Xml.Serialization;

namespace EvriNix.DatabaseFramework {
    public class ConnectionParams : ICopyableObject
    {
        public string DatabaseType { get; set; }
        public string Hostname { get; set; }
        public string Instance { get; set; }
        public int Port { get; set; }
        public string Database { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        public DatabaseOptions Options { get; set; }

        /// <summary>
        /// All strings start empty and Port at 0, which omits the port from the SQL Server string;
        /// Options stays null here, unlike the other constructor, which falls back to
        /// DatabaseOptions.Default.
        /// </summary>
        public ConnectionParams()
        {
            DatabaseType = string.Empty;
            Hostname = string.Empty;
            Instance = string.Empty;
            Database = string.Empty;
            Username = string.Empty;
            Password = string.Empty;
            Port = 0;
        }

        public ConnectionParams(
            string databaseType,
            string hostname,
            string instance,
            int port,
            string database,
            string username,
            string password,
            DatabaseOptions options = null)
        {
            DatabaseType = databaseType;
            Hostname = hostname;
            Instance = instance;
            Port = port;
            Database = database;
            Username = username;
            Password = password;
            if (options != null)
                Options = options;
            else
                Options = DatabaseOptions.Default;
        }

        /// <summary>
        /// When the source has no options, null is passed on and the new instance gets
        /// DatabaseOptions.Default.
        /// </summary>
        public ConnectionParams(ConnectionParams other) : this(other.DatabaseType, other.Hostname, other.Instance, other.Port,
            other.Database, other.Username, other.Password, other.Options?.Copy() as DatabaseOptions) { }

        public string GetConnectionString()
        {
            string connectionString = string.Empty;
            if (DatabaseType == SupportedDatabaseTypes.SqlServer)
            {
                // Example: host "db1", instance "SQLEXPRESS" gives "Data
                // Source=tcp:db1\SQLEXPRESS;"; port 1500 and no instance give "Data
                // Source=tcp:db1,1500;".
                connectionString += string.Format("Data Source=tcp:{0}{1}{2};", Hostname,
                    string.IsNullOrEmpty(Instance) ? string.Empty : "\\" + Instance, Port > 0 ? "," + Port : string.Empty);
                connectionString += string.Format("Database={0};", Database);

                if (string.IsNullOrEmpty(Username))
                {
                    connectionString += "Integrated Security=true;";
                }
                else
                {
                    connectionString += string.Format("User ID={0};", Username);
                    connectionString += string.Format("Password={0};", Password);
                }
            }
            else if (DatabaseType == SupportedDatabaseTypes.SQLite)
            {
                // SQLite uses only Database, as a file path: for Database "app.db" the result is
                // "Data Source=file:app.db;", and host, port and credentials are ignored.
                connectionString = string.Format("Data Source=file:{0};", Database);
            }
            else
            {
                throw new InvalidDatabaseTypeException(DatabaseType);
            }
            // The option text is appended as given, with no separator added, so it has to be
            // written as further key=value pairs ending in semicolons.
            if (Options != null && !string.IsNullOrEmpty(Options.ConnectionStringOptions))
            {
                connectionString += Options.ConnectionStringOptions;
            }

            return connectionString;
        }

        public ICopyableObject Copy()
        {
            return new ConnectionParams(this);
        }
    }
}
