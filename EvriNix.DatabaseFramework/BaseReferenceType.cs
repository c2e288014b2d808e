using System;
using System.Collections.Generic;

namespace EvriNix.DatabaseFramework
{
    /// <summary>
    /// An abstract implementation of IDatabaseReferenceType to provide basic functionality.
    /// Concrete objects should extend this class (i) minimally, implement ToString() but, most importantly,
    /// (ii) declare a public static IDatabaseObjectProvider Provider member to give us access to the type's
    /// provider in the event that we need to retrieve the entire set of available values (for eg data validation
    /// within Onda).
    /// </summary>
    public abstract class BaseReferenceType : BaseDatabaseObject
    {
        /// <summary>
        /// Falls back to an empty list from the database's list factory when the type has no
        /// provider, so callers can always enumerate.
        /// </summary>
        private static IEnumerable<IDatabaseObject> GetAvailableValues(IDatabase database, DbTypeInfo targetType)
        {
            IDatabaseObjectProvider<IDatabaseObject> provider = database.GetObjectProvider(targetType);
            if (provider != null)
                return provider.GetAll(new List<IDatabaseObject>(), true);
            return database.ListFactory.Create<IDatabaseObject>();
        }
        /// <summary>
        /// Returns null when the friendly name maps to no type.
        /// </summary>
        public static IDatabaseObjectProvider<IDatabaseObject> GetProviderFromFriendlyName(IDatabase database, string friendlyName)
        {
            DbTypeInfo databaseType = database.GetTypeFromFriendlyName(friendlyName);

            if (databaseType != null)            
                return database.GetObjectProvider(databaseType);

            return null;
        }

        private DbTypeInfo _ExtendedTypeInfo;
        /// <summary>
        /// Built from the runtime type unless a provider assigned one first.
        /// </summary>
        public override DbTypeInfo ExtendedTypeInfo
        {
            get
            {
                if (_ExtendedTypeInfo == null)
                {
                    _ExtendedTypeInfo = new DbTypeInfo(this.GetType());
                }
                return _ExtendedTypeInfo;
            }
            set
            {
                _ExtendedTypeInfo = value;
            }
        }

        public IEnumerable<IDatabaseObject> GetAvailableValues()
        {
            IDatabaseObjectProvider<IDatabaseObject> provider = Database.GetObjectProvider(ExtendedTypeInfo);
            if (provider != null)
                return provider.GetAll(new List<IDatabaseObject>(), true);
            return Database.ListFactory.Create<IDatabaseObject>();
        }

        /// <summary>
        /// Expects text of the form "FriendlyName: Value". The value starts two characters after
        /// the colon, so the separator is a colon plus one character, and "Colour: Red" looks up
        /// "Red" among the values of type "Colour".
        /// </summary>
        public static object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string s = value.ToString();
            int sepIdx = s.IndexOf(":");

            if (sepIdx >= 0)
            {
                string friendlyName = s.Substring(0, sepIdx);
                // Throws when the colon is the last character, since the start index then passes
                // the end of the string.
                string name = s.Substring(sepIdx + 2);

                if (parameter is IDatabase)
                {
                    IDatabase db = parameter as IDatabase;
                    DbTypeInfo type = db.GetTypeFromFriendlyName(friendlyName);
                    if (type != null)
                    {
                        IEnumerable<IDatabaseObject> available = GetAvailableValues(db, type);
                        foreach (IDatabaseObject v in available)
                        {
                            // Returns the first available value whose ToString matches exactly, so
                            // duplicate display strings resolve to the earliest one.
                            if (v.ToString() == name)
                            {
                                return v;
                            }
                        }
                    }
                }
                else
                {
                    throw new NotImplementedException("Parameter = null has not yet been implemented");
                }
            }

            // Returns null when the text has no colon or no value matches, but throws when
            // parameter is not an IDatabase.
            return null;
        }
    }
}
