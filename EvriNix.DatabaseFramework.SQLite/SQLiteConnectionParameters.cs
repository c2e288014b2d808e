using System;
using System.Linq;

namespace EvriNix.DatabaseFramework.SQLite
{
    /// <summary>
    /// Static class to create instances of ConnectionParams specifically for Sqlite connections.
    /// </summary>
    public static class SQLiteConnectionParameters
    {
        /// <summary>
        /// Creates an instance of ConnectionParams specifically for Sqlite connections.
        /// </summary>
        /// <param name="databaseFile">The path to the data file.</param>
        /// <param name="options">(optional)The local client options (see <see cref="DatabaseOptions"/> class).</param>
        /// <returns>The instance of the ConnectionParams created.</returns>
        public static ConnectionParams Create(string databaseFile, DatabaseOptions options = null)
        {
            // This option is empty, so the step mainly normalises the string to end with ";". For
            // example, "A=1" becomes "A=1;;".
            string strConnectionOption = string.Empty;

            if (options == null) {
                // The options object is changed in place, so each call on the shared default or
                // the caller's instance appends another separator.
                options = DatabaseOptions.Default;
            }

            if (!string.IsNullOrEmpty(options.ConnectionStringOptions))
            {
                //  if there are already options, append ours
                var arrOptions = options.ConnectionStringOptions.Split(';').ToList();
                arrOptions.Add(strConnectionOption);

                options.ConnectionStringOptions = string.Join(";", arrOptions.ToArray());
            }
            else
            {
                //  otherwise, set the option
                options.ConnectionStringOptions = strConnectionOption;
            }

            options.ConnectionStringOptions += ";";

            return new ConnectionParams(SupportedDatabaseTypes.SQLite, "", "", 0, databaseFile, "", "", options);
        }
    }
}
