namespace EvriNix.DatabaseFramework
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Any database object provider which reads from/writes to a database.
    /// </summary>
    /// <typeparam name="T">The type of database objects.</typeparam>
    public abstract class AbstractDataProvider<T> : BaseAbstractObjectProvider<T>
        where T : class, IDatabaseObject
    {
        /// <summary>
        /// The select sql string.
        /// </summary>
        private string selectSql;

        /// <summary>
        /// The order by clause string.
        /// </summary>
        private string orderByClause;

        /// <summary>
        /// The insert sql string.
        /// </summary>
        private string parameterizedInsertSql;

        /// <summary>
        /// The delete sql string.
        /// </summary>
        private string parameterizedDeleteSql;

        /// <summary>
        /// The update sql string.
        /// </summary>
        private string parameterizedUpdateSql;

        /// <summary>
        /// Cached minimum ID value.
        /// </summary>
        private int? cachedMinId;

        /// <summary>
        /// Lock object guarding write operations.
        /// </summary>
        private object InsertLock = new object();

        /// <summary>
        /// Gets the select sql
        /// </summary>
        protected string SelectSql
        {
            get
            {
                // Built lazily on first use, because the table and SQL writer are only usable
                // after construction. An empty result is never cached, so it is retried on every
                // access.
                if (string.IsNullOrEmpty(this.selectSql))
                {
                    this.selectSql = this.Database.SQLWriter.SelectSql(this.Table, null);
                }

                return this.selectSql;
            }
        }

        /// <summary>
        /// Gets the count sql string.
        /// </summary>
        private string CountSql
        {
            get
            {
                return this.Database.SQLWriter.SelectCountSql(this.Table);
            }
        }

        /// <summary>
        /// Gets order by clause.
        /// </summary>
        private string OrderByClause
        {
            get
            {
                if (string.IsNullOrEmpty(this.orderByClause))
                {
                    this.orderByClause = this.Database.SQLWriter.GetOrderByClause(this.Table.GetDefaultOrderByClause());
                }

                return this.orderByClause;
            }
        }

        /// <summary>
        /// Gets the insert sql string.
        /// </summary>
        private string BuildInsertSql(IDatabaseObject obj)
        {
            // Only the null-object form is parameterized and cached. An object-specific literal
            // statement is rebuilt every call, because it embeds that object's values.
            if (obj == null && !string.IsNullOrEmpty(this.parameterizedInsertSql))
            {
                return this.parameterizedInsertSql;
            }

            string ret = this.Database.SQLWriter.InsertSql(this.Table, obj, null, null);

            if (obj == null)
            {
                this.parameterizedInsertSql = ret;
            }

            return ret;
        }

        /// <summary>
        /// Gets the insert sql string.
        /// </summary>
        protected string InsertSql
        {
            get
            {
                return this.BuildInsertSql(null);
            }
        }

        /// <summary>
        /// Gets insert string for a specific object
        /// </summary>
        /// <param name="obj">Objects that contain the values to insert.</param>
        /// <returns>Insert query string.</returns>
        public string InsertLiteralSql(IDatabaseObject obj)
        {
            return this.BuildInsertSql(obj);
        }

        /// <summary>
        /// Delete sql
        /// </summary>
        /// <param name="obj">The <see cref="IDatabaseObject"/> for which the sql statement should be created.</param>
        /// <returns>String containing delete sql.</returns>
        private string BuildDeleteSql(IDatabaseObject obj)
        {
            if (obj == null && !string.IsNullOrEmpty(this.parameterizedDeleteSql))
            {
                return this.parameterizedDeleteSql;
            }

            string ret = this.Database.SQLWriter.DeleteSql(this.Table, obj);

            if (obj == null)
            {
                this.parameterizedDeleteSql = ret;
            }

            return ret;
        }

        /// <summary>
        /// Gets the delete string.
        /// </summary>
        protected string DeleteSql
        {
            get
            {
                return this.BuildDeleteSql(null);
            }
        }

        /// <summary>
        /// Get linteral sql string for delete
        /// </summary>
        /// <param name="obj">The object to get delete sql for.</param>
        /// <returns>A string containing the delete sql.</returns>
        public string DeleteLiteralSql(IDatabaseObject obj)
        {
            return this.BuildDeleteSql(obj);
        }

        /// <summary>
        /// Update sql
        /// </summary>
        /// <param name="obj">The database object whose values will be inserted into the sql query string.</param>
        /// <returns>A sql string.</returns>
        private string BuildUpdateSql(IDatabaseObject obj)
        {
            if (this.IsUpdatable)
            {
                if (obj == null && !string.IsNullOrEmpty(this.parameterizedUpdateSql))
                {
                    return this.parameterizedUpdateSql;
                }

                string ret = this.Database.SQLWriter.UpdateSql(this.Table, obj);

                if (obj == null)
                {
                    this.parameterizedUpdateSql = ret;
                }

                return ret;
            }
            else
            {
                throw new SchemaTableNotUpdatableException(this.ExtendedTypeInfo);
            }
        }

        /// <summary>
        /// Gets the update string.
        /// </summary>
        protected string UpdateSql
        {
            get
            {
                return this.BuildUpdateSql(null);
            }
        }

        /// <summary>
        /// Gets the update string for a specified database object.
        /// </summary>
        /// <param name="obj">The database object to update.</param>
        /// <returns>A update string.</returns>
        public string UpdateLiteralSql(IDatabaseObject obj)
        {
            return this.BuildUpdateSql(obj);
        }

        /// <summary>
        /// Gets the upsert string, that will try to insert an object, and if it can't update it.
        /// </summary>
        /// <param name="obj">The database object to insert</param>
        /// <returns>An update string.</returns>
        public string UpsertLiteralSql(IDatabaseObject obj)
        {
            // The update literal is built first, so a provider that is not updatable throws before
            // any insert SQL is built.
            return this.Database.DDLWriter.Upsert(this.UpdateLiteralSql(obj), this.InsertLiteralSql(obj));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractDataProvider{T}"/> class.
        /// </summary>
        /// <param name="database">Database that will be associated with the new instance.</param>
        /// <param name="connection">The database connection to use to retrieve the table definition.</param>
        /// <param name="tableManager">A specific table manager that should be used to manage access to properties of <see cref="IDatabaseObject"/> objects.</param>
        /// <param name="extendedTypeInfo">Extended information about the database type.</param>
        public AbstractDataProvider(IDatabase database, IDatabaseConnection connection, ITableManager tableManager = null, DbTypeInfo extendedTypeInfo = null)
            : base(database, connection, tableManager, extendedTypeInfo)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractDataProvider{T}"/> class by copying configuration from another copy.
        /// </summary>
        /// <param name="toCopy">The base provider to copy the settings from.</param>
        /// <param name="newDatabase">A new database to associate with this instance.</param>
        /// <param name="newTableManager">A specific table manager to use to manage access to database object properties.</param>
        public AbstractDataProvider(AbstractDataProvider<T> toCopy, IDatabase newDatabase = null, ITableManager newTableManager = null)
            : base(toCopy, newDatabase, newTableManager)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractDataProvider{T}"/> class.
        /// </summary>
        /// <param name="table">The <see cref="Table"/> database schema definition for the database object type.</param>
        /// <param name="database">The database object for this instance.</param>
        /// <param name="connection">The database connection to use to retrieve data.</param>
        /// <param name="useCache">A value indicating whether a cache should be maintained for objects retrieved from the database.</param>
        public AbstractDataProvider(TableDef table, IDatabase database, IDatabaseConnection connection, bool useCache)
            : base(table, database, connection, useCache)
        {
        }

        /// <summary>
        /// Creates a list of parameters for a provided database object and CRUD operation.
        /// </summary>
        /// <param name="obj">The database object to create the list for.</param>
        /// <param name="op">The CRUD operation to be performed. </param>
        /// <returns>A list of database parameters to be supplied to a parameterised query for this database object.</returns>
        protected virtual List<DatabaseParameter> CreateParameterList(IDatabaseObject obj, CrudOperation op)
        {
            List<DatabaseParameter> paramList = new List<DatabaseParameter>();

            // Select and delete are keyed by the primary key, so only those columns become
            // parameters. A composite key gives one parameter per column.
            if (op == CrudOperation.Select || op == CrudOperation.Delete)
            {
                if (this.Table.PrimaryKey == null || this.Table.PrimaryKey.Columns.Count == 0)
                {
                    // This message calls obj.GetType(), so a null obj turns this into a
                    // NullReferenceException.
                    throw new Exception(string.Format("No primary key defined for type {0}!", obj.GetType()));
                }

                foreach (string primaryKeyColumnName in this.Table.PrimaryKey.Columns)
                {
                    ColumnDef primaryKeyColumnDef = this.Table.GetColumn(primaryKeyColumnName);
                    IPropertyInfo primaryColumProperty = this.TableManager.GetProperty(obj, primaryKeyColumnDef);
                    // Parameter names are lowercased column names. The SQL builder must use the
                    // same names.
                    paramList.Add(new DatabaseParameter(primaryKeyColumnName.ToLower(), primaryColumProperty.GetValue(obj, false)));
                }
            }
            else if (op == CrudOperation.Update || op == CrudOperation.Insert)
            {
                foreach (ColumnDef cd in this.Table.PhysicalColumns)
                {
                    object val = this.TableManager.GetProperty(obj, cd).GetValue(obj, false);

                    if (val == null)
                    {
                        // A null value in a required foreign key column is written as 0, the same
                        // value the reader treats as no parent.
                        if (this.Table.GetForeignKeyForChildColumn(cd) != null && !cd.Nullable)
                        {
                            val = 0;
                        }
                        else if (!cd.Nullable)
                        {
                            // For other required columns a null falls back to the column default.
                            // That default may itself be null.
                            val = cd.DefaultValue;
                        }
                    }

                    // Wrapped values are sent in their raw form, and object references are sent as
                    // the referenced object's Id.
                    if (val is IInterpretedDataValue)
                    {
                        val = (val as IInterpretedDataValue).GetRawValue();
                    }
                    else if (val is IDatabaseObject)
                    {
                        val = (val as IDatabaseObject).Id;
                    }

                    paramList.Add(new DatabaseParameter(cd.Name.ToLower(), val));
                }
            }

            // Select statements wrap nullable columns that have a default, so each such column
            // also needs its "<name>_default" parameter.
            if (op == CrudOperation.Select || op == CrudOperation.SelectAll)
            {
                this.AddParametersForColumnDefaults(ref paramList);
            }

            return paramList;
        }

        /// <summary>
        /// Adds parameters for any column that has a defined default value, in the case it is null.  This is for cases like IIF(c_default, ISNULL(c, C_DEFAULT), c)
        /// </summary>
        /// <param name="listParams">The list to add defaults to.</param>
        private void AddParametersForColumnDefaults(ref List<DatabaseParameter> listParams)
        {
            foreach (ColumnDef cd in this.Table.Columns)
            {
                // Only nullable columns with a non-null default get a parameter. For a column
                // "Qty" with default 1, this adds "qty_default" = 1.
                if (cd.Nullable && cd.DefaultValue != null)
                {
                    listParams.Add(new DatabaseParameter(string.Format("{0}_default", cd.Name.ToLower()), cd.DefaultValue));
                }
            }
        }

        /// <summary>
        /// Creates a list of parameters for a specific type of sql query, and an object.
        /// </summary>
        /// <param name="op">The crud operation to be performed.</param>
        /// <param name="id">The object ID.</param>
        /// <returns>A list of parameters</returns>
        /// <exception cref="InvalidSchemaObjectException">Invalid database object.</exception>
        /// <exception cref="NotSupportedException">Crud operation is not supported in this context.</exception>
        protected virtual List<DatabaseParameter> CreateParameterList(CrudOperation op, int id)
        {
            List<DatabaseParameter> paramList = new List<DatabaseParameter>();

            if (op == CrudOperation.Select || op == CrudOperation.Delete)
            {
                if (this.Table.PrimaryKey == null || this.Table.PrimaryKey.Columns.Count == 0)
                {
                    throw new InvalidSchemaObjectException(this.ExtendedTypeInfo, "No primary key defined for type!");
                }

                // An int id can fill only a single-column key. Composite keys must go through the
                // DatabaseObjectIndex overload.
                if (this.Table.PrimaryKey.Columns.Count != 1)
                {
                    throw new InvalidSchemaObjectException(this.ExtendedTypeInfo, "Only one primary key column supported!");
                }

                string primaryKeyColumnName = this.Table.PrimaryKey.Columns[0];
                paramList.Add(new DatabaseParameter(primaryKeyColumnName.ToLower(), id));
            }
            else if (op == CrudOperation.Update || op == CrudOperation.Insert)
            {
                throw new NotSupportedException("CrudOperation not supported in this context.");
            }

            if (op == CrudOperation.Select || op == CrudOperation.SelectAll)
            {
                foreach (ColumnDef cd in this.Table.Columns)
                {
                    if (cd.Nullable && cd.DefaultValue != null)
                    {
                        paramList.Add(new DatabaseParameter(string.Format("{0}_default", cd.Name.ToLower()), cd.DefaultValue));
                    }
                }
            }

            return paramList;
        }

        /// <summary>
        /// Creates a list of parameters for a specific type of sql query, and an object.
        /// </summary>
        /// <param name="op">The crud operation to be performed.</param>
        /// <param name="index">The index to create the list for.</param>
        /// <returns>A list of parameters</returns>
        /// <exception cref="InvalidSchemaObjectException">Invalid database object.</exception>
        /// <exception cref="NotSupportedException">Crud operation is not supported in this context.</exception>
        protected virtual List<DatabaseParameter> CreateParameterList(CrudOperation op, DatabaseObjectIndex index)
        {
            List<DatabaseParameter> paramList = new List<DatabaseParameter>();

            // SelectId binds only the index columns. It never gets the default parameters, because
            // it selects the id alone.
            if (op == CrudOperation.SelectId || op == CrudOperation.Select || op == CrudOperation.Delete)
            {
                foreach (string indexColumnName in index.Index.Keys)
                {
                    paramList.Add(new DatabaseParameter(indexColumnName.ToLower(), index.Index[indexColumnName]));
                }
            }
            else if (op == CrudOperation.Update || op == CrudOperation.Insert)
            {
                throw new NotSupportedException("CrudOperation not supported in this context.");
            }

            if (op == CrudOperation.Select || op == CrudOperation.SelectAll)
            {
                foreach (ColumnDef cd in this.Table.Columns)
                {
                    if (cd.Nullable && cd.DefaultValue != null)
                    {
                        paramList.Add(new DatabaseParameter(string.Format("{0}_default", cd.Name.ToLower()), cd.DefaultValue));
                    }
                }
            }

            return paramList;
        }

        /// <summary>
        /// Parses a result row from a database query
        /// </summary>
        /// <param name="parentList">List of parent objects.</param>
        /// <param name="row">The row data.</param>
        /// <param name="loadChildObjects">A value indicating whether to load child objects.</param>
        /// <returns>The resulting database object.</returns>
        protected virtual T ParseRowResult(List<IDatabaseObject> parentList, object[] row, bool loadChildObjects = true)
        {
            // Everything below runs under the cache lock, including the nested parent and child
            // loads, so those loads can only finish if this lock allows the same thread to enter
            // again.
            lock (this._CacheLock)
            {
                if (this.IsIndexableByIdOnly)
                {
                    if (this.IdCache != null)
                    {
                        // The id is read from the first primary key column. IsIndexableByIdOnly is
                        // taken to mean there is exactly one such column. An unparsable value
                        // becomes 0.
                        int iIdIndex = this.Table.PrimaryKeyColumnIndexes[0];
                        int id = DataParsers.ParseInt(row[iIdIndex], 0);

                        // A cached instance is returned only while it is still valid. An
                        // invalidated entry is reparsed from this row.
                        if (this.IdCache.ContainsKey(id) && !this.IdCache[id].IsInvalidated)
                        {
                            return this.IdCache[id];
                        }
                    }
                }

                T ret = this.CreateInstance();
                ret.ExtendedTypeInfo = this.ExtendedTypeInfo;
                ret.Database = this.Database;

                // Row cells are matched to PhysicalColumns by position, so the select statement
                // must list the columns in exactly that order.
                for (int cidx = 0; cidx < this.Table.PhysicalColumns.Count(); cidx++)
                {
                    ColumnDef cd = this.Table.PhysicalColumns.ElementAt(cidx);

                    IPropertyInfo prop = this.TableManager.GetProperty(ret, cd);
                    object objVal = row[cidx];

                    ForeignKeyColumn foreignKeyColumn = this.Table.GetForeignKeyForChildColumn(cd);

                    if (foreignKeyColumn != null)
                    {
                        bool conversionSucceeded = false;
                        // Foreign key values may come back as integers or as decimals (for example
                        // 12.0). The value is tried as an int first, then as a decimal truncated
                        // to int. If both parses fail, parentid stays at the fallback 0 and the
                        // link is treated as absent.
                        int parentid = DataParsers.ParseInt(objVal, 0, out conversionSucceeded);

                        if (!conversionSucceeded)
                        {
                            decimal decVal = DataParsers.ParseDecimal(objVal, decimal.Zero, out conversionSucceeded);

                            if (conversionSucceeded)
                            {
                                parentid = (int)decVal;
                            }
                        }

                        // A parent id of 0 means no parent, so the property is set to null rather
                        // than to a looked-up object.
                        if (parentid != 0)
                        {
                            DbTypeInfo parentType = this.Database.GetTypeFromTableName(foreignKeyColumn.ParentTableName, this.Database.RegisteredObjectTypes);

                            if (parentType != null)
                            {
                                IDatabaseObject providedParentObject = null;

                                // For a containing-parent column the parent is looked for among
                                // the objects already being loaded, so a parent and its children
                                // share one instance. The block below repeats the same search for
                                // every other column, and then falls back to loading through the
                                // parent provider.
                                if (cd.IsContainingParent)
                                {
                                    providedParentObject = this.GetSuitableParent(parentList, parentType, parentid);

                                    if (providedParentObject != null)
                                    {
                                        objVal = providedParentObject;
                                    }
                                }

                                if (providedParentObject == null)
                                {
                                    IDatabaseObject searchForParentResult = this.GetSuitableParent(parentList, parentType, parentid);

                                    if (searchForParentResult != null)
                                    {
                                        objVal = searchForParentResult;
                                    }
                                    else
                                    {
                                        IDatabaseObjectProvider<IDatabaseObject> parentTableProvider = this.Database.GetObjectProvider(parentType);

                                        if (parentTableProvider != null)
                                        {
                                            if (parentList == null)
                                            {
                                                parentList = new List<IDatabaseObject>();
                                            }

                                            // The row being built is pushed onto the parent chain
                                            // while its parent loads, so the parent provider can
                                            // find this child through GetSuitableParent. It is
                                            // popped right after, so the caller's list comes back
                                            // as it was given.
                                            parentList.Add(ret);
                                            objVal = parentTableProvider.Get(parentid, parentList, true);
                                            parentList.Remove(ret);

                                            // When foreign keys are enforced, a parent id that is
                                            // missing from the parent table is an error.
                                            // EnforceForeignKeys is tested first, so
                                            // CreateDummyParents only applies when enforcement is
                                            // off. If neither flag is set, the property is set to
                                            // null.
                                            if (objVal == null && this.EnforceForeignKeys)
                                            {
                                                throw new ReferenceObjectNotFoundException(this.ExtendedTypeInfo, ret.Id, parentType, parentid);
                                            }
                                            else if (objVal == null && this.CreateDummyParents)
                                            {
                                                // The dummy parent carries only its id, type info
                                                // and database. Its other fields keep the values
                                                // CreateInstance gives them.
                                                IDatabaseObject dummyParent = parentTableProvider.CreateInstance();
                                                dummyParent.ExtendedTypeInfo = parentTableProvider.ExtendedTypeInfo;
                                                dummyParent.Database = this.Database;
                                                dummyParent.Id = parentid;
                                                objVal = dummyParent;
                                            }
                                        }
                                        else
                                        {
                                            throw new SchemaObjectProviderNotFoundException(parentType);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                throw new SchemaObjectTypeNotFoundException(foreignKeyColumn.ParentTableName);
                            }
                        }
                        else
                        {
                            objVal = null;
                        }
                    }

                    prop.SetValue(ret, objVal);
                }

                if (loadChildObjects)
                {
                    Dictionary<ColumnDef, IDatabaseObjectProvider<IDatabaseObject>> dChildProviders = this.Database.GetChildProviders(this.ExtendedTypeInfo);

                    foreach (ColumnDef childCol in dChildProviders.Keys)
                    {
                        IPropertyInfo pInfo = this.TableManager.GetProperty(ret, childCol);
                        IDatabaseObjectProvider<IDatabaseObject> childProvider = dChildProviders[childCol];

                        // Creates a list when a caller passes null, because the child loaders need
                        // a parent list to push onto.
                        if (parentList == null)
                        {
                            parentList = new List<IDatabaseObject>();
                        }

                        // The new object is pushed as the last parent before its children load.
                        // GetAll filters children on the foreign key to the last list entry. It is
                        // popped after each child provider, so every provider sees the same chain.
                        parentList.Add(ret);

                        IEnumerable<IDatabaseObject> childResult = childProvider.GetAll(parentList, loadChildObjects, pInfo.PropertyType);

                        if (parentList.Count() > 0)
                        {
                            parentList.RemoveAt(parentList.Count() - 1);
                        }

                        this.SetChildObjects(ret, childCol, childResult);
                    }
                }

                ret = this.PostProcessObject(parentList, ret, loadChildObjects);

                return ret;
            }
        }

        /// <summary>
        /// Process object.
        /// </summary>
        /// <param name="parentList">List of parent objects.</param>
        /// <param name="obj">Database object to post process.</param>
        /// <param name="loadChildObjects">A value indicating whether to load child objects.</param>
        /// <returns>The database object.</returns>
        protected virtual T PostProcessObject(List<IDatabaseObject> parentList, T obj, bool loadChildObjects)
        {
            return obj;
        }

        /// <summary>
        /// Gets an instance of <typeparamref name="T"/> from the database.
        /// </summary>
        /// <param name="id">The object id.</param>
        /// <param name="parentList">A parent object list.</param>
        /// <param name="loadChildObjects">A value indicating whether child objects should also be loaded.</param>
        /// <returns>An object from the database according to specified parameters.</returns>
        /// <exception cref="InvalidProviderOperationException">Object can not be indexed by single id.</exception>
        public override T Get(int id, List<IDatabaseObject> parentList, bool loadChildObjects = true)
        {
            if (parentList == null)
            {
                parentList = new List<IDatabaseObject>();
            }

            if (this.IsIndexableByIdOnly)
            {
                T ret = default(T);
                bool wasFoundInCache = false;

                if (this.UseCache)
                {
                    ret = this.GetFromCache(id);

                    // An invalidated cache entry is thrown away and reloaded. A cache miss also
                    // reloads, because wasFoundInCache is reset to false below whenever ret is
                    // null.
                    if (ret != null && ret.IsInvalidated)
                    {
                        ret = null;
                    }
                    else
                    {
                        wasFoundInCache = true;
                    }
                }

                if (ret == null)
                {
                    wasFoundInCache = false;

                    IDatabaseResult res = this.GetAsResult(id, parentList);

                    if (res != null && res.Next())
                    {
                        ret = this.ParseRowResult(parentList, res.RowData, loadChildObjects);
                    }
                }

                // Only an object freshly read from the database is added to the cache. A cache hit
                // is not added again.
                if (!wasFoundInCache && this.UseCache && ret != null)
                {
                    this.UpdateCache(ret, CrudOperation.Select);
                }

                return ret;
            }
            else
            {
                throw new InvalidProviderOperationException($"Object type {this.DatabaseObjectType} cannot be indexed by ID only - no single-column primary key defined!");
            }
        }

        /// <summary>
        /// Gets a database object that matches the provided index.
        /// </summary>
        /// <param name="index">The index to use to search for objects.</param>
        /// <param name="parentList">A parent object list.</param>
        /// <param name="loadChildObjects">A value indicating whether child objects should also be loaded.</param>
        /// <returns>An object from the database according to specified parameters.</returns>
        public override T Get(DatabaseObjectIndex index, List<IDatabaseObject> parentList, bool loadChildObjects = true)
        {
            T ret = default(T);
            bool wasFoundInCache = false;

            if (parentList == null)
            {
                parentList = new List<IDatabaseObject>();
            }

            if (this.UseCache)
            {
                ret = this.GetFromCache(index);

                if (ret != null && ret.IsInvalidated)
                {
                    ret = null;
                }
                else
                {
                    wasFoundInCache = true;
                }
            }

            if (ret == null)
            {
                wasFoundInCache = false;

                IDatabaseResult res = this.GetAsResult(index, parentList);

                if (res != null && res.Next())
                {
                    ret = this.ParseRowResult(parentList, res.RowData, loadChildObjects);
                }
            }

            if (!wasFoundInCache && this.UseCache && ret != null)
            {
                this.UpdateCache(ret, CrudOperation.Select);
            }

            return ret;
        }

        /// <summary>
        /// Gets an instance of T from the database given a valid ID, as a result object.
        /// </summary>
        /// <param name="id">The ID to get the object for.</param>
        /// <param name="parentList">The parent list.</param>
        /// <returns>An <see cref="IDatabaseResult"/> containing the results.</returns>
        /// <exception cref="Exception">No sql provided!</exception>
        public virtual IDatabaseResult GetAsResult(int id, List<IDatabaseObject> parentList = null)
        {
            if (!string.IsNullOrEmpty(this.SelectSql))
            {
                List<DatabaseParameter> paramList = this.CreateParameterList(CrudOperation.Select, id);

                return this.Connection.ExecuteQuery(this.SelectSql, paramList);
            }
            else
            {
                throw new Exception("No SQL Provided!");
            }
        }

        /// <summary>
        /// Gets an instance of T from the database given a valid index, as a result object.
        /// </summary>
        /// <param name="index">The <see cref="DatabaseObjectIndex"/> to use to search for a match in the database.</param>
        /// <param name="parentList">The parent list.</param>
        /// <returns>An <see cref="IDatabaseResult"/> containing the results.</returns>
        public virtual IDatabaseResult GetAsResult(DatabaseObjectIndex index, List<IDatabaseObject> parentList = null)
        {
            WhereClause wc = new WhereClause();
            wc.LogicalOperator = WhereLogicalOperator.And;

            foreach (string indexColumnName in index.Index.Keys)
            {
                wc.SubClauses.Add(new SimpleWhereCondition(this.Table.GetColumn(indexColumnName), WhereComparisonOperator.Equals, indexColumnName.ToLower(), WhereValueType.Parameter));
            }

            string selectSql = this.Connection.SQLWriter.SelectAllSql(this.Table, wc, null, null);
            List<DatabaseParameter> paramList = this.CreateParameterList(CrudOperation.Select, index);

            return this.Connection.ExecuteQuery(selectSql, paramList);
        }

        /// <summary>
        /// Insert a specific database object into the database
        /// </summary>
        /// <param name="parentList">Parent list.</param>
        /// <param name="obj">The object to insert.</param>
        /// <param name="upsertChildren">Indicates whether child objects should also be inserted/updated.</param>
        /// <returns>A value indicating whether the insert operation succeeds.</returns>
        public override bool Insert(List<IDatabaseObject> parentList, IDatabaseObject obj, bool upsertChildren = true)
        {
            lock (this.InsertLock)
            {
                if (!(obj is T))
                {
                    throw new InvalidSchemaObjectException(obj.ExtendedTypeInfo, this.ExtendedTypeInfo);
                }

                obj.ExtendedTypeInfo = this.ExtendedTypeInfo;
                obj.Database = this.Database;

                // An object that already has an id is first tried as an update. A true result from
                // Update ends the insert. Otherwise it falls through to a plain insert with the
                // same id.
                if (obj.Id > 0 && this.IsUpdatable)
                {
                    if (this.Update(obj, !upsertChildren))
                    {
                        return true;
                    }
                }

                if (!string.IsNullOrEmpty(this.InsertSql))
                {
                    // Only an id of 0 is replaced with a generated one. A caller-set id is
                    // inserted as given.
                    if (obj.Id == 0 && this.IsIndexableByIdOnly)
                    {
                        obj.Id = this.GetNextId();
                    }

                    List<DatabaseParameter> paramList = this.CreateParameterList(obj, CrudOperation.Insert);

                    bool selfCreatedTrans = false;

                    // A transaction is opened when the provider initiates them or when children
                    // are skipped. It is never nested inside an open transaction or during a bulk
                    // run.
                    if (this.InitiatesTransaction || !upsertChildren)
                    {
                        if (!this.Connection.HasTransaction && !this.IsInBulkMode)
                        {
                            this.Connection.BeginTransaction(true);
                            selfCreatedTrans = true;
                        }
                    }

                    bool ret = this.Connection.ExecuteNonQuery(this.InsertSql, paramList);
                    // Success is judged by the affected row count, not by the value
                    // ExecuteNonQuery returns.
                    ret = this.Connection.RowsAffected > 0;

                    if (ret)
                    {
                        if (upsertChildren)
                        {
                            // The object is pushed onto the parent list so its children can
                            // resolve it while they are upserted, then popped.
                            parentList.Add(obj);
                            ret = this.UpsertChildObjects(parentList, obj, CrudOperation.Insert);

                            if (!ret)
                            {
                                // A failed child upsert resets the id to 0. This skips the cache
                                // update and the change notification below, and the transaction
                                // this method opened is rolled back.
                                obj.Id = 0;
                            }

                            parentList.Remove(obj);
                        }

                        if (selfCreatedTrans && this.Connection.HasTransaction)
                        {
                            if (ret)
                            {
                                this.Connection.CommitTransaction();
                            }
                            else
                            {
                                this.Connection.RollbackTransaction();
                            }
                        }
                    }
                    else
                    {
                        if (selfCreatedTrans && this.Connection.HasTransaction)
                        {
                            this.Connection.RollbackTransaction();
                        }

                        obj.Id = 0;
                    }

                    if (obj.Id > 0)
                    {
                        if (this.UseCache)
                        {
                            this.UpdateCache(obj as T, CrudOperation.Insert);
                        }

                        if (!this.IsInBulkMode)
                        {
                            this.TriggerDataUpdate(CrudOperation.Insert);
                        }
                    }

                    return ret;
                }
                else
                {
                    throw new Exception("No SQL Provided!");
                }
            }
        }

        /// <summary>
        /// Insert a set of database object of a specified <see cref="IDatabaseObject"/> type.
        /// </summary>
        /// <param name="parent">The parent object.</param>
        /// <param name="objs">The list of objects to insert.</param>
        /// <param name="requireTransaction">Indicates whether each insertion should take place in a transaction.</param>
        /// <param name="upsertChildren">Indicates whether child objects should also be inserted/updated.</param>
        /// <param name="exitOnFirstFailure">A value indicating whether to exit immediately if the first object fails to insert.</param>
        /// <returns>The number of objects inserted.</returns>
        public override int Insert(IDatabaseObject parent, IEnumerable<IDatabaseObject> objs, bool requireTransaction, bool upsertChildren = true, bool exitOnFirstFailure = true)
        {
            lock (this.InsertLock)
            {
                // Bulk mode stops each single insert from opening its own transaction or sending
                // its own notification. One notification is sent after the loop.
                this.IsInBulkMode = true;

                int iRet = 0;
                bool overallResult = true;

                // A transaction is opened whenever one is required, without checking for one
                // already open, which then throws. Its result alone decides the later commit or
                // rollback.
                bool selfCreatedTrans = requireTransaction ? this.Connection.BeginTransaction(true) : false;

                foreach (IDatabaseObject obj in objs)
                {
                    // Each object gets a new list holding the shared parent, so pushes made during
                    // one insert cannot leak into the next.
                    List<IDatabaseObject> parentList = new List<IDatabaseObject>() { parent };

                    bool curResult = this.Insert(parentList, obj, upsertChildren);
                    overallResult &= curResult;

                    if (curResult)
                    {
                        iRet = iRet + 1;
                    }
                    else if (exitOnFirstFailure)
                    {
                        break;
                    }
                }

                if (selfCreatedTrans)
                {
                    if (overallResult)
                    {
                        this.Connection.CommitTransaction();
                    }
                    else if (this.Connection.HasTransaction)
                    {
                        this.Connection.RollbackTransaction();
                    }
                }

                this.IsInBulkMode = false;
                this.TriggerDataUpdate(CrudOperation.Insert);

                return iRet;
            }
        }

        /// <summary>
        /// Update a specific database object.
        /// </summary>
        /// <param name="listParents">The parent objects.</param>
        /// <param name="obj">The database object to update.</param>
        /// <param name="noUpdateChildren">A value indicating whether to skip update of child objects also.</param>
        /// <returns>A value indicating whether the update operation was successful.</returns>
        public override bool Update(List<IDatabaseObject> listParents, IDatabaseObject obj, bool noUpdateChildren)
        {
            lock (this.InsertLock)
            {
                bool selfCreatedTransaction = false;

                // An object with no id has never been stored, so the update is routed to Insert.
                // Skipping child updates becomes not upserting children.
                if (obj.Id == 0)
                {
                    // Since we're in an object init stage, we should always set the next value
                    return this.Insert(listParents, obj, !noUpdateChildren);
                }

                // If the update SQL is empty, nothing is written and true is returned. A provider
                // that is not updatable throws from BuildUpdateSql instead.
                if (!string.IsNullOrEmpty(this.UpdateSql))
                {
                    List<DatabaseParameter> paramList = this.CreateParameterList(obj, CrudOperation.Update);

                    if (this.InitiatesTransaction && !this.Connection.HasTransaction && !this.IsInBulkMode)
                    {
                        selfCreatedTransaction = true;
                        this.Connection.BeginTransaction(true);
                    }

                    bool ret = this.Connection.ExecuteNonQuery(this.UpdateSql, paramList);

                    if (ret)
                    {
                        ret = this.Connection.RowsAffected > 0;

                        if (!noUpdateChildren)
                        {
                            listParents.Add(obj);
                            // The result is true only if a row changed and every child upsert
                            // succeeded. Either failure rolls back a transaction this method
                            // opened.
                            ret &= this.UpsertChildObjects(listParents, obj, CrudOperation.Update);
                            listParents.Remove(obj);
                        }

                        if (selfCreatedTransaction && this.Connection.HasTransaction)
                        {
                            if (ret)
                            {
                                this.Connection.CommitTransaction();
                            }
                            else
                            {
                                this.Connection.RollbackTransaction();
                            }
                        }

                        if (ret)
                        {
                            if (this.UseCache)
                            {
                                this.UpdateCache(obj as T, CrudOperation.Update);
                            }

                            if (!this.IsInBulkMode)
                            {
                                this.TriggerDataUpdate(CrudOperation.Update);
                            }
                        }
                    }
                    else
                    {
                        if (selfCreatedTransaction && this.Connection.HasTransaction)
                        {
                            this.Connection.RollbackTransaction();
                        }
                    }

                    return ret;
                }

                return true;
            }
        }

        /// <summary>
        /// Update a group of database objects.
        /// </summary>
        /// <param name="objs">The database objects to update.</param>
        /// <param name="noUpdateChildren">Whether child objects should also be updated.</param>
        /// <param name="exitOnFirstFailure">A value indicating whether to exit immediately if the first object fails to insert.</param>
        /// <returns>The number of objects updated.</returns>
        public override int Update(IEnumerable<IDatabaseObject> objs, bool noUpdateChildren, bool exitOnFirstFailure = true)
        {
            lock (this.InsertLock)
            {
                this.IsInBulkMode = true;

                int iRet = 0;

                bool overallResult = true;

                // The transaction is opened without checking for one already open, and the bulk
                // flag stops the nested Update calls from opening their own.
                this.Connection.BeginTransaction(true);

                foreach (IDatabaseObject obj in objs)
                {
                    bool curResult = this.Update(obj, noUpdateChildren);
                    overallResult &= curResult;

                    if (curResult)
                    {
                        iRet = iRet + 1;
                    }
                    else if (exitOnFirstFailure)
                    {
                        break;
                    }
                }

                if (overallResult)
                {
                    this.Connection.CommitTransaction();
                }
                else if (this.Connection.HasTransaction)
                {
                    this.Connection.RollbackTransaction();
                }

                this.IsInBulkMode = false;
                this.TriggerDataUpdate(CrudOperation.Update);

                return iRet;
            }
        }

        /// <summary>
        /// Delete a specific database object from the DB
        /// </summary>
        /// <param name="obj">The database object to delete.</param>
        /// <returns>A value indicating whether the delete operation was successful.</returns>
        public override bool Delete(IDatabaseObject obj)
        {
            lock (this.InsertLock)
            {
                if (!string.IsNullOrEmpty(this.DeleteSql))
                {
                    // Deletion is keyed by obj.Id alone, so it needs a single-column primary key.
                    List<DatabaseParameter> paramList = this.CreateParameterList(CrudOperation.Delete, obj.Id);
                    bool selfCreatedTrans = false;

                    if (this.InitiatesTransaction && !this.Connection.HasTransaction && !this.IsInBulkMode)
                    {
                        this.Connection.BeginTransaction(true);
                        selfCreatedTrans = true;
                    }

                    bool ret = this.Connection.ExecuteNonQuery(this.DeleteSql, paramList);
                    ret &= this.Connection.RowsAffected > 0;

                    if (ret)
                    {
                        // Children are deleted after the parent row. When this method opened the
                        // transaction, a failure here rolls back the parent delete too.
                        ret = this.DeleteChildObjects(obj);

                        if (ret)
                        {
                            if (this.UseCache)
                            {
                                this.UpdateCache(obj as T, CrudOperation.Delete);
                            }

                            if (!this.IsInBulkMode)
                            {
                                this.TriggerDataUpdate(CrudOperation.Delete);
                            }
                        }

                        if (selfCreatedTrans && this.Connection.HasTransaction)
                        {
                            if (ret)
                            {
                                this.Connection.CommitTransaction();
                            }
                            else
                            {
                                this.Connection.RollbackTransaction();
                            }
                        }
                    }
                    else if (selfCreatedTrans && this.Connection.HasTransaction)
                    {
                        this.Connection.RollbackTransaction();
                    }

                    return ret;
                }
                else
                {
                    throw new Exception("No SQL Provided!");
                }
            }
        }

        /// <summary>
        /// Delete a set of database objects.
        /// </summary>
        /// <param name="objs">The objects to delete.</param>
        /// <param name="exitOnFirstFailure">Indicates whether to exit deletion immediately on first failure.</param>
        /// <returns>The number of objects deleted.</returns>
        public override int Delete(IEnumerable<IDatabaseObject> objs, bool exitOnFirstFailure = true)
        {
            lock (this.InsertLock)
            {
                this.IsInBulkMode = true;

                int iRet = 0;

                bool overallResult = true;

                this.Connection.BeginTransaction(true);

                foreach (IDatabaseObject obj in objs)
                {
                    bool curResult = this.Delete(obj);
                    overallResult &= curResult;

                    if (curResult)
                    {
                        iRet = iRet + 1;
                    }
                    else if (exitOnFirstFailure)
                    {
                        break;
                    }
                }

                if (overallResult)
                {
                    this.Connection.CommitTransaction();
                }
                else if (this.Connection.HasTransaction)
                {
                    this.Connection.RollbackTransaction();
                }

                this.IsInBulkMode = false;
                this.TriggerDataUpdate(CrudOperation.Delete);

                return iRet;
            }
        }

        /// <summary>
        /// Deletes all objects from the database without providing a where clause or parent context
        /// </summary>
        /// <param name="deleteChildTables">A value indicating whether the child table should be deleted also.</param>
        /// <returns>A value indicating whether the delete operation was successful.</returns>
        public override bool DeleteAll(bool deleteChildTables = true)
        {
            lock (this.InsertLock)
            {
                string sql = this.Connection.SQLWriter.DeleteAllSql(this.Table);

                if (!string.IsNullOrEmpty(sql))
                {
                    bool selfCreatedTrans = false;

                    // A transaction is opened when children are kept or the provider initiates
                    // transactions. The same check also sets bulk mode, which is cleared on every
                    // path below.
                    if (!deleteChildTables || this.InitiatesTransaction)
                    {
                        if (!this.Connection.HasTransaction && !this.IsInBulkMode)
                        {
                            this.IsInBulkMode = true;
                            selfCreatedTrans = true;
                            this.Connection.BeginTransaction(true);
                        }
                    }

                    bool ret = this.Connection.ExecuteNonQuery(sql);

                    if (ret)
                    {
                        if (deleteChildTables)
                        {
                            Dictionary<ColumnDef, IDatabaseObjectProvider<IDatabaseObject>> dictChildProviders = this.Database.GetChildProviders(this.ExtendedTypeInfo);

                            foreach (ColumnDef cd in dictChildProviders.Keys)
                            {
                                IDatabaseObjectProvider<IDatabaseObject> provider = dictChildProviders[cd];
                                // Each child provider is put in bulk mode so it does not open its
                                // own transaction inside this one. It clears the flag itself when
                                // it finishes.
                                provider.IsInBulkMode = true;
                                ret &= provider.DeleteAll(deleteChildTables: true);
                            }

                            if (ret)
                            {
                                // The cache is cleared only when every delete succeeded. After a
                                // rollback the cached objects still match the table.
                                this.ClearCache();

                                if (selfCreatedTrans && this.Connection.HasTransaction)
                                {
                                    this.Connection.CommitTransaction();
                                }
                            }
                            else if (selfCreatedTrans && this.Connection.HasTransaction)
                            {
                                this.Connection.RollbackTransaction();
                            }
                        }
                        else
                        {
                            this.ClearCache();

                            if (selfCreatedTrans && this.Connection.HasTransaction)
                            {
                                this.Connection.CommitTransaction();
                            }
                        }
                    }
                    else if (selfCreatedTrans && this.Connection.HasTransaction)
                    {
                        this.Connection.RollbackTransaction();
                    }

                    this.IsInBulkMode = false;
                    return ret;
                }
                else
                {
                    throw new Exception("No SQL Provided!");
                }
            }
        }

        /// <summary>
        /// Gets the count of all objects in the database represented by this provider
        /// </summary>
        /// <returns>The count.</returns>
        public override int GetCountAll()
        {
            if (!string.IsNullOrEmpty(this.CountSql))
            {
                object ret = this.Connection.ExecuteSingletonQuery(this.CountSql);

                if (ret != null)
                {
                    int iRet = 0;

                    if (ret is int)
                    {
                        iRet = (int)ret;
                    }
                    else
                    {
                        // A count that is not boxed as int is unboxed as long, so a decimal or
                        // other boxed type throws here. Only the low 28 bits are kept, so a count
                        // of 0x1_0000_0005 comes back as 5 and anything at or above 268,435,456
                        // wraps.
                        iRet = (int)((long)ret & 0x0FFFFFFF);
                    }

                    return iRet;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                throw new Exception("No SQL provided!");
            }
        }

        /// <summary>
        /// Gets all database objects from the database full filling a parent and whereclause requirement
        /// </summary>
        /// <param name="parentList">The parent list.</param>
        /// <param name="whereClause">An optional where clause.</param>
        /// <param name="loadChildObjects">A value indicating whether to load specific child objects.</param>
        /// <param name="parentPropertyType">Type of the parent property.</param>
        /// <returns>The objects.</returns>
        public override IEnumerable<T> GetAll(List<IDatabaseObject> parentList, WhereClause whereClause = null, bool loadChildObjects = true, Type parentPropertyType = null)
        {
            List<DatabaseParameter> paramList = new List<DatabaseParameter>();

            if (parentList != null && parentList.Count > 0)
            {
                // Children are filtered by the last object in the parent list. One parameter is
                // bound per foreign key column pair, named after the lowercased parent column.
                IDatabaseObject lastParent = parentList[parentList.Count - 1];
                IDatabaseObjectProvider<IDatabaseObject> parentProvider = this.Database.GetObjectProvider(lastParent.ExtendedTypeInfo);
                TableDef parentTableDef = parentProvider.Table;

                if (parentTableDef == null)
                {
                    throw new SchemaTableDefNotFoundException(lastParent.GetType());
                }

                ForeignKeyColumn matchingFK = this.Table.GetForeignKeyForParent(parentTableDef);

                if (matchingFK != null)
                {
                    for (int keyColumnIndex = 0; keyColumnIndex < matchingFK.ParentColumns.Length; keyColumnIndex++)
                    {
                        ColumnDef matchingFKChild = this.Table.GetColumn(matchingFK.ChildColumns[keyColumnIndex]);

                        if (matchingFKChild == null)
                        {
                            throw new InvalidSchemaObjectException(lastParent.ExtendedTypeInfo, $"Foreign key column mismatch - column {matchingFK.ChildColumns[keyColumnIndex]} found in foreign key but not in table definition");
                        }

                        string fkParameterName = matchingFK.ParentColumns[keyColumnIndex].ToLower();

                        if (whereClause == null)
                        {
                            whereClause = new WhereClause();
                        }

                        ColumnDef matchingFKParent = parentProvider.Table.GetColumn(matchingFK.ParentColumns[keyColumnIndex]);

                        if (matchingFKParent == null)
                        {
                            throw new InvalidSchemaObjectException(lastParent.ExtendedTypeInfo, $"Foreign key column mismatch - column {matchingFK.ParentColumns[keyColumnIndex]} found in foreign key but not in table definition");
                        }

                        // The value is read through the parent provider's own property mapping,
                        // because the last parent is of the parent's type, not T.
                        IPropertyInfo parentColumnProperty = parentProvider.TableManager.GetProperty(parentProvider.ExtendedTypeInfo, matchingFKParent);

                        whereClause.SubClauses.Add(new SimpleWhereCondition(matchingFKChild, WhereComparisonOperator.Equals, fkParameterName, WhereValueType.Parameter));
                        paramList.Add(new DatabaseParameter(fkParameterName, parentColumnProperty.GetValue(lastParent, false)));
                    }
                }
            }

            string sql = this.Database.SQLWriter.SelectAllSql(this.Table, whereClause);

            if (!string.IsNullOrEmpty(this.OrderByClause))
            {
                sql = sql + "\n" + this.OrderByClause;
            }

            this.AddParametersForColumnDefaults(ref paramList);

            IDatabaseResult res = this.Connection.ExecuteQuery(sql, paramList);

            IEnumerable<T> ret = this.GetResultAsList(res, parentList, loadChildObjects, parentPropertyType);

            // A full load replaces the whole cache with the result. A filtered or parent-scoped
            // load therefore leaves only that subset cached. Dictionary.Add throws if two results
            // share an id or an index.
            if (this.UseCache)
            {
                lock (this._CacheLock)
                {
                    if (this.IsIndexableByIdOnly)
                    {
                        this.IdCache.Clear();
                    }

                    this.IndexCache.Clear();
                    this.IndexesCache.Clear();

                    if (ret != null)
                    {
                        foreach (T cur in ret)
                        {
                            if (this.IsIndexableByIdOnly)
                            {
                                this.IdCache.Add(cur.Id, cur);
                            }

                            this.IndexCache.Add(this.CreateIndex(cur), cur);
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Gets results as a list of objects.
        /// </summary>
        /// <param name="result">The result of a database select query.</param>
        /// <param name="parentList">List of parent objects.</param>
        /// <param name="loadChildObjects">Indicates whether child objects should also be loaded.</param>
        /// <param name="parentPropertyType">The property type of the parent entity.</param>
        /// <returns>A list of objects, loaded from the database</returns>
        protected virtual IEnumerable<T> GetResultAsList(IDatabaseResult result, List<IDatabaseObject> parentList, bool loadChildObjects, Type parentPropertyType)
        {
            // A collection-typed (or unspecified) parent property gets every row. A single-valued
            // property gets at most the first row, wrapped in a list. In that branch a null result
            // throws.
            if (parentPropertyType == null || ReflectionHelper.IsCollectionType(parentPropertyType))
            {
                IEnumerable<T> ret = this.CreateList(parentPropertyType);

                if (result != null)
                {
                    while (result.Next())
                    {
                        T cur = this.ParseRowResult(parentList, result.RowData, loadChildObjects);
                        this.AddToList(ret, cur);
                    }
                }

                return ret;
            }
            else
            {
                List<T> retList = new List<T>();

                if (result.Next())
                {
                    T cur = this.ParseRowResult(parentList, result.RowData, loadChildObjects);
                    retList.Add(cur);
                }

                return retList;
            }
        }

        /// <summary>
        /// Gets next ordinal for an object
        /// </summary>
        /// <param name="parent">Parent object.</param>
        /// <returns>The next ordinal value.</returns>
        public virtual int GetNextOrdinal(IDatabaseObject parent)
        {
            return 0;
        }

        /// <summary>
        /// Gets the next ID (used to support preallocation of DB objecs ahead of inserting)
        /// </summary>
        /// <param name="minId">The minimum <see cref="IDatabaseObject.Id"/> value.</param>
        /// <returns>Next ID available to this object type.</returns>
        protected override int GetNextId(int minId)
        {
            if (this.Table != null)
            {
                if (this.Table.PrimaryKey != null && this.Table.PrimaryKey.Columns.Count == 1)
                {
                    // A generated id is never below minId. If the database suggests 5 and minId is
                    // 100, the result is 100.
                    return Math.Max(this.Database.GetNextId(this.Table.PrimaryKey.Columns[0], this.Table.Name), minId);
                }
            }

            throw new SchemaTableNotUpdatableException(this.ExtendedTypeInfo);
        }

        /// <summary>
        /// Gets the minimum ID value.
        /// </summary>
        /// <returns>The minimum <see cref="IDatabaseObject.Id"/> value for the underlying <see cref="Table"/>.</returns>
        public override int GetMinId()
        {
            // The minimum id is looked up once and then kept for the life of the provider. A table
            // without a single-column key throws on every call, because null is never cached.
            if (!this.cachedMinId.HasValue)
            {
                if (this.Table != null)
                {
                    if (this.Table.PrimaryKey != null && this.Table.PrimaryKey.Columns.Count == 1)
                    {
                        this.cachedMinId = this.Database.GetMinId(this.Table.PrimaryKey.Columns[0], this.Table.Name);
                    }
                }

                if (this.cachedMinId == null)
                {
                    throw new SchemaTableNotUpdatableException(this.ExtendedTypeInfo);
                }
            }

            return this.cachedMinId.Value;
        }

        /// <summary>
        /// Parses a DB Result row
        /// </summary>
        /// <param name="index">The index of the object to find.</param>
        /// <returns>The ID column for the identified object, or 0 if it is not found.</returns>
        public int GetId(DatabaseObjectIndex index)
        {
            int ret = 0;
            string sql = this.Database.SQLWriter.SelectSql(this.Table, index);
            List<DatabaseParameter> paramList = this.CreateParameterList(CrudOperation.SelectId, index);

            IDatabaseResult res = this.Connection.ExecuteQuery(sql, paramList);

            if (res != null && res.Next())
            {
                // The id is read from the first column of the result. An empty result or an
                // unparsable value gives 0.
                ret = DataParsers.ParseInt(res.RowData[0], 0);
            }

            return ret;
        }

        /// <summary>
        /// Changes state of constraints on the table associated with this provider.
        /// </summary>
        /// <param name="enable">Indicates whether the constraints should be enabled or disabled.</param>
        /// <returns>DDL queries required to change constraint state.</returns>
        public IEnumerable<string> ChangeConstraintsStateDDL(bool enable)
        {
            List<string> queries = new List<string>();

            if (this.Table.Keys != null && this.Table.Keys.Count() > 0)
            {
                foreach (UniqueKey uk in this.Table.Keys)
                {
                    queries.AddRange(this.Connection.DDLWriter.ChangeState(uk, enable));
                }
            }

            return queries;
        }

        /// <summary>
        /// Changes the state of constraints on the table associated with this provider.
        /// </summary>
        /// <param name="enable">Indicates whether the constraints should be enabled or disabled.</param>
        /// <returns>A value indicating whether the operation succeeded.</returns>
        public bool ChangeConstraintsState(bool enable)
        {
            IEnumerable<string> queries = this.ChangeConstraintsStateDDL(enable);

            // With ||, a null list goes on to call Count() on null. With a non-null empty list the
            // loop simply runs zero times, so the method returns true.
            if (queries != null || queries.Count() > 0)
            {
                foreach (string query in queries)
                {
                    if (!this.Connection.ExecuteNonQuery(query))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Performs any schema update (e.g. inserts new base data before schema validation).
        /// </summary>
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// Determines whether an insert operation is valid.
        /// </summary>
        /// <param name="objs">Set of objects to insert.</param>
        /// <param name="errorMessage">A message indicating what error occured when trying to perform the validation.</param>
        /// <returns>A value indicating whether an insert, if tried, would succeed or not.</returns>
        public override bool PreviewInsert(IEnumerable<IDatabaseObject> objs, out string errorMessage)
        {
            // The exact runtime type must be T, so a subclass of T is rejected here, unlike the
            // is-check in Insert.
            foreach (IDatabaseObject obj in objs)
            {
                if (obj.GetType() != typeof(T))
                {
                    throw new InvalidSchemaObjectException(new DbTypeInfo(obj.GetType()), this.ExtendedTypeInfo);
                }

                obj.ExtendedTypeInfo = this.ExtendedTypeInfo;
                obj.Database = this.Database;

                // Parent columns are filled in before validation, because the foreign key checks
                // read them.
                this.SetParentColumns(obj, null, true);
            }

            // The checks run in a fixed order and stop at the first failure: column, table,
            // foreign key, then recursion. Only the first failing check's message is reported.
            if (ConstraintEnforcer.ValidateColumnConstraints(this.Database, objs, this.Connection.EnforcesDataTypes))
            {
                if (ConstraintEnforcer.ValidateTableConstraints(this.Database, objs, CrudOperation.Insert))
                {
                    if (ConstraintEnforcer.ValidateForeignKeyConstraints(this.Database, objs, CrudOperation.Insert, true))
                    {
                        if (ConstraintEnforcer.ValidateRecursion(this.Database, objs))
                        {
                            errorMessage = string.Empty;
                            return true;
                        }
                        else
                        {
                            errorMessage = "Recursive reference detected";
                        }
                    }
                    else
                    {
                        errorMessage = "Foreign key reference invalid";
                    }
                }
                else
                {
                    errorMessage = "Unique key violated";
                }
            }
            else
            {
                errorMessage = "Column constraint violated";
            }

            return false;
        }

        /// <summary>
        /// Determines whether an update operation is valid.
        /// </summary>
        /// <param name="objs">Set of objects to update.</param>
        /// <param name="errorMessage">A message indicating what error occured when trying to perform the validation.</param>
        /// <returns>A value indicating whether an update, if tried, would succeed or not.</returns>
        public override bool PreviewUpdate(IEnumerable<IDatabaseObject> objs, out string errorMessage)
        {
            foreach (IDatabaseObject obj in objs)
            {
                if (obj.GetType() != typeof(T))
                {
                    throw new InvalidSchemaObjectException(new DbTypeInfo(obj.GetType()), this.ExtendedTypeInfo);
                }

                obj.ExtendedTypeInfo = this.ExtendedTypeInfo;
                obj.Database = this.Database;

                this.SetParentColumns(obj, null, true);
            }

            if (ConstraintEnforcer.ValidateColumnConstraints(this.Database, objs, this.Connection.EnforcesDataTypes))
            {
                if (ConstraintEnforcer.ValidateTableConstraints(this.Database, objs, CrudOperation.Update))
                {
                    if (ConstraintEnforcer.ValidateForeignKeyConstraints(this.Database, objs, CrudOperation.Update, true))
                    {
                        if (ConstraintEnforcer.ValidateRecursion(this.Database, objs))
                        {
                            errorMessage = string.Empty;
                            return true;
                        }
                        else
                        {
                            errorMessage = "Recursive reference detected";
                        }
                    }
                    else
                    {
                        errorMessage = "Foreign key reference invalid";
                    }
                }
                else
                {
                    errorMessage = "Unique key violated";
                }
            }
            else
            {
                errorMessage = "Column constraint violated";
            }

            return false;
        }

        /// <summary>
        /// Determines whether a delete operation is valid.
        /// </summary>
        /// <param name="objs">Set of objects to delete.</param>
        /// <param name="errorMessage">A message indicating what error occured when trying to perform the validation.</param>
        /// <returns>A value indicating whether a delete, if tried, would succeed or not.</returns>
        public override bool PreviewDelete(IEnumerable<IDatabaseObject> objs, out string errorMessage)
        {
            foreach (IDatabaseObject obj in objs)
            {
                if (obj.GetType() != typeof(T))
                {
                    throw new InvalidSchemaObjectException(new DbTypeInfo(obj.GetType()), this.ExtendedTypeInfo);
                }

                obj.ExtendedTypeInfo = this.ExtendedTypeInfo;
                obj.Database = this.Database;

                this.SetParentColumns(obj, null, true);
            }

            // A delete is checked only against foreign keys, that is, whether other rows still
            // refer to these objects.
            if (ConstraintEnforcer.ValidateForeignKeyConstraints(this.Database, objs, CrudOperation.Delete, true))
            {
                errorMessage = string.Empty;
                return true;
            }

            errorMessage = "Cannot delete: other objects depend on this.";
            return false;
        }
    }
}
