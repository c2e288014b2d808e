/*
 * Exercises the database layer end to end on SQLite files kept in a temporary folder for each
 * test. Owner and Pet form a parent and child pair of mapped types. TestDatabase registers a
 * provider for each and adds a "testsql" schema version whose minor number comes from a static
 * field. Each test goes through Open, which sets the process-wide configurator, builds a
 * connection through the factory and sets TargetMinor before constructing the database, because
 * the version dictionary reads that field on first use. Dispose closes the connections recorded in
 * _connections and clears the SQLite pools before deleting the folder.
 */
using EvriNix.DatabaseFramework;
using EvriNix.DatabaseFramework.SQLite;
using Xunit;

namespace NavSolve.Tests.DatabaseFramework
{
    /// <summary>
    /// Parent type mapped to TEST_OWNER; the order-by hint makes Name descending the default order,
    /// and the link hint ties Pets to the owner, so inserting an owner stores its pets and updating
    /// it deletes pets dropped from the list, as the provider test shows.
    /// </summary>
    [SchemaTable("TEST_OWNER")]
    public class Owner : BaseDatabaseObject
    {
        [SchemaColumn]
        [SchemaOrderByHint(1, false)]
        public string Name { get; set; }

        [SchemaColumn]
        public int Rank { get; set; }

        [SchemaColumn]
        public double Score { get; set; }

        [SchemaLinkHint]
        public List<Pet> Pets { get; set; }
    }

    /// <summary>
    /// No table name is given, so the table takes the class name, Pet, as the schema script test
    /// expects; marking Owner as containing parent links each pet row to its owner row.
    /// </summary>
    [SchemaTable]
    public class Pet : BaseDatabaseObject
    {
        [SchemaColumn]
        public string Name { get; set; }

        [SchemaColumn]
        [SchemaContainingParent]
        public Owner Owner { get; set; }
    }

    /// <summary>Database layer of the tests: two providers and the "testsql" schema version.</summary>
    public class TestDatabase : DatabaseCore
    {
        /// <summary>
        /// Static, so every instance and every test share it; Open writes it before each
        /// construction, and an instance keeps the value it saw on its first read of
        /// TargetVersions.
        /// </summary>
        public static int TargetMinor = 0;
        private Dictionary<string, SchemaVersionInfo> _TargetVersions;

        public IDatabaseObjectProvider<Owner> Owners { get; }
        public IDatabaseObjectProvider<Pet> Pets { get; }
        public IDatabaseConnection Conn => Connection;

        public override Dictionary<string, SchemaVersionInfo> TargetVersions
        {
            get
            {
                // Built once per instance by adding "testsql" at version 1.TargetMinor to the base
                // dictionary, so opening with targetMinor 1 asks for 1.1 and VersionCheck upgrades
                // a 1.0 file.
                if (_TargetVersions == null)
                {
                    _TargetVersions = base.TargetVersions;
                    _TargetVersions.Add("testsql", new SchemaVersionInfo(1, TargetMinor));
                }
                return _TargetVersions;
            }
        }

        public TestDatabase(IDatabaseConnection connection) : base(connection)
        {
            // Both providers use the same connection and are kept so the tests can reach them.
            Owners = AddBaseObjectProvider(new BaseDataObjectProvider<Owner>(this, connection));
            Pets = AddBaseObjectProvider(new BaseDataObjectProvider<Pet>(this, connection));
        }
    }

    /// <summary>DatabaseFrameworkConfigurator is process-wide, so its users share one collection.</summary>
    [Collection("DatabaseFrameworkConfigurator")]
    public class DatabaseFrameworkTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, and the GUID gives each instance its
        /// own folder, so tests never share files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "dbfw-" + Guid.NewGuid().ToString("N"));
        private readonly List<IDatabaseConnection> _connections = new List<IDatabaseConnection>();

