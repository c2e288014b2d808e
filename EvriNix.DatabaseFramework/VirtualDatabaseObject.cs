using System;
using System.Collections.Generic;
using System.Linq;

namespace EvriNix.DatabaseFramework
{
    /// <summary> VirtualDatabaseObject is a generic class that allows the database framework
    /// to create and work with database tables.  It serves solely as a way to abstract
    /// a specific table instance and all of its columns into a POCO that can be generically
    /// used by the framework to supply and receive rows of data from the database.
    /// 
    /// The purpose of providing this class is to allow the User Management tools to load tables
    /// without having a strongly typed class.  The user management tool is generic and can
    /// support loading and manipulating tables defined by clients for their "extended type",
    /// where creating a strongly typed version of those data types in the User Management tool
    /// is not practical.
    /// 
    /// Users should strongly prefer to work with TableDef when dealing with tables used in the 
    /// User Management tool.
    /// 
    /// VirtualDatabaseObject derives from BaseDatabaseObject and uses the PropertyValue methods
    /// to support accessing column data.
    /// </summary>
    public class VirtualDatabaseObject : BaseDatabaseObject, IVirtualDatabaseObject
    {
        /// <summary>
        /// Provides a generic, untyped row over a TableDef. Each column becomes a named entry in
        /// PropertyValues.
        /// </summary>
        protected TableDef Table { get; }

        protected ITableManager TableManager { get; }

        public VirtualDatabaseObject(ITableManager tableManager, TableDef tableDef, Dictionary<string, object>propertyValues = null)
        {
            Table = tableDef;
            TableManager = tableManager;

            PropertyValues = new Dictionary<string, object>();
            PropertyTypes = new Dictionary<string, DbTypeInfo>();

            // Load the property names and initial values, if any
            foreach (ColumnDef column in Table.Columns)
            {
                // The key is PropertyName when it is set, and the column name otherwise. The same
                // key must be used in GetPropertyValue and SetPropertyValue.
                var propName = !string.IsNullOrEmpty(column.PropertyName) ? column.PropertyName : column.Name;

                object propertyValue = null;
                if (propertyValues != null)
                {
                    if (propertyValues.ContainsKey(propName))
                    {
                        propertyValue = propertyValues[propName];
                    }
                }

                // Add throws if two columns produce the same property name.
                PropertyValues.Add(propName, propertyValue);
                PropertyTypes.Add(propName, GetColumnType(TableManager, Table, column));
            }
        }

        protected Dictionary<string, object> PropertyValues { get; }
        protected Dictionary<string, DbTypeInfo> PropertyTypes { get; }

        public object GetPropertyValue(string propertyName)
        {
            // "Id" is handled ahead of the column values and maps to the Id member, even if a
            // column has the same name.
            if ("Id" == propertyName)
            {
                return Id;
            }
            else if (PropertyValues.ContainsKey(propertyName))
            {
                return PropertyValues[propertyName];
            }
            else
            {
                throw new VirtualPropertyNotFoundException(this, propertyName);
            }
        }

        public void SetPropertyValue(string propertyName, object propertyValue)
        {
            if ("Id" == propertyName)
            {
                // The value is parsed as an int with 0 as the fallback.
                Id = DataParsers.ParseInt(propertyValue, 0);
            }
            else if (PropertyValues.ContainsKey(propertyName))
            {
                // Remove and re-add the item so that if any string referencers have changed due to reassignment, we
                // update them accordingly.
                PropertyValues.Remove(propertyName);
                // Only names created in the constructor are accepted. Others throw, so callers
                // cannot add new properties.
                PropertyValues.Add(propertyName, propertyValue);
            }
            else
            {
                throw new VirtualPropertyNotFoundException(this, propertyName);
            }
        }

        /// <summary>
        /// Maps a column's schema type to a .NET type. Real becomes double, numeric becomes int,
        /// string becomes string, date-time becomes DateTime, and everything else becomes byte[].
        /// </summary>
        public static DbTypeInfo GetColumnType(ITableManager tableManager, TableDef table, ColumnDef column)
        {
            SchemaDataType columnType = column.DataType;

            // Real is checked before IsNumeric, so a type for which both are true becomes double.
            if ( columnType.IsReal)
                
            {
                return new DbTypeInfo(typeof(double));
            }
            else if (columnType.IsNumeric)
            {
                // Numeric types used as the child column in a foreign key relationship
                // must be converted to the parent table object type
                if (table.ForeignKeyColumns.Count() > 0)
                {
                    // A numeric column that is a foreign key child takes the parent provider's
                    // type. If no provider is found, it falls back to int.
                    ForeignKeyColumn foreignKey = table.ForeignKeyColumns.FirstOrDefault(f => f.ChildTableName == table.Name && f.ChildColumns.Contains(column.Name));
                    if (foreignKey != null)
                    {
                        var objectProvider = tableManager.Database.GetObjectProvider(foreignKey.ParentTableName);
                        if (objectProvider != null)
                        {
                            return objectProvider.ExtendedTypeInfo;
                        }
                    }
                }

                return new DbTypeInfo(typeof(int));
            }
            else if (columnType.IsString)
            {
                return new DbTypeInfo(typeof(string));
            }
            else if (columnType.IsDateTime)
            {
                return new DbTypeInfo(typeof(DateTime));
            }
            else
            {
                return new DbTypeInfo(typeof(byte[]));
            }
        }
    }
}
