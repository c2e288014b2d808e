/*
 * States of a DDL parser; the member names follow a CREATE TABLE statement from the CREATE keyword
 * through the table name, column datatype, precision, scale and nullability, up to named table
 * constraints and their key columns.
 */
namespace EvriNix.DatabaseFramework {
    public enum DDLParserState {
        None,
        InsideCreate,
        ExpectingTable,
        ExpectingTableName,
        InsideCreateTable,
        ExpectingColumnDatatype,
        ExpectingColumnConstraint,
        ExpectingColumnPrecision,
        ExpectingColumnScale,
        ExpectingNull,
        ExpectingEndColumn,
        ExpectingConstraintName,
        ExpectingConstraintType,
        ExpectingKey,
        ExpectingKeyColumn,
        ExpectingEndConstraint,
        InsideTableConstraint,
        GotFullColumn,
        GotFullTableConstraint
    } // enum DDLParserState
} // namespace EvriNix.DatabaseFramework
