/*
 * Turns the text of a CREATE TABLE statement into a TableDef. Tokenize splits the text into words
 * and single-character punctuation tokens. GetTableDef walks those tokens with a DDLParserState
 * state machine, gathering column name, data type, precision, scale and nullability into ColumnDef
 * objects and PRIMARY KEY or UNIQUE constraints into UniqueKey objects. The connection strips name
 * delimiters and adds database-specific types in GetDataType. Keyword and punctuation spellings
 * are virtual properties, so a subclass can change them without touching the parser.
 */
namespace EvriNix.DatabaseFramework
{
	using System;
	using System.Collections.Generic;
	using System.Linq;


	/// <summary>
	///     Class that converts valid DDL text into a TableDef structure
	/// </summary>
	public class AnsiDDLReader : IDDLReader
    {
        /// <summary>
        ///     The token that indicates a "Create" clause
        /// </summary>
        protected virtual string CreateKeyword
        {
            // Keyword values are compared with the upper-cased token, so an override must be in
            // upper case to match anything.
            get { return "CREATE"; }
        }
        
        /// <summary>
        ///     The token that indicates a "Table" clause
        /// </summary>
        protected virtual string TableKeyword
        {
            get { return "TABLE"; }
        }


        /// <summary>
        ///     The token that indicates the start of a constraint
        /// </summary>
        protected virtual string ConstraintKeyword
        {
            get { return "CONSTRAINT"; }
        }


        /// <summary>
        ///     The token that indicates the data type accepts null values in a particular column
        /// </summary>
        protected virtual string NullKeyword
        {
            get { return "NULL"; }
        }
        
        
        /// <summary>
        ///     The token that indicates a lack of something
        /// </summary>
        protected virtual string NotKeyword
        {
            get { return "NOT"; }
        }


        /// <summary>
        ///     The token that indicates primary
        /// </summary>
        protected virtual string PrimaryKeyword
        {
            get { return "PRIMARY"; }
        }


        /// <summary>
        ///     The token that indicates uniqueness
        /// </summary>
        protected virtual string UniqueKeyword
        {
            get { return "UNIQUE"; }
        }


        /// <summary>
        ///     The token that indicates something is a key
        /// </summary>
        protected virtual string KeyKeyword
        {
            get { return "KEY"; }
        }


        /// <summary>
        ///     The token that indicates the start of a precision/scale specification
        /// </summary>
        protected virtual string LeftBracketKeyword
        {
            // Each punctuation property must be exactly one character, because Tokenize compares
            // it with one-character strings taken from the input.
            get { return "("; }
        }
        
        
        /// <summary>
        ///     The token that indicates the end of a precision/scale specification
        /// </summary>
        protected virtual string RightBracketKeyword
        {
            get { return ")"; }
        }


        /// <summary>
        ///     The token that delimits a precision from a scale
        /// </summary>
        protected virtual string PrecisionScaleDelimiter
        {
            // Both delimiters are commas, and the parser handles them in one shared branch, so
            // which property a comma matches does not change the result.
            get { return ","; }
        }


        /// <summary>
        ///     The token that delimits one component of a table DDL statement from another
        /// </summary>
        protected virtual string TableComponentDelimiter
        {
            get { return ","; }
        }


        /// <summary>
        ///     The token that indicates the start of a bind variable
        /// </summary>
        protected virtual string BindVariableMarker
        {
            // Bind markers and equal signs become separate tokens, but GetTableDef has no branch
            // for them; there they are handled like any other word.
            get { return ":"; }
        }


        /// <summary>
        ///     The token that indicates an equality check
        /// </summary>
        protected virtual string EqualSign
        {
            get { return "="; }
        }


        /// <summary>
        /// The connection
        /// </summary>
        protected IDatabaseConnection Connection { get; }


        /// <summary>
        ///     ctor
        /// </summary>
        /// <param name="connection">The database connection, used for binding variable management</param>
        public AnsiDDLReader(IDatabaseConnection connection)
        {
            // The connection is needed by GetTableDef for UndelimitName and by GetDataType for
            // DatabaseType.
            this.Connection = connection;
        }


