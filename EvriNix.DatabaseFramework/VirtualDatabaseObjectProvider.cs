/*
 * Loads and creates VirtualDatabaseObject rows for a table with no strongly typed class. The base
 * provider supplies the table, connection, caching and row parsing. This class adds instance
 * creation and the loop that turns a result set into a list.
 */
using System;
using System.Collections.Generic;

namespace EvriNix.DatabaseFramework
{
    public class VirtualDatabaseObjectProvider : AbstractDataProvider<VirtualDatabaseObject>, IDatabaseObjectProvider<VirtualDatabaseObject>
    {
        /// <summary>
        /// Takes its table manager from database.VirtualTableManager, not from a caller-supplied
        /// manager.
        /// </summary>
        public VirtualDatabaseObjectProvider(IDatabase database, IDatabaseConnection conn, DbTypeInfo extendedTypeInfo)
            :base(database, conn, database.VirtualTableManager, extendedTypeInfo)
        { }

        public VirtualDatabaseObjectProvider(VirtualDatabaseObjectProvider toCopy, IDatabase newDatabase = null, ITableManager newTableManager = null)
            :base(toCopy, newDatabase, newTableManager)
        {}

        public VirtualDatabaseObjectProvider(TableDef table, IDatabase database, IDatabaseConnection connection, bool useCache)
            :base(table, database, connection, useCache)
        {
        }
        
        public override VirtualDatabaseObject CreateInstance()
        {
            // A new instance gets an entry for every column, each with a null value, and the
            // provider's Database.
            return new VirtualDatabaseObject(TableManager, Table) { Database = Database };
        }

        protected override IEnumerable<VirtualDatabaseObject> GetResultAsList(IDatabaseResult result, List<IDatabaseObject> parentList, 
                                                                               bool loadChildObjects, Type parentPropertyType)
        {
            // When result is null, the list from CreateList comes back with nothing added.
            IEnumerable<VirtualDatabaseObject> resultList = CreateList();

            if (result != null)
            {
                // Parse each row of the object into a parent list
                while (result.Next())
                {
                    // Next is called before each row is read, so RowData always refers to the
                    // current row.
                    VirtualDatabaseObject parent = ParseRowResult(parentList, result.RowData, loadChildObjects);

                    AddToList(resultList, parent);
                }
            }
            
            return resultList;
        }

        /// <summary>
        /// Hands both optional targets to the copy constructor. With nulls, the base decides what
        /// is kept from this provider.
        /// </summary>
        public IDatabaseObjectProvider<VirtualDatabaseObject> Copy(IDatabase newDatabase=null, ITableManager newTableManager =null)
        {
            return new VirtualDatabaseObjectProvider(this, newDatabase, newTableManager);
        }
    }
}
