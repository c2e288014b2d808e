/*
 * Reads DDL text into a TableDef and maps a single datatype token to a SchemaDataType.
 */
namespace EvriNix.DatabaseFramework {
    public interface IDDLReader {
        TableDef GetTableDef(string ddl, ITableManager tableManager);
        SchemaDataType GetDataType(string dataTypeToken);
    } // interface IDDLReader
} // namespace EvriNix.DatabaseFramework
