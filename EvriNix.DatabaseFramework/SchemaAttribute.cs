/*
 * Attributes that describe how a property maps to a database column. Every SchemaColumnAttribute
 * constructor leads, directly or through another overload, to the one that takes a SchemaDataType.
 * On the way, a generic type value or an id-plus-database-type pair is resolved through
 * SchemaDataType.Get, and Default supplies a default value when none is given. That final
 * constructor stores the values and rejects combinations that contradict each other. The
 * constructors without a column name pass an empty name and SchemaGenericDataTypes.None, and
 * SchemaContainingParentAttribute carries no data at all.
 */
using System.Collections.Concurrent;
using System.Linq;
using System;

namespace EvriNix.DatabaseFramework
{
    /// <summary>
    /// Both derived attributes declare their own usage, so these settings apply only where
    /// SchemaAttribute itself is placed.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.All, AllowMultiple = true, Inherited = false)]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix")]
    public class SchemaAttribute : System.Attribute
    {
        public SchemaAttribute()
        {
        }
    }
    [System.AttributeUsage(System.AttributeTargets.Property, Inherited=true, AllowMultiple=false)] // SchemaColumnAttribute cannot be Serializable
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix")]
    public class SchemaColumnAttribute : SchemaAttribute
    {
        public string ColumnName { get; set; }
        public SchemaDataType DataType { get; set; }
        public int MaxLength { get; set; }
        public int Scale { get; set; }
        public bool Nullable { get; set; }
        public string ParentTable { get; set; }
        public string ParentColumn { get; set; }
        /// <summary>
        /// Get-only, so it can be set only in a constructor. Constructors that take no default
        /// value fill it from Default.
        /// </summary>
        public object DefaultValue { get; }

        /// <Summary>
        /// Returns Default Value for a given schema data type.
        /// Used for NOT NULL columns that have not been given a default value.
        /// </Summary>
        private static object Default(SchemaDataType type)
        {
            // DateTime is checked first. A DateTime type gets DateTime.MaxValue, numeric types get
            // a boxed int 0, strings get an empty string, and any other type gets null. For a
            // non-nullable column, that null then fails the check in the main constructor unless a
            // default is given explicitly.
            if (type.IsInheritedFrom(SchemaDataType.DateTime))
                return DateTime.MaxValue;
            if (type.IsInheritedFrom(SchemaDataType.Numeric))
                return 0;
            if (type.IsInheritedFrom(SchemaDataType.String))
                return string.Empty;
            return null;
        }

        // !!DO NOT ADD ANY NEW CONSTRUCTORS TO THIS FILE WITHOUT EXPLICIT APPROVAL!!
        #region Constructors based on ColumnName and Data Type
        public SchemaColumnAttribute(string columnName, SchemaGenericDataTypes dataTypeId, int maxLength, int scale, bool nullable = false)
            : this(columnName, dataTypeId, maxLength, scale, nullable, Default(SchemaDataType.Get((uint)dataTypeId, string.Empty)), string.Empty, string.Empty)
        {
        }

        public SchemaColumnAttribute(string columnName, uint dataTypeId, string databaseType, int maxLength, int scale, bool nullable = false)
            : this(columnName, dataTypeId, databaseType, maxLength, scale, nullable, Default(SchemaDataType.Get(dataTypeId, databaseType)), string.Empty, string.Empty)
        {
        }

        public SchemaColumnAttribute(string columnName, SchemaGenericDataTypes dataTypeId, int maxLength, int scale, bool nullable, object defaultValue)
            : this(columnName, dataTypeId, maxLength, scale, nullable, defaultValue, string.Empty, string.Empty)
        {
        }

        public SchemaColumnAttribute(string columnName, uint dataTypeId, string databaseType, int maxLength, int scale, bool nullable, object defaultValue)
            : this(columnName, dataTypeId, databaseType, maxLength, scale, nullable, defaultValue, string.Empty, string.Empty)
        {
        }

        public SchemaColumnAttribute(string columnName, SchemaGenericDataTypes dataType, int maxLength, int scale, bool nullable, string parentTable, string parentColumn)
            : this(columnName, dataType, maxLength, scale, nullable, Default(SchemaDataType.Get((uint)dataType, string.Empty)), parentTable, parentColumn)
        {
        }

        public SchemaColumnAttribute(string columnName, uint dataTypeId, string databaseType, int maxLength, int scale, bool nullable, string parentTable, string parentColumn)
            : this(columnName, dataTypeId, databaseType, maxLength, scale, nullable, Default(SchemaDataType.Get(dataTypeId, databaseType)), parentTable, parentColumn)
        {
        }

        public SchemaColumnAttribute(string columnName, SchemaGenericDataTypes dataType, int maxLength, int scale, bool nullable, object defaultValue, string parentTable, string parentColumn)
            : this(columnName, SchemaDataType.Get((uint)dataType, string.Empty), maxLength, scale, nullable, defaultValue, parentTable, parentColumn)
        {
        }

        public SchemaColumnAttribute(string columnName, uint dataTypeId, string databaseType, int maxLength, int scale, bool nullable, object defaultValue, string parentTable, string parentColumn)
            : this(columnName, SchemaDataType.Get(dataTypeId, databaseType), maxLength, scale, nullable, defaultValue, parentTable, parentColumn)
        {
        }

