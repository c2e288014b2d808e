/*
 * Base class for database connections: it holds the connection settings, logger, error handler and
 * helper objects, while subclasses supply query execution, transactions, reconnect, close and
 * backup. The parameterless constructor sets nothing, so Instantiate is what fills in the
 * connection string, parameters and logger. The convenience Execute overloads reset RowsAffected
 * and then call the abstract ExecuteQuery or ExecuteNonQuery, passing an empty parameter list
 * where none is given. Name helpers wrap and split dotted identifiers using the
 * LeftDelimiter/RightDelimiter pair, square brackets by default. Literal turns values into SQL
 * text. Dispose and the finalizer both go through Dispose(bool), which calls Close at most once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvriNix.DatabaseFramework
{
    /// <summary>
    /// 
    /// </summary>
    public abstract class AbstractDatabaseConnection : IDatabaseConnection
    {
        /// <summary>
        /// 
        /// </summary>
        public string ConnectionString { get; protected set; }
        /// <summary>
        /// 
        /// </summary>
        protected SqlErrorEventHandler OnError { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public IDatabaseLogger Log { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public ConnectionParams Parameters { get; private set; }


        /// <summary>
        /// 
        /// </summary>
        public IDatabaseCatalog Catalog { get; protected set; }

        /// <summary>
        /// 
        /// </summary>
        public IDDLWriter DDLWriter { get; protected set; }
        /// <summary>
        /// 
        /// </summary>
        public IDDLReader DDLReader { get; protected set; }
        /// <summary>
        /// 
        /// </summary>
        public ISQLWriter SQLWriter { get; protected set; }

        /// <summary>
        /// 
        /// </summary>
        public abstract bool HasTransaction { get; }

        /// <summary>
        /// 
        /// </summary>
        public abstract string DatabaseType { get; }
        

        /// <summary>
        /// 
        /// </summary>
        public string CurrentCatalog { get; protected set; }
        /// <summary>
        /// 
        /// </summary>
        public int RowsAffected { get; protected set; }

        /// <summary>
        /// 
        /// </summary>
        public bool Connected { get; protected set; }

        /// <summary>
        /// 
        /// </summary>
        public bool IgnoreMissingObjects { get; set; }

        /// <summary>
        /// 
        /// </summary>
        protected IDatabaseResultFactory ResultFactory { get; set; }

        /// <summary>
        /// Constructs an instance of a AbstractDatabaseConnection class.
        /// </summary>
        public AbstractDatabaseConnection()
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="parms"></param>
        /// <param name="log"></param>
        /// <param name="onError"></param>
        public virtual void Instantiate(ConnectionParams parms, IDatabaseLogger log, SqlErrorEventHandler onError = null)
        {
            // Starts out false; only subclass code sets it to true.
            this.Connected = false;
            // A null parms throws here, after Connected has already been cleared but before any
            // other field is set.
            this.ConnectionString = parms.GetConnectionString();
            this.Parameters = parms;
            this.Log = log;
            if (onError != null)
            {
                // The += combines delegates, so calling Instantiate again with a handler adds it
                // alongside the earlier one instead of replacing it.
                this.OnError += onError;
            }
            // Set to an empty string rather than null, so callers can test it without a null
            // check.
            this.CurrentCatalog = string.Empty;
            this.IgnoreMissingObjects = false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="query"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public abstract bool ExecuteNonQuery(string query, List<DatabaseParameter> parameters);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="query"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public abstract IDatabaseResult ExecuteQuery(string query, List<DatabaseParameter> parameters);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="exceptionIfInTransaction"></param>
        /// <returns></returns>
        public abstract bool BeginTransaction(bool exceptionIfInTransaction = true);

        /// <summary>
        /// 
        /// </summary>
        public abstract void CommitTransaction();

        /// <summary>
        /// 
        /// </summary>
        public abstract void RollbackTransaction();

        /// <summary>
        /// 
        /// </summary>
        public abstract void Reconnect();

        /// <summary>
        /// 
        /// </summary>
        public abstract void Close();

        /// <summary>
        /// 
        /// </summary>
        protected virtual string LeftDelimiter => "[";

        /// <summary>
        /// 
        /// </summary>
        protected virtual string RightDelimiter => "]";

        /// <summary>
        /// 
        /// </summary>
        /// <param name="logLine"></param>
        /// <param name="parameters"></param>
        protected void LogDebug(string logLine, params object[] parameters)
        {
            // Log may be null, in which case these logging helpers silently do nothing.
            if (this.Log != null)
            {
                this.Log.Debug(logLine, parameters);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="logLine"></param>
        /// <param name="parameters"></param>
        protected void LogInfo(string logLine, params object[] parameters)
        {
            if (this.Log != null)
            {
                this.Log.Info(logLine, parameters);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="logLine"></param>
        /// <param name="parameters"></param>
        protected void LogException(Exception ex, string logLine, params object[] parameters)
        {
            if (this.Log != null)
            {
                this.Log.Error(ex, logLine, parameters);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public virtual IDatabaseResult ExecuteQuery(string query)
        {
            // RowsAffected is cleared before the call so the subclass's ExecuteQuery can set it
            // fresh.
            this.RowsAffected = 0;
            return this.ExecuteQuery(query, new List<DatabaseParameter>());
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="query"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public virtual bool ExecuteExists(string query, List<DatabaseParameter> parameters)
        {
            this.RowsAffected = 0;
            // The query's rows are not read here; only whether at least one exists matters.
            IDatabaseResult result = this.ExecuteQuery(query, parameters);
            // A null result is treated the same as an empty one and gives false.
            if ((result != null) && result.Next())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public virtual object ExecuteSingletonQuery(string query)
        {
            this.RowsAffected = 0;
            return this.ExecuteSingletonQuery(query, new List<DatabaseParameter>());
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="query"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public virtual object ExecuteSingletonQuery(string query, List<DatabaseParameter> parameters)
        {
            this.RowsAffected = 0;
            // The same RowsAffected reset and ExecuteQuery path as ExecuteExists, but this one
            // returns a value.
            IDatabaseResult result = this.ExecuteQuery(query, parameters);
            if ((result != null) && result.Next())
            {
                // Returns the first column of the first row and ignores any further rows, so
                // "SELECT COUNT(*) FROM t" yields the count. No rows, or a null result, gives
                // null.
                return result.RowData[0];
            }
            return null;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public virtual bool ExecuteNonQuery(string query)
        {
            this.RowsAffected = 0;
            return this.ExecuteNonQuery(query, new List<DatabaseParameter>());
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public virtual string DelimitName(string name)
        {
            // A name whose first character is the left delimiter and whose last is the right one
            // is returned unchanged. "[Orders]" and even "[a].[b]" pass through as they are,
            // "Orders" becomes "[Orders]", and null or empty becomes "[]".
            if (!string.IsNullOrEmpty(name) && (name.Substring(0, 1) == this.LeftDelimiter) && (name.Substring(name.Length - 1, 1) == this.RightDelimiter))
            {
                return name;
            }
            return string.Format("{0}{1}{2}", this.LeftDelimiter, name, this.RightDelimiter);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="child"></param>
        /// <returns></returns>
        public virtual string DelimitName(string parent, string child)
        {
            // Joins an optional parent and child: ("dbo","Orders") gives "[dbo].[Orders]", a
            // missing parent or child leaves just the other one delimited, and both missing gives
            // an empty string.
            bool gotParent = !string.IsNullOrEmpty(parent);
            bool gotChild = !string.IsNullOrEmpty(child);


            if (gotParent && gotChild)
            {
                return this.DelimitName(parent) + "." + this.DelimitName(child);
            }
            if (gotParent && !gotChild)
            {
                return this.DelimitName(parent);
            }
            if (!gotParent && gotChild)
            {
                return this.DelimitName(child);
            }
            return string.Empty;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fullyQualifiedName"></param>
        /// <returns></returns>
        public virtual string[] UndelimitName(string fullyQualifiedName)
        {
            // Splits on dots that fall outside delimiters. Delimiter characters are dropped and
            // mark the text between them as one part, so "[dbo].[my.table]" gives
            // {"dbo","my.table"}. A null input throws when its Length is read.
            List<string> retval = new List<string>();
            bool partSet = false;
            string part = string.Empty;
            for (int i = 0; i < fullyQualifiedName.Length; i++)
            {
                // Each character is compared as a one-character string, so only single-character
                // delimiters ever match here.
                string c = fullyQualifiedName.Substring(i, 1);
                if (c == this.LeftDelimiter)
                {
                    partSet = true;
                }
                else if (c == this.RightDelimiter)
                {
                    partSet = false;
                }
                else if ((c == ".") && !partSet)
                {
                    // Empty parts are kept here, so "a..b" gives {"a","","b"} and a leading dot
                    // gives an empty first part.
                    retval.Add(part);
                    part = string.Empty;
                }
                else
                {
                    part += c;
                }
            }
            // Only the final part is dropped when empty, so "a." gives {"a"} and an empty input
            // gives an empty array.
            if (!string.IsNullOrEmpty(part))
            {
                retval.Add(part);
            }
            return retval.ToArray();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fullyQualifiedName"></param>
        /// <param name="part1"></param>
        /// <param name="part2"></param>
        /// <returns></returns>
        public virtual int UndelimitName(string fullyQualifiedName, out string part1, out string part2)
        {
            // A single part is taken as the child: "Orders" gives part1 "" and part2 "Orders".
            // With three parts, as in "db.dbo.t", part1 is "db" and part2 is "dbo". The return
            // value of 3 tells the caller that the last part was left out.
            var names = this.UndelimitName(fullyQualifiedName);
            part1 = string.Empty;
            part2 = string.Empty;
            if (names.Count() == 1)
            {
                part2 = names[0];
            }
            else if (names.Count() > 1)
            {
                part1 = names[0];
                part2 = names[1];
            }
            return names.Count();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="value"></param>
        /// <param name="dataType"></param>
        /// <returns></returns>
        public virtual string Literal(object value, SchemaDataType dataType)
        {
            // The branches are tried in order and the first type match wins, so the DateTime test
            // runs before the String and Numeric tests.
            string retval = string.Empty;
            if (value == null)
            {
                // A null value becomes the unquoted SQL keyword null, whatever the data type.
                retval = "null";
            }
            else if (dataType.IsInheritedFrom(SchemaDataType.DateTime))
            {
                // The value must really be a DateTime or the cast throws. The "yyyy-MM-dd HH:mm:ss"
                // pattern drops fractional seconds.
                retval = string.Format("'{0}'", ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (dataType.IsInheritedFrom(SchemaDataType.String))
            {
                // Single quotes are doubled, so O'Brien becomes 'O''Brien'.
                retval = string.Format("'{0}'", value.ToString().Replace("'", "''"));
            }
            else if (dataType.IsInheritedFrom(SchemaDataType.Numeric))
            {
                // Database objects are written as their Id, so a reference column gets the key
                // number rather than the object's text.
                if (value is IDatabaseObject)
                {
                    retval = (value as IDatabaseObject).Id.ToString();
                }
                else if (value.GetType() == typeof(bool))
                {
                    // Booleans become 1 or 0 instead of True or False.
                    retval = ((bool)value) ? "1" : "0";
                }
                else
                {
                    // The invariant culture keeps a decimal point, so 1.5 becomes "1.5" even where
                    // the current culture would write "1,5".
                    retval = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            else
            {
                // Any type not matched above is quoted and escaped the same way as a string.
                retval = string.Format("'{0}'", value.ToString().Replace("'", "''"));
            }
            return retval;
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual bool EnforcesDataTypes => true;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        public string ParameterRef(string parameterName)
        {
            // Not virtual, so every subclass refers to parameters with the @ prefix: "id" gives
            // "@id".
            return string.Format("@{0}", parameterName);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="searchString"></param>
        /// <returns></returns>
        public virtual string Like(string searchString)
        {
            // Wraps the text in % for a contains match: "abc" gives "%abc%". A % or _ inside the
            // text is passed through and acts as a wildcard. Null or empty gives "%", which
            // matches any value.
            if (!string.IsNullOrEmpty(searchString))
            {
                return string.Format("%{0}%", searchString);
            }
            return "%";
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="targetDatabaseName"></param>
        /// <returns></returns>
        public abstract string Backup(string targetDatabaseName = null);

        #region IDisposable Support
        /// <summary>
        /// Set once Close has been attempted, so later Dispose calls or the finalizer do not call
        /// Close again.
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// 
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Close runs whether disposing is true or false, so a finalizer run also tries to
            // close the connection.
            if (!disposedValue)
            {
                try
                {
                    // Any exception from Close is swallowed, so neither Dispose nor the finalizer
                    // throws.
                    this.Close();
                }
                catch (Exception)
                {
                    // if this errors we don't care
                }
                // Set even if Close failed, so a failed close is never retried.
                disposedValue = true;
            }
        }

        /// <summary>
        /// Destructs an instance of a AbstractDatabaseConnection class.
        /// </summary>
        ~AbstractDatabaseConnection()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            this.Dispose(false);
        }

        /// <summary>
        /// 
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            this.Dispose(true);
            // Once the object has been disposed explicitly, the finalizer is no longer needed;
            // disposedValue would stop a second Close anyway.
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <param name="targetDatabaseName"></param>
        /// <returns></returns>
        public async Task<string> BackupAsync(string targetDatabaseName = null)
        {
            // Runs the synchronous Backup on a thread-pool thread. An exception thrown by Backup
            // surfaces when the returned task is awaited.
            return await Task.Run(() =>
            {
                return this.Backup(targetDatabaseName);
            });
        }
    }
}
