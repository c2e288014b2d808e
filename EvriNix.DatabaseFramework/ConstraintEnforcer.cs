/*
 * Static checks run over a batch of database objects, each returning false on the first violation
 * instead of throwing. They look up each object's provider through the IDatabase by its
 * ExtendedTypeInfo. They then test required columns and string lengths, uniqueness against the
 * provider's cached indexes, or the graph of referencing objects for cycles and deletes.
 * Unsupported operations raise ArgumentException.
 */
using System.Collections.Generic;
using System.Linq;

namespace EvriNix.DatabaseFramework
{
    public static class ConstraintEnforcer
    {
        /// <summary>
        /// Passes only when the graph of referencing objects built from the list has no cycle.
        /// </summary>
        public static bool ValidateRecursion(IDatabase database, IEnumerable<IDatabaseObject> listObjects)
        {
            return !(database.GetObjectGraph(listObjects, ObjectGraphSearchType.SearchForReferencingObjects).IsCyclic);
        }

        public static bool ValidateColumnConstraints(IDatabase database, IEnumerable<IDatabaseObject> listObjects, bool enforceDatatypes = false)
        {
            // A null or empty list passes; objects whose provider is not found are skipped without
            // failing.
            if (listObjects != null && listObjects.Count() > 0)
            {
                foreach (var obj in listObjects)
                {
                    var provider = database.GetObjectProvider(obj.ExtendedTypeInfo);
                    if (provider != null)
                    {
                        foreach (ColumnDef column in provider.Table.PhysicalColumns)
                        {
                            // The property is read only for required columns, or for numeric and
                            // string columns when enforceDatatypes is set.
                            if (!column.Nullable ||
                                (enforceDatatypes && (column.DataType.IsNumeric || column.DataType.IsString)))
                            {
                                var value = provider.TableManager.GetProperty(obj, column).GetValue(obj, false);
                                if (value == null && !column.Nullable)
                                {
                                    return false;
                                }
                                else if (value != null && enforceDatatypes && !column.DataType.IsNumeric && column.DataType.IsString)
                                {
                                    if (value.ToString().Length > column.Length)
                                        return false;
                                }


                            }
                        }
                    }
                }
            }
            return true;
        }

        public static bool ValidateTableConstraints(IDatabase database, IEnumerable<IDatabaseObject> listObjects, CrudOperation operation)
        {
            switch (operation)
            {
                case CrudOperation.Insert:
                case CrudOperation.Update:
                    {
                        bool isUpdate = (operation == CrudOperation.Update);
                        var objsGrouped = database.GroupObjectsByProvider(listObjects);
                        foreach (var provider in objsGrouped.Keys)
                        {
                            // The provider's cached indexes are copied once per provider, and
                            // each object's unique-key indexes join them, so objects from the
                            // same batch are checked against one another.
                            List<DatabaseObjectIndex> cachedIndexes = new List<DatabaseObjectIndex>(provider.GetAllCachedIndexes());
                            
                            foreach (var obj in objsGrouped[provider])
                            {
                                foreach (var index in provider.CreateIndexes(obj, isUpdate))
                                {
                                    // On Insert any clash fails. On Update a clash is accepted
                                    // only when the object found under that index has the same Id
                                    // and is memberwise equal to the incoming object.
                                    if (cachedIndexes.Contains(index))
                                    {
                                        if (operation == CrudOperation.Update)
                                        {
                                            IDatabaseObject existingObject = provider.Get(index);
                                            if (existingObject == null || existingObject.Id != obj.Id || !existingObject.MemberwiseEquals(obj, true))
                                                return false;
                                        }
                                        else
                                            return false;
                                    }
                                }
                                // The indexes added for later objects are created with the update
                                // flag true for both operations. For example, when two inserted
                                // objects share a unique key, the second finds the first's index
                                // and the method returns false.
                                cachedIndexes.AddRange(provider.CreateIndexes(obj, true));
                            }
                        }
                        return true;    // all indexes are unique
                    }
            }
            // Only Insert and Update reach the check; every other operation falls out of the
            // switch and throws.
            throw new System.ArgumentException($"Operation {operation} not supported in this context!");
        }

        public static bool ValidateForeignKeyConstraints(IDatabase database, IEnumerable<IDatabaseObject> listObjects, CrudOperation operation, bool validateChildren)
        {
            switch(operation)
            {
                case CrudOperation.Select:
                case CrudOperation.SelectAll:
                case CrudOperation.SelectId:
                    throw new System.ArgumentException($"Operation {operation} not supported in this context!");
            }

            if (listObjects != null && listObjects.Count() > 0)
            {
                if (operation == CrudOperation.Delete)
                {
                    // A delete passes only when the search for referencing objects yields exactly
                    // as many vertices as there are listed objects.
                    return database.GetObjectGraph(listObjects, ObjectGraphSearchType.SearchForReferencingObjects).VertexCount == listObjects.Count();
                }
                else
                {
                    foreach (var obj in listObjects)
                    {
                        if (database.GetObjectProvider(obj.ExtendedTypeInfo).Table.ForeignKeyColumns.Count > 0)
                        {
                            // Determine child count
                            ReflectionHelper.GetAllParentReferences(obj).Count();
                        }
                    }
                }
            }
            // A null or empty list, and every operation other than Delete that reaches here,
            // returns true.
            return true;
        }
    }
}