        /// <summary>
        /// Scale is checked against the data type and maxLength before it is stored. These checks
        /// run only when DataType is non-null.
        /// </summary>
        public SchemaColumnAttribute(string columnName, SchemaDataType dataType, int maxLength, int scale, bool nullable, object defaultValue, string parentTable, string parentColumn)
        {
            ColumnName = columnName;
            DataType = dataType;
            MaxLength = maxLength;
            Nullable = nullable;
            DefaultValue = defaultValue;
            ParentTable = parentTable;
            ParentColumn = parentColumn;
            if (DataType != null) // Can't check for constraints if the DataType isn't defined
            {
                if (!Nullable && DefaultValue == null)
                {
                    throw new InvalidSchemaAttributeException(this, "Non-nullable column cannot have null default value");
                }
                // A scale on a non-numeric column is rejected. For example, a string column with
                // scale 2 throws.
                if (scale > 0 && !DataType.IsInheritedFrom(SchemaDataType.Numeric))
                    throw new InvalidSchemaAttributeException(this, "Non-numeric columns cannot have scale");   
                // Accepts 0 ≤ scale ≤ maxLength, so maxLength 10 with scale 2 passes, while scale
                // 12 or -1 throws. With the default-name constructors, length 0 and scale 0 also
                // pass.
                if (scale < 0 || scale > maxLength)
                    throw new InvalidSchemaAttributeException(this, "Scale must be positive and less than or equal to length");
            }
            // Scale is assigned only after validation, so the attribute passed to
            // InvalidSchemaAttributeException still has Scale at 0.
            Scale = scale;
        }

        /// <summary>
        /// The overloads in this group without a scale argument pass scale 0 to their counterpart.
        /// </summary>
        public SchemaColumnAttribute(string columnName, SchemaGenericDataTypes dataTypeId, int maxLength, bool nullable = false)
            : this(columnName, dataTypeId, maxLength, 0, nullable)
        {
        }

        public SchemaColumnAttribute(string columnName, uint dataTypeId, string databaseType, int maxLength, bool nullable = false)
            : this(columnName, dataTypeId, databaseType, maxLength, 0, nullable)
        {
        }

        public SchemaColumnAttribute(string columnName, SchemaGenericDataTypes dataTypeId, int maxLength, bool nullable, object defaultValue)
            : this(columnName, dataTypeId, maxLength, 0, nullable, defaultValue)
        {
        }

        public SchemaColumnAttribute(string columnName, uint dataTypeId, string databaseType, int maxLength, bool nullable, object defaultValue)
            : this(columnName, dataTypeId, databaseType, maxLength, 0, nullable, defaultValue)
        {
        }

        public SchemaColumnAttribute(string columnName, SchemaGenericDataTypes dataType, int maxLength, bool nullable, string parentTable, string parentColumn)
            : this(columnName, dataType, maxLength, 0, nullable, parentTable, parentColumn)
        {
        }

        public SchemaColumnAttribute(string columnName, uint dataTypeId, string databaseType, int maxLength, bool nullable, string parentTable, string parentColumn)
            : this(columnName, dataTypeId, databaseType, maxLength, 0, nullable, parentTable, parentColumn)
        {
        }

        public SchemaColumnAttribute(string columnName, SchemaGenericDataTypes dataType, int maxLength, bool nullable, object defaultValue, string parentTable, string parentColumn)
            : this(columnName, dataType, maxLength, 0, nullable, defaultValue, parentTable, parentColumn)
        {
        }

        public SchemaColumnAttribute(string columnName, uint dataTypeId, string databaseType, int maxLength, bool nullable, object defaultValue, string parentTable, string parentColumn)
            : this(columnName, dataTypeId, databaseType, maxLength, 0, nullable, defaultValue, parentTable, parentColumn)
        {
        }
        #endregion

        #region Constructors using default column name
        /// <summary>
        /// The chain ends with an empty column name, SchemaGenericDataTypes.None, length and scale
        /// 0, non-nullable, and a null default.
        /// </summary>
        public SchemaColumnAttribute()
            : this(0)
        {
        }

        public SchemaColumnAttribute(int length)
            : this(length, 0)
        {
        }

        public SchemaColumnAttribute(int length, int scale)
            : this(length, scale, false)
        {
        }

        /// <summary>
        /// Length and scale stay 0. Only the nullable flag and an optional default are set.
        /// </summary>
        public SchemaColumnAttribute(bool nullable, object defaultValue = null)
            : this(0, 0, nullable, defaultValue)
        {
        }

        public SchemaColumnAttribute(int length, int scale, bool nullable, object defaultValue = null)
            : this(string.Empty, SchemaGenericDataTypes.None, length, scale, nullable, defaultValue, string.Empty, string.Empty)
        {
        }
        #endregion
    }

    /// <summary>
    /// A marker attribute with no data, allowed once per property and inherited by overriding
    /// properties.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property, AllowMultiple=false, Inherited=true)]
    public class SchemaContainingParentAttribute : SchemaAttribute
    {
        public SchemaContainingParentAttribute()
        {
        }
    }
}
