using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace EvriNix.DatabaseFramework.Serialization
{
    /// <summary>
    /// Abstract implementation of a serializer for a particular type of database object.
    /// 
    /// This class forms the root of all serializers and provide methods for enumerating
    /// the columns and objects within an object.
    /// </summary>
    /// <typeparam name="T">Type of object this serializer instance is going to handle</typeparam>
    public abstract class AbstractDatabaseObjectSerializer<T> where T : IDatabaseObject
    {
        /// <summary>
        /// Object provider implementation
        /// </summary>
        protected IDatabaseObjectProvider<T> Provider { get; }

        /// <summary>
        /// Table for given type this serializer serializes
        /// </summary>
        protected TableDef Table { get; private set; }

        public AbstractDatabaseObjectSerializer(IDatabaseObjectProvider<T> provider)
        {
            Provider = provider;
            Table = provider.Table;
        }

        /// <summary>
        /// Gets a dictionary of column name/value for the given object
        /// </summary>
        /// <param name="obj">Database object to get values from</param>
        /// <param name="expandParentObjects">Whether to explode parent objects into their constituent parts. If this parameter is 
        /// false, the value of any parents in the column-value is the Id of that parent object. If this value is true, then the column
        /// for that parent object will not be included in the returned result</param>
        /// <param name="clearIdColumns">Whether to clear ID column (eg. set to 0). This may be desirable when replicating a copy of the data in a
        /// database where some other constraint forces the ID column to be globally unique - ie the ID of this object must end up being the same</param>
        /// <returns>Dictionary of column name/value</returns>
        protected Dictionary<string, string> GetObjectValueAttributes(IDatabaseObject obj, bool expandParentObjects, bool clearIdColumns)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            
            foreach (ColumnDef column in Table.PhysicalColumns)
            {
                IPropertyInfo prop = Provider.TableManager.GetProperty(obj, column);
                // Values are read through the table manager's property info, so virtual columns
                // work too.
                object val = prop.GetValue(obj, false);

                // Id goes out as an integer string, or "0" when clearIdColumns is set.
                if (column.PropertyName == "Id")
                {
                    int id = 0;
                    if (!clearIdColumns)
                    {
                        // The cast assumes Id is an int.
                        id = (int)val;
                    }
                    result.Add("Id", id.ToString());
                }
                else if (ReflectionHelper.TypeImplements(prop.PropertyType, typeof(IDatabaseObject)))
                {
                    // When parents are expanded their column is left out here; GetObjectSubObjects
                    // returns them instead.
                    if (!expandParentObjects)
                    {
                        int parentId = 0;
                        IDatabaseObject dbVal = val as IDatabaseObject;
                        if (dbVal != null)
                        {
                            parentId = dbVal.Id;
                        }
                        // A missing parent is written as "_ID" = "0".
                        result.Add(column.PropertyName + "_ID", parentId.ToString());
                    }
                }
                else
                {
                    string s = string.Empty;
                    if (val != null)
                    {
                        // Other values use ToString, and null becomes an empty string.
                        s = val.ToString();
                    }
                    result.Add(column.PropertyName, s);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets a dictionary of column name/objects
        /// </summary>
        /// <param name="obj">Object to get subobjects from</param>
        /// <param name="expandParentObjects">Whether to include or explode parent objects</param>
        /// <returns>Dictionary of column name/subobjects</returns>
        protected Dictionary<string, object> GetObjectSubObjects(IDatabaseObject obj, bool expandParentObjects)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();

            // Table falls back to the schema definition if the provider had none.
            if (Table == null)
            {
                Table = Provider.Database.GetTableDef(obj);
            }

            // Get all parents if required
            if (expandParentObjects)
            {
                foreach (ColumnDef column in Table.Columns)
                {
                    IPropertyInfo prop = Provider.TableManager.GetProperty(obj, column);
                    object val = prop.GetValue(obj, false);
                    // A parent column with a null value is left out.
                    if (ReflectionHelper.TypeImplements(prop.PropertyType, typeof(IDatabaseObject)))
                    {
                        IDatabaseObject dbObj = val as IDatabaseObject;
                        if (dbObj != null)
                        {
                            result.Add(column.PropertyName, dbObj);
                        }
                    }
                }
            }

            // Get all "child" objects for this object
            Dictionary<ColumnDef, IDatabaseObjectProvider<IDatabaseObject>> children = Provider.Database.GetChildProviders(obj);
            if (children != null && children.Count() > 0)
            {
                foreach (ColumnDef col in children.Keys)
                {
                    // Collections are read as the provider reads them for saving, so a list of
                    // plain values comes back as virtual rows.
                    IPropertyInfo prop = Provider.TableManager.GetProperty(obj, col);
                    object val = ReflectionHelper.IsCollectionType(prop.PropertyType) ? Provider.GetChildObjects(obj, col) : prop.GetValue(obj, false);
                    // Child collections that are null are skipped, so their keys may be missing.
                    if (val != null)
                    {
                        result.Add(col.PropertyName, val);
                    }
                }
            }

            return result;
        }
    }
}
