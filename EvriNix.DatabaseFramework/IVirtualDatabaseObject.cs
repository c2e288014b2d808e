/*
 * Lets a database object's property values be read and written by name.
 */
using System;
namespace EvriNix.DatabaseFramework
{
	public interface IVirtualDatabaseObject : IDatabaseObject
	{
		Object GetPropertyValue(String propertyName);
		void SetPropertyValue(String propertyName, Object propertyValue);
	}
}
