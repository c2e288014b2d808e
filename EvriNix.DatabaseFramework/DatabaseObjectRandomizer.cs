/*
 * Generates random instances of T, and random column values, for test data. Construction looks up
 * the object provider for T and seeds a primary-key counter from it. CreatePerformanceTestCases
 * and RandomizeObject hand this randomizer to that provider, and GetRandomPropertyValue produces
 * the value for one column. Column values follow the schema: sequential keys for single-column
 * primary keys, existing rows for foreign keys, and number ranges taken from length and scale.
 * Values for unique columns are recorded in a lock-guarded map that is cleared at the start of
 * each batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EvriNix.DatabaseFramework
{
    public class DatabaseObjectRandomizer<T> : IDatabaseObjectRandomizer<T>
        where T: class, IDatabaseObject
    {
        #region Private Members
        /// <summary>
        /// Holds the next primary key to hand out. It is read through CurrentPrimaryKeyValue, which
        /// advances it.
        /// </summary>
        private int _CurrentPrimaryKeyValue;
        /// <summary>
        /// Records the values already produced for each unique column in the current batch, so
        /// repeats can be rejected. Access is guarded by _UniqueValuesLock.
        /// </summary>
        private Dictionary<ColumnDef, List<object>> _UniqueValues = new Dictionary<ColumnDef, List<object>>();
        private object _UniqueValuesLock = new object();
        #endregion

        #region Public Properties
        /// <summary>
        /// Sets the threshold, out of 100, for leaving a nullable date or string value null: a draw
        /// at or below it gives null.
        /// </summary>
        public int PercentNulls { get; set; }
        protected IDatabase Database { get; set; }
        /// <summary>
        /// Each read returns the current value and then increments it. A counter seeded at 5 yields
        /// 5, 6 and 7 on three reads, and any read, even one for logging, consumes a key.
        /// </summary>
        public int CurrentPrimaryKeyValue { get { return _CurrentPrimaryKeyValue++; } }

        public DbTypeInfo ExtendedTypeInfo { get; }

        protected IDatabaseObjectProvider<IDatabaseObject> Provider { get; }
        #endregion

        #region Constructors

        /// <summary>
        /// The type info defaults to one built from T. The key counter starts at the provider's
        /// next Id. It starts at 0 instead when no provider is found, when the provider reports its
        /// table is not updatable, or when it throws DatabaseLayerException.
        /// </summary>
        public DatabaseObjectRandomizer(IDatabase database, int percentNulls = 50, DbTypeInfo extendedTypeInfo = null)
        {
            Database = database;
            PercentNulls = percentNulls;
            if (extendedTypeInfo != null)
            {
                ExtendedTypeInfo = extendedTypeInfo;
            }
            else
            {
                ExtendedTypeInfo = new DbTypeInfo(typeof(T));
            }
            // Database must be non-null here, because the provider is looked up through it.
            Provider = Database.GetObjectProvider(ExtendedTypeInfo);

            if (Provider != null)
            {
                try
                {
                    _CurrentPrimaryKeyValue = Provider.GetNextId();
                }
                catch(SchemaTableNotUpdatableException)
                {
                    _CurrentPrimaryKeyValue = 0;
                }
                catch(DatabaseLayerException)
                {
                    _CurrentPrimaryKeyValue = 0;
                }
            }
        }

        /// <summary>
        /// Takes the null rate and type info from toCopy. The database comes from newDatabase, or
        /// from toCopy when newDatabase is null. The provider is fetched again and the key counter
        /// is reseeded from it rather than copied, and the unique-value record starts empty.
        /// </summary>
        public DatabaseObjectRandomizer(DatabaseObjectRandomizer<T> toCopy, IDatabase newDatabase = null)
        {
            if (newDatabase != null)
            {
                Database = newDatabase;
            }
            else
            {
                Database = toCopy.Database;
            }
            PercentNulls = toCopy.PercentNulls;
                ExtendedTypeInfo = toCopy.ExtendedTypeInfo;
            Provider = Database.GetObjectProvider(ExtendedTypeInfo);

            if (Provider != null)
            {
                try
                {
                    _CurrentPrimaryKeyValue = Provider.GetNextId();
                }
                catch (SchemaTableNotUpdatableException)
                {
                    _CurrentPrimaryKeyValue = 0;
                }
                catch (DatabaseLayerException)
                {
                    _CurrentPrimaryKeyValue = 0;
                }
            }
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Starts a top-level batch at depth 0, with an empty parent list and no preferred
        /// collection type.
        /// </summary>
        public IEnumerable<T> CreatePerformanceTestCases(int numberOfCases, int maxDepth = 10)
        {
            IEnumerable<IDatabaseObject> nullParentList = Database.ListFactory.Create<IDatabaseObject>(null);
            return CreatePerformanceTestCases(numberOfCases, nullParentList, 0, null, maxDepth);
        }

        public IEnumerable<T> CreatePerformanceTestCases(int numberOfCases, IEnumerable<IDatabaseObject> parentList, int currentDepth, Type parentPropertyType = null, int maxDepth = 10)
        {
            // Clearing here means uniqueness holds only within one batch, so a value produced by
            // an earlier call can appear again.
            lock (_UniqueValuesLock)
            {
                _UniqueValues.Clear();
            }
            // A list of plain values (a virtual table) cannot hold the row objects, so those rows
            // are gathered in a plain list.
            IEnumerable<T> retVal = Database.ListFactory.Create<T>(parentPropertyType) ?? Database.ListFactory.Create<T>();
            for (int i = 0; i < numberOfCases; i++)
            {
                // The provider may update currentDepth, which this loop shares by reference across
                // every case. A result that is null, or not a T under the as cast, stops the batch
                // with a DatabaseLayerException.
                T obj = Provider.CreateRandom(i, parentList, this, PercentNulls, maxDepth, ref currentDepth) as T;
                if (obj == null)
                    throw new DatabaseLayerException("Randomizer returned null!");
                Database.ListFactory.AddToList(retVal, obj);
            }
            return retVal;
        }

        /// <summary>
        /// Randomizes an existing object in place through the provider, starting at depth 0 with an
        /// empty parent list.
        /// </summary>
        public void RandomizeObject(IDatabaseObject obj)
        {
            int currentDepth = 0;
            Provider.RandomizeObject(obj, new List<IDatabaseObject>(),this, 5, ref currentDepth);
        }

        /// <summary>
        /// Makes up to 100 attempts to produce a value for one column. The kind of value is chosen
        /// in this order: interpreted-value types, enums, then the column's schema type (date,
        /// string or numeric). For a unique column, a value already produced in this batch is
        /// discarded and another attempt is made. After 100 rejections a nullable column gets null
        /// and a non-nullable one throws DatabaseLayerException.
        /// </summary>
        public object GetRandomPropertyValue(TableDef tableDef, ColumnDef columnDef, Type propertyType, IEnumerable<IDatabaseObject> parentList)
        {
            object retVal = null;
            int attempts = 0;

            while (attempts < 100)
            {
                if (columnDef.Nullable)
                {
                    if ((Database.Randomizer.Next(1, 100) <= PercentNulls))
                        retVal = null;
                }

                if (ReflectionHelper.TypeImplements(propertyType, typeof(IInterpretedDataValue)))
                    retVal = GetRandomInterpretedValue(propertyType);
                else if (propertyType.IsEnum)
                    retVal = GetRandomEnum(propertyType);
                else if (columnDef.DataType.IsInheritedFrom(SchemaDataType.DateTime))
                    retVal = GetRandomDateTime(columnDef.Nullable);
                else if (columnDef.DataType.IsInheritedFrom(SchemaDataType.String))
                    retVal = GetRandomString(columnDef.Length, columnDef.Nullable);
                else if (columnDef.DataType.IsInheritedFrom(SchemaDataType.Numeric))
                {
                    // A column that alone forms the primary key takes the next value of the key
                    // counter. Numeric columns mapped to bool properties get a random true or
                    // false.
                    if (tableDef.PrimaryKey != null && tableDef.PrimaryKey.Columns.Count() == 1 && tableDef.PrimaryKey.Columns.Contains(columnDef.Name))
                        retVal = CurrentPrimaryKeyValue;
                    else if (propertyType == typeof(bool))
                        retVal = GetRandomBool();
                    else
                    {
                        IDatabaseObjectProvider<IDatabaseObject> childObjectProvider = null;
                        DbTypeInfo typeInfo = null;

                        // For each foreign key whose child side is this table and includes this
                        // column, the parent table's type and provider are looked up. When several
                        // keys match, the last one wins.
                        if (tableDef.ForeignKeyColumns.Count() > 0)
                        {
                            foreach (ForeignKeyColumn fkc in tableDef.ForeignKeyColumns)
                            {
                                if (fkc.ChildTableName == tableDef.Name && fkc.ChildColumns.Contains(columnDef.Name))
                                {
                                    typeInfo = Database.GetTypeFromTableName(fkc.ParentTableName, Database.RegisteredObjectTypes);
                                    childObjectProvider = Database.GetObjectProvider(typeInfo);
                                }
                            }
                        }
                        IDatabaseObject retObject = null;
                        if (typeInfo != null)
                        {
                            // For a parent of a different type, an object already in parentList is
                            // preferred, chosen through the provider's GetSuitableParent.
                            if (typeInfo != this.ExtendedTypeInfo)
                                retObject = Provider.GetSuitableParent(parentList, typeInfo, 0);
                        }
                        if (retObject != null)
                            retVal = retObject;
                        else
                        {
                            if (childObjectProvider != null)
                            {
                                retObject = null;
                                // Otherwise a random existing row of the parent type is used, and
                                // an empty parent table gives null.
                                if (childObjectProvider.GetCountAll() > 0)
                                {
                                    retObject = childObjectProvider.GetRandom();
                                    // For a self-referencing key, up to 100 extra draws look for a
                                    // row whose type and Id match no object already in parentList.
                                    // If every draw matches one, null is used.
                                    if (typeInfo == this.ExtendedTypeInfo)
                                    {
                                        int index = 0;
                                        bool keepSearching = true;
                                        bool alreadyInParentList = false;
                                        while (keepSearching && index < 100)
                                        {
                                            alreadyInParentList = false;
                                            foreach (IDatabaseObject obj in parentList)
                                            {
                                                if ((obj.GetType() == retObject.GetType()) && (obj.Id == retObject.Id))
                                                {
                                                    alreadyInParentList = true;
                                                    break;
                                                }
                                            }
                                            if (alreadyInParentList)
                                            {
                                                retObject = childObjectProvider.GetRandom();
                                                index++;
                                            }
                                            else
                                            {
                                                keepSearching = false;
                                            }
                                        }
                                        if (alreadyInParentList)
                                            retObject = null;
                                    }
                                }
                                // The foreign-key result is returned at once, so it skips the
                                // uniqueness record below.
                                return retObject;
                            }
                            else
                            {
                                decimal minimum;
                                decimal maximum;
                                int length;
                                int decimalPlaces;
                                minimum = 0;
                                maximum = 0;
                                decimal typeMinimum = ReflectionHelper.GetMinFromType(propertyType);
                                decimal typeMaximum = ReflectionHelper.GetMaxFromType(propertyType);
                                length = columnDef.Length;
                                decimalPlaces = columnDef.Scale;
                                // Columns with length 10 or more and no scale use the property
                                // type's full range. Otherwise the range is capped at plus or
                                // minus 10^(length − scale). Example: length 5 and scale 2 on a
                                // decimal property give −1000 to 1000, rounded to 2 places.
                                if (length >= 10 && decimalPlaces == 0)
                                {
                                    minimum = typeMinimum;
                                    maximum = typeMaximum;
                                }
                                else
                                {
                                    minimum = new decimal(Math.Max(decimal.ToDouble(typeMinimum), -1.0 * Math.Pow(10, length - decimalPlaces)));
                                    maximum = new decimal(Math.Min(decimal.ToDouble(typeMaximum), Math.Pow(10, length - decimalPlaces)));
                                }
                                retVal = GetRandomDecimal(minimum, maximum, decimalPlaces);
                            }
                        }
                    }
                }
                // The first value for a column starts that column's list. A later value already in
                // the list is cleared and the loop retries, while a new value is recorded.
                // Non-unique columns leave after a single pass.
                if (columnDef.IsUnique)
                {
                    lock (_UniqueValuesLock)
                    {
                        if (!_UniqueValues.ContainsKey(columnDef))
                        {
                            List<object> defList = new List<object>();
                            defList.Add(retVal);
                            _UniqueValues.Add(columnDef, defList);
                            break;
                        }
                        else
                        {
                            List<object> defList = _UniqueValues[columnDef];
                            if (defList.Contains(retVal))
                            {
                                retVal = null;
                                attempts++;
                            }
                            else
                            {
                                defList.Add(retVal);
                                break;
                            }
                        }
                    }
                }
                else
                    break;
            }
            if (attempts >= 100)
            {
                if (columnDef.Nullable)
                    retVal = null;
                else
                    throw new DatabaseLayerException(string.Format("Unable to randomize value for column {0} after {1} attempts!", columnDef.Name, attempts));
            }

            return retVal;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Returns null at the PercentNulls rate for nullable columns. Otherwise it builds a date a
        /// few years either side of now from separately drawn month, day, hour, minute and second.
        /// The day is drawn no higher than 28, which keeps it valid in every month.
        /// </summary>
        private DateTime? GetRandomDateTime(bool nullable)
        {
            if (nullable)
            {
                if (GetRandomInt(1, 100) <= PercentNulls)
                    return null;
            }
            // Only the year of this shifted date is used.
            DateTime year = DateTime.Now.AddYears(GetRandomInt(-5, 5));
            return new DateTime(year.Year, GetRandomInt(1, 12), GetRandomInt(1, 28), GetRandomInt(0, 23), GetRandomInt(0, 60), GetRandomInt(0, 60));
        }

        private int GetRandomInt(int min, int max)
        {
            return Database.Randomizer.Next(min, max);
        }

        /// <summary>
        /// Scales a random fraction by the span max − min, adds min, then rounds to fractionals
        /// places. With min −1000, max 1000 and a fraction of 0.25, the result is −500.
        /// </summary>
        private decimal GetRandomDecimal(decimal min, decimal max, int fractionals = 0)
        {
            var ratio = max - min;
            return Math.Round((min + new decimal(Database.Randomizer.NextDouble()) * ratio), fractionals);
        }

        /// <summary>
        /// A maxChars of 0 is read as 100. The length is drawn from 1 up to maxChars, and each
        /// character is drawn separately from a fixed code range.
        /// </summary>
        private string GetRandomString(int maxChars, bool nullable)
        {
            if (maxChars == 0)
            {
                maxChars = 100;
            }
            if (nullable)
            {
                if (GetRandomInt(1, 100) <= PercentNulls)
                    return null;
            }
            int length = GetRandomInt(1, maxChars);
            char[] retVal = new char[length];
            for (int i = 0; i < length; i++)
            {
                retVal[i] = (char)GetRandomInt(65, 122);
            }
            return new string(retVal);
        }

        /// <summary>
        /// Draws from 1 to 100 and gives false at 50 or below.
        /// </summary>
        private bool GetRandomBool()
        {
            if (GetRandomInt(1, 100) <= 50)
                return false;
            return true;
        }

        /// <summary>
        /// Collects every static property of the type that holds an IInterpretedDataValue and picks
        /// one of them at random. A type with no such properties gives null.
        /// </summary>
        private IInterpretedDataValue GetRandomInterpretedValue(Type propertyType)
        {
            List<IInterpretedDataValue> settings = new List<IInterpretedDataValue>();
            foreach (PropertyInfo property in ReflectionHelper.GetStaticProperties(propertyType, propertyType))
            {
                var setting = property.GetValue(null) as IInterpretedDataValue;
                if (setting != null)
                {
                    settings.Add(setting);
                }
            }
            if (settings.Count() > 0)
            {
                int index = GetRandomInt(0, settings.Count() - 1);
                return settings[index];
            }
            return null;
        }

        /// <summary>
        /// An enum with one member returns that member directly, and an enum with none returns
        /// null.
        /// </summary>
        private object GetRandomEnum(Type propertyType)
        {
            Array arr = Enum.GetValues(propertyType);
            if (arr.Length == 1)
                return arr.GetValue(0);
            else if (arr.Length > 1)
            {
                int index = GetRandomInt(0, arr.Length - 1);
                return arr.GetValue(index);
            }
            return null;
        }

        /// <summary>
        /// Goes through the copy constructor, so the copy gets a fresh key counter from its
        /// provider and an empty unique-value record.
        /// </summary>
        public IDatabaseObjectRandomizer<T> Copy(IDatabase newDatabase = null)
        {
            return new DatabaseObjectRandomizer<T>(this, newDatabase);
        }
        #endregion
    }
}
