/*
 * Turns an array of prefixed command-line arguments into a map of parameter names to values, and
 * notes whether a help or version switch was seen. ParseInternal passes each argument to
 * ParseArgument, which strips the one-character prefix, splits on the first '=' and sets the
 * HelpCalled or VersionCalled flags. Derived parsers then interpret the returned map.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NAVsolveNetCore
{
    public class BaseCommandLineParser
    {
        #region Protected Fields

        protected EvriNix.NavSolve.Common.Interface.ILog Logger { get; }

        /// <summary>
        /// Define what our valid command line arguments can start with
        /// </summary>
        protected virtual List<string> ValidPrefixes { get; } = new List<string>() { "-" };

        #endregion Protected Fields

        #region Public Constructors

        public BaseCommandLineParser(EvriNix.NavSolve.Common.Interface.ILog logger)
        {
            Logger = logger;
        }

        #endregion Public Constructors

        #region Public Properties

        public bool HelpCalled { get; private set; }
        public bool VersionCalled { get; private set; }

        private string ValidPrefixesString
        {
            get
            {
                // Builds the comma-separated list shown in the invalid-prefix error, e.g. "-" by
                // default, or "-,/" if a derived class lists both.
                string prefixes = string.Empty;
                for (int i = 0; i < ValidPrefixes.Count(); i++)
                {
                    if (i > 0)
                    {
                        prefixes += ",";
                    }
                    prefixes += ValidPrefixes[i];
                }
                return prefixes;
            }
        }

        #endregion Public Properties

        #region Protected Methods

        /// <summary>
        /// Returns an empty map when there are no arguments. A repeated parameter keeps only its
        /// last value because the earlier entry is removed first. Exceptions from ParseArgument
        /// reach the caller.
        /// </summary>
        protected Dictionary<string,string> ParseInternal(string[] args)
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();

            if (args.Length > 0)
            {
                foreach (string arg in args)
                {
                    string param = string.Empty, value = string.Empty;

                    ParseArgument(arg, out param, out value);
                    // Stops at the first help or version switch: neither that switch nor any later
                    // argument is added to the map.
                    if (HelpCalled || VersionCalled)
                    {
                        break;
                    }

                    if (keyValues.ContainsKey(param))
                    {
                        keyValues.Remove(param);
                    }

                    keyValues.Add(param, value);
                }
            }

            return keyValues;
        }

        protected void ParseArgument(string arg,out string param,out string value)
        {
            if (!string.IsNullOrEmpty(arg))
            {
                // Only one prefix character is stripped, so "--help" arrives below as "-help".
                // This is why long names keep a single leading dash.
                if (ValidPrefixes.Contains(arg.Substring(0,1)))
                {
                    arg = arg.Substring(1);
                    // Splits on the first '=' only: "-i=/data" gives param "i" and value "/data",
                    // and "-x=a=b" gives value "a=b".
                    int delimiter = arg.IndexOf('=');
                    if (delimiter >= 0)
                    {
                        param = arg.Substring(0, delimiter);
                        if (delimiter == param.Length - 1)
                        {
                            value = string.Empty;
                        }
                        else
                        {
                            value = arg.Substring(delimiter + 1);
                        }
                    }
                    else
                    {
                        // A switch without '=' is stored with an empty value. The help and version
                        // checks ignore case, so "-h", "-H" and "--HELP" all match.
                        if (arg.ToUpper() == "H" || arg.ToUpper() == "-HELP")
                        {
                            HelpCalled = true;
                        }
                        else if (arg.ToUpper() == "V" || arg.ToUpper() == "-VERSION")
                        {
                            VersionCalled = true;
                        }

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
                throw new ArgumentException("Argument cannot be empty!");
            }
        }
        #endregion Protected Methods
    }
}
