/*
 * Extends schema lookups with the database and a collections factory. It adds per-column property
 * lookup, decoding of dictionary and list types into key and value types plus a key property, and
 * a way to store a table definition in the cache.
 */
using System;
namespace EvriNix.DatabaseFramework
{
	/// <summary>
	/// Interface for retrieving and managing <see cref="TableDef">TableDefs</see> and cooperating with a <see cref="ITableManagerCache"/>.
	/// </summary>
	public interface ITableManager : ISchemaManager
	{
		IDatabase Database { get; }
		CollectionsFactory CollectionFactory { get; }

		IPropertyInfo GetProperty(IDatabaseObject obj, ColumnDef column);
		IPropertyInfo GetProperty(DbTypeInfo type, ColumnDef column);
		Boolean DecodeDictionaryType(Type dictionaryType, out Type keyType, out Type valueType, out IPropertyInfo keyProperty);
		Boolean DecodeListTypeAsDictionary(Type listType, out Type keyType, out Type valueType, out IPropertyInfo keyProperty);
		IPropertyInfo GetDictionaryKeyProperty(Type keyType, Type valueType);
		void AddToCache(DbTypeInfo dbTypeInfo, TableDef tableDef);
	}
}
