/*
 * Generates random instances of one class type for performance test cases.
 * CreatePerformanceTestCases has a top-level form and a nested form that also carries a parent
 * list, current depth and parent property type; maxDepth defaults to 10 in both. Copy can take a
 * different database.
 */
using System;
using System.Collections.Generic;

namespace EvriNix.DatabaseFramework {
    public interface IDatabaseObjectRandomizer<out T> where T : class, IDatabaseObject {
        int PercentNulls { get; set; }
        int CurrentPrimaryKeyValue { get; }

        IEnumerable<T> CreatePerformanceTestCases(int numberOfCases, int maxDepth = 10);
        IEnumerable<T> CreatePerformanceTestCases(int numberOfCases, IEnumerable<IDatabaseObject> parentList, int currentDepth, Type parentPropertyType = null, int maxDepth = 10);
        object GetRandomPropertyValue(TableDef tableDef, ColumnDef columnDef, Type propertyType, IEnumerable<IDatabaseObject> parentList);
        void RandomizeObject(IDatabaseObject obj);

        IDatabaseObjectRandomizer<T> Copy(IDatabase newDatabase = null);
    } // interface IDatabaseObjectRandomizer<out T> where T : class, IDatabaseObject
} // namespace EvriNix.DatabaseFramework
