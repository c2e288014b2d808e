/*
 * Converts database objects to and from XML elements whose names are the objects' runtime type
 * names. Plain values become attributes and linked objects become named child elements, each
 * handled by the serializer that the database has registered for the child's type and the XML
 * format. Both directions thread one parentList through the recursion; it holds the chain of
 * objects currently being processed. On the way out, the chain stops a linked object that is
 * already an ancestor from being written again. On the way in, it lets a back-link resolve to the
 * instance already being built.
 */
using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Collections;

namespace EvriNix.DatabaseFramework.Serialization
{
    /// <summary>
    /// Turns a database object into an XElement named after its runtime type, with its values as
    /// attributes and its sub-objects as child elements, using the serializer registered for each
    /// child's type. Deserialize reads that form back.
    /// </summary>
    public class XmlDatabaseObjectSerializer<T> : AbstractDatabaseObjectSerializer<T>,
                                                  IDatabaseObjectSerializer<T> where T : IDatabaseObject
    {
        /// <summary>
        /// Source of child providers and of the serializers for nested types, and assigned to every
        /// object this class deserializes.
        /// </summary>
        private IDatabase Database { get; set; }

        public XmlDatabaseObjectSerializer(IDatabase database, IDatabaseObjectProvider<T> provider)
            : base(provider)
        {
            this.Database = database;
        }

        /// <summary>
        /// Passed to Database.GetSerializer, so nested objects are written and read by serializers
        /// of the same XML format.
        /// </summary>
        public SerializerType Type
        {
            get { return SerializerType.Xml; }
        }

        public object Serialize(IDatabaseObject obj, bool expandParentObjects, bool clearIdColumns)
        {
            // Starts with an empty chain; the result is an XElement, or null when obj is null.
            return this.Serialize(obj, expandParentObjects, clearIdColumns, new List<IDatabaseObject>());
        }

        protected XElement Serialize(IDatabaseObject obj, bool expandParentObjects, bool clearIdColumns,
                                     List<IDatabaseObject> parentList)
        {
            if (obj != null)
            {
                // obj stays in the chain only while its own sub-objects are written and is removed
                // before returning, so the list always holds just the current path from the root.
                parentList.Add(obj);
                // element
                XElement element = new XElement(obj.GetType().ToString());

                // element attributes
                Dictionary<string, string> attributes = this.GetObjectValueAttributes(obj, expandParentObjects,
                                                                                       clearIdColumns);
                // GetObjectValueAttributes decides the attribute set from the two flags; each key
                // becomes one attribute holding the string it maps to.
                foreach (string key in attributes.Keys)
                {
                    string value = attributes[key];
                    element.Add(new XAttribute(XName.Get(key), value));
                }

                // different types of sub elements
                Dictionary<string, object> subObjects = this.GetObjectSubObjects(obj, expandParentObjects);
                foreach (string subObjectKey in subObjects.Keys)
                {
                    object subObject = subObjects[subObjectKey];

                    // A null sub-object gets no element at all, which Deserialize reads as "not
                    // present".
                    if (subObject != null)
                    {
                        XElement subElement = new XElement(subObjectKey);
                        
                        // sub objects list of objects implementing IDatabaseObject
                        if (ReflectionHelper.IsGenericInterface(subObject.GetType(), typeof(IEnumerable<IDatabaseObject>)) ||
                            (ReflectionHelper.TypeImplements(subObject.GetType(), typeof(IEnumerable)) && subObject.GetType() != typeof(string)))
                        {
                            // array of elements
                            foreach (IDatabaseObject sub in (subObject as IEnumerable<IDatabaseObject>))
                            {
                                // Collection items are written even if they appear in the chain;
                                // only the single-object branch below checks it.
                                XElement subSubElement = this.SerializeChildObject(sub, expandParentObjects,
                                                                                   clearIdColumns, parentList);
                                if (subSubElement != null)
                                {
                                    subElement.Add(subSubElement);
                                }
                            }
                        }
                        else if(ReflectionHelper.TypeImplements(subObject.GetType(), typeof(IDatabaseObject)))
                        {
                            // single element for single object
                            var sub = subObject as IDatabaseObject;
                            // When the linked object is found in the chain, subElement is still
                            // added but left empty. DeserializeParent reads that empty element as
                            // "take the enclosing object", which prevents endless recursion on
                            // back-links.
                            if (this.Provider.GetSuitableParent(parentList, sub.ExtendedTypeInfo, sub.Id) == null)
                            {
                                XElement subSubElement = this.SerializeChildObject(sub, expandParentObjects,
                                                                                   clearIdColumns, parentList);
                                if (subSubElement != null)
                                {
                                    subElement.Add(subSubElement);
                                }
                            }
                        }
                        element.Add(subElement);
                    }
                }
                parentList.Remove(obj);
                return element;
            }
            return null;
        }

        /// <summary>
        /// Turns Serialize's output back into an object. Parents written as "_ID" attributes are
        /// taken from the chain of objects being read, or else loaded by their provider.
        /// </summary>
        public T Deserialize(string serialized)
        {
            // Throws if the text is not well-formed XML; the root starts a fresh chain.
            return this.Deserialize(XElement.Parse(serialized), new List<IDatabaseObject>());
        }

        protected T Deserialize(XElement element, List<IDatabaseObject> parentList)
        {
            T obj = this.Provider.CreateInstance();
            obj.ExtendedTypeInfo = this.Provider.ExtendedTypeInfo;
            obj.Database = this.Database;
            // Checked against the instance the provider creates, so a mismatched element throws
            // before any property is set.
            if (element.Name.LocalName != obj.GetType().ToString())
            {
                throw new SerializationException(string.Format("Element {0} does not hold an object of type {1}", element.Name, obj.GetType()));
            }

            // obj is in the chain while its parents and children are read, so links back to it
            // resolve to this instance.
            parentList.Add(obj);
            foreach (ColumnDef column in Table.PhysicalColumns)
            {
                IPropertyInfo prop = Provider.TableManager.GetProperty(obj, column);
                if (column.PropertyName == "Id")
                {
                    // A missing Id attribute gives 0.
                    obj.Id = int.Parse((string)element.Attribute("Id") ?? "0");
                }
                else if (ReflectionHelper.TypeImplements(prop.PropertyType, typeof(IDatabaseObject)))
                {
                    prop.SetValue(obj, this.DeserializeParent(element, column, prop.ExtendedPropertyType, parentList));
                }
                else
                {
                    XAttribute attribute = element.Attribute(column.PropertyName);
                    // A missing attribute leaves the value the provider's new instance already
                    // has.
                    if (attribute != null)
                    {
                        prop.SetValue(obj, ParseValue(attribute.Value, prop.PropertyType));
                    }
                }
            }

            // Each child property is looked up by its PropertyName, matching the element names
            // that Serialize writes from its sub-object keys.
            foreach (KeyValuePair<ColumnDef, IDatabaseObjectProvider<IDatabaseObject>> child in Database.GetChildProviders(obj))
            {
                XElement subElement = element.Element(child.Key.PropertyName);
                if (subElement != null)
                {
                    IPropertyInfo prop = Provider.TableManager.GetProperty(obj, child.Key);
                    List<IDatabaseObject> children = new List<IDatabaseObject>();
                    // Each child element is read with the child provider's type info, not with the
                    // element name.
                    foreach (XElement childElement in subElement.Elements())
                    {
                        children.Add(this.DeserializeChildObject(childElement, child.Value.ExtendedTypeInfo, parentList));
                    }

                    if (ReflectionHelper.IsCollectionType(prop.PropertyType))
                    {
                        // The collection factory unwraps virtual rows into plain values.
                        IEnumerable list = Provider.TableManager.CollectionFactory.CreateCollection(prop.PropertyType) as IEnumerable;
                        foreach (IDatabaseObject sub in children)
                        {
                            Provider.TableManager.CollectionFactory.AddToList(list, sub);
                        }
                        prop.SetValue(obj, list);
                    }
                    else if (children.Count > 0)
                    {
                        prop.SetValue(obj, children[0]);
                    }
                }
            }
            // Removing obj restores the chain for the caller, mirroring Serialize.
            parentList.Remove(obj);
            return obj;
        }

        /// <summary>
        /// A parent comes from its "_ID" attribute or, when parents were expanded, from its own
        /// element; an empty element is one that Serialize skipped because it was in the chain.
        /// </summary>
        private IDatabaseObject DeserializeParent(XElement element, ColumnDef column, DbTypeInfo parentType,
                                                  List<IDatabaseObject> parentList)
        {
            XAttribute idAttribute = element.Attribute(column.PropertyName + "_ID");
            XElement parentElement = element.Element(column.PropertyName);
            // The "_ID" attribute takes precedence over any element of the same name.
            if (idAttribute != null)
            {
                // Throws if the attribute is not an integer.
                int parentId = int.Parse(idAttribute.Value);
                // A containing parent is the enclosing object, whatever id the attribute holds.
                IDatabaseObject parent = (column.IsContainingParent || parentId != 0)
                    ? Provider.GetSuitableParent(parentList, parentType, column.IsContainingParent ? 0 : parentId) : null;
                // For example, "Owner_ID"="5" on a non-containing column first searches the chain
                // for id 5 and, failing that, calls the parent type's provider Get(5).
                // "Owner_ID"="0" on such a column gives null.
                if (parent == null && parentId != 0)
                {
                    parent = Database.GetObjectProvider(parentType).Get(parentId);
                }
                return parent;
            }
            else if (parentElement != null && parentElement.HasElements)
            {
                // Only the first element inside is read as the expanded parent.
                return this.DeserializeChildObject(parentElement.Elements().First(), parentType, parentList);
            }
            else if (parentElement != null)
            {
                // An empty element stands for an ancestor that Serialize skipped, so the nearest
                // matching object in the chain is used.
                return Provider.GetSuitableParent(parentList, parentType, 0);
            }
            return null;
        }

        /// <summary>
        /// Serialize writes values with ToString, so they are parsed back in the same culture; an
        /// empty value, which Serialize writes for null, gives null.
        /// </summary>
        private static object ParseValue(string value, System.Type type)
        {
            // A Nullable<X> property is parsed as X; the null case is handled by the empty check
            // below.
            System.Type target = System.Nullable.GetUnderlyingType(type) ?? type;
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            else if (target.IsEnum)
            {
                // Enum.Parse accepts the member name that ToString writes and is case-sensitive
                // here.
                return System.Enum.Parse(target, value);
            }
            else if (target == typeof(System.DateTimeOffset))
            {
                return System.DateTimeOffset.Parse(value);
            }
            else if (ReflectionHelper.TypeImplements(target, typeof(IInterpretedDataValue)))
            {
                // The property sets interpreted values from their text.
                return value;
            }
            // Convert.ChangeType uses the current culture, so a value written under one culture
            // may fail or change when read under another. It throws if the text does not fit
            // target.
            return System.Convert.ChangeType(value, target);
        }

        protected IDatabaseObject DeserializeChildObject(XElement element, DbTypeInfo type, List<IDatabaseObject> parentList)
        {
            // The cast yields null unless the registered serializer is exactly
            // XmlDatabaseObjectSerializer<IDatabaseObject>, and that case throws like a missing
            // serializer.
            var serializer = Database.GetSerializer(Type, type) as XmlDatabaseObjectSerializer<IDatabaseObject>;

            if (serializer != null)
            {
                // Calling the protected overload passes on the same chain, so back-links resolve
                // across types.
                return serializer.Deserialize(element, parentList);
            }
            throw new SerializationException(string.Format("Could not find serializer for object type: {0}", type));
        }

        protected XElement SerializeChildObject(IDatabaseObject obj, bool expandParentObjects, bool clearIdColumns,
                                                List<IDatabaseObject> parentList)
        {
            // The serializer is chosen from the object's own ExtendedTypeInfo, not from the
            // property type that holds it.
            var serializer = Database.GetSerializer(Type, obj.ExtendedTypeInfo) 
                as XmlDatabaseObjectSerializer<IDatabaseObject>;
            
            if (serializer != null)
            {
                return serializer.Serialize(obj, expandParentObjects, clearIdColumns, parentList);
            }
            throw new SerializationException(string.Format("Could not find serializer for object type: {0}", obj.GetType()));
        }
    }
}
