using System;
using System.Collections.Generic;
using System.Linq;

namespace EvriNix.DatabaseFramework.Setup
{
    /// <summary>
    /// Static utility class for parsing command line arguments to a Dictionary suitable for passing to IDatabaseObject or ISchemaManager
    /// </summary>
    public static class CommandLineParser
    {
        /// <summary>
        /// Arguments must start with one of these, e.g. "-o=out.sql" or "/copy".
        /// </summary>
        private static readonly string[] ValidPrefixes = new string[] { "-", "/" };

        /// <summary>
        /// Convenience property for getting a concatenation of all valid prefixes
        /// </summary>
        private static string ValidPrefixesString
        {
            get
            {
                string result = string.Empty;
                for (int i = 0; i < ValidPrefixes.Length; i++)
                {
                    if (i > 0)
                    {
                        result += ",";
                    }
                    result += ValidPrefixes[i];
                }

                return result;
            }
        }

        /// <summary>
        /// Parses a string collection (eg command line) arguments into a dictionary suitable for passing to IDatabaseObject or ISchemaManager
        /// </summary>
        /// <param name="args">Arguments to parse</param>
        /// <returns>IDictionary for given arguments</returns>
        public static Dictionary<string, string> Parse(string[] args)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            // A null args array throws here.
            if (args.Count() > 0)
            {
                // for each argument
                foreach (string arg in args)
                {
                    // extract the parameter and value
                    string param = string.Empty;
                    string val = string.Empty;
                    ParseArgument(arg, out param, out val);

                    // if that parameter is already in the result, remove it
                    if (result.ContainsKey(param))
                    {
                        result.Remove(param);
                    }

                    // add it to the list
                    result.Add(param, val);
                }
            }

            return result;
        }

        private static void ParseArgument(string arg, out string param, out string value)
        {
            if (!string.IsNullOrEmpty(arg))
            {
                // Only the first character is checked, so "--x" gives the parameter "-x".
                if (ValidPrefixes.Contains(arg.Substring(0, 1)))
                {
                    arg = arg.Substring(1);
                    int equalsPos = arg.IndexOf('=');
                    // Everything after the first '=' is the value, so values may themselves hold
                    // '='.
                    if (equalsPos >= 0)
                    {
                        param = arg.Substring(0, equalsPos);
                        // This compares against the name's length, not the full argument; "a="
                        // still ends with an empty value from the Substring below.
                        if (equalsPos == param.Length - 1)
                        {
                            value = string.Empty;
                        }
                        else
                        {
                            value = arg.Substring(equalsPos + 1);
                        }
                    }
                    else
                    {
                        param = arg;
                        value = string.Empty;
                    }
                }
                else
                {
                    throw new ArgumentException(string.Format("Argument {0} does not have a valid prefix: expecting {1}", arg, ValidPrefixesString));
                }
            }
            else
            {
                // Empty or null arguments throw rather than being skipped.
                throw new ArgumentException("Argument cannot be empty!");
            }
        }
    }
}
