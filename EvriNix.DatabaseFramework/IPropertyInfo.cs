/*
 * Describes a mapped property: its column, its CLR and extended types, and how to get or set its
 * value on an object. Also declares a provider that keeps current schema versions keyed by schema
 * name.
 */
using System;
using System.Collections.Generic;
namespace EvriNix.DatabaseFramework
{
	public interface IPropertyInfo
	{
		ColumnDef Column { get; }
		Type PropertyType { get; }
		DbTypeInfo ExtendedPropertyType { get; }
		String Name { get; }
		object Raw { get; }

		void SetValue(object obj, object columnData);
		object GetValue(object obj, bool idAsInt = false);
	}

	public interface ISchemaVersionInfoProvider : IDatabaseObjectProvider<SchemaVersionInfo>
	{
		Dictionary<String, SchemaVersionInfo> CurrentVersions { get; }

		SchemaVersionInfo GetCurrentVersion(String schema);
		Boolean SetCurrentVersion(String schema, SchemaVersionInfo versionInfo);
	}
}
