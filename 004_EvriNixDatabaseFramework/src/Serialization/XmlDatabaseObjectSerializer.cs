using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Collections;

namespace EvriNix.DatabaseFramework.Serialization
{
    /// <summary>
    /// Turns a database object into an XElement named after its runtime type, with its values as
    /// attributes and its sub-objects as child elements, using the serializer registered for each
    /// child's type.
    /// </summary>
    public class XmlDatabaseObjectSerializer<T> : AbstractDatabaseObjectSerializer<T>,
                                                  IDatabaseObjectSerializer<T> where T : IDatabaseObject
    {
        private IDatabase Database { get; set; }

        public XmlDatabaseObjectSerializer(IDatabase database, IDatabaseObjectProvider<T> provider)
            : base(provider)
        {
            this.Database = database;
        }

        public SerializerType Type
        {
            get { return SerializerType.Xml; }
        }

        /// <summary>
        /// Starts with an empty ancestor chain; the result is null when obj is null.
        /// </summary>
        public object Serialize(IDatabaseObject obj, bool expandParentObjects, bool clearIdColumns)
        {
            return this.Serialize(obj, expandParentObjects, clearIdColumns, new List<IDatabaseObject>());
        }

        protected XElement Serialize(IDatabaseObject obj, bool expandParentObjects, bool clearIdColumns,
                                     List<IDatabaseObject> parentList)
        {
            if (obj != null)
            {
                // obj stays in the chain while its descendants are serialized, so a parent link
                // back to it can be recognised. It is removed again before returning, so siblings
                // do not see it as an ancestor.
                parentList.Add(obj);
                // element
                XElement element = new XElement(obj.GetType().ToString());

                // element attributes
                Dictionary<string, string> attributes = this.GetObjectValueAttributes(obj, expandParentObjects,
                                                                                       clearIdColumns);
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

                    // A null sub-object adds no element at all. An empty list still adds an empty
                    // element.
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
                            // A single child that the provider matches to an object already in the
                            // chain is skipped, because serializing it would follow parent links
                            // forever. Its wrapper element is still added, empty.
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
        /// Not written yet: turning Serialize's output back into an object.
        /// </summary>
        public T Deserialize(string serialized)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// The same chain is passed on, so the loop guard also works across serializers for
        /// different types.
        /// </summary>
        protected XElement SerializeChildObject(IDatabaseObject obj, bool expandParentObjects, bool clearIdColumns,
                                                List<IDatabaseObject> parentList)
        {
            var serializer = Database.GetSerializer(Type, obj.ExtendedTypeInfo) 
                as XmlDatabaseObjectSerializer<IDatabaseObject>;
            
            if (serializer != null)
            {
                return serializer.Serialize(obj, expandParentObjects, clearIdColumns, parentList);
            }
            // Thrown when no serializer is registered for the type, or when the registered one is
            // not an XML serializer of IDatabaseObject.
            throw new SerializationException(string.Format("Could not find serializer for object type: {0}", obj.GetType()));
        }
    }
}
