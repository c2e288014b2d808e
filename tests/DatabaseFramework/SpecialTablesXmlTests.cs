/*
 * Exercises a database framework against a throwaway SQLite file. The small schema classes cover a
 * hard-coded lookup table, a customer with a unique name, a lookup column, a string list and child
 * orders, a temporary-row table, an in-memory table and a self-referencing table, and SpxDatabase
 * registers one provider for each. Every test starts with Open, which points the static
 * configurator at a file in this instance's directory and opens a connection. It then builds the
 * database and asserts that its version check passes. The tests drive inserts, previews,
 * constraint checks, object graphs, random objects, XML serialisation and schema round trips
 * through those providers, and Dispose closes every connection Open recorded.
 */
using System.Globalization;
using System.Xml.Linq;
using EvriNix.DatabaseFramework;
using EvriNix.DatabaseFramework.Serialization;
using EvriNix.DatabaseFramework.SQLite;
using Xunit;

namespace NavSolve.Tests.DatabaseFramework
{
    /// <summary>Hard-coded lookup list: its rows are the type's static properties.</summary>
    [SchemaTable("SPX_COLOUR")]
    public class SpxColour : BaseReferenceType, IDatabaseReferenceType
    {
        /// <summary>
        /// Each read of Red or Blue builds a new object. The tests expect exactly these two names
        /// in the table once the schema is made, and again after the upgrade in
        /// ReferenceTable_RefusesWritesAndIsResyncedOnUpgrade.
        /// </summary>
        public static SpxColour Red => new SpxColour { Id = 1, Name = "Red" };
        public static SpxColour Blue => new SpxColour { Id = 2, Name = "Blue" };

        [SchemaColumn(20)]
        public string Name { get; set; }

        /// <summary>
        /// Ignores the target type, parameter and culture and always yields the name.
        /// </summary>
        public object Convert(Type targetType, object parameter, CultureInfo culture) => Name;
        public override string ToString() => Name;
    }

    /// <summary>
    /// The unique key on Name is what makes PreviewInsert refuse a second "Ann", and the 30 on the
    /// column is the length that ObjectGraphsAndConstraints exceeds with 31 characters.
    /// </summary>
    [SchemaTable("SPX_CUSTOMER")]
    [SchemaUniqueKey(false, "Name")]
    public class SpxCustomer : BaseDatabaseObject
    {
        [SchemaColumn(30)]
        public string Name { get; set; }

        /// <summary>
        /// Serialised as a Colour_ID attribute holding the colour's id, for example "2" for Blue.
        /// </summary>
        [SchemaColumn(true)]
        public SpxColour Colour { get; set; }

        /// <summary>
        /// Stored as rows of a separate virtual table rather than as a column. Those rows show up
        /// as VirtualDatabaseObject vertices in the object graph.
        /// </summary>
        [SchemaLinkHint]
        public List<string> Tags { get; set; }

        /// <summary>
        /// Filled from SPX_ORDER rows. The serialisation tests expect every order read back to
        /// point at this same customer instance.
        /// </summary>
        [SchemaLinkHint("SPX_ORDER")]
        public List<SpxOrder> Orders { get; set; }
    }

    [SchemaTable("SPX_ORDER")]
    public class SpxOrder : BaseDatabaseObject
    {
        [SchemaColumn]
        public double Amount { get; set; }

        [SchemaColumn]
        public int Quantity { get; set; }

        /// <summary>
        /// Marks the customer as the owning parent. Because orders refer to it, deleting a customer
        /// that has orders is refused, while deleting an order alone is allowed.
        /// </summary>
        [SchemaColumn]
        [SchemaContainingParent]
        public SpxCustomer Customer { get; set; }
    }

    [SchemaTable("SPX_SCRATCH")]
    public class SpxScratch : BaseTemporaryDatabaseObject
    {
        /// <summary>
        /// Declares a String column of length 8. SQLite does not enforce that length, so only
        /// ConstraintEnforcer.ValidateColumnConstraints rejects a 9-character note. A null note
        /// already fails PreviewInsert with "Column constraint violated".
        /// </summary>
        [SchemaColumn("NOTE", SchemaGenericDataTypes.String, 8, 0)]
        public string Note { get; set; }
    }

