/*
 * Keeps a registry of SQL function descriptors grouped by database-type key. Register builds a
 * descriptor from a name and an optional argument count, adds it to that key's list (creating the
 * list on first use) and returns it for use in expressions. The shared dictionary is read and
 * written only inside the one lock.
 */
using System;
using System.Collections.Generic;

namespace EvriNix.DatabaseFramework
{
    public class SQLFunction
    {
        public string Name { get; set; }

        public int? ArgumentCount { get; set; }

        private SQLFunction(string name, int? argumentCount)
        {
            Name = name;
            ArgumentCount = argumentCount;
        }

        public static SQLFunction Register(string databaseType, string functionName, int? argumentCount = null)
        {
            lock (RegisteredFunctionsLock)
            {
                List<SQLFunction> functions = null;
                if (RegisteredFunctions.ContainsKey(databaseType))
                {
                    functions = RegisteredFunctions[databaseType];
                }
                else
                {
                    functions = new List<SQLFunction>();
                    RegisteredFunctions.Add(databaseType, functions);
                }

                SQLFunction sqlFunction = new SQLFunction(functionName, argumentCount);
                // Duplicates are not checked, so registering the same name twice for one database
                // type adds a second entry.
                functions.Add(sqlFunction);

                return sqlFunction;
            }
        }

        private static Dictionary<string, List<SQLFunction>> RegisteredFunctions = new Dictionary<string, List<SQLFunction>>();
        private static readonly Object RegisteredFunctionsLock = new Object();
    }
}
