/*
 * Describes a schema version that maps to one DB_VERSIONS row and compares by version number. The
 * attributes bind each property to a column, and the unique key on VER_SCHEMA allows only one row
 * per schema name. Equality, ordering, hashing and text output use only Major, Minor and Revision,
 * so Id and Schema never affect comparisons. The operators are built on each other: != negates ==,
 * and <= and >= combine == with the strict operators.
 */
using EvriNix.DatabaseFramework;

namespace EvriNix.DatabaseFramework
{
    [SchemaTable("DB_VERSIONS")]
    [SchemaPrimaryKey("VER_ID")]
    [SchemaUniqueKey("DB_VERSIONS_UK", "VER_SCHEMA")]
    public sealed class SchemaVersionInfo:BaseDatabaseObject, IDatabaseObject
    {
        [SchemaColumn("VER_ID", SchemaGenericDataTypes.Numeric, 10)]
        public override int Id { get; set; }

        [SchemaColumn("VER_SCHEMA", SchemaGenericDataTypes.String, 254)]
        public string Schema { get; set; }
        
        [SchemaColumn("VER_MAJOR_VERSION", SchemaGenericDataTypes.Numeric, 10)]
        public int Major { get; set; }
        
        [SchemaColumn("VER_MINOR_VERSION", SchemaGenericDataTypes.Numeric, 10)]
        public int Minor { get; set; }
        
        [SchemaColumn("SYS_REVISION", SchemaGenericDataTypes.Numeric, 10)]
        public int Revision { get; set; }

        /// <summary>
        /// Cache behind ExtendedTypeInfo; null means it has not been built yet.
        /// </summary>
        private DbTypeInfo _ExtendedTypeInfo;
        public override DbTypeInfo ExtendedTypeInfo
        {
            get
            {
                // Builds the type info from the runtime type on first read and reuses it
                // afterwards; assigning null makes the next read rebuild it.
                if(_ExtendedTypeInfo == null)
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

        /// <summary>
        /// Internal parameterless constructor that starts every number at zero.
        /// </summary>
        internal SchemaVersionInfo()
        {
            Id = 0;
            Major = 0;
            Minor = 0;
            Revision = 0;
        }
        
        public SchemaVersionInfo(int major, int minor, int revision = 0)
        {
            Id = 0;
            Major = major;
            Minor = minor;
            Revision = revision;
        }

        public static bool operator == (SchemaVersionInfo version1, SchemaVersionInfo version2)
        {
            // Casting to object checks for null by reference, because using == here would call
            // this operator again without end.
            bool v1IsNull = ((object)version1 == null);
            bool v2IsNull = ((object)version2 == null);
            if (v1IsNull && v2IsNull) return true;
            if (v1IsNull != v2IsNull) return false;
            return (version1.Major == version2.Major && version1.Minor == version2.Minor && version1.Revision == version2.Revision);
        }

        public static bool operator != (SchemaVersionInfo version1, SchemaVersionInfo version2)
        {
            return !(version1 == version2);
        }

        /// <summary>
        /// Compares field by field and stops at the first difference: 1.2.5 &lt; 1.3.0 is true at
        /// the Minor step, so Revision is never checked. Equal versions give false.
        /// </summary>
        public static bool operator < (SchemaVersionInfo version1, SchemaVersionInfo version2)
        {
            // If either side is null the result is false, so a null version is neither smaller nor
            // larger than any version.
            if ((object)version1 == null) return false;
            if ((object)version2 == null) return false;
            if (version1.Major < version2.Major) return true;
            if (version1.Major > version2.Major) return false;
            if (version1.Minor < version2.Minor) return true;
            if (version1.Minor > version2.Minor) return false;
            if (version1.Revision < version2.Revision) return true;
            return false;
        }

        public static bool operator > (SchemaVersionInfo version1, SchemaVersionInfo version2)
        {
            if ((object)version1 == null) return false;
            if ((object)version2 == null) return false;
            if (version1.Major > version2.Major) return true;
            if (version1.Major < version2.Major) return false;
            if (version1.Minor > version2.Minor) return true;
            if (version1.Minor < version2.Minor) return false;
            if (version1.Revision > version2.Revision) return true;
            return false;
        }

        public static bool operator <= (SchemaVersionInfo version1, SchemaVersionInfo version2)
        {
            // Because of the null rule in < and >, null <= null is true through ==, but null <=
            // 1.0.0 is false.
            return (version1 == version2 || version1 < version2);
        }

        public static bool operator >= (SchemaVersionInfo version1, SchemaVersionInfo version2)
        {
            return (version1 == version2 || version1 > version2);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            SchemaVersionInfo other = (obj as SchemaVersionInfo);
            // The as cast turns any other type into null, so Equals returns false for it.
            return (object)other != null && (this == other);
        }

        public override int GetHashCode()
        {
            // Int hash codes equal their values, so XOR can collide: 1.2.0 and 2.1.0 both hash to
            // 3. This is still consistent with Equals.
            return this.Major.GetHashCode() ^ this.Minor.GetHashCode() ^ this.Revision.GetHashCode();
        }

        public override string ToString()
        {
            // Formats the version as Major.Minor.Revision, for example 1.2.0.
            return string.Format("{0}.{1}.{2}", this.Major, this.Minor, this.Revision);
        }
    }
}