    [SchemaTable("SPX_MEMO")]
    public class SpxMemo : BaseDatabaseObject
    {
        [SchemaColumn]
        public string Text { get; set; }
    }

    /// <summary>Rows that may point at another row of the same table.</summary>
    [SchemaTable("SPX_NODE")]
    public class SpxNode : BaseDatabaseObject
    {
        /// <summary>
        /// Points at another row of the same table. The random-object test checks that a drawn
        /// parent is never a node already in the chain passed in.
        /// </summary>
        [SchemaColumn(true)]
        public SpxNode Parent { get; set; }

        [SchemaColumn(true)]
        public DateTime? Seen { get; set; }

        /// <summary>
        /// Counts the steps up the Parent chain: a root gives 0, and a child of a root gives 1.
        /// With no setter, it is passed over when properties are written back.
        /// </summary>
        public int Depth => Parent == null ? 0 : Parent.Depth + 1;
    }

    /// <summary>A text value interpreted through its declared settings.</summary>
    public class SpxGrade : AbstractInterpretedValue
    {
        /// <summary>
        /// Gold is the only member of All, and the tests expect it to be the only available
        /// interpreted value and the one the randomizer picks for a text column.
        /// </summary>
        public static SpxGrade Gold => new SpxGrade { Value = "gold" };
        public static IEnumerable<SpxGrade> All => new[] { Gold };
    }

    /// <summary>Keeps SpxMemo objects in memory only.</summary>
    public class SpxMemoProvider : AbstractMemoryProvider<SpxMemo>, IDatabaseObjectProvider<SpxMemo>
    {
        /// <summary>
        /// Rows live only in the base class's in-memory cache, so Get hands back the very instance
        /// that was inserted.
        /// </summary>
        public SpxMemoProvider(IDatabase database) : base(database) { }
        /// <summary>
        /// Private copy constructor, reached only through Copy.
        /// </summary>
        private SpxMemoProvider(SpxMemoProvider toCopy, IDatabase db, ITableManager tm) : base(toCopy, db, tm) { }
        public IDatabaseObjectProvider<SpxMemo> Copy(IDatabase db = null, ITableManager tm = null) => new SpxMemoProvider(this, db, tm);
        /// <summary>
        /// Ties each new memo to this provider's database before it is filled in.
        /// </summary>
        public override SpxMemo CreateInstance() => new SpxMemo { Database = Database };
        /// <summary>
        /// Smallest id held in the cache, or 0 when the cache is empty. For example, with only id 7
        /// stored it returns 7.
        /// </summary>
        public override int GetMinId() => IdCache.Keys.DefaultIfEmpty(0).Min();
    }

    public class SpxDatabase : DatabaseCore
    {
        public IDatabaseReferenceTypeProvider<SpxColour> Colours { get; }
        public IDatabaseObjectProvider<SpxCustomer> Customers { get; }
        public IDatabaseObjectProvider<SpxOrder> Orders { get; }
        public ITemporaryDatabaseObjectProvider<SpxScratch> Scratches { get; }
        public IDatabaseObjectProvider<SpxMemo> Memos { get; }
        public IDatabaseObjectProvider<SpxNode> Nodes { get; }
        public IDatabaseConnection Conn => Connection;

        /// <summary>
        /// Static and read by the TargetVersions initializer each time an SpxDatabase is
        /// constructed. Open therefore sets it first: Open(1) asks for version 1.1 of "spx", which
        /// triggers the upgrade path. Because it is shared, tests must not run in parallel.
        /// </summary>
        public static int TargetMinor = 0;
        public override Dictionary<string, SchemaVersionInfo> TargetVersions { get; } =
            new Dictionary<string, SchemaVersionInfo> { { "spx", new SchemaVersionInfo(1, TargetMinor) } };

        /// <summary>
        /// Registers one provider per class. Memos gets a hand-made SpxMemoProvider, so that table
        /// is never written to the file.
        /// </summary>
        public SpxDatabase(IDatabaseConnection connection) : base(connection)
        {
            Colours = AddBaseReferenceTypeProvider<SpxColour>();
            Customers = AddBaseObjectProvider<SpxCustomer>();
            Orders = AddBaseObjectProvider<SpxOrder>();
            Scratches = AddBaseTemporaryObjectProvider<SpxScratch>();
            Memos = AddBaseObjectProvider<SpxMemo>(new SpxMemoProvider(this));
            Nodes = AddBaseObjectProvider<SpxNode>();
        }
    }

