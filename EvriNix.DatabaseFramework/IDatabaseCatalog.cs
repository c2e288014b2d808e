/*
 * Reads the database's own catalog: table and view structure, unique keys and existence checks,
 * addressed by owner and name, plus foreign-key columns inferred by a RelationshipInferenceRule.
 */
using System.Collections.Generic;

namespace EvriNix.DatabaseFramework {
    public interface IDatabaseCatalog {
        List<string> GetViewColumnNames(string schema_name, string view_name);

        TableDef GetTable(string owner, string name);
        List<TableDef> GetTables(string owner);

        List<UniqueKey> GetKeys(string owner, string tableName);

        void InvalidateCache();

        bool TableExists(string owner, string name);
        bool TableExists(string name);
        bool TableExists(TableDef table);

        /// <summary>
        /// tables defaults to null, so a caller may pass a list it already read or leave it out.
        /// </summary>
        IEnumerable<ForeignKeyColumn> InferRelationships(string owner, RelationshipInferenceRule inferenceRule, List<TableDef> tables = null);
    } // interface IDatabaseCatalog
} // namespace EvriNix.DatabaseFramework
