using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace EvriNix.DatabaseFramework
{
    public class CollectionsFactory
    {
        public ITableManager TableManager { get; }

        public CollectionsFactory(ITableManager tableManager)
        {
            TableManager = tableManager;
        }

        /// <summary>
        /// Create an array from a list of objects
        /// </summary>
        /// <param name="listObjects">Object list</param>
        /// <returns>System.Array</returns>
        public Array CreateArrayFrom<T>(IEnumerable<T> listObjects)
        {
            // Element 0's runtime type sets the array's element type, so a later element of an
            // unrelated type fails in SetValue. Null, empty or a null first item yields null.
            if (listObjects != null && listObjects.Count() > 0 && listObjects.ElementAt(0) != null)
            {
                // MakeArrayType(1) gives a one-dimensional array type; the count goes to its
                // constructor as the length.
                var array = Activator.CreateInstance(listObjects.ElementAt(0).GetType().MakeArrayType(1), listObjects.Count()) as Array;
                if (array != null)
                {
                    // Count and ElementAt run on every pass, so a non-list enumerable is
                    // enumerated again for each element.
                    for (int i = 0; i < listObjects.Count(); ++i)
                    {
                        array.SetValue(listObjects.ElementAt(i), i);
                    }
                }
                return array;
            }
            return null;
        }

        /// <summary>
        /// Instantiate a collection instance for the specified target type. Including an optional list of items to populate the collection.
        /// </summary>
        /// <param name="targetType"></param>
        /// <param name="listObjects"></param>
        /// <returns></returns>
        public object CreateCollection(Type targetType, IEnumerable listObjects = null)
        {
            // Matches on the generic type's simple name, so any type named ObservableCollection`1
            // is routed here.
            if (targetType.Name == "ObservableCollection`1")
            {
                return CreateObservableCollection(targetType, listObjects);
            }
            else if (targetType.Name == "List`1" || targetType.Name == "IList`1" || targetType.Name == "IEnumerable`1" || targetType.IsArray || targetType.GenericTypeArguments.Count() == 0)
            {
                return CreateList(targetType, listObjects);
            }
            else
            {
                throw new ArgumentException($"Collection type {targetType} is not currently supported");
            }

        }

        /// <summary>
        /// Instantiate a list for a particular type.
        /// </summary>
        /// <param name="targetType"></param>
        /// <param name="listObjects"></param>
        /// <returns></returns>
        public object CreateList(Type targetType, IEnumerable listObjects = null)
        {
            return CreateArbitraryCollection(typeof(List<>), targetType, listObjects);
        }

        /// <summary>
        /// Adds a row object to a collection, unwrapping virtual objects when the collection does not hold database objects.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="rowObjectData"></param>
        public void AddToList(IEnumerable list, IDatabaseObject rowObjectData)
        {
            // The item type is taken from the collection, so the row object goes in as is only
            // when that type is a database object.
            MethodInfo addMethod = list.GetType().GetMethod("Add");
            if(addMethod != null)
            {
                Type itemType = ReflectionHelper.GetCollectionGenericValueType(list.GetType());
                if (ReflectionHelper.TypeImplements(itemType, typeof(IDatabaseObject)))
                {
                    addMethod.Invoke(list, new object[1] { rowObjectData });
                }
                else if (rowObjectData is IVirtualDatabaseObject)
                {
                    // For lists of plain values, the value is read from the virtual object's
                    // property named by the item type's full name.
                    object value = (rowObjectData as IVirtualDatabaseObject).GetPropertyValue(itemType.FullName);
                    addMethod.Invoke(list, new object[1] { value });
                }
                else
                {
                    throw new InvalidDatabaseObjectTypeException(typeof(IVirtualDatabaseObject), rowObjectData.GetType());
                }
            }
            else
            {
                throw new SchemaException($"Add method not found for collection {list.GetType().Name}");
            }
        }

        /// <summary>
        /// Instantiate an observable collection for a particular type.
        /// </summary>
        /// <param name="targetType"></param>
        /// <param name="listObjects"></param>
        /// <returns></returns>
        public object CreateObservableCollection(Type targetType, IEnumerable listObjects = null)
        {
            return CreateArbitraryCollection(typeof(ObservableCollection<>), targetType, listObjects);
        }

        /// <summary>
        /// Instantiate a collection with generic arguments the same as the targetType.
        /// </summary>
        /// <param name="collectionType"></param>
        /// <param name="targetType"></param>
        /// <param name="listObjects"></param>
        /// <returns></returns>
        public object CreateArbitraryCollection(Type collectionType, Type targetType, IEnumerable listObjects = null)
        {
            // Element type: an array's element type, the type itself when it is not generic,
            // otherwise its first generic argument. Example: List<Person> gives Person; Person[]
            // gives Person.
            Type argType = targetType.IsArray ? ReflectionHelper.GetArrayedType(targetType) : targetType.GenericTypeArguments.Count() == 0 ? targetType : targetType.GenericTypeArguments[0];
            if (listObjects is null)
                return Activator.CreateInstance(collectionType.MakeGenericType(argType));
            else
                return Activator.CreateInstance(collectionType.MakeGenericType(argType), typeof(Enumerable).GetMethod("Cast").MakeGenericMethod(argType).Invoke(null, new object[] { listObjects }));
        }

        /// <summary>
        /// Instantiate a dictionary with its type and generic arguments matching the input enumerable type.
        /// </summary>
        /// <param name="listObjects"></param>
        /// <returns></returns>
        public object CreateDictionary(IEnumerable listObjects)
        {
            // The key property comes from the table metadata; each element's key is read from that
            // property.
            if (TableManager.DecodeListTypeAsDictionary(listObjects.GetType(), out Type keyType, out Type valueType, out IPropertyInfo keyProperty))
            {
                return CreateDictionary(keyType, valueType, keyProperty, listObjects);
            }
            else
                throw new ArgumentException($"Type {listObjects.GetType()} cannot be decoded as a dictionary");
        }

        /// <summary>
        /// Instantiate a dictionary with the specified key and value types, and optionally the members of a copyable enumerable.
        /// </summary>
        /// <param name="targetKeyType"></param>
        /// <param name="targetValueType"></param>
        /// <param name="keyProperty"></param>
        /// <param name="listObjects"></param>
        /// <returns></returns>
        public object CreateDictionary(Type targetKeyType, Type targetValueType, IPropertyInfo keyProperty = null, IEnumerable listObjects = null)
        {
            // Both or neither: a key property is useless without items, and items cannot be keyed
            // without it.
            if ((keyProperty == null) != (listObjects == null))
                throw new ArgumentException("Both keyProperty and listObjects must be provided or both must be ommitted.");

            object dictionary = Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(targetKeyType, targetValueType));
            if (dictionary != null && listObjects != null)
            {
                MethodInfo addMethod = dictionary.GetType().GetMethod("Add");
                
                foreach (object listElement in listObjects)
                {
                    object key = keyProperty.GetValue(listElement, false);
                    // Dictionary.Add throws on a duplicate key, so two elements with the same key
                    // value make the whole call fail.
                    addMethod.Invoke(dictionary, new object[] { key, listElement });
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Converts a dictionary into a list of objects. In this type conversion, the keys are lost since the list is created on the basis
        /// of the dictionary values.
        /// </summary>
        /// <param name="dictionary"></param>
        /// <returns></returns>
        /// <remarks>This method requires a keyProperty, since the only way to set the correct key in the list object is if
        /// a property which properly can be set. The field keyProperty should be the correct key property of the list.</remarks>
        public object CreateListFromDictionary(object dictionary)
        {
            if (dictionary != null && TableManager.DecodeDictionaryType(dictionary.GetType(), out Type keyType, out Type valueType, out IPropertyInfo keyProperty))
            {
                return CreateListFromDictionary(keyProperty, dictionary);
            }
            // Returns null, not an empty list, when the type is not a decodable data-object
            // dictionary.
            return null;    // non data object index dictionaries are not suitable for conversion since we would lose the index key
        }

        /// <summary>
        /// Converts a dictionary into a list of objects. In this type conversion, the keys are lost since the list is created on the basis
        /// of the dictionary values.
        /// </summary>
        /// <param name="dictionary"></param>
        /// <returns></returns>
        /// <remarks>This method requires a keyProperty, since the only way to set the correct key in the list object is if
        /// a property which properly can be set. The field keyProperty should be the correct key property of the list.</remarks>
        public object CreateListFromDictionary(IPropertyInfo keyProperty, object dictionary)
        {
            if (dictionary == null || !ReflectionHelper.GetDictionaryGenericArgs(dictionary, out Type keyType, out Type valueType))
                throw new ArgumentException("Both keyProperty and listObjects must be provided or both must be ommitted.");
            // The property type must match the dictionary key type exactly, since the key is
            // written back into each value.
            if (keyProperty != null && keyProperty.PropertyType != keyType)
                throw new ArgumentException("Dictionary key type does not match property type");

            object list = Activator.CreateInstance(typeof(List<>).MakeGenericType(valueType));
            // With a null keyProperty the list is returned empty, never filled.
            if (list != null && keyProperty != null)
            {
                MethodInfo addMethod = list.GetType().GetMethod("Add");
                PropertyInfo keyPropertyInfo = dictionary.GetType().GetProperty("Keys");
                MethodInfo getEnumeratorMethod = keyPropertyInfo.PropertyType.GetMethod("GetEnumerator");
                MethodInfo tryGetValueMethod = dictionary.GetType().GetMethod("TryGetValue");
                object keys = keyPropertyInfo.GetValue(dictionary);
                var enumer = getEnumeratorMethod.Invoke(keys, new object[0]) as IEnumerator;
                if (enumer != null)
                {
                    while (enumer.MoveNext())
                    {
                        object key = enumer.Current;
                        object[] args = new object[2] { key, null };
                        if ((bool)tryGetValueMethod.Invoke(dictionary, args))
                        {
                            object value = args[1];    // retrieve the result
                            // Writes the dictionary key into the value object, so the value is
                            // changed in place.
                            keyProperty.SetValue(value, key);  // ensure the object is updated with the key value
                            addMethod.Invoke(list, new object[1] { value });
                        }
                        else
                            throw new InvalidOperationException($"Unable to find value for key {key}");
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Wraps each collection item in a VirtualDatabaseObject so list rows can be inserted as
        /// table rows.
        /// </summary>
        public IEnumerable<VirtualDatabaseObject> CreateVirtualList(TableDef inputTable, object inputCollection, IDatabaseObject parent)
        {
            List<VirtualDatabaseObject> objectList = new List<VirtualDatabaseObject>();
            var type = inputCollection.GetType();
            // A dictionary yields an empty result.
            if (type.Name != "Dictionary`2")
            {
                var enumerator = type.GetMethod("GetEnumerator").Invoke(inputCollection, new object[0]) as IEnumerator;
                while (enumerator.MoveNext())
                {
                    Dictionary<string, object> propertiesDictionary = new Dictionary<string, object>();
                    foreach (var column in inputTable.Columns)
                    {
                        // Id is skipped and left for the database to assign.
                        if (column.Name != "Id")
                        {
                            // Any column whose name contains "_Id" gets the parent object; every
                            // other column gets the current item.
                            if (column.Name.Contains("_Id")) //New handling of self referencing list
                            {
                                propertiesDictionary.Add(column.PropertyName, parent);
                            }
                            else
                            {
                                propertiesDictionary.Add(column.PropertyName, enumerator.Current);
                            }
                        }
                    }
                    objectList.Add(new VirtualDatabaseObject(inputTable.TableManager, inputTable, propertiesDictionary));  //Make a virtual list, to be able to insert it directly
                }
            }
            return objectList;
        }
    }
}
