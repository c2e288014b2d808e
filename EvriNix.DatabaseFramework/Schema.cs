using System.Collections.Generic;

namespace EvriNix.DatabaseFramework
{
    /// <summary>
    /// An instance of data structure containing all of the table information as we serialise it back through to the xml.
    /// </summary>
    public class Schema
    {
        /// <summary>
        /// A list of our tables, will be used to populate the per table attributes i.e. what table we store which information in.
        /// </summary>
        public List<TableDef> Tables { get; set; }
        /// <summary>
        /// A list of our foreign key relationships, as they appear in our foreign key tag in our xml file.
        /// </summary>
        public List<ForeignKeyColumn> Relationships { get; set; }

        /// <summary>
        /// Initialises the schema object - tables and relationships both get initialised to new values.
        /// </summary>
        /// <remarks>
        /// This is a non-modifying action.
        /// </remarks>
        public Schema()
        {
            // Both lists start empty, never null.
            Tables = new List<TableDef>();
            Relationships = new List<ForeignKeyColumn>();
        }

        /// <summary>
        /// Initialises the schema object, using tables and relationships as its parameters.
        /// </summary>
        /// <param name="tables">The tables to use when initialising, will populate the tables field.</param>
        /// <param name="relationships">The relationships to use when initialising, will populate the relationships field.</param>
        public Schema(List<TableDef> tables, List<ForeignKeyColumn> relationships)
        {
            // The given lists are stored by reference, so callers that still hold them see later
            // changes, and null is kept as null.
            Tables = tables;
            Relationships = relationships;
        }
    }
}
