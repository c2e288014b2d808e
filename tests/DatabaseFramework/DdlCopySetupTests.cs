/*
 * Covers schema scripts, the DDL reader and catalog, table copying, export and import, literal SQL
 * and the command-line setup actions, all on SQLite files. DdlColour is a reference type with two
 * base rows. DdlCustomer refers to a colour and owns a list of DdlOrder children, and DdlDatabase
 * registers a provider for each under a "ddltest" schema version whose minor number comes from a
 * static field. DdlPart and DdlPartDatabase add a self-referencing table and a copy constructor.
 * Tests open files through Open, which sets the configurator before the factory call and requires
 * the version check to pass, and Seed fills a database with known customers; the constructor
 * resets TargetMinor because it survives between tests.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using EvriNix.DatabaseFramework;
using EvriNix.DatabaseFramework.Setup;
using EvriNix.DatabaseFramework.SQLite;
using Xunit;

namespace NavSolve.Tests.DatabaseFramework
{
    /// <summary>Reference table with two base rows (ids below the user space of 1000).</summary>
    [SchemaTable("DDL_COLOUR")]
    public class DdlColour : BaseReferenceType, IDatabaseReferenceType
    {
        /// <summary>
        /// Base rows with fixed ids 1 and 2, which the schema script writes as INSERT statements
        /// right after the DDL_COLOUR table.
        /// </summary>
        public static DdlColour Red { get; } = new DdlColour { Id = 1, Name = "Red" };
        public static DdlColour Blue { get; } = new DdlColour { Id = 2, Name = "Blue" };

        [SchemaColumn]
        public string Name { get; set; }

        /// <summary>
        /// Returns the name whatever the target type, parameter or culture.
        /// </summary>
        public object Convert(Type targetType, object parameter, CultureInfo culture) => Name;
    }

    [SchemaTable("DDL_CUSTOMER")]
    public class DdlCustomer : BaseDatabaseObject
    {
        [SchemaColumn]
        public string Name { get; set; }

        [SchemaColumn(true)]
        public DdlColour Colour { get; set; }

        /// <summary>
        /// Orders are linked through DDL_ORDER, so inserting a customer stores its orders, and
        /// copying or importing carries them along.
        /// </summary>
        [SchemaLinkHint("DDL_ORDER")]
        public List<DdlOrder> Orders { get; set; }
    }

    [SchemaTable("DDL_ORDER")]
    public class DdlOrder : BaseDatabaseObject
    {
        [SchemaColumn]
        public double Amount { get; set; }

        [SchemaColumn]
        public DateTime Placed { get; set; }

        [SchemaColumn]
        [SchemaContainingParent]
        public DdlCustomer Customer { get; set; }
    }

    public class DdlDatabase : DatabaseCore
    {
        /// <summary>
        /// Static and kept between tests; the test constructor sets it back to 0, and each instance
        /// reads it once, when its version dictionary is first built.
        /// </summary>
        public static int TargetMinor = 0;
        private Dictionary<string, SchemaVersionInfo> _TargetVersions;

        public IDatabaseReferenceTypeProvider<DdlColour> Colours { get; }
        public IDatabaseObjectProvider<DdlCustomer> Customers { get; }
        public IDatabaseObjectProvider<DdlOrder> Orders { get; }
        public IDatabaseConnection Conn => Connection;

        public override Dictionary<string, SchemaVersionInfo> TargetVersions
        {
            get
            {
                // Built on first use from the base dictionary plus "ddltest" at 1.TargetMinor; a
                // file at a higher minor is refused by import.
                if (_TargetVersions == null)
                {
                    _TargetVersions = base.TargetVersions;
                    _TargetVersions.Add("ddltest", new SchemaVersionInfo(1, TargetMinor));
                }
                return _TargetVersions;
            }
        }

        public DdlDatabase(IDatabaseConnection connection) : base(connection)
        {
            // A reference-type provider, on which the copy test sets OverrideHardcodeLimit before
            // inserting a user colour.
            Colours = AddBaseReferenceTypeProvider<DdlColour>();
            Customers = AddBaseObjectProvider(new BaseDataObjectProvider<DdlCustomer>(this, connection));
            Orders = AddBaseObjectProvider(new BaseDataObjectProvider<DdlOrder>(this, connection));
        }
    }

    /// <summary>A self-referencing table: a part may sit inside another part.</summary>
    [SchemaTable("DDL_PART")]
    public class DdlPart : BaseDatabaseObject
    {
        [SchemaColumn]
        public DdlPart Assembly { get; set; }
    }

    public class DdlPartDatabase : DatabaseCore
    {
        public DdlPartDatabase(IDatabaseConnection connection) : base(connection)
        {
            AddBaseObjectProvider(new BaseDataObjectProvider<DdlPart>(this, connection));
        }

        /// <summary>
        /// The copy must report the same object types as the original, the self-referencing part
        /// type included.
        /// </summary>
        public DdlPartDatabase(DdlPartDatabase toCopy) : base(toCopy) { }
    }

    /// <summary>What a setup program hands to CommandLineArgumentInterpreter (no product class implements it).</summary>
    public class DdlDatabaseFactory : IDatabaseFactory
    {
        /// <summary>
        /// Every setup action in these tests gets its database from this factory.
        /// </summary>
        public IDatabase Create(IDatabaseConnection connection) => new DdlDatabase(connection);
    }

    [Collection("DatabaseFrameworkConfigurator")]
    public class DdlCopySetupTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "dbddl-" + Guid.NewGuid().ToString("N"));
        private readonly List<IDatabaseConnection> _connections = new List<IDatabaseConnection>();
        private static readonly DbTypeInfo CustomerType = new DbTypeInfo(typeof(DdlCustomer));

        public DdlCopySetupTests()
        {
            Directory.CreateDirectory(_dir);
            DdlDatabase.TargetMinor = 0;
        }

        public void Dispose()
        {
            foreach (var c in _connections) c.Close();
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(_dir, true);
        }

        private string PathOf(string file) => Path.Combine(_dir, file);

        /// <summary>Opens the file as the program does: configurator, then the factory loads the driver.</summary>
        private DdlDatabase Open(string file)
        {
            // The configurator is set first because the factory reads it; on a new file the
            // passing check creates the schema.
            DatabaseFrameworkConfigurator.ConnectionParameters = SQLiteConnectionParameters.Create(PathOf(file), null);
            DatabaseFrameworkConfigurator.Logger = new DummyDatabaseLogger();
            IDatabaseConnection conn = DatabaseConnectionFactory.CreateFromConfig(null);
            _connections.Add(conn);
            var db = new DdlDatabase(conn);
            Assert.True(db.VersionCheck(out List<string> errors), string.Join("\n", errors));
            return db;
        }

        /// <summary>Ann (blue, two orders) and Bob (no orders).</summary>
        private static DdlCustomer Seed(DdlDatabase db)
        {
            // Inserting Ann stores both orders linked to her and gives each one an Id, which later
            // tests read through ann.Orders.
            var ann = new DdlCustomer { Name = "Ann", Colour = DdlColour.Blue, Orders = new List<DdlOrder> {
                new DdlOrder { Amount = 2.5, Placed = new DateTime(2024, 5, 6, 7, 8, 9) },
                new DdlOrder { Amount = 4, Placed = new DateTime(2023, 12, 31, 23, 59, 0) } } };
            Assert.True(db.Customers.Insert(ann));
            Assert.True(db.Customers.Insert(new DdlCustomer { Name = "Bob" }));
            return ann;
        }

        /// <summary>
        /// Counts rows straight from the file, bypassing provider caches.
        /// </summary>
        private static int Count(DdlDatabase db, string table) =>
            Convert.ToInt32(db.Conn.ExecuteSingletonQuery($"SELECT COUNT(*) FROM {db.Conn.DelimitName(table)}"));

        [Fact]
        public void SchemaDdlScript_DdlReader_Catalog()
        {
            DdlDatabase db = Open("d4.db");

            // script: each table's DDL, the reference table's base rows after it, the version row last
            string script = db.CreateSchemaDDL(string.Empty, false);
            Assert.Equal(new[] { "DB_VERSIONS", "DDL_COLOUR", "DDL_CUSTOMER", "DDL_ORDER" },
                Regex.Matches(script, @"CREATE\s+TABLE \[(\w+)\]").Select(m => m.Groups[1].Value));
            Assert.Equal(new[] { "INSERT INTO [DDL_COLOUR] ([Id], [Name] ) VALUES (1, 'Red')", "INSERT INTO [DDL_COLOUR] ([Id], [Name] ) VALUES (2, 'Blue')" },
                Regex.Matches(script, @"INSERT INTO [^;]*").Select(m => m.Value));
            // The positions show that the base colours are inserted before the customer table that
            // refers to them, and that the version row is updated after the last table.
            Assert.True(script.IndexOf("VALUES (2, 'Blue')") < script.IndexOf("TABLE [DDL_CUSTOMER]"));
            Assert.True(script.IndexOf("TABLE [DDL_ORDER]") < script.IndexOf("UPDATE [DB_VERSIONS]"));

            // the catalog reads the stored CREATE statements back through the DDL reader
            Assert.Equal(new[] { "DB_VERSIONS", "DDL_COLOUR", "DDL_CUSTOMER", "DDL_ORDER" }, db.Conn.Catalog.GetTables("").Select(t => t.Name).OrderBy(n => n));
            // The definition read back from the file must match the coded one column by column in
            // name, upper-cased type name and nullability.
            TableDef stored = db.Conn.Catalog.GetTable("", "DDL_ORDER");
            TableDef coded = db.GetTableDef(new DbTypeInfo(typeof(DdlOrder)));
            Assert.Equal(coded.PhysicalColumns.Select(c => (c.Name, c.DataType.Name.ToUpper(), c.Nullable)),
                stored.Columns.Select(c => (c.Name, c.DataType.Name.ToUpper(), c.Nullable)));
            // The stored table has exactly one key: the primary key on Id.
            UniqueKey pk = Assert.Single(db.Conn.Catalog.GetKeys("", "DDL_ORDER"));
            Assert.Equal((true, "Id"), (pk.IsPrimaryKey, Assert.Single(pk.Columns)));

            // a hand-written statement: owner, precision/scale, NULL/NOT NULL, named keys
            TableDef part = new AnsiDDLReader(db.Conn).GetTableDef(
                "create table [main].[PART] ([ID] NUMERIC(10) NOT NULL, [NAME] NVARCHAR(40) NULL, [PRICE] numeric(12,2),\n" +
                " CONSTRAINT [PART_PK] PRIMARY KEY (ID), CONSTRAINT [PART_UK] UNIQUE (NAME, PRICE))", null);
            // NUMERIC(10) gives length 10 and scale 0, and numeric(12,2) gives length 12 and scale
            // 2; a column with neither NULL nor NOT NULL comes out nullable, and key names keep
            // their brackets, hence the Trim.
            Assert.Equal(("main", "PART"), (part.Owner, part.Name));
            Assert.Equal(new[] { ("ID", "NUMERIC", 10, 0, false), ("NAME", "NVARCHAR", 40, 0, true), ("PRICE", "NUMERIC", 12, 2, true) },
                part.Columns.Select(c => (c.Name, c.DataType.Name.ToUpper(), c.Length, c.Scale, c.Nullable)));
            Assert.Equal(new[] { "PART_PK True ID", "PART_UK False NAME,PRICE" },
                part.Keys.Select(k => $"{k.KeyName.Trim('[', ']')} {k.IsPrimaryKey} {string.Join(",", k.Columns)}"));
            // keywords in lower case; a last column with only its data type
            Assert.True(Assert.Single(db.DDLReader.GetTableDef("create table [LOW] ([ID] numeric(10) not null, constraint [LOW_PK] primary key (ID))", null).Keys).IsPrimaryKey);
            // NOTE is read as length 40 and nullable.
            Assert.Equal(new[] { ("ID", 10, false), ("NOTE", 40, true) },
                db.DDLReader.GetTableDef("CREATE TABLE [BARE] ([ID] NUMERIC(10) NOT NULL, [NOTE] NVARCHAR(40))", null).Columns.Select(c => (c.Name, c.Length, c.Nullable)));

            // a column added to a table that lacks it
            Assert.True(db.Conn.ExecuteNonQuery(Assert.Single(db.DDLWriter.Create(coded, part.Columns.ElementAt(1)))));
        }

        [Theory]
        [InlineData(RelationshipInferenceRule.None, "")]
        [InlineData(RelationshipInferenceRule.ParentTableNameBeginsChildColumnName | RelationshipInferenceRule.ParentColumnNameEndsChildColumnName,
            "ORDERS.ID<LINES.ORDERSID ORDERS.REF<LINES.OrdersRef")]
        [InlineData(RelationshipInferenceRule.ParentTableNameBeginsChildColumnName | RelationshipInferenceRule.ParentColumnNameEndsChildColumnName | RelationshipInferenceRule.CaseSensitive,
            "ORDERS.ID<LINES.ORDERSID")]
        [InlineData(RelationshipInferenceRule.ParentColumnNameEndsChildColumnName,
            "LINES.ID<ORDERS.ID ORDERS.ID<LINES.ID ORDERS.ID<LINES.ORDERSID ORDERS.REF<LINES.OrdersRef")]
        [InlineData(RelationshipInferenceRule.ParentColumnNameEndsChildColumnName | RelationshipInferenceRule.Recursive,
            "LINES.ID<LINES.ORDERSID LINES.ID<ORDERS.ID ORDERS.ID<LINES.ID ORDERS.ID<LINES.ORDERSID ORDERS.REF<LINES.OrdersRef")]
        public void Catalog_InferRelationships_FollowsNamingRule(RelationshipInferenceRule rule, string expected)
        {
            DdlDatabase db = Open("infer.db");
            Assert.True(db.Conn.ExecuteNonQuery("CREATE TABLE [ORDERS] ([ID] NUMERIC(10) NOT NULL, [REF] NVARCHAR(20) NULL)"));
            Assert.True(db.Conn.ExecuteNonQuery("CREATE TABLE [LINES] ([ID] NUMERIC(10) NOT NULL, [ORDERSID] NUMERIC(10) NULL, [OrdersRef] NVARCHAR(20) NULL)"));
            // Tables created after Open appear only once the catalog cache is invalidated; the
            // list is then cut down to the two test tables.
            db.Conn.Catalog.InvalidateCache();
            List<TableDef> tables = db.Conn.Catalog.GetTables("").Where(t => t.Name == "ORDERS" || t.Name == "LINES").ToList();

            // Each result reads parent<child. With both name rules, LINES.ORDERSID starts with
            // ORDERS and ends with ID, and OrdersRef matches ORDERS.REF only when case is ignored,
            // so CaseSensitive keeps ORDERSID alone. With the ending rule alone, any column ending
            // in another table's column name counts, so the two ID columns point at each other.
            // Recursive adds LINES.ID<LINES.ORDERSID inside one table, and no column pairs with
            // itself.
            IEnumerable<string> found = db.Conn.Catalog.InferRelationships("", rule, tables)
                .Select(f => $"{f.ParentTableName}.{Assert.Single(f.ParentColumns)}<{f.ChildTableName}.{Assert.Single(f.ChildColumns)}");
            Assert.Equal(expected, string.Join(" ", found.OrderBy(s => s, StringComparer.Ordinal)));
        }

        [Fact]
        public void Catalog_ViewColumnNames_ReadFromSQLite()
        {
            DdlDatabase db = Open("view.db");
            // The alias Total replaces Amount among the names read back.
            Assert.True(db.Conn.ExecuteNonQuery("CREATE VIEW [BIG_ORDERS] AS SELECT [Customer], [Amount] AS [Total] FROM [DDL_ORDER] WHERE [Amount] > 3"));
            Assert.Equal(new[] { "Customer", "Total" }, db.Conn.Catalog.GetViewColumnNames("", "BIG_ORDERS"));
        }

        [Theory]
        [InlineData("CREATE TABLE [T] ([A] NUMERIC(10) NOT NULL", "Incomplete DDL statement")]
        [InlineData("CREATE TABLE [T] ([A] WIBBLE)", "WIBBLE is an invalid data type")]
        [InlineData("CREATE TABLE [T] ([A] NUMERIC NOT 5)", "Expecting NULL")]
        [InlineData("CREATE TABLE [T] ([A] NUMERIC, CONSTRAINT [K] FOREIGN KEY (A))", "Expecting 'PRIMARY' or 'UNIQUE'")]
        [InlineData("CREATE TABLE ( [A] NUMERIC)", "Not expecting '('")]
        [InlineData("TABLE [T] ([A] NUMERIC)", "Did not expect token TABLE")]
        [InlineData("CREATE TABLE [] ([A] NUMERIC)", "Invalid table name")]
        public void DdlReader_RejectsMalformedCreateTable(string ddl, string message)
        {
            DdlDatabase db = Open("bad.db");
            // Each malformed statement raises DDLParseException with the expected text: an
            // unclosed list, an unknown type, NOT without NULL, a FOREIGN KEY constraint, a
            // missing table name, a missing CREATE, an empty bracketed name.
            var ex = Assert.Throws<DDLParseException>(() => db.DDLReader.GetTableDef(ddl, null));
            Assert.Contains(message, ex.Message);
        }

        [Fact]
        public void CopyTables_Clear_Export_Import()
        {
            DdlDatabase src = Open("src.db"), tgt = Open("tgt.db");
            DdlCustomer ann = Seed(src);

            // a table with its child rows
            Assert.Equal(2, src.CopyTable(CustomerType, tgt));
            DdlCustomer copied = tgt.Customers.Get(ann.Id);
            Assert.Equal(("Ann", "Blue"), (copied.Name, copied.Colour.Name));
            Assert.Equal(new[] { 2.5, 4.0 }, copied.Orders.Select(o => o.Amount).OrderBy(a => a));
            Assert.Equal(2, Count(tgt, "DDL_ORDER"));

            // reference tables: base rows already there are rewritten, user rows (ids from 1000) added
            src.Colours.OverrideHardcodeLimit = true;
            Assert.True(src.Colours.Insert(new DdlColour { Name = "Green" }));
            // Three rows are copied, Red and Blue rewritten and Green added; sorting by string
            // length orders "1 Red", "2 Blue", "1000 Green".
            Assert.Equal(3, src.CopyReferenceTables(tgt));
            Assert.Equal(new[] { "1 Red", "2 Blue", "1000 Green" }, tgt.Colours.GetAll().Select(c => $"{c.Id} {c.Name}").OrderBy(s => s.Length));

            // Clearing empties the reference table too, base colours included.
            Assert.True(tgt.ClearAllTables());
            Assert.Equal((0, 0, 0), (Count(tgt, "DDL_CUSTOMER"), Count(tgt, "DDL_ORDER"), Count(tgt, "DDL_COLOUR")));

            // export of one order: a new file with the schema, the order, and what it refers to
            Assert.True(src.Export(SQLiteConnectionParameters.Create(PathOf("export.db")), new[] { ann.Orders[0] }));
            DdlDatabase exported = Open("export.db");
            Assert.Equal("Ann", Assert.Single(exported.Customers.GetAll()).Name);
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), exported.Orders.GetAll().Single(o => o.Amount == 2.5).Placed);

            // import: rows come in after the target's own ids, links follow the new ids
            Assert.True(tgt.Customers.Insert(new DdlCustomer { Name = "Cid" }));
            Assert.True(tgt.Import(SQLiteConnectionParameters.Create(PathOf("src.db"))));
            Assert.Equal(new[] { "1 Cid 0", "2 Ann 2", "3 Bob 0" }, tgt.Customers.GetAll().OrderBy(c => c.Id).Select(c => $"{c.Id} {c.Name} {c.Orders?.Count ?? 0}"));
            Assert.All(tgt.Orders.GetAll(), o => Assert.Equal(2, o.Customer.Id));
            Assert.Equal(2, Count(src, "DDL_CUSTOMER"));
        }

        [Fact]
        public void Import_RefusesSourceNewerThanSoftware_AndLeavesTargetAlone()
        {
            // The source file is created and seeded at version 1.3, and the target afterwards at
            // 1.0.
            DdlDatabase.TargetMinor = 3;
            Seed(Open("newer.db"));
            DdlDatabase.TargetMinor = 0;
            DdlDatabase tgt = Open("old.db");

            // Import throws rather than returning false, and no customer reaches the target.
            var ex = Assert.Throws<SchemaException>(() => tgt.Import(SQLiteConnectionParameters.Create(PathOf("newer.db"))));
            Assert.StartsWith("Cannot import database", ex.Message);
            Assert.Equal(0, Count(tgt, "DDL_CUSTOMER"));
        }

        [Theory]
        [InlineData("")]
        [InlineData("de-DE")]
        [InlineData("th-TH")]
        public void InsertLiteralSql_ValuesRunOnSQLiteInAnyCulture(string culture)
        {
            DdlDatabase src = Open("lit-src.db"), tgt = Open("lit-tgt.db");
            DdlOrder order = Seed(src).Orders[0];
            CultureInfo current = CultureInfo.CurrentCulture;
            // de-DE writes decimals with a comma and th-TH uses a non-Gregorian calendar, so
            // reading back 2.5 and the same date requires literals that do not follow these
            // settings.
            CultureInfo.CurrentCulture = new CultureInfo(culture);
            try
            {
                // the copy action's script mode writes rows with literal values like this
                Assert.True(tgt.Conn.ExecuteNonQuery(src.Orders.InsertLiteralSql(order)));
            }
            finally
            {
                // Restored in finally so that a failure does not leave the culture changed for
                // later tests.
                CultureInfo.CurrentCulture = current;
            }
            DdlOrder copied = tgt.Orders.Get(order.Id);
            Assert.Equal((2.5, new DateTime(2024, 5, 6, 7, 8, 9)), (copied.Amount, copied.Placed));
        }

        [Fact]
        public void SqlWriter_WhereConditionComparesColumnsNotConditions()
        {
            DdlDatabase db = Open("where.db");
            var byName = new WhereClause(db.Customers.Table.GetColumnByPropertyName("Name"), WhereComparisonOperator.Equals, "Ann");
            // A column compared with a value is written as a bracketed name and a quoted literal.
            Assert.Contains("[Name] = 'Ann'", db.SQLWriter.SelectAllSql(db.Customers.Table, byName));
            // A condition given where a column belongs makes the writer throw SQLWriterException.
            Assert.Throws<SQLWriterException>(() => db.SQLWriter.SelectAllSql(db.Customers.Table, new WhereClause(byName, WhereComparisonOperator.Equals, 1)));
        }

        [Fact]
        public void CopiedDatabase_KeepsSelfReferencingTable()
        {
            // The self-referencing DdlPart type must survive the copy constructor.
            var parts = new DdlPartDatabase(Open("parts.db").Conn);
            Assert.Equal(parts.GetAllObjectTypes(), new DdlPartDatabase(parts).GetAllObjectTypes());
        }

        [Theory]
        [InlineData("", 0, "Data Source=tcp:db1;")]
        [InlineData("SQLEXPRESS", 1500, "Data Source=tcp:db1\\SQLEXPRESS,1500;")]
        public void ConnectionParams_SqlServerDataSource(string instance, int port, string dataSource)
        {
            // Port 0 with an empty instance gives only the host after tcp:; otherwise the instance
            // follows a backslash and the port a comma.
            Assert.StartsWith(dataSource, new ConnectionParams(SupportedDatabaseTypes.SqlServer, "db1", instance, port, "nav", "", "").GetConnectionString());
        }

        private int Setup(params string[] args)
        {
            // Parses the arguments, lets the interpreter pick an action and the upgrade flag using
            // the test factory, and returns the exit code of performing that action.
            IDatabaseSetupAction action = CommandLineArgumentInterpreter.InterpretArguments(CommandLineParser.Parse(args), out bool upgrade,
                new DdlDatabaseFactory(), new DummyDatabaseLogger(), null, new List<string>());
            return action.Perform(upgrade);
        }

        [Fact]
        public void SetupArguments_RunEachAction()
        {
            string target = "-d_tgt=" + PathOf("setup.db");

            // schema check: tables made in the target, or written as a script with -o
            Assert.Equal((int)ExitCode.Success, Setup("-schemacheck", "-t_tgt=SQLITE", target));
            // A slash prefix works like a dash, and with -o the script is written to that file.
            Assert.Equal((int)ExitCode.Success, Setup("/schemacheck", "-t_tgt=SQLITE", target, "-o=" + PathOf("schema.sql")));
            Assert.Contains("TABLE [DDL_ORDER]", File.ReadAllText(PathOf("schema.sql")));
            // an existing script is left as it is
            Assert.Equal((int)ExitCode.FileWriteFailed, Setup("/schemacheck", "-t_tgt=SQLITE", target, "-o=" + PathOf("schema.sql")));

            // copy: every row of the source into the target (SQLite needs no host or instance)
            DdlCustomer ann = Seed(Open("setup-src.db"));
            // Copy needs a type and a file for both source and target; afterwards both customers
            // and both orders are in the target.
            Assert.Equal((int)ExitCode.Success, Setup("-copy", "-t_tgt=SQLITE", target, "-t_src=SQLITE", "-d_src=" + PathOf("setup-src.db")));
            DdlDatabase copied = Open("setup.db");
            Assert.Equal(new[] { "Ann", "Bob" }, copied.Customers.GetAll().Select(c => c.Name).OrderBy(n => n));
            Assert.Equal(2, Count(copied, "DDL_ORDER"));

            // export of one object as XML, over an older and longer file
            File.WriteAllText(PathOf("ann.xml"), new string('x', 5000));
            // The 5000-character file is replaced entirely: it loads as XML afterwards, so no
            // trailing x characters remain.
            Assert.Equal((int)ExitCode.Success, Setup("-export", "-t_tgt=SQLITE", target, "-export_table=DDL_CUSTOMER", $"-export_id={ann.Id}", "-o=" + PathOf("ann.xml")));
            XElement xml = XElement.Load(PathOf("ann.xml"));
            // The customer element carries Name, and two descendant elements carry Amount, one for
            // each order.
            Assert.Equal(("Ann", 2), ((string)xml.Attribute("Name"), xml.Descendants().Count(e => e.Attribute("Amount") != null)));
        }

        [Theory]
        [InlineData("DDL_NOTHING", 1, ExitCode.ExportTypeNotFound)]
        [InlineData("DDL_CUSTOMER", 99, ExitCode.ExportFindObjectFailed)]
        public void ExportAction_ReportsMissingTableOrObject(string table, int id, ExitCode expected)
        {
            Seed(Open("exp.db"));
            // An unknown table and an unknown id each give their own exit code, and neither
            // creates the output file.
            Assert.Equal((int)expected, Setup("-export", "-t_tgt=SQLITE", "-d_tgt=" + PathOf("exp.db"), "-export_table=" + table, $"-export_id={id}", "-o=" + PathOf("x.xml")));
            Assert.False(File.Exists(PathOf("x.xml")));
        }

        [Fact]
        public void CommandLineParser_PrefixesValuesAndRepeats()
        {
            // A leading / or - is stripped once, so --x becomes the key -x; a repeated key keeps
            // its last value (o=c.sql), and a flag without = gets an empty value.
            Dictionary<string, string> args = CommandLineParser.Parse(new[] { "/copy", "-o=a=b.sql", "-upgrade", "-o=c.sql", "--x" });
            Assert.Equal(new[] { "-x=", "copy=", "o=c.sql", "upgrade=" }, args.Select(a => $"{a.Key}={a.Value}").OrderBy(a => a, StringComparer.Ordinal));
        }

        [Theory]
        [InlineData("Argument cannot be empty!", "-copy", "")]
        [InlineData("does not have a valid prefix", "copy")]
        [InlineData("Unrecognized parameter: bogus", "-bogus")]
        [InlineData("Arguments can only contain one of", "-copy", "-export")]
        [InlineData("Port should be numeric!", "-schemacheck", "-p_tgt=x")]
        [InlineData("Invalid export_id argument", "-export", "-export_id=one")]
        [InlineData("Target Hostname must be specified!", "-schemacheck", "-d_tgt=db")]
        [InlineData("Target Database name must be specified!", "-schemacheck", "-t_tgt=SQLITE")]
        [InlineData("No action specified", "-t_tgt=SQLITE", "-d_tgt=DIR/n.db")]
        [InlineData("Source Database name must be specified!", "-copy", "-t_tgt=SQLITE", "-d_tgt=DIR/n.db", "-t_src=SQLITE")]
        [InlineData("Export Table must be specified!", "-export", "-t_tgt=SQLITE", "-d_tgt=DIR/n.db", "-export_table=DDL_CUSTOMER")]
        [InlineData("Output filename must be specified!", "-export", "-t_tgt=SQLITE", "-d_tgt=DIR/n.db", "-export_table=DDL_CUSTOMER", "-export_id=1")]
        public void SetupArguments_Rejected(string message, params string[] args)
        {
            // Each case fails with an ArgumentException naming its problem, ranging from an empty
            // argument or a missing prefix to a missing host, database name, action, source,
            // export table or output file.
            var ex = Assert.Throws<ArgumentException>(() => Setup(args.Select(a => a.Replace("DIR", _dir)).ToArray()));
            Assert.Contains(message, ex.Message);
        }
    }
}
