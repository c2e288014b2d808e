/*
 * Converts values between object properties and database-style data, and sorts CLR types into
 * schema categories. SetPropertyValue is the central converter: it first picks a branch by the
 * property's type, then by the runtime type of the data, and coerces longs, decimals, strings and
 * DBNull into the target. GetPropertyValue goes the other way and writes bools out as 1 or 0. The
 * type predicates feed GetDbType, which maps a type to a SchemaDataType category and falls back to
 * Binary. The collection helpers pull element types out of arrays, lists and dictionaries, and the
 * reference helpers walk an IDatabaseObject's properties. Every member is static and no state is
 * kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EvriNix.DatabaseFramework
{
    public class ReflectionHelper
    {
        /// <summary>
        /// Self-typed overload. For example, a class Foo declaring public static readonly Foo A
        /// yields A, while a static field of type int on Foo is skipped.
        /// </summary>
        public static IEnumerable<FieldInfo> GetStaticFields(Type type)
        {
            return GetStaticFields(type, type);
        }

        public static IEnumerable<FieldInfo> GetStaticFields(Type type, Type fieldType)
        {
            // GetFields() with no flags returns public instance and static fields. The filter
            // keeps only an exact type match, so fields typed as a subclass or an interface of
            // fieldType are left out. IsInitOnly keeps readonly fields only, so const fields and
            // writable statics are excluded.
            return type.GetFields().Where(item => item.FieldType == fieldType && item.IsPublic && item.IsStatic && item.IsInitOnly);
        }

        public static IEnumerable<PropertyInfo> GetStaticProperties(Type type, Type fieldType)
        {
            // Unlike GetStaticFields, this needs no readonly check, so any public static property
            // of exactly fieldType matches, whether or not it has a setter.
            return type.GetProperties(BindingFlags.Static | BindingFlags.Public).Where(item => item.PropertyType == fieldType);
        }

        /// <summary>
        /// Either argument being null gives false rather than throwing. A type counts as
        /// implementing itself. Otherwise the test is whether interfaceType is among the interfaces
        /// returned by GetInterfaces, so a base class passed as interfaceType matches only when it
        /// is the same type.
        /// </summary>
        public static bool TypeImplements(Type type, Type interfaceType)
        {
            if (type == null || interfaceType == null)
                return false;
            if (type == interfaceType)
                return true;
            return type.GetInterfaces().Contains(interfaceType);
        }

        public static object GetPropertyValue(object obj, PropertyInfo property)
        {
            // Only an exact bool property is turned into an int, so true comes back as 1 and false
            // as 0. A bool? property does not match here and returns the boxed value, or null,
            // unchanged.
            if (property.PropertyType == typeof(bool))
            {
                bool b = (bool)property.GetValue(obj);
                return b ? 1 : 0;
            }
            return property.GetValue(obj);
        }

        public static bool IsGenericInterface(Type propertyType, Type genericType)
        {
            // genericType is compared with each interface's generic definition, so it should be an
            // open definition. For example, List<int> tested against typeof(IList<>) gives true.
            // When propertyType is itself an interface, only the interfaces it inherits are
            // checked, not the type itself.
            return propertyType.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == genericType);
        }

        public static bool InheritsGeneric(Type propertyType, Type genericType)
        {
            // Matches when propertyType is generic and identical to genericType. Otherwise it
            // looks only among the nested types declared inside propertyType, not at its base
            // types or interfaces.
            if (propertyType.IsGenericType && propertyType == genericType)
                return true;
            return propertyType.GetNestedTypes().Any(i => i.IsGenericType && i == genericType);
        }

        /// <summary>
        /// Branch order matters: the first branch whose property type matches wins, so a nullable
        /// type listed in an earlier branch never reaches a later one. Each branch then chooses a
        /// conversion by data.GetType(). Unboxing casts such as (decimal)data need exactly that
        /// boxed type, and any other type throws InvalidCastException.
        /// </summary>
        public static void SetPropertyValue(object obj, PropertyInfo property, object data)
        {
            // Null and DBNull are handled before any GetType call below, so no later branch sees a
            // null data value.
            if (data == null || data.GetType() == typeof(DBNull))
            {
                property.SetValue(obj, null);
                return;
            }
            // Exact matches skip all conversion. A boxed int set on an int? property does not
            // match here, because the property type is Nullable<int> and data.GetType() is int, so
            // it falls through to the Int32 branch.
            if (property.PropertyType == data.GetType())
            {
                property.SetValue(obj, data);
                return;
            }
            // Longs map nonzero to true. Strings must parse as an int, so "0" gives false and "5"
            // gives true, while "true" fails TryParse and throws DatabaseLayerException.
            if (property.PropertyType == typeof(bool) || property.PropertyType == typeof(bool?))
            {
                if (data.GetType() == typeof(bool))
                {
                    property.SetValue(obj, (bool)data);
                }
                else if (data.GetType() == typeof(long))
                {
                    property.SetValue(obj, ((long)data) != 0);
                }
                else if (data.GetType() == typeof(string))
                {
                    int val = 0;
                    if (int.TryParse(data.ToString(), out val))
                        property.SetValue(obj, val != 0);
                    else
                        throw new DatabaseLayerException("Failed to parse string number data!");
                }
                else
                {
                    // Everything else is unboxed as decimal. Decimal.ToInt32 truncates toward
                    // zero, so 0.9 becomes 0 and sets false, and a boxed int here throws
                    // InvalidCastException.
                    property.SetValue(obj, Decimal.ToInt32((decimal)data) != 0);
                }
            }
            else if (property.PropertyType == typeof(Int32) || property.PropertyType == typeof(Int32?))
            {
                if (data.GetType() == typeof(long))
                {
                    // In the default unchecked context, narrowing a long keeps its low 32 bits.
                    // For example, 4294967297 becomes 1.
                    property.SetValue(obj, (int)(long)data);
                }
                else if (data.GetType() == typeof(decimal))
                {
                    decimal mydata = (decimal)data;
                    // Decimal.ToInt32 truncates the fraction, so 7.9 becomes 7 and -7.9 becomes
                    // -7. A value outside the int range throws OverflowException.
                    property.SetValue(obj, Decimal.ToInt32(mydata));
                }
                else
                {
                    // The unbox succeeds only for a boxed int. A boxed short or a string throws
                    // InvalidCastException.
                    property.SetValue(obj, (Int32)data);
                }
            }
            else if (property.PropertyType == typeof(uint) || property.PropertyType == typeof(uint?))
            {
                if (data.GetType() == typeof(long))
                {
                    // A long is cut to its low 32 bits, so -1 becomes 4294967295.
                    property.SetValue(obj, (uint)((long)data));
                }
                else if (data.GetType() == typeof(decimal))
                {
                    decimal mydata = (decimal)data;
                    if (mydata < 0)
                    {
                        int signedValue = Decimal.ToInt32(mydata);
                        // For a negative 32-bit value the sign bit is already set, so the mask and
                        // OR keep the same bit pattern and the cast reinterprets it as unsigned.
                        // For example, -2 becomes 4294967294. A decimal below int.MinValue throws
                        // OverflowException in Decimal.ToInt32.
                        uint unsignedValue = (uint)((int.MinValue) | (signedValue & int.MaxValue));
                        property.SetValue(obj, unsignedValue);
                    }
                    else
                        property.SetValue(obj, Decimal.ToUInt32(mydata));
                }
                else if (data.GetType() == typeof(string))
                {
                    // Text is parsed as a signed int and then reinterpreted, so "-1" gives
                    // 4294967295. Text above int.MaxValue, such as "3000000000", fails TryParse
                    // and throws DatabaseLayerException.
                    int val = 0;
                    if (int.TryParse(data.ToString(), out val))
                        property.SetValue(obj, (uint)val);
                    else
                        throw new DatabaseLayerException("Failed to parse string number data!");
                }
                else
                {
                    // The data must be a boxed int. A negative int makes Decimal.ToUInt32 throw
                    // OverflowException, so -5 throws while 7 gives 7.
                    property.SetValue(obj, Decimal.ToUInt32(new Decimal((int)data)));
                }
            }
            else if (property.PropertyType == typeof(decimal) || property.PropertyType == typeof(decimal?))
            {
                if (data.GetType() == typeof(decimal))
                {
                    property.SetValue(obj, data);
                }
                else
                {
                    // Convert.ToDecimal accepts any IConvertible, including doubles, longs and
                    // numeric strings parsed under the current culture.
                    property.SetValue(obj, Convert.ToDecimal(data));
                }
            }
            else if (property.PropertyType == typeof(string))
            {
                // The as-cast gives null for non-string data, so a boxed int 5 sets null rather
                // than "5".
                property.SetValue(obj, data as string);
            }
            else if (property.PropertyType == typeof(DateTimeOffset?))
            {
                // Because this branch comes before the later DateTimeOffset branch,
                // DateTimeOffset? properties are always converted here. Only a non-nullable
                // DateTimeOffset property reaches the later branch.
                if (data.GetType() == typeof(DateTimeOffset))
                {
                    property.SetValue(obj, data);
                }
                else
                {
                    // The DateTimeOffset(DateTime) constructor takes the offset from the
                    // DateTime's Kind: a Utc value gets a zero offset, and a Local or Unspecified
                    // value gets the local offset. Strings are not parsed here, and they throw
                    // InvalidCastException at the unbox.
                    property.SetValue(obj, new DateTimeOffset((DateTime)data));
                }
            }
            else if (property.PropertyType.GetInterface("IInterpretedDataValue") != null)
            {
                // Handle this here so that we don't pickup the raw property value just yet
                IInterpretedDataValue interpretedData = property.GetValue(obj) as IInterpretedDataValue;
                // The property's existing instance is changed in place, and the data is handed
                // over as text. If the property currently holds null, or an object that fails the
                // as-cast, this call throws NullReferenceException.
                interpretedData.SetInterpretedValue(data.ToString());
            }
            else if (InheritsGeneric(property.PropertyType, typeof(int?)))
            {
                // Assume nullable int
                int? nullableInt;
                if (data != null)
                {
                    // Decimals are truncated toward zero, as in the Int32 branch. Any other data
                    // must be a boxed int.
                    if (data.GetType() == typeof(decimal))
                        nullableInt = Decimal.ToInt32((decimal)data);
                    else
                        nullableInt = (int)data;
                }
                else
                    nullableInt = null;

                property.SetValue(obj, nullableInt);
            }
            else if (property.PropertyType.IsEnum)
            {
                if (data != null && data.GetType().IsEnum)
                    property.SetValue(obj, data);
                else if (data.GetType() == typeof(int))
                    property.SetValue(obj, (int)data);
                else if (data.GetType() == typeof(uint))
                    property.SetValue(obj, (uint)data);
                else if (data.GetType() == typeof(decimal))
                {
                    // The integer is chosen by the enum's underlying type. An underlying type
                    // other than uint, int or ushort, such as byte, long or ulong, takes the Int16
                    // conversion.
                    if (property.PropertyType.GetEnumUnderlyingType() == typeof(uint))
                        property.SetValue(obj, Decimal.ToUInt32((decimal)data));
                    else if (property.PropertyType.GetEnumUnderlyingType() == typeof(int))
                        property.SetValue(obj, Decimal.ToInt32((decimal)data));
                    else if (property.PropertyType.GetEnumUnderlyingType() == typeof(ushort))
                        property.SetValue(obj, Decimal.ToUInt16((decimal)data));
                    else
                        property.SetValue(obj, Decimal.ToInt16((decimal)data));
                }
                else if (data.GetType() == typeof(ushort))
                    property.SetValue(obj, (ushort)data);
                else if (data.GetType() == typeof(short))
                    property.SetValue(obj, (short)data);
                else if(data.GetType() == typeof(long))
                    property.SetValue(obj, Convert.ToInt32((long)data));
                else
                {
                    try
                    {
                        property.SetValue(obj, Decimal.ToInt32((decimal)data));
                    }
                    catch (Exception)
                    {
                        property.SetValue(obj, (short)Decimal.ToInt32((decimal)data));
                    }
                }
            }
            else if (property.PropertyType == typeof(ushort) || property.PropertyType == typeof(ushort?))
            {
                // Convert.ToUInt16, and the Convert calls in the next three branches, round
                // fractional values to the nearest even integer: 2.5 gives 2 and 3.5 gives 4. The
                // Decimal.ToInt32 calls above truncate instead. Out-of-range values throw
                // OverflowException.
                property.SetValue(obj, Convert.ToUInt16(data));
            }
            else if (property.PropertyType == typeof(short) || property.PropertyType == typeof(short?))
            {
                property.SetValue(obj, Convert.ToInt16(data));
            }
            else if (property.PropertyType == typeof(ulong) || property.PropertyType == typeof(ulong?))
            {
                property.SetValue(obj, Convert.ToUInt64(data));
            }
            else if (property.PropertyType == typeof(long) || property.PropertyType == typeof(long?))
            {
                property.SetValue(obj, Convert.ToInt64(data));
            }
            else if (property.PropertyType == typeof(DateTime) || property.PropertyType == typeof(DateTime?))
            {
                // DateTime data is set as it is and does not go through text.
                if (data.GetType() == typeof(DateTime))
                {
                    property.SetValue(obj, data);
                    return;
                }

                DateTime dateTime;
                // Other data is parsed from its text form under the current culture. Unparseable
                // text throws InvalidCastException.
                if (DateTime.TryParse(data.ToString(), out dateTime))
                {
                    // Both arms store the same boxed DateTime, since a DateTime? that holds a
                    // value boxes as a plain DateTime.
                    if (property.PropertyType == typeof(DateTime))
                        property.SetValue(obj, dateTime);
                    else
                        property.SetValue(obj, (DateTime?)dateTime);
                }
                else
                    throw new InvalidCastException(string.Format("Cannot cast \"{0}\" to DateTimeOffset", data));
            }
            else if (property.PropertyType == typeof(DateTimeOffset) || property.PropertyType == typeof(DateTimeOffset?))
            {
                // As in the DateTimeOffset? branch, the offset comes from the DateTime's Kind.
                if (data.GetType() == typeof(DateTime))
                {
                    property.SetValue(obj, new DateTimeOffset((DateTime)data));
                    return;
                }

                DateTimeOffset dateTimeOffset;
                // DateTimeOffset.TryParse uses the current culture, and it gives text without an
                // explicit offset the local offset.
                if (DateTimeOffset.TryParse(data.ToString(), out dateTimeOffset))
                {
                    if (property.PropertyType == typeof(DateTimeOffset))
                        property.SetValue(obj, dateTimeOffset);
                    else
                        property.SetValue(obj, (DateTimeOffset?)dateTimeOffset);
                }
                else
                    throw new InvalidCastException(string.Format("Cannot cast \"{0}\" to DateTimeOffset", data));
            }
            else if (property.PropertyType == typeof(float) || property.PropertyType == typeof(float?))
            {
                // Doubles go through decimal. The Decimal(double) constructor keeps at most 15
                // significant digits, and it throws OverflowException for NaN, infinities and
                // values beyond the decimal range.
                if (data.GetType() == typeof(decimal))
                    property.SetValue(obj, Decimal.ToSingle((decimal)data));
                else if (data.GetType() == typeof(double))
                    property.SetValue(obj, Decimal.ToSingle(new Decimal((double)data)));
                else
                    property.SetValue(obj, data);
            }
            else if (property.PropertyType == typeof(double) || property.PropertyType == typeof(double?))
            {
                if (data.GetType() == typeof(decimal))
                    property.SetValue(obj, Decimal.ToDouble((decimal)data));
                else
                    property.SetValue(obj, data);
            }
            else
            {
                // The data is passed to reflection unchanged. A value that reflection cannot fit
                // to the property type makes SetValue throw.
                property.SetValue(obj, data);
            }
        }

        public static bool IsReadonlyProperty(PropertyInfo property)
        {
            // Reflects only the presence of SchemaUserReadonlyAttribute, not whether the property
            // has a setter.
            return property.GetCustomAttribute(typeof(SchemaUserReadonlyAttribute)) != null;
        }

        public static bool IsNumericType(Type type)
        {
            bool dummy;
            object dummy2;
            return IsNumericType(type, out dummy, out dummy2);
        }

        /// <summary>
        /// Enums, float and double, bool, char, decimal and the 16-, 32- and 64-bit integers count
        /// as numeric. byte and sbyte are not listed, so they return false and GetDbType maps them
        /// to Binary.
        /// </summary>
        public static bool IsNumericType(Type type, out bool nullable, out object defaultValue)
        {
            if (type.IsEnum)
            {
                nullable = false; // enums are not nullable
                // Assume the default enum is the first value
                var enumVals = type.GetEnumValues();
                // GetEnumValues returns values sorted by their unsigned magnitude, not in
                // declaration order. For example, enum { A = 5, B = 1 } gives B as the default. An
                // enum with no members gives 0.
                if (enumVals != null && enumVals.Length > 0)
                {
                    var defaultVal = enumVals.GetValue(0);
                    // Unboxing a boxed enum to its underlying type is allowed, so defaultValue
                    // holds the plain integer and not the enum value.
                    if (type.GetEnumUnderlyingType() == typeof(int))
                        defaultValue = (int)defaultVal;
                    else if (type.GetEnumUnderlyingType() == typeof(short))
                        defaultValue = (short)defaultVal;
                    else if (type.GetEnumUnderlyingType() == typeof(long))
                        defaultValue = (long)defaultVal;
                    else if (type.GetEnumUnderlyingType() == typeof(uint))
                        defaultValue = (uint)defaultVal;
                    else if (type.GetEnumUnderlyingType() == typeof(ushort))
                        defaultValue = (ushort)defaultVal;
                    else if (type.GetEnumUnderlyingType() == typeof(ulong))
                        defaultValue = (ulong)defaultVal;
                    else if (type.GetEnumUnderlyingType() == typeof(byte))
                        defaultValue = (byte)defaultVal;
                    else
                        defaultValue = 0;    // should never happen!
                }
                else
                    defaultValue = 0;

                return true;
            }

            bool isRealType;
            object defaultDummy;
            // float and double are checked first, so they report the nullable flag and the 0.0f
            // default from IsRealType.
            if (IsRealType(type, out isRealType, out defaultDummy))
            {
                nullable = isRealType;
                defaultValue = defaultDummy;
                return true;
            }

            if (type == typeof(bool) || type == typeof(Int32) || type == typeof(Int64) || type == typeof(decimal) || type == typeof(char) || type == typeof(short) || type == typeof(ushort) || type == typeof(uint) || type == typeof(ulong))
            {
                nullable = false;
                // The default is a boxed int 0 for every listed type, including long, decimal and
                // bool. Callers that need the exact type must convert it.
                defaultValue = 0;
                return true;
            }
            if (type == typeof(bool?) || type == typeof(Int32?) || type == typeof(Int64?) || type == typeof(decimal?) || type == typeof(char?) || type == typeof(short?) || type == typeof(ushort?) || type == typeof(uint?) || type == typeof(ulong?))
            {
                nullable = true;
                // Nullable forms still report 0, not null, as their default.
                defaultValue = 0;
                return true;
            }
            nullable = false;
            defaultValue = null;
            return false;
        }
        
        public static bool IsRealType(Type type)
        {
            bool dummy;
            object dummy2;
            return IsRealType(type, out dummy, out dummy2);
        }

        public static bool IsRealType(Type type, out bool nullable, out object defaultValue)
        {
            if (type == typeof(float) || type == typeof(Double))
            {
                nullable = false;
                // The default is a boxed float 0.0f, even for double.
                defaultValue = 0.0f;
                return true;
            }
            if (type == typeof(float?) || type == typeof(Double?))
            {
                nullable = true;
                defaultValue = 0.0f;
                return true;
            }
            nullable = false;
            defaultValue = null;
            return false;
        }
        
        public static bool IsStringType(Type type)
        {
            return type == typeof(string);
        }
        
        public static bool IsDateTimeType(Type type)
        {
            bool dummy;
            return IsDateTimeType(type, out dummy);
        }

        public static bool IsDateTimeType(Type type, out bool nullable)
        {
            // DateTime and DateTimeOffset are treated alike. Only the nullable form sets nullable
            // to true.
            if (type == typeof(DateTime) || type == typeof(DateTimeOffset))
            {
                nullable = false;
                return true;
            }
            if (type == typeof(DateTime?) || type == typeof(DateTimeOffset?))
            {
                nullable = true;
                return true;
            }
            nullable = false;
            return false;
        }

        public static SchemaDataType GetDbType(Type type)
        {
            // The order of the checks decides the category. Bool, char and enums are numeric, so
            // they map to Numeric. Any type not matched, such as byte[] or a class, becomes
            // Binary.
            if (IsNumericType(type))
                return SchemaDataType.Numeric;
            if (IsDateTimeType(type))
                return SchemaDataType.DateTime;
            if (IsStringType(type))
                return SchemaDataType.String;
            return SchemaDataType.Binary;
        }

        public static decimal GetMaxFromType(Type type)
        {
            // Returns a fixed bound for each CLR type, and nullable forms share the bound of their
            // underlying type. For the floating and decimal types, the decimal is built from a
            // 96-bit integer whose bits are all set except the top one, with scale 0 and a
            // positive sign.
            if (type == typeof(ushort) || type == typeof(ushort?))
                return new decimal(0x7FFF);
            else if (type == typeof(uint) || type == typeof(uint?))
                return new decimal(Int32.MaxValue);
            else if (type == typeof(ulong) || type == typeof(ulong?))
                return new decimal(Int64.MaxValue);
            else if (type == typeof(short) || type == typeof(short?))
                return new decimal(0x3FFF);
            else if (type == typeof(int) || type == typeof(int?))
                return new decimal(0x3FFFFFFF);
            else if (type == typeof(long) || type == typeof(long?))
                return new decimal(0x3FFFFFFFFFFFFFFF);
            else if (type == typeof(Decimal) || type == typeof(decimal?) || type == typeof(Single) || type == typeof(Single?) || type == typeof(Double) || type == typeof(Double?))
                return new decimal(-1, -1, Int32.MaxValue, false, 0);
            // Types outside the list, such as bool, enums, char and DateTime, throw here.
            throw new DatabaseLayerException(string.Format("Type {0} cannot be handled!", type));
        }

        public static decimal GetMinFromType(Type type)
        {
            // Unsigned types have zero as their minimum. Signed types use the negated bound from
            // GetMaxFromType minus one, so short gives -0x3FFF - 1 = -0x4000. The floating and
            // decimal types get the same 96-bit magnitude as the maximum, negated.
            if (type == typeof(ushort) || type == typeof(ushort?))
                return decimal.Zero;
            else if (type == typeof(uint) || type == typeof(uint?))
                return decimal.Zero;
            else if (type == typeof(ulong) || type == typeof(ulong?))
                return decimal.Zero;
            else if (type == typeof(short) || type == typeof(short?))
                return new decimal(-0x3FFF - 1);
            else if (type == typeof(int) || type == typeof(int?))
                return new decimal(-0x3FFFFFFF - 1);
            else if (type == typeof(long) || type == typeof(long?))
                return new decimal(-0x3FFFFFFFFFFFFFFF - 1);
            else if (type == typeof(Decimal) || type == typeof(decimal?) || type == typeof(Single) || type == typeof(Single?) || type == typeof(Double) || type == typeof(Double?))
                return new decimal(-1, -1, Int32.MaxValue, true, 0);
            throw new DatabaseLayerException(string.Format("Type {0} cannot be handled!", type));
        }

        public static Dictionary<PropertyInfo, IDatabaseObject> GetAllParentReferences(IDatabaseObject obj)
        {
            // Maps every public property whose type is, or implements, IDatabaseObject to its
            // current value. Unset references are stored as null entries, so the count equals the
            // number of such properties.
            Dictionary<PropertyInfo, IDatabaseObject> references = new Dictionary<PropertyInfo, IDatabaseObject>();
            var allProperties = obj.GetType().GetProperties();
            foreach (PropertyInfo prop in allProperties)
            {
                if (TypeImplements(prop.PropertyType, typeof(IDatabaseObject)))
                {
                    IDatabaseObject reference = ReflectionHelper.GetPropertyValue(obj, prop) as IDatabaseObject;
                    references.Add(prop, reference);
                }
            }
            return references;
        }

        public static IEnumerable<IDatabaseObject> GetAllChildReferences(IDatabaseObject obj)
        {
            List<IDatabaseObject> references = new List<IDatabaseObject>();
            var allProperties = obj.GetType().GetProperties();
            foreach (PropertyInfo prop in allProperties)
            {
                // Collections are matched by simple type name only, so IList<T>, ICollection<T>
                // and arrays are not searched. The as-cast relies on IEnumerable<T> covariance, so
                // a List<T> of some reference type implementing IDatabaseObject passes. Other
                // element types give null and are skipped.
                if (prop.PropertyType.Name == "IEnumerable`1" || prop.PropertyType.Name == "List`1")
                {
                    IEnumerable<IDatabaseObject> children = ReflectionHelper.GetPropertyValue(obj, prop) as IEnumerable<IDatabaseObject>;
                    if (children != null)
                        references.AddRange(children);
                }
            }
            return references;
        }

        public static bool IsCollectionType(Type type)
        {
            // String is excluded first, because it implements IEnumerable over its characters and
            // would otherwise count as a collection.
            if (type == typeof(string))
                return false;
            // Arrays, lists and dictionaries all pass this non-generic IEnumerable check.
            if (TypeImplements(type, typeof(System.Collections.IEnumerable)))
                return true;
            if (TypeImplements(type, typeof(System.Collections.Generic.IEnumerable<>)))
                return true;
            return false;            
        }

        public static Type GetArrayedType(Type type)
        {
            // Non-array types return null. For int[] the array's IEnumerable<int> interface gives
            // int. A jagged int[][] gives int[].
            if (type.IsArray)
            {
                Type arrayof = type.GetInterfaces().FirstOrDefault(i => i.Name == "IEnumerable`1");
                if (arrayof != null)
                {
                    Type[] genericArgs = arrayof.GetGenericArguments();
                    if (genericArgs.Count() == 1)
                    {
                        return genericArgs[0];
                    }
                    else
                    {
                        throw new InvalidOperationException(string.Format("Expecting a single generic argument for arrayed type {0}", type));
                    }
                }
                else
                {
                    // A multi-dimensional array such as int[,] does not implement IEnumerable<T>,
                    // so it ends up here.
                    throw new InvalidOperationException(string.Format("Array type {0} does not implement IEnumerable!", type));
                }
            }
            return null;
        }

        public static bool GetDictionaryGenericArgs(object dictionary, out Type keyType, out Type valueType)
        {
            return GetDictionaryGenericArgs(dictionary.GetType(), out keyType, out valueType);
        }

        public static bool GetDictionaryGenericArgs(Type dictionaryType, out Type keyType, out Type valueType)
        {
            // Matching is by simple name only. Any type named Dictionary`2 qualifies, while
            // SortedDictionary or IDictionary<,> return false with both types set to null.
            if (dictionaryType.Name == "Dictionary`2")
            {
                Type[] genericArgs = dictionaryType.GetGenericArguments();
                if (genericArgs == null || genericArgs.Count() != 2)
                    throw new System.ArgumentException("Internal error: dictionary does not have 2 generic arguments");
                keyType = genericArgs[0];
                valueType = genericArgs[1];
                return true;
            }
            keyType = null;
            valueType = null;
            return false;
        }

        public static Type GetCollectionGenericValueType(Type type)
        {
            // A dictionary yields its value type, an array its element type, and any other
            // collection its first generic argument. A non-generic collection such as ArrayList
            // has no generic arguments, so the indexing throws IndexOutOfRangeException.
            if (IsCollectionType(type))
            {
                if (type.Name == "Dictionary`2")
                    return type.GetGenericArguments()[1];
                if (!type.IsArray)
                    return type.GetGenericArguments()[0];
                return GetArrayedType(type);
            }
            return null;
        }

        public static object CreateNewOf(object source, params object[] constructorParameters)
        {
            var type = source.GetType();
            // The new object has the runtime type of source, not its declared type. Activator
            // chooses the constructor that matches constructorParameters and throws
            // MissingMethodException when none fits.
            return Activator.CreateInstance(type, constructorParameters);

        }
    }
}