        /// <summary>
        ///     Interpret a data type specification that contains precision and scale and extract that information
        /// </summary>
        /// <param name="dataTypeSpec">The text containing the data type and precision/scale values</param>
        /// <param name="precision">Precision value</param>
        /// <param name="scale">Scale value</param>
        protected void ExtractPrecisionScale(string dataTypeSpec, out int precision, out int scale)
        {
            // Example: for DECIMAL(10,2) the brackets sit at 7 and 12, so the substring is 10,2,
            // giving precision 10 and scale 2; CHAR(5) gives 5 and 0.
            int leftBracketIndex = dataTypeSpec.IndexOf(this.LeftBracketKeyword);
            int rightBracketIndex = dataTypeSpec.IndexOf(this.RightBracketKeyword);

            if (leftBracketIndex >= 0 && rightBracketIndex >= 0 && rightBracketIndex > leftBracketIndex)
            {
                string[] buffer = dataTypeSpec.Substring(leftBracketIndex + 1, rightBracketIndex - (leftBracketIndex + 1)).Split(',');

                try
                {
                    if (buffer.Count() == 2)
                    {
                        precision = int.Parse(buffer[0]);
                        scale = int.Parse(buffer[1]);
                        return;
                    }
                    else if (buffer.Count() == 1)
                    {
                        precision = int.Parse(buffer[0]);
                        scale = 0;
                        return;
                    }
                }
                catch (Exception)
                {
                    // Do nothing
                }
            }

            // Reached on every path that did not return: no brackets, brackets in reverse order,
            // more than two parts, or a number that failed to parse and was caught above.
            throw new Exception(string.Format("Malformed data type specification: {0}", dataTypeSpec));
        }


        /// <summary>
        /// Example: id NUMBER(10,2) NOT NULL, yields id, NUMBER, (, 10, ,, 2, ), NOT, NULL and a
        /// final comma. Punctuation flushes any pending word and is added as its own token;
        /// whitespace only flushes.
        /// </summary>
        protected IEnumerable<string> Tokenize(string ddl)
        {
            var tokens = new List<string>();            

            string buffer = string.Empty;

            for (int i = 0; i < ddl.Length; i++)
            {
                // Each character is compared as a one-character string against the punctuation
                // properties.
                string ch = new string(ddl[i], 1);

                if (ch == this.LeftBracketKeyword || ch == this.RightBracketKeyword || ch == this.PrecisionScaleDelimiter || ch == this.TableComponentDelimiter || ch == this.BindVariableMarker || ch == this.EqualSign)
                {
                    if (!string.IsNullOrEmpty(buffer))
                    {
                        tokens.Add(buffer);
                    }

                    tokens.Add(ch);

                    buffer = string.Empty;
                }
                else if (ch == " " || ch == "\n" || ch == "\t" || ch == "\r")
                {
                    if (!string.IsNullOrEmpty(buffer))
                    {
                        tokens.Add(buffer);
                    }

                    buffer = string.Empty;
                }
                else
                {
                    buffer += ch;
                }
            }

            // Flushes the last word when the text ends without punctuation or whitespace; no token
            // is ever empty.
            if (!string.IsNullOrEmpty(buffer))
            {
                tokens.Add(buffer);
            }

            return tokens;
        }


