using System;

namespace EvriNix.DatabaseFramework.SQLite
{
    /// <summary>
    /// Holds definitions for the built-in base sqlite data types.
    /// </summary>
    internal class SQLiteDataType
    {
        #region - Constructor -

        public SQLiteDataType()
        {
        }

        #endregion Constructor

        #region - Schema Data Types -

        /// <summary>
        /// Registered in a static initialiser; Connect reads these fields by reflection so that the
        /// registrations are triggered.
        /// </summary>
        public static readonly SchemaDataType Nvarchar = SchemaDataType.RegisterDataType(0x0000, "nvarchar", SupportedDatabaseTypes.SQLite, SchemaDataType.String);

        #endregion Schema Data Types
    }
}
