/*
 * Creates one shared database connection from configuration on first use and gives it OnSqlError
 * as its error callback, which receives the sender, query and message and does nothing with them.
 */
using System;
using EvriNix.DatabaseFramework;

namespace EvriNix.BaseStationUtilities.Database
{
    public static class RinexDatabaseConnection
    {
        private static IDatabaseConnection _Instance;
        public static IDatabaseConnection Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = DatabaseConnectionFactory.CreateFromConfig(OnSqlError);
                }

                return _Instance;
            }
        }

        //Error handler callback
        private static void OnSqlError(Object sender, string query,  string message)
        {
        }
    }
}