        /// <summary>
        /// Example: CREATE TABLE t (id INT NOT NULL, CONSTRAINT pk PRIMARY KEY (id)) moves through
        /// None, InsideCreate, ExpectingTableName and InsideCreateTable. id sets
        /// ExpectingColumnDatatype, INT (if GetDataType knows it) ExpectingColumnConstraint, NOT
        /// ExpectingNull, NULL ExpectingEndColumn, and the comma stores the column. CONSTRAINT, pk,
        /// PRIMARY and KEY lead to ExpectingKeyColumn; (id) collects the key column, the first )
        /// sets ExpectingEndConstraint, and the second stores the constraint and closes the table.
        /// </summary>
        public virtual TableDef GetTableDef(string ddl, ITableManager tableManager)
        {
            var columns = new List<ColumnDef>();
            var constraints = new List<UniqueKey>();
            var constraintColumns = new List<ForeignKeyColumn>();

            IEnumerable<string> tokens = this.Tokenize(ddl);
            // Parsing starts in None and must end in None. Only the bracket that closes the column
            // list sets None again, and the check after the loop requires it.
            DDLParserState parseState = DDLParserState.None;

            string colName = string.Empty;
            // These per-column values are reset to the same defaults after each column is stored:
            // Numeric, 0, 0 and nullable.
            SchemaDataType colType = SchemaDataType.Numeric;
            int colPrecision = 0;
            int colScale = 0;
            bool colAllowNull = true;
            string constraintName = string.Empty;
            bool constraintIsPrimaryKey = false;

            var keyColumns = new List<string>();
            string tableName = string.Empty;
            string schemaName = string.Empty;

            // When a branch sets immediateExpect, the same token is examined again under the new
            // state. This is how one closing bracket both finishes the last column or constraint
            // and closes the table.
            bool immediateExpect = true;

            for (int tokenIndex = 0; tokenIndex < tokens.Count(); tokenIndex++)
            {
                immediateExpect = true;

                while (immediateExpect == true)
                {
                    // Cleared first, so each pass runs once unless a branch asks for another. A
                    // continue inside this loop jumps to the while condition, which also skips the
                    // completion checks at the bottom.
                    immediateExpect = false;

                    string currentToken = tokens.ElementAt(tokenIndex);
                
                    // Keywords are matched without case, here and further down.
                    if (currentToken.ToUpper() == this.ConstraintKeyword)
                    {
                        // CONSTRAINT is accepted only where a new table component can start,
                        // directly inside the column list.
                        if (parseState != DDLParserState.InsideCreateTable)
                        {
                            throw new DDLParseException(string.Format("Did not expect token {0}", this.ConstraintKeyword), ddl);
                        }

                        parseState = DDLParserState.InsideTableConstraint;
                    }
                    else if (currentToken.ToUpper() == this.TableKeyword)
                    {
                        // TABLE is accepted only right after CREATE.
                        if (parseState != DDLParserState.InsideCreate)
                        {
                            throw new DDLParseException(string.Format("Did not expect token {0}", this.TableKeyword), ddl);
                        }

                        parseState = DDLParserState.ExpectingTableName;
                    }
                    else if (currentToken.ToUpper() == CreateKeyword)
                    {
                        // CREATE is accepted in any state and restarts the statement.
                        parseState = DDLParserState.InsideCreate;
                    }
                    else if (currentToken.ToUpper() == this.LeftBracketKeyword)                            
                    {
                        if (parseState == DDLParserState.InsideCreateTable)
                        {
                            // This is the bracket that opens the column list, and it is valid only
                            // once a table name has been read.
                            if (!string.IsNullOrEmpty(tableName))
                            {
                                continue;
                            }
                            else
                            {
                                throw new DDLParseException(string.Format("Expecting table name, got \"{0}\"", this.LeftBracketKeyword), ddl);
                            }
                        }
                        else if (parseState == DDLParserState.ExpectingColumnConstraint)
                        {
                            // A bracket right after the data type opens its precision, as in the (
                            // of NUMBER(10,2).
                            parseState = DDLParserState.ExpectingColumnPrecision;
                            continue;
                        }
                        else if (parseState == DDLParserState.ExpectingKeyColumn)
                        {
                            // The bracket before the key column list is skipped.
                            continue;
                        }
                        else
                        {
                            throw new DDLParseException(string.Format("Not expecting '{0}' at this time", this.LeftBracketKeyword), ddl);
                        }
                    }
                    else if (currentToken.ToUpper() == this.RightBracketKeyword)
                    {
                        // In InsideCreateTable this bracket closes the column list. It also
                        // arrives here on the second examination after the same bracket has
                        // completed a column or constraint.
                        if (parseState == DDLParserState.InsideCreateTable)
                        {
                            parseState = DDLParserState.None;
                        }
                        else if (parseState == DDLParserState.ExpectingColumnScale)
                        {
                            // Closes the precision and scale bracket; the column can still take
                            // NULL or NOT NULL after it.
                            parseState = DDLParserState.ExpectingColumnConstraint;
                        }
                        else if (parseState == DDLParserState.ExpectingEndColumn || parseState == DDLParserState.ExpectingColumnConstraint)
                        {
                            // For the last column, as in NOT NULL), the bracket sets
                            // GotFullColumn. The column is stored at the bottom and the state
                            // becomes InsideCreateTable, then the bracket is examined again and
                            // closes the table.
                            parseState = DDLParserState.GotFullColumn;
                            immediateExpect = true;
                        }
                        else if (parseState == DDLParserState.ExpectingEndConstraint)
                        {
                            parseState = DDLParserState.GotFullTableConstraint;
                            immediateExpect = true;
                        }
                        else if (parseState == DDLParserState.ExpectingKeyColumn)
                        {
                            // Closes the key column list; the constraint ends at the next comma or
                            // closing bracket.
                            parseState = DDLParserState.ExpectingEndConstraint;
                        }
                    }
                    else if (currentToken.ToUpper() == this.PrecisionScaleDelimiter || currentToken.ToUpper() == this.TableComponentDelimiter)
                    {
                        // A comma in a state without a branch here, such as InsideCreateTable, is
                        // passed over.
                        if (parseState == DDLParserState.ExpectingColumnScale)
                        {
                            // Separates the precision from the scale
                        }
                        else if (parseState == DDLParserState.ExpectingEndColumn || parseState == DDLParserState.ExpectingColumnConstraint)
                        {
                            // A comma after a column's type or null clause finishes that column;
                            // it is stored at the bottom of this same pass, without a second
                            // examination.
                            parseState = DDLParserState.GotFullColumn;
                        }
                        else if (parseState == DDLParserState.ExpectingKeyColumn)
                        {
                            // Do nothing
                        }
                        else if (parseState == DDLParserState.ExpectingEndConstraint)
                        {
                            // A comma after a constraint's key list finishes that constraint in
                            // the same way.
                            parseState = DDLParserState.GotFullTableConstraint;
                        }
                    }
                    else 
                    {
                        if (parseState == DDLParserState.ExpectingTableName)
                        {
                            // Dots do not split tokens, so a schema-qualified name arrives as one
                            // token. UndelimitName fills schemaName and tableName, and a return
                            // below 1 or an empty table name is rejected.
                            if (this.Connection.UndelimitName(currentToken, out schemaName, out tableName) < 1)
                            {
                                throw new DDLParseException(string.Format("Invalid table name: {0}", currentToken), ddl);
                            }
                            else if (string.IsNullOrEmpty(tableName))
                            {
                                throw new DDLParseException("Table name cannot be empty", ddl);
                            }

                            parseState = DDLParserState.InsideCreateTable;
                            continue;
                        }            
                        else if (parseState == DDLParserState.ExpectingColumnConstraint)
                        {
                            // After the data type and any precision, NULL or NOT NULL may follow;
                            // any other word ends the column's options.
                            if (currentToken.ToUpper() == this.NullKeyword)
                            {
                                colAllowNull = true;
                                parseState = DDLParserState.ExpectingEndColumn;
                                continue;
                            }
                            else if (currentToken.ToUpper() == this.NotKeyword)
                            {
                                colAllowNull = false;
                                parseState = DDLParserState.ExpectingNull;
                                continue;
                            }
                            else
                            {
                                // The word is examined again under ExpectingEndColumn, which has
                                // no branch for words, so it is passed over. For example, DEFAULT
                                // 0 after the type is skipped word by word until a comma or
                                // bracket.
                                parseState = DDLParserState.ExpectingEndColumn;
                                immediateExpect = true;
                                continue;
                            }
                        }
                        else if (parseState == DDLParserState.ExpectingNull)
                        {
                            // NOT must be followed directly by NULL.
                            if (currentToken.ToUpper() == this.NullKeyword)
                            {
                                parseState = DDLParserState.ExpectingEndColumn;
                                continue;
                            }
                            else
                            {
                                throw new DDLParseException(string.Format("Expecting {0}", this.NullKeyword), ddl);
                            }
                        }
                        else if (parseState == DDLParserState.InsideCreateTable)
                        {
                            // The column token must undelimit to exactly one part; a token that
                            // yields several parts is rejected.
                            string[] col = this.Connection.UndelimitName(currentToken);

                            if (col.Count() != 1)
                            {
                                throw new DDLParseException(string.Format("Invalid column specification: {0}", currentToken), ddl);
                            }

                            colName = col[0];

                            parseState = DDLParserState.ExpectingColumnDatatype;
                            continue;
                        }
                        else if (parseState == DDLParserState.ExpectingColumnDatatype)
                        {
                            // GetDataType returns null for an unknown type name, and that null is
                            // reported here.
                            colType = this.GetDataType(currentToken);

                            if (colType == null)
                            {
                                throw new DDLParseException(string.Format("{0} is an invalid data type", currentToken), ddl);
                            }

                            parseState = DDLParserState.ExpectingColumnConstraint;
                            continue;
                        }
                        else if (parseState == DDLParserState.ExpectingColumnPrecision)
                        {
                            // int.Parse throws FormatException for a non-numeric precision; that
                            // exception is not turned into a DDLParseException.
                            colPrecision = int.Parse(currentToken);
                            parseState = DDLParserState.ExpectingColumnScale;
                            continue;
                        }
                        else if (parseState == DDLParserState.ExpectingColumnScale)
                        {
                            colScale = int.Parse(currentToken);
                            // The closing bracket of the precision comes next.
                            parseState = DDLParserState.ExpectingColumnScale;
                            continue;
                        }
                        else if (parseState == DDLParserState.InsideTableConstraint)
                        {    
                            // The word after CONSTRAINT is kept as the constraint name exactly as
                            // written, without undelimiting.
                            constraintName = currentToken;
                            parseState = DDLParserState.ExpectingConstraintType;
                            continue;
                        }
                        else if (parseState == DDLParserState.ExpectingConstraintType)
                        {
                            // PRIMARY must be followed by KEY, while UNIQUE goes straight to the
                            // key column list.
                            if (currentToken.ToUpper() == this.PrimaryKeyword)
                            {
                                constraintIsPrimaryKey = true;
                                parseState = DDLParserState.ExpectingKey;
                                continue;
                            }
                            else if (currentToken.ToUpper() == this.UniqueKeyword)
                            {
                                constraintIsPrimaryKey = false;
                                parseState = DDLParserState.ExpectingKeyColumn;
                                continue;
                            }
                            else
                            {
                                throw new DDLParseException(string.Format("Expecting '{0}' or '{1}'", this.PrimaryKeyword, this.UniqueKeyword), ddl);
                            }
                        }
                        else if (parseState == DDLParserState.ExpectingKey)
                        {
                            if (currentToken.ToUpper() != this.KeyKeyword)
                            {
                                throw new DDLParseException(string.Format("Expecting '{0}'", this.KeyKeyword), ddl);
                            }
                            else
                            {
                                parseState = DDLParserState.ExpectingKeyColumn;
                                continue;                            
                            }
                        }
                        else if (parseState == DDLParserState.ExpectingKeyColumn)
                        {
                            // Key column names are kept as written, without undelimiting, and the
                            // commas between them are ignored.
                            keyColumns.Add(currentToken);
                        }
                    }

                    // Runs after the branches above unless one of them hit continue; a finished
                    // column or constraint is stored here and its values are reset.
                    if (parseState == DDLParserState.GotFullColumn)
                    {
                        columns.Add(new ColumnDef(colName, colType, colPrecision, colScale, colAllowNull, string.Empty, null, null, false, false, false));

                        colName = string.Empty;
                        colType = SchemaDataType.Numeric;
                        colPrecision = 0;
                        colScale = 0;
                        colAllowNull = true;

                        parseState = DDLParserState.InsideCreateTable;
                    }
                    else if (parseState == DDLParserState.GotFullTableConstraint)
                    {
                        // keyColumns is replaced with a new list rather than cleared, so the list
                        // handed to this UniqueKey is never changed afterwards.
                        constraints.Add(new UniqueKey(schemaName, tableName, constraintName, constraintIsPrimaryKey, constraintName == string.Empty, keyColumns));

                        constraintName = string.Empty;
                        constraintIsPrimaryKey = false;
                        keyColumns = new List<string>();

                        parseState = DDLParserState.InsideCreateTable;
                    }
                }
            }

            // Empty input, or input with no table name, ends here.
            if (string.IsNullOrEmpty(tableName))
            {
                throw new DDLParseException("No table name provided!", ddl);
            }

            // Input cut off before its closing bracket ends here; for example, CREATE TABLE t (id
            // stops in ExpectingColumnDatatype.
            if (parseState != DDLParserState.None)
            {
                throw new DDLParseException("Incomplete DDL statement", ddl);
            }

            return new TableDef(schemaName, tableName, columns, constraints, constraintColumns, null, tableManager, null, null);
        }


        public virtual SchemaDataType GetDataType(string dataTypeToken)
        {
            // Types from GetAll(string.Empty) are joined with those for the connection's
            // DatabaseType, and Union drops duplicates. The first name that matches without regard
            // to case wins.
            foreach (SchemaDataType sdt in SchemaDataType.GetAll(string.Empty).Union(SchemaDataType.GetAll(this.Connection.DatabaseType)))
            {
                if (sdt.Name.ToUpper() == dataTypeToken.ToUpper())
                {
                    return sdt;
                }
            }

	        // A null result means an unknown type, which GetTableDef turns into a
	        // DDLParseException.
	        return null;
        }
    }
}
