/*
 * Declares lookups from objects or types to their table definitions, and from table or friendly
 * names back to types.
 */
using System;
using System.Collections.Generic;
namespace EvriNix.DatabaseFramework
{
	public interface ISchemaManager
	{
		TableDef GetTableDef(IDatabaseObject obj, Boolean cacheOnly = false);
		TableDef GetTableDef(DbTypeInfo type, Boolean cacheOnly = false);
		DbTypeInfo GetTypeFromTableName(String tableName, IEnumerable<DbTypeInfo> existingTypes = null);
		DbTypeInfo GetTypeFromFriendlyName(String friendlyName);
	}
}
