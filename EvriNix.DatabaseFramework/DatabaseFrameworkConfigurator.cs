/*
 * Holds process-wide framework settings in static fields: a logger, connection parameters and
 * options. Each property is a plain static get and set with no checks. All three start out null
 * until assigned, and every reader sees whatever value was assigned last.
 */
namespace EvriNix.DatabaseFramework
{
    public class DatabaseFrameworkConfigurator
    {
        #region Private Members

        private static IDatabaseLogger _Logger;
        private static ConnectionParams _ConnectionParams;
        private static DatabaseOptions _Options;

        #endregion

        #region Public Properties

        public static IDatabaseLogger Logger
        {
            get { return _Logger; }
            set { _Logger = value;  }
        }

        public static ConnectionParams ConnectionParameters
        {
            get { return _ConnectionParams; }
            set { _ConnectionParams = value; }
        }

        public static DatabaseOptions Options
        {
            get { return _Options; }
            set { _Options = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creating an instance changes nothing, since all state lives in the static fields.
        /// </summary>
        public DatabaseFrameworkConfigurator()
        {
        }

        #endregion

    }
}
