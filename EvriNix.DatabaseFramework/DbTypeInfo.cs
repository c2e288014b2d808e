using System;
using System.Xml.Serialization;

namespace EvriNix.DatabaseFramework
{
    /// <summary>
    /// Defines data type information
    /// </summary>
    [Serializable, XmlType]
    public class DbTypeInfo
    {       
        /// <summary>
        /// Parent table for composite data type
        /// </summary>
        public TableDef ParentTable { get; }

        /// <summary>
        /// Parent column for composite data type
        /// </summary>
        public ColumnDef ParentColumn { get; }

        /// <summary>
        /// Type of data
        /// </summary>
        public Type DataType { get; }

        /// <summary>
        /// Parent type for list data type
        /// </summary>
        public DbTypeInfo ParentType { get; }
        
        /// <summary>
        /// Constructor
        /// </summary>
        public DbTypeInfo()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataType">Type of data</param>
        public DbTypeInfo(Type dataType)
            : this(null, null, null, dataType)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parentType">Parent type for list data type</param>
        /// <param name="parentTable">Parent table for composite data type</param>
        /// <param name="parentColumn">Parent column for composite data type</param>
        /// <param name="dataType">Type of data</param>
        public DbTypeInfo(DbTypeInfo parentType, TableDef parentTable, ColumnDef parentColumn, Type dataType)
        {
            ParentType = parentType;

            if ((parentTable == null) != (parentColumn == null))
            {
                throw new DatabaseLayerException("DbTypeInfo() expects either both ParentTable and ParentColumn null or non-null");
            }

            ParentTable = parentTable;
            ParentColumn = parentColumn;
            DataType = dataType;
        }

        /// <summary>
        /// Equality check
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>Whether equal</returns>
        public override bool Equals(object obj)
        {
            if (obj is DbTypeInfo)
            {
                var dbType = obj as DbTypeInfo;
                // Table and column match by reference, not by content, so two separately built but
                // identical TableDef objects make the descriptors unequal. ParentType is never
                // compared, so descriptors differing only in ParentType are equal.
                return System.Object.ReferenceEquals(dbType.ParentTable, ParentTable) && System.Object.ReferenceEquals(dbType.ParentColumn, ParentColumn) && dbType.DataType == DataType;
            }

            if (obj is Type)
            {
                // A bare Type equals only a descriptor with no parent table and column, e.g. new
                // DbTypeInfo(typeof(int)).Equals(typeof(int)) is true.
                return ParentTable == null && ParentColumn == null && (obj as Type) == DataType;
            }

            return false;
        }

        /// <summary>
        /// Get hash code
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            if (ParentTable != null && ParentColumn != null)
            {
                // DataType must be non-null here and below, or this throws. Reference-equal table
                // and column give equal hashes, which keeps this consistent with Equals.
                return ParentTable.GetHashCode() ^ ParentColumn.GetHashCode() ^ DataType.GetHashCode();
            }
            else
            {
                // The hash matches DataType's own hash, consistent with equality against a bare
                // Type.
                return DataType.GetHashCode();
            }
        }
        
        /// <summary>
        /// Get string representation of object
        /// </summary>
        /// <returns>String representation of object</returns>
        public override string ToString()
        {
            if (ParentTable != null && ParentColumn != null)
            {
                return CreateName(ParentTable.Name, ParentColumn.Name, DataType.Name);
            }
            else
            {
                return DataType.Name;
            }            
        }

        /// <summary>
        /// Create string representation of object
        /// </summary>
        /// <param name="parentTableName">Parent table name for composite data type</param>
        /// <param name="parentColumnName">Parent column name for composite data type</param>
        /// <param name="dataTypeName">Data type name</param>
        /// <returns>String representation of object</returns>
        public static string CreateName(string parentTableName, string parentColumnName, string dataTypeName)
        {
            if (!String.IsNullOrEmpty(parentTableName) && !String.IsNullOrEmpty(parentColumnName))
            {
                // For example "T", "C" and "Int32" give "T.C.Int32".
                return String.Format("{0}.{1}.{2}", parentTableName, parentColumnName, dataTypeName);
            }
            else
            {
                // A null or empty table or column name drops both prefixes, leaving only the data
                // type name.
                return dataTypeName;
            }
        }
   
        /// <summary>
        /// Equal operator
        /// </summary>
        /// <param name="dbType1">First db type</param>
        /// <param name="dbType2">Second db type</param>
        /// <returns>True if equal</returns>
        public static bool operator ==(DbTypeInfo dbType1, DbTypeInfo dbType2)
        {
            // The cast to object avoids calling this operator recursively.
            if ((object)dbType1 == null)
            {
                return (object)dbType2 == null;
            }

            // Equals handles a null dbType2, returning false because null is neither a DbTypeInfo
            // nor a Type.
            return dbType1.Equals(dbType2);
        }

        /// <summary>
        /// Not equal operator
        /// </summary>
        /// <param name="dbType1">First db type</param>
        /// <param name="dbType2">Second db type</param>
        /// <returns>True if not equal</returns>
        public static bool operator !=(DbTypeInfo dbType1, DbTypeInfo dbType2)
        {
            return !(dbType1 == dbType2);
        }

    }
}
