/*
 * Per-database settings: whether indexes are cached automatically, and extra connection-string
 * text. A new instance has caching off and empty text, while the shared Default has caching on.
 * Copy and the copy constructor give an independent instance that can be changed without touching
 * the source.
 */
namespace EvriNix.DatabaseFramework
{
    public class DatabaseOptions : ICopyableObject
    {
        #region Private Members
        private bool _AutoIndexCaching;
        private string _ConnectionStringOptions;

        #endregion
        #region Public Properties

        public bool AutoIndexCaching
        {
            get { return _AutoIndexCaching; }
            set { _AutoIndexCaching = value; }
        }

        public string ConnectionStringOptions
        {
            get { return _ConnectionStringOptions; }
            set { _ConnectionStringOptions = value; }
        }
        #endregion

        #region Constructors
        public DatabaseOptions()
        {
            _AutoIndexCaching = false;
            _ConnectionStringOptions = string.Empty;
        }

        public DatabaseOptions(DatabaseOptions other)
        {
            _AutoIndexCaching = other._AutoIndexCaching;
            _ConnectionStringOptions = other._ConnectionStringOptions;
        }

        private DatabaseOptions(bool autoIndexCaching)
        {
            _AutoIndexCaching = autoIndexCaching;
            _ConnectionStringOptions = string.Empty;
        }

        /// <summary>
        /// Created on first read and then reused, so every caller gets the same instance and a
        /// change made through it is seen by all.
        /// </summary>
        public static DatabaseOptions Default
        {
            get
            {
                if (_Default == null)
                {
                    _Default = new DatabaseOptions(true);
                }
                return _Default;
            }
        }

        private static DatabaseOptions _Default;
        #endregion
        public ICopyableObject Copy()
        {
            return new DatabaseOptions(this);
        }
    }
}