    /// <summary>
    /// The configurator and TargetMinor are static. Keeping these tests in one xUnit collection
    /// stops them from running at the same time and overwriting each other's settings.
    /// </summary>
    [Collection("DatabaseFrameworkConfigurator")]
    public class SpecialTablesXmlTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own directory and a
        /// fresh spx.db file.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "spx-" + Guid.NewGuid().ToString("N"));
        private readonly List<IDatabaseConnection> _connections = new List<IDatabaseConnection>();

        public SpecialTablesXmlTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            foreach (var c in _connections) c.Close();
            // Pooled SQLite connections can keep the file open. Clearing the pools first lets the
            // recursive delete below remove the database file.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(_dir, true);
        }

        private SpxDatabase Open(int targetMinor = 0)
        {
            SpxDatabase.TargetMinor = targetMinor;
            // The connection is created from these static settings, so the path and logger must be
            // assigned before the factory call below.
            DatabaseFrameworkConfigurator.ConnectionParameters = SQLiteConnectionParameters.Create(Path.Combine(_dir, "spx.db"), null);
            DatabaseFrameworkConfigurator.Logger = new DummyDatabaseLogger();
            IDatabaseConnection conn = DatabaseConnectionFactory.CreateFromConfig(null);
            // Recorded so that Dispose can close the connection even when an assertion fails
            // partway through a test.
            _connections.Add(conn);
            var db = new SpxDatabase(conn);
            // Makes or upgrades the schema. If that fails, the error list becomes the assertion
            // message.
            Assert.True(db.VersionCheck(out List<string> errors), string.Join("\n", errors));
            return db;
        }

        /// <summary>A customer with two orders and tags, referring to Blue, saved.</summary>
        private static SpxCustomer Ann(SpxDatabase db)
        {
            // Get(2) is Blue. The orders have no Customer set and keep the default Quantity of 0.
            // Insert writes them, along with the two tags, as children of the customer.
            var ann = new SpxCustomer { Name = "Ann", Colour = db.Colours.Get(2), Tags = new List<string> { "gold", "north" },
                Orders = new List<SpxOrder> { new SpxOrder { Amount = 1.5 }, new SpxOrder { Amount = 20.25 } } };
            Assert.True(db.Customers.Insert(ann));
            return ann;
        }

        [Fact]
        public void ObjectValues_TimesKeptReadOnlyPropertiesSkippedListsCompared()
        {
            SpxDatabase db = Open();
            var node = new SpxNode();
            Assert.True(db.Nodes.Insert(node));
            // a driver that reads times as DateTime values: the value is set as it was read
            var seen = new DateTime(2024, 5, 6, 10, 11, 12, 345, DateTimeKind.Utc);
            // Writes through the table manager's property wrapper rather than the setter. The
            // check that follows expects both the ticks and the UTC kind to survive.
            db.Nodes.TableManager.GetProperty(node, db.Nodes.Table.GetColumnByPropertyName("Seen")).SetValue(node, seen);
            Assert.Equal((seen.Ticks, DateTimeKind.Utc), (node.Seen.Value.Ticks, node.Seen.Value.Kind));

            // the computed Depth has no setter
            Assert.True(DatabaseObjectProperties.SetObjectProperties(node, DatabaseObjectProperties.GetObjectProperties(node, false)));
            node.LoadChildren();

            // lists of different length differ
            var one = new SpxCustomer { Name = "Ann", Tags = new List<string> { "gold" } };
            // A one-item tag list against a two-item one, with equal names, must not count as
            // equal.
            Assert.False(one.MemberwiseEquals(new SpxCustomer { Name = "Ann", Tags = new List<string> { "gold", "north" } }));
        }

        [Fact]
        public void Providers_RefusedChildRowUndoesTheWholeInsert()
        {
            SpxDatabase db = Open();
            IDatabaseConnection conn = db.Conn;
            // the database drops blank tags; tags are written before orders
            string tags = conn.DelimitName(db.GetChildProviders(new DbTypeInfo(typeof(SpxCustomer))).Values.First().Table.Name);
            // RAISE(IGNORE) silently skips the blank tag row instead of failing. The insert then
            // has to detect the missing row itself.
            Assert.True(conn.ExecuteNonQuery($"CREATE TRIGGER no_blank_tag BEFORE INSERT ON {tags} WHEN NEW.String = '' BEGIN SELECT RAISE(IGNORE); END"));

            var cid = new SpxCustomer { Name = "Cid", Tags = new List<string> { "" }, Orders = new List<SpxOrder> { new SpxOrder { Amount = 2 } } };
            // With the tag row refused, the customer and its order written in the same insert must
            // also be gone afterwards, as the two counts below check.
            Assert.False(db.Customers.Insert(cid));
            Assert.Equal(0, db.Customers.GetCountAll());
            Assert.Equal(0, db.Orders.GetCountAll());
        }

        [Fact]
        public void ReferenceVirtualTemporaryAndMemoryTables()
        {
            SpxDatabase db = Open();
            // base data written when the schema was made
            Assert.Equal(new[] { "Blue", "Red" }, db.Colours.GetAll().Select(c => c.Name).OrderBy(n => n));
            SpxCustomer ann = Ann(db);
            SpxCustomer read = db.Customers.Get(ann.Id);
            Assert.Equal("Blue", read.Colour.Name);
            // the List<string> lives in a virtual table
            Assert.Equal(new[] { "gold", "north" }, read.Tags.OrderBy(t => t));

            Assert.True(db.Scratches.Insert(new SpxScratch { Note = "keep" }));
            Assert.True(db.Scratches.Insert(new SpxScratch { Note = "drop", IsTemporary = true }));
            // Only the row flagged IsTemporary is removed, so the count is 1.
            Assert.Equal(1, db.Scratches.DeleteTemporaryObjects());
            Assert.Equal("keep", Assert.Single(db.Scratches.GetAll()).Note);

            SpxMemo memo = db.Memos.CreateInstance();
            (memo.Id, memo.Text) = (7, "in memory");
            Assert.True(db.Memos.Insert(memo));
            Assert.Same(memo, db.Memos.Get(7));
            // CreateIndex(memo) must find the same cached instance as looking it up by id 7.
            Assert.Same(memo, db.Memos.Get(db.Memos.CreateIndex(memo)));
            Assert.Equal(8, db.Memos.GetNextId());
            Assert.Equal(1, db.Memos.GetCountAll());
            Assert.True(db.Memos.Delete(memo));
            Assert.Equal(0, db.Memos.GetCountAll());
        }

        [Fact]
        public void CollectionsFactory_CopiesValueListsAndKeepsDictionariesOutOfVirtualRows()
        {
            SpxDatabase db = Open();
            SpxCustomer ann = Ann(db);
            CollectionsFactory factory = db.Customers.TableManager.CollectionFactory;
            // Copies the values of a plain value list into a new List<int>.
            Assert.Equal(new[] { 1, 2 }, (List<int>)factory.CreateList(typeof(List<int>), new List<int> { 1, 2 }));

            ColumnDef tagsColumn = db.Customers.Table.GetColumnByPropertyName("Tags");
            TableDef tags = db.GetObjectProvider(new DbTypeInfo(db.Customers.ExtendedTypeInfo, db.Customers.Table, tagsColumn, typeof(List<string>))).Table;
            // A dictionary handed in as the source yields no virtual rows for the tag table.
            Assert.Empty(factory.CreateVirtualList(tags, new Dictionary<int, string> { { 1, "gold" } }, ann));
        }

        [Fact]
        public void ObjectGraphsAndConstraints()
        {
            SpxDatabase db = Open();
            SpxCustomer ann = Ann(db);
            // Walks from the customer to the objects that refer to it.
            var referencing = db.GetObjectGraph(ann, ObjectGraphSearchType.SearchForReferencingObjects);
            // the customer, its two orders and its two tag rows
            Assert.Equal(new[] { "SpxCustomer", "SpxOrder", "SpxOrder", "VirtualDatabaseObject", "VirtualDatabaseObject" },
                referencing.GetVertices().Select(v => v.GetType().Name).OrderBy(n => n));
            SpxOrder order = db.Orders.GetAll().First();
            var referenced = db.GetObjectGraph(order, ObjectGraphSearchType.SearchForReferencedObjects);
            // Walking the other way, from an order, reaches its customer and that customer's
            // colour, plus the order itself.
            Assert.Equal(new[] { "SpxColour", "SpxCustomer", "SpxOrder" }, referenced.GetVertices().Select(v => v.GetType().Name).OrderBy(n => n));

            // nothing refers to an order, so only it may go
            Assert.False(ConstraintEnforcer.ValidateForeignKeyConstraints(db, new[] { ann }, CrudOperation.Delete, true));
            Assert.True(ConstraintEnforcer.ValidateForeignKeyConstraints(db, new[] { order }, CrudOperation.Delete, true));
            Assert.True(ConstraintEnforcer.ValidateRecursion(db, new[] { ann }));
            Assert.True(ConstraintEnforcer.ValidateColumnConstraints(db, new[] { ann }, true));
            // One character over the 30 declared for Name.
            ann.Name = new string('x', 31);
            Assert.False(ConstraintEnforcer.ValidateColumnConstraints(db, new[] { ann }, true));
        }

        [Fact]
        public void RandomObjectsInsertedAndPicked()
        {
            SpxDatabase db = Open();
            var randomizer = db.GetObjectRandomizer(new DbTypeInfo(typeof(SpxCustomer)));
            List<IDatabaseObject> made = randomizer.CreatePerformanceTestCases(5).ToList();
            List<SpxCustomer> customers = made.Cast<SpxCustomer>().ToList();
            Assert.Equal(5, customers.Count);
            // A null name counts as length 0. Every name must fit the 30-character column.
            Assert.All(customers, c => Assert.InRange(c.Name?.Length ?? 0, 0, 30));
            // random orders belong to the customer they were made for
            Assert.All(customers, c => Assert.All(c.Orders ?? new List<SpxOrder>(), o => Assert.Same(c, o.Customer)));

            // All five random customers must be inserted, and the order count that follows matches
            // the orders they carried.
            Assert.Equal(5, db.Customers.Insert(null, made, true, true, true));
            Assert.Equal(customers.Sum(c => c.Orders?.Count ?? 0), db.Orders.GetCountAll());
            SpxCustomer picked = db.Customers.GetRandom();
            Assert.Contains(picked.Id, customers.Select(o => o.Id));
            // random ints spread over the column's range
            var quantities = db.GetObjectRandomizer(new DbTypeInfo(typeof(SpxOrder))).CreatePerformanceTestCases(20).Cast<SpxOrder>().Select(o => o.Quantity).ToList();
            // Max is widened to long before the subtraction so that a wide spread cannot overflow
            // int. For example, 2,000,000,000 minus -2,000,000,000 gives 4,000,000,000.
            Assert.InRange(quantities.Max() - (long)quantities.Min(), 1_000_000, long.MaxValue);

            // a self-reference is drawn again when it hits a row already in the chain
            SpxNode[] nodes = { new SpxNode(), new SpxNode(), new SpxNode() };
            Assert.All(nodes, n => Assert.True(db.Nodes.Insert(n)));
            var nodeRandomizer = db.GetObjectRandomizer(new DbTypeInfo(typeof(SpxNode)));
            ColumnDef parent = db.Nodes.Table.GetColumnByPropertyName("Parent");
            // nodes[0] is passed as the chain already walked. In 30 draws the parent picked must
            // never be that node, and must always be a non-null SpxNode.
            for (int i = 0; i < 30; i++)
                Assert.NotEqual(nodes[0].Id, Assert.IsType<SpxNode>(nodeRandomizer.GetRandomPropertyValue(db.Nodes.Table, parent, typeof(SpxNode), nodes.Take(1))).Id);

            // an interpreted value on a text column is one of its declared settings
            object grade = db.GetObjectRandomizer(new DbTypeInfo(typeof(SpxScratch))).GetRandomPropertyValue(
                db.Scratches.Table, db.Scratches.Table.GetColumnByPropertyName("Note"), typeof(SpxGrade), new List<IDatabaseObject>());
            Assert.Equal("gold", Assert.IsType<SpxGrade>(grade).ToString());
            Assert.Equal(new[] { "gold" }, new SpxGrade().GetAvailableInterpretedValues().Select(v => v?.ToString()));
        }

        [Fact]
        public void XmlObjectsAndSchemaRoundTrip()
        {
            SpxDatabase db = Open();
            SpxCustomer ann = db.Customers.Get(Ann(db).Id);
            var serializer = db.GetSerializer(SerializerType.Xml, new DbTypeInfo(typeof(SpxCustomer)));
            // Plain form, with parents not expanded and ids kept, going by the flags used in the
            // later test. Orders must not appear as an attribute.
            var xml = (XElement)serializer.Serialize(ann, false, false);
            Assert.Null(xml.Attribute("Orders"));
            Assert.Equal("2", xml.Attribute("Colour_ID").Value);

            // Reading back must rebuild the id, name, colour, both orders linked to the new
            // customer, and both tags.
            var back = (SpxCustomer)serializer.Deserialize(xml.ToString());
            Assert.Equal((ann.Id, "Ann", 2), (back.Id, back.Name, back.Colour.Id));
            Assert.Equal(new[] { 1.5, 20.25 }, back.Orders.Select(o => o.Amount).OrderBy(a => a));
            Assert.All(back.Orders, o => Assert.Same(back, o.Customer));
            Assert.Equal(new[] { "gold", "north" }, back.Tags.OrderBy(t => t));
            // as ExportObjectAction writes it: ids cleared, the orders still name the old customer id
            var exported = (SpxCustomer)serializer.Deserialize(serializer.Serialize(ann, false, true).ToString());
            Assert.All(exported.Orders, o => Assert.Same(exported, o.Customer));

            string file = Path.Combine(_dir, "schema.xml");
            new XmlSchemaSerializer().Serialize(db.SchemaInfo(), file);
            Schema schema = new XmlSchemaSerializer().Deserialize(file);
            // Compares table and column names, in order, between the live schema and the copy read
            // back from the file.
            Assert.Equal(db.SchemaInfo().Tables.Select(t => t.Name + ":" + string.Join(",", t.Columns.Select(c => c.Name))),
                schema.Tables.Select(t => t.Name + ":" + string.Join(",", t.Columns.Select(c => c.Name))));

            // a column taken out of a table read back is no longer found
            TableDef orders = schema.Tables.Single(t => t.Name == "SPX_ORDER");
            ColumnDef amount = orders.Columns.Single(c => c.PropertyName == "Amount");
            // GetColumn looks the column up by its name. After RemoveColumn the same lookup must
            // find nothing.
            Assert.Same(amount, orders.GetColumn(amount.Name));
            orders.RemoveColumn(amount);
            Assert.Null(orders.GetColumn(amount.Name));

            // keys equal by their columns match in a hash set: a system-named key stored under a
            // name, and a user-named key
            var nameKey = new UniqueKey("", "SPX_CUSTOMER", "", false, true, new List<string> { "NAME" });
            var keys = new HashSet<UniqueKey> { nameKey };
            // Giving the system-named key a name must not change how it compares. The hash set
            // still finds it, so its hash must depend on the columns too.
            Assert.Contains(new UniqueKey(nameKey) { KeyName = "SPX_CUSTOMER_UK1" }, keys);
            Assert.Contains(new UniqueKey(nameKey) { KeyName = "NAME_UK", IsSystemNamed = false }, keys);
        }

        [Fact]
        public void ReferenceTable_RefusesWritesAndIsResyncedOnUpgrade()
        {
            SpxDatabase db = Open();
            // Rows from the hard-coded list refuse inserts and deletes until OverrideHardcodeLimit
            // is set.
            Assert.Throws<InvalidProviderOperationException>(() => db.Colours.Insert(new SpxColour { Id = 5, Name = "Pink" }));
            Assert.Throws<InvalidProviderOperationException>(() => db.Colours.Delete(db.Colours.Get(1)));
            db.Colours.OverrideHardcodeLimit = true;
            Assert.True(db.Colours.Insert(new SpxColour { Id = 1000, Name = "Pink" }));
            SpxColour blue = db.Colours.Get(2);
            blue.Name = "Navy";
            Assert.True(db.Colours.Update(blue));
            // Closed so that the reopen below works against the same file, which now holds Pink
            // and Navy.
            db.Conn.Close();

            // the upgrade writes the code's rows again and drops rows the code does not have
            SpxDatabase upgraded = Open(targetMinor: 1);
            Assert.Equal(new[] { "Blue", "Red" }, upgraded.Colours.GetAll().Select(c => c.Name).OrderBy(n => n));
        }

        [Fact]
        public void Previews_CheckColumnsUniqueKeysAndDependants()
        {
            SpxDatabase db = Open();
            SpxCustomer ann = Ann(db);
            var bob = new SpxCustomer { Name = "Bob" };
            Assert.True(db.Customers.Insert(bob));

            Assert.False(db.Scratches.PreviewInsert(new[] { new SpxScratch() }, out string error));
            Assert.Equal("Column constraint violated", error);
            // lengths are checked only where the database enforces data types (SQLite does not)
            var tooLong = new[] { new SpxScratch { Note = "123456789" } };
            Assert.True(db.Scratches.PreviewInsert(tooLong, out error));
            Assert.False(ConstraintEnforcer.ValidateColumnConstraints(db, tooLong, true));

            Assert.False(db.Customers.PreviewInsert(new[] { new SpxCustomer { Name = "Ann" } }, out error));
            Assert.Equal("Unique key violated", error);
            Assert.True(db.Customers.PreviewInsert(new[] { new SpxCustomer { Name = "Dee" }, new SpxCustomer { Name = "Eve" } }, out error), error);
            // A duplicate within the same batch is caught, not only a clash with a stored row.
            Assert.False(db.Customers.PreviewInsert(new[] { new SpxCustomer { Name = "Dee" }, new SpxCustomer { Name = "Dee" } }, out error));
            Assert.Equal("Unique key violated", error);
            bob.Name = "Ann";
            Assert.False(db.Customers.PreviewUpdate(new[] { bob }, out error));
            // Ann keeps her own name, so she must not clash with herself.
            Assert.True(db.Customers.PreviewUpdate(new[] { ann }, out error), error);

            // Ann still has orders, so her delete preview fails, while one of her orders may go.
            Assert.False(db.Customers.PreviewDelete(new[] { ann }, out error));
            Assert.True(db.Orders.PreviewDelete(new[] { ann.Orders[0] }, out error));
        }

        [Fact]
        public void VirtualTable_NullListInsertsAndUpdateReplacesRows()
        {
            SpxDatabase db = Open();
            var cid = new SpxCustomer { Name = "Cid" };
            Assert.True(db.Customers.Insert(cid));
            // A customer inserted with null Tags may read back with null or an empty list. Both
            // are accepted here.
            Assert.Empty(db.Customers.Get(cid.Id).Tags ?? new List<string>());

            SpxCustomer ann = Ann(db);
            ann.Tags = new List<string> { "south" };
            Assert.True(db.Customers.Update(ann));
            // Clearing the cache forces the next Get to read the tag rows from the file rather
            // than return the cached object.
            db.Customers.ClearCache();
            Assert.Equal("south", Assert.Single(db.Customers.Get(ann.Id).Tags));
        }

        [Fact]
        public void Xml_ExpandedParentsWithClearedIds_AndWrongElement()
        {
            SpxDatabase db = Open();
            SpxCustomer ann = db.Customers.Get(Ann(db).Id);
            var serializer = db.GetSerializer(SerializerType.Xml, new DbTypeInfo(typeof(SpxCustomer)));
            // Parents expanded and ids cleared. The colour comes back with id 0 but keeps the name
            // Blue.
            var xml = (XElement)serializer.Serialize(ann, true, true);
            var back = (SpxCustomer)serializer.Deserialize(xml.ToString());
            Assert.Equal((0, "Blue"), (back.Colour.Id, back.Colour.Name));
            Assert.All(back.Orders, o => Assert.Same(back, o.Customer));
            Assert.Equal(2, back.Tags.Count);

            string order = db.GetSerializer(SerializerType.Xml, new DbTypeInfo(typeof(SpxOrder))).Serialize(ann.Orders[0], false, false).ToString();
            // An order element handed to the customer serializer must be refused.
            Assert.Throws<SerializationException>(() => serializer.Deserialize(order));
        }
    }
}
