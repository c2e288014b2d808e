/*
 * Holds one column's schema description (name, data type, length, scale, nullability, default
 * value, mapped property name and type, and flags) and can copy itself through its copy
 * constructor. Equality and hashing use only Name, so two definitions with the same name but
 * different types count as equal in sets and dictionaries. XmlIgnore keeps DefaultValue,
 * PropertyType and the two fixed flags out of XML serialization.
 */
using System;
using System.Xml.Serialization;

namespace EvriNix.DatabaseFramework {
    public class ColumnDef : ICopyableObject, ISQLExpression
    {
        public string Name { get; set; }
        public SchemaDataType DataType { get; set; }
        public int Length { get; set; }
        public int Scale { get; set; }
        public bool Nullable { get; set; }

        [XmlIgnore]
        public object DefaultValue { get; set; }
        public bool IsVirtual { get; set; }
        public string PropertyName { get; set; }

        [XmlIgnore]
        public Type PropertyType { get; set; }
        public bool IsContainingParent { get; set; }
        public bool IsUnique { get; set; }
        [XmlIgnore]
        public bool IsDelimited { get { return true; } }
        [XmlIgnore]
        public bool CanAppearInWhereClauseCondition { get { return true; } }

        public ColumnDef()
        { }

        /// <summary>
        /// Delegates to the full constructor with a scale of 0, so columns built this way carry no
        /// scale.
        /// </summary>
        public ColumnDef(
            string name,
            SchemaDataType dataType,
            int length,
            bool nullable,
            object defaultValue,
            string propertyName = null,
            Type propertyType = null,
            bool isVirtual = false,
            bool isContainingParent = false,
            bool isUnique = false) : this(name, dataType, length, 0, nullable, defaultValue, propertyName, propertyType, isVirtual, isContainingParent, isUnique) { }

        public ColumnDef(
            string name,
            SchemaDataType dataType,
            int length,
            int scale,
            bool nullable,
            object defaultValue,
            string propertyName = null,
            Type propertyType = null,
            bool isVirtual = false,
            bool isContainingParent = false,
            bool isUnique = false)
        {
            Name = name;
            DataType = dataType;
            Length = length;
            Scale = scale;
            Nullable = nullable;
            DefaultValue = defaultValue;
            PropertyName = propertyName;
            PropertyType = propertyType;
            IsVirtual = isVirtual;
            IsContainingParent = isContainingParent;
            IsUnique = isUnique;
        }

        /// <summary>
        /// Copies every property by assignment, so DefaultValue and PropertyType end up referring
        /// to the same objects as in the source definition.
        /// </summary>
        public ColumnDef(ColumnDef other) : this(other.Name, other.DataType, other.Length, other.Scale, other.Nullable, other.DefaultValue, other.PropertyName, other.PropertyType, other.IsVirtual, other.IsContainingParent, other.IsUnique) { }

        public override bool Equals(object obj)
        {
            var other = obj as ColumnDef;
            return other != null && other.Name == Name;
        }

        /// <summary>
        /// Name must be non-null here, because its GetHashCode is called directly; this matches
        /// Equals, which compares names only.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        public ICopyableObject Copy()
        {
            return new ColumnDef(this);
        }
    }
}
