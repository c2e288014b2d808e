/*
 * Registers a fixed set of standard SQL functions once, as shared static SQLFunction fields,
 * through SQLFunction.Register. Each is registered with an empty first argument, and most also get
 * a trailing number (1, or 2 for coalesce); min, max and stdev are registered without it.
 */
#region Usings

using System;

#endregion

namespace EvriNix.DatabaseFramework
{
    public static class AnsiSQLFunctions
    {
        public static readonly SQLFunction Abs = SQLFunction.Register(String.Empty, "abs", 1);

        public static readonly SQLFunction Avg = SQLFunction.Register(String.Empty, "avg", 1);

        public static readonly SQLFunction Coalesce = SQLFunction.Register(String.Empty, "coalesce", 2);

        public static readonly SQLFunction Count = SQLFunction.Register(String.Empty, "count", 1);

        public static readonly SQLFunction Min = SQLFunction.Register(String.Empty, "min");

        public static readonly SQLFunction Max = SQLFunction.Register(String.Empty, "max");

        public static readonly SQLFunction Stdev = SQLFunction.Register(String.Empty, "stdev");

        public static readonly SQLFunction Upper = SQLFunction.Register(String.Empty, "upper", 1);
    }
}