        public DatabaseFrameworkTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            foreach (var c in _connections) c.Close();
            // Pooled SQLite connections can keep the files open, which would make the folder
            // deletion fail.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(_dir, true);
        }

        /// <summary>Opens the file as the program does: configurator, then the factory loads the driver.</summary>
        private TestDatabase Open(string file = "test.db", int targetMinor = 0, bool expectCheck = true)
        {
            // CreateFromConfig reads the static configurator, so it must be set first; the null
            // handler makes bad SQL throw, as the bad-SQL test shows.
            DatabaseFrameworkConfigurator.ConnectionParameters = SQLiteConnectionParameters.Create(Path.Combine(_dir, file), null);
            DatabaseFrameworkConfigurator.Logger = new DummyDatabaseLogger();
            IDatabaseConnection conn = DatabaseConnectionFactory.CreateFromConfig(null);
            _connections.Add(conn);
            TestDatabase.TargetMinor = targetMinor;
            var db = new TestDatabase(conn);
            // Passes when the check result equals expectCheck, and the collected errors become the
            // failure message.
            Assert.True(expectCheck == db.VersionCheck(out List<string> errors), string.Join("\n", errors));
            return db;
        }

        [Fact]
        public void VersionCheck_CreatesSchemaThenUpgradesWithBackup()
        {
            // Opening a new file creates both tables and records version 1.0.0 for testsql.
            TestDatabase db = Open();
            Assert.True(db.TableExists(typeof(Owner)));
            Assert.True(db.TableExists(typeof(Pet)));
            Assert.Equal("1.0.0", db.CurrentVersions["testsql"].ToString());
            // a table name looked up again with types that do not hold it
            Assert.Equal(typeof(Owner), db.GetTypeFromTableName("TEST_OWNER").DataType);
            Assert.Null(db.GetTypeFromTableName("TEST_OWNER", new[] { new DbTypeInfo(typeof(Pet)) }));
            TableDef owners = db.GetTableDef(new DbTypeInfo(typeof(Owner)));
            // The physical column name is read from the table definition rather than assumed equal
            // to the property name.
            string score = owners.GetColumnByPropertyName("Score").Name;
            // an older file: one column missing
            Assert.True(db.Conn.ExecuteNonQuery($"ALTER TABLE {db.Conn.DelimitName(owners.Name)} DROP COLUMN {db.Conn.DelimitName(score)}"));
            // Closed so that the next Open reads the altered file through a new connection.
            db.Conn.Close();

            // the backup cannot be written (folders where it would go): no upgrade, and the check fails
            string[] blocked = Enumerable.Range(0, 60).Select(s => Path.Combine(_dir, $"test.db_{DateTime.Now.AddSeconds(s):yyyyMMdd_HHmmss}.bak")).ToArray();
            foreach (string b in blocked) Directory.CreateDirectory(b);
            // At minor 1 the file needs an upgrade, which does not go ahead without its backup, so
            // the check is expected to fail.
            Open(targetMinor: 1, expectCheck: false).Conn.Close();
            foreach (string b in blocked) Directory.Delete(b);

            // Once the folders are gone, the same upgrade succeeds, restores the dropped column
            // and leaves exactly one backup file.
            TestDatabase upgraded = Open(targetMinor: 1);
            Assert.Equal("1.1.0", upgraded.CurrentVersions["testsql"].ToString());
            Assert.Contains(upgraded.Conn.Catalog.GetTable("", owners.Name).Columns, c => c.Name == score);
            string backup = Assert.Single(Directory.GetFiles(_dir, "*.bak"));
            upgraded.Conn.Close();
            // The backup holds the file as it was before the upgrade: opened at minor 0, it passes
            // the check and reports 1.0.0.
            File.Copy(backup, Path.Combine(_dir, "old.db"));
            Assert.Equal("1.0.0", Open("old.db", 0).CurrentVersions["testsql"].ToString());
        }

        [Fact]
        public void Providers_InsertReadUpdateDeleteCount()
        {
            TestDatabase db = Open();
            // Counts the data-update events of the owner provider only.
            int updates = 0;
            db.Owners.SubscribeToDataUpdate((sender, args) => updates++);
            var ann = new Owner { Name = "Ann", Rank = 2, Score = 1.5, Pets = new List<Pet> { new Pet { Name = "Rex" }, new Pet { Name = "Tom" } } };
            // Inserting Ann also stores her two pets, as the pet count of 2 below shows, and gives
            // her an Id above zero.
            Assert.True(db.Owners.Insert(ann));
            Assert.True(db.Owners.Insert(new Owner { Name = "Bob", Rank = 1 }));
            Assert.True(ann.Id > 0);
            Assert.Equal(2, db.Owners.GetCountAll());
            Assert.Equal(2, db.Pets.GetCountAll());

            Owner read = db.Owners.Get(ann.Id);
            Assert.Equal(("Ann", 2, 1.5), (read.Name, read.Rank, read.Score));
            Assert.Equal(new[] { "Rex", "Tom" }, read.Pets.Select(p => p.Name).OrderBy(n => n));
            Pet rex = db.Pets.GetAll().Single(p => p.Name == "Rex");
            // A pet read back has its Owner filled with the linked owner, name included.
            Assert.Equal(ann.Id, rex.Owner.Id);
            Assert.Equal("Ann", rex.Owner.Name);
            // With the cache cleared, GetAll with a null list still finds both pets by reading
            // them from the file.
            db.Pets.ClearCache();
            Assert.Equal(2, db.Pets.GetAll((List<IDatabaseObject>)null).Count());

            read.Score = 7.25;
            // Dropping Tom from the list and then updating the owner deletes Tom's row, which
            // leaves one pet.
            read.Pets.RemoveAll(p => p.Name == "Tom");
            Assert.True(db.Owners.Update(read));
            Owner again = db.Owners.Get(ann.Id);
            Assert.Equal(7.25, again.Score);
            Assert.Equal("Rex", Assert.Single(again.Pets).Name);
            Assert.Equal(1, db.Pets.GetCountAll());
            // an invalidated cache entry is read again
            again.IsInvalidated = true;
            Assert.Equal(7.25, db.Owners.Get(ann.Id).Score);

            // a row that is not there: nothing deleted, no transaction left open
            Assert.False(db.Owners.Delete(new Owner { Id = 99 }));
            Assert.False(db.Conn.HasTransaction);

            // Deleting Ann also removes her remaining pet, so the pet count drops to zero.
            Assert.True(db.Owners.Delete(again));
            Assert.Null(db.Owners.Get(ann.Id));
            Assert.Equal(0, db.Pets.GetCountAll());
            Assert.True(db.Owners.DeleteAll());
            Assert.Equal(0, db.Owners.GetCountAll());
            // Pins at four the events raised over the two inserts, the update, the failed and the
            // successful delete, and DeleteAll.
            Assert.Equal(4, updates);
        }

        [Fact]
        public void Queries_WhereOrderByFiltersAndRawSql()
        {
            TestDatabase db = Open();
            foreach (var (name, rank, score) in new[] { ("Ann", 2, 1.5), ("Cid", 3, 9.0), ("Bob", 1, 4.0), ("ann-marie", 4, 2.5) })
                Assert.True(db.Owners.Insert(new Owner { Name = name, Rank = rank, Score = score }));
            // The expected default order ann-marie, Cid, Bob, Ann is a descending comparison by
            // character code, in which lower-case 'a' sorts above every upper-case letter.
            TableDef t = db.Owners.Table;
            ColumnDef rankCol = t.GetColumnByPropertyName("Rank"), scoreCol = t.GetColumnByPropertyName("Score");

            // [SchemaOrderByHint(1, false)] on Name: default order is by name, descending
            Assert.Equal(new[] { "ann-marie", "Cid", "Bob", "Ann" }, db.Owners.GetAll().Select(o => o.Name));

            // Rank above 1 and score below 5 leave Ann (2, 1.5) and ann-marie (4, 2.5): Cid fails
            // on score and Bob on rank, and the result keeps the descending name order.
            var literal = new WhereClause(new List<IWhereCondition> {
                new SimpleWhereCondition(rankCol, WhereComparisonOperator.GreaterThan, 1),
                new SimpleWhereCondition(scoreCol, WhereComparisonOperator.LessThan, 5.0) }, WhereLogicalOperator.And);
            Assert.Equal(new[] { "ann-marie", "Ann" }, db.Owners.GetAll(literal, false).Select(o => o.Name));
            // The false argument makes the name match ignore case, since "bob" finds Bob; the OR
            // with rank 3 adds Cid.
            var either = new WhereClause(new List<IWhereCondition> {
                new SimpleWhereCondition(t, "Name", WhereComparisonOperator.Equals, "bob", false),
                new SimpleWhereCondition(t, "Rank", WhereComparisonOperator.Equals, 3) }, WhereLogicalOperator.Or);
            Assert.Equal(new[] { "Cid", "Bob" }, db.Owners.GetAll(either).Select(o => o.Name));

            // parameter values: SQL from the writer, values bound through the connection
            var byParam = new WhereClause(scoreCol, WhereComparisonOperator.GreaterThanOrEqual, "minscore", WhereValueType.Parameter);
            string sql = db.SQLWriter.SelectAllSql(t, byParam) + "\n" + db.SQLWriter.GetOrderByClause(
                new OrderByClause(false, new[] { new OrderByColumn(true, scoreCol.Name, 1) }));
            IDatabaseResult res = db.Conn.ExecuteQuery(sql, new List<DatabaseParameter> { new DatabaseParameter("minscore", 2.5) });
            // Row values come back in physical-column order, so the position of Name in
            // PhysicalColumns indexes RowData.
            int nameIndex = t.PhysicalColumns.ToList().IndexOf(t.GetColumnByPropertyName("Name"));
            var names = new List<string>();
            while (res.Next()) names.Add(res.RowData[nameIndex].ToString());
            Assert.Equal(new[] { "ann-marie", "Bob", "Cid" }, names);
            // Ranks below 4 belong to Ann, Cid and Bob; the conversion keeps the comparison
            // independent of the numeric type the count comes back as.
            Assert.Equal(3L, Convert.ToInt64(db.Conn.ExecuteSingletonQuery(
                $"SELECT COUNT(*) FROM {db.Conn.DelimitName(t.Name)} WHERE {db.Conn.DelimitName(rankCol.Name)} < @r",
                new List<DatabaseParameter> { new DatabaseParameter("r", 4) })));

            // in-memory filters, and the same filter as SQL
            IDataObjectFilter search = db.Owners.CreateFilter("ANN");
            List<Owner> all = db.Owners.GetAll().ToList();
            Assert.Equal(new[] { "ann-marie", "Ann" }, all.Where(o => search.Filter(o)).Select(o => o.Name));
            Assert.Equal(new[] { "ann-marie", "Ann" }, db.Owners.GetAll(search).Select(o => o.Name));
            // With the second argument true, no name matches the upper-case text.
            Assert.DoesNotContain(all, o => db.Owners.CreateFilter("ANN", true).Filter(o));
        }

        [Fact]
        public void RawSql_UpsertAndSchemaScriptRunOnSQLite()
        {
            TestDatabase db = Open();
            var ann = new Owner { Name = "Ann", Rank = 2 };
            Assert.True(db.Owners.Insert(ann));
            ann.Name = "Ann B";
            // The literal upsert rewrites the row of an existing Id, and with the unused Id 5 it
            // inserts a new row.
            Assert.True(db.Conn.ExecuteNonQuery(db.Owners.UpsertLiteralSql(ann)));
            Assert.True(db.Conn.ExecuteNonQuery(db.Owners.UpsertLiteralSql(new Owner { Id = 5, Name = "Cid", Rank = 3 })));
            // Cleared so the names read next come from the file.
            db.Owners.ClearCache();
            Assert.Equal(new[] { "Cid", "Ann B" }, db.Owners.GetAll(false).Select(o => o.Name));

            // the schema script, split at its delimiter lines, builds an empty file
            string script = db.CreateSchemaDDL(db.ConnectionParameters.Database, false);
            DatabaseFrameworkConfigurator.ConnectionParameters = SQLiteConnectionParameters.Create(Path.Combine(_dir, "fresh.db"), null);
            IDatabaseConnection fresh = DatabaseConnectionFactory.CreateFromConfig(null);
            _connections.Add(fresh);
            foreach (string part in script.Split("\n" + db.DDLWriter.StatementDelimiter + "\n"))
                Assert.True(fresh.ExecuteNonQuery(part));
            // An ordinal sort gives DB_VERSIONS, Pet, TEST_OWNER, and Pet keeps its class name.
            Assert.Equal(new[] { "DB_VERSIONS", "Pet", "TEST_OWNER" }, fresh.Catalog.GetTables("").Select(t => t.Name).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public async Task Connection_ClosedAndNestedCallsThrowInsteadOfHanging()
        {
            TestDatabase db = Open();
            IDatabaseConnection conn = db.Conn;
            // on one thread, with a time limit so a hang fails the test (TimeoutException)
            await Task.Run(() =>
            {
                // While a transaction is open, BeginTransaction(false) returns false and the
                // default form throws.
                Assert.True(conn.BeginTransaction());
                Assert.False(conn.BeginTransaction(false));
                Assert.Throws<TransactionException>(() => conn.BeginTransaction());
                // After Close, both queries and transactions throw; Reconnect makes the same
                // object usable again.
                conn.Close();
                Assert.False(conn.Connected);
                Assert.ThrowsAny<Exception>(() => conn.ExecuteNonQuery("DELETE FROM Pet"));
                Assert.ThrowsAny<Exception>(() => conn.BeginTransaction());
                conn.Reconnect();
                Assert.True(conn.Connected);
                Assert.True(conn.BeginTransaction());
                Assert.True(conn.ExecuteNonQuery("DELETE FROM Pet"));
                conn.CommitTransaction();
            }).WaitAsync(TimeSpan.FromSeconds(30));
        }

        [Fact]
        public void VersionCheck_RefusesFileNewerThanSoftware()
        {
            // The file is created at 1.0 and then upgraded to 1.2, which writes one backup.
            Open(targetMinor: 0).Conn.Close();
            TestDatabase db = Open(targetMinor: 2);
            Assert.Equal("1.2.0", db.CurrentVersions["testsql"].ToString());
            db.Conn.Close();
            // Software at 1.1 fails the check on a 1.2 file and leaves its version unchanged; the
            // single backup shows that no second backup was made.
            Assert.Equal("1.2.0", Open(targetMinor: 1, expectCheck: false).CurrentVersions["testsql"].ToString());
            Assert.Single(Directory.GetFiles(_dir, "*.bak"));
        }

        [Theory]
        [InlineData("nologger")]
        [InlineData("SQLSERVER")]
        [InlineData("ORACLE")]
        public void ConnectionFactory_RejectsMissingConfigAndUnknownDrivers(string dbType)
        {
            DatabaseFrameworkConfigurator.ConnectionParameters = SQLiteConnectionParameters.Create(Path.Combine(_dir, "x.db"), null);
            // "nologger" leaves the logger null; the other cases keep a logger and change only the
            // database type.
            DatabaseFrameworkConfigurator.Logger = dbType == "nologger" ? null : new DummyDatabaseLogger();
            if (dbType != "nologger") DatabaseFrameworkConfigurator.ConnectionParameters.DatabaseType = dbType;
            var ex = Assert.ThrowsAny<DatabaseLayerException>(() => DatabaseConnectionFactory.CreateFromConfig(null));
            // A missing logger and SQLSERVER both fail initialization, while ORACLE is rejected as
            // an invalid type.
            Assert.IsType(dbType == "ORACLE" ? typeof(InvalidDatabaseTypeException) : typeof(DatabaseInitializationException), ex);
        }

        [Fact]
        public void BadSql_ThrowsQueryException_OrGoesToErrorHandler()
        {
            TestDatabase db = Open();
            var ex = Assert.Throws<QueryException>(() => db.Conn.ExecuteQuery("SELECT * FROM NO_SUCH_TABLE"));
            Assert.Equal("SELECT * FROM NO_SUCH_TABLE", ex.Query);

            string reported = null;
            // With an error handler, the failing query returns null and the handler receives the
            // SQL; the configurator still holds the file parameters that Open set.
            IDatabaseConnection conn = DatabaseConnectionFactory.CreateFromConfig((sender, query, error) => reported = query);
            _connections.Add(conn);
            Assert.Null(conn.ExecuteQuery("SELECT * FROM NO_SUCH_TABLE"));
            Assert.Equal("SELECT * FROM NO_SUCH_TABLE", reported);
        }

        [Fact]
        public void DataUpdate_TellsTheOperation()
        {
            TestDatabase db = Open();
            var operations = new List<CrudOperation>();
            // Each event carries its operation, recorded in the order of the calls.
            db.Owners.SubscribeToDataUpdate((sender, args) => operations.Add(args.Operation));
            var bob = new Owner { Name = "Bob" };
            Assert.True(db.Owners.Insert(bob));
            bob.Rank = 3;
            Assert.True(db.Owners.Update(bob));
            Assert.True(db.Owners.Delete(bob));
            Assert.Equal(new[] { CrudOperation.Insert, CrudOperation.Update, CrudOperation.Delete }, operations);
        }

        [Fact]
        public void LikeFilterMatchesAsSql_AndOneDefaultOrder()
        {
            TestDatabase db = Open();
            foreach (string name in new[] { "J.R.", "JKR", "A J.R." })
                Assert.True(db.Owners.Insert(new Owner { Name = name }));
            // "J.R%" matches J.R. but not JKR, so the dot is literal, and not A J.R., so the
            // pattern is anchored at the start; SQL and the in-memory filter agree.
            var like = new PropertyValueDataObjectFilter(db, new DbTypeInfo(typeof(Owner)), "Name", WhereComparisonOperator.Like, "J.R%");
            Assert.Equal(new[] { "J.R." }, db.Owners.GetAll(like).Select(o => o.Name));
            Assert.Equal(new[] { "J.R." }, db.Owners.GetAll().Where(o => like.Filter(o)).Select(o => o.Name));
            // The table has one order-by clause, coming from the single order hint on Name.
            Assert.Single(db.Owners.Table.OrderByClauses);
        }
    }
}
