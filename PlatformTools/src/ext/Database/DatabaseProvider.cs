/*
 * Wraps an ADO.NET connection that a derived class supplies through CreateConnection,
 * CreateAdapter, CreateParameter and GetParameterName, and runs SQL text or stored procedures on
 * it with retries. Setting Connected to true builds a connection string from Options, Timeouts and
 * Parameters and opens it. The three nested parameter objects refuse most changes while the
 * connection is open or connecting. Every public Execute* method goes through Execute, whose ref
 * data argument picks non-query, scalar or table mode, and some map the resulting DataTable to
 * arrays. With threadSafe set, state checks, opening and execution are serialized on a monitor
 * held on the provider instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading;

namespace PlatformTools.ext.Database
{
    /// <summary>
    /// Provides functions to working with SQL database
    /// </summary>
    public abstract class DatabaseProvider : IDisposable
    {
        #region Nested classes

        /// <summary>
        /// Insertion nested <see cref="ConnectionParameters"/> that allow to change some connection parameters
        /// </summary>
        public sealed class OptionsParameters : ConnectionParameters
        {
            #region Provider

            /// <summary>
            /// Provider whose connection state gates every later change to these options.
            /// </summary>
            private readonly DatabaseProvider provider;

            #endregion

            public OptionsParameters(DatabaseProvider provider) : base(3)
            {
                if (provider == null)
                    throw new ArgumentNullException("provider");
                // Defaults are written through base.SetField so the override's state check is
                // skipped; that check reads provider.Connected, which would build the connection
                // through the abstract CreateConnection while the provider's own constructor is
                // still running. The defaults are one connect retry, three execute retries and
                // auto-connect on.
                this.provider = provider;

                // init default values
                base.SetField(5, 1);
                base.SetField(6, 3);
                base.SetField(7, true);
            }

            /// <summary>
            /// Overrided method that checks: is the current connection active
            /// </summary>
            /// <param name="index">Index of array element that need to change</param>
            /// <param name="value">New value</param>
            protected override void SetField(int index, object value)
            {
                // Connected reads false while opening, so Connecting is checked too; both getters
                // take the provider lock and create the connection on first use. Any option change
                // on an open or opening provider throws, even one that assigns the current value.
                if (provider.Connected || provider.Connecting)
                    throw new InvalidOperationException("Connection is active");

                base.SetField(index, value);
            }

            #region Options

            /// <summary>
            /// Max count of attempts to connect database
            /// </summary>
            public int TryConnectCount
            {
                // DoConnectChanged treats this as retries after the first attempt: the default 1
                // allows two Open calls, and negative values count as 0.
                get { return (int)this[5]; }
                set { SetField(5, value); }
            }
            /// <summary>
            /// Max count of attempts to execute any database command
            /// </summary>
            public int TryExecuteCount
            {
                // Retries after the first attempt in Execute: the default 3 allows up to four runs
                // of one command; negative values count as 0.
                get { return (int)this[6]; }
                set { SetField(6, value); }
            }
            /// <summary>
            /// Is connect automatically if need to execute command and it's not connected
            /// </summary>
            public bool AutoConnect
            {
                // When true, Execute opens a closed connection itself; when false it throws
                // DatabaseStateException instead.
                get { return (bool)this[7]; }
                set { SetField(7, value); }
            }

            #endregion
        }

        /// <summary>
        /// That is common for all another nested classes
        /// Has common properties and methods
        /// </summary>
        public abstract class InternalParameters
        {
            #region Provider
            /// <summary>
            /// Lets the derived parameter sets refuse changes while this provider's connection is
            /// open.
            /// </summary>
            protected readonly DatabaseProvider provider;
            #endregion

            /// <param name="provider">Instance of creator provider</param>
            protected InternalParameters(DatabaseProvider provider)
            {
                if (provider == null)
                    throw new ArgumentNullException("provider");
                this.provider = provider;
            }

            #region Methods

            /// <summary>
            /// Check is current connection active
            /// </summary>
            protected void CheckState()
            {
                // Same rule as OptionsParameters.SetField: open or connecting both block, and
                // reading either property may create the connection on its first call.
                if (provider.Connected || provider.Connecting)
                    throw new InvalidOperationException("Connection is active");
            }

            #endregion
        }

        /// <summary>
        /// Nested <see cref="InternalParameters"/> that provide work with timeouts of commands and connection initialization
        /// </summary>
        public sealed class TimeoutParameters : InternalParameters
        {
            #region Fields

            /// <summary>
            /// Slot 0 is the connection timeout (default 15), slot 1 the default command timeout
            /// (default 20); both are written into the connection string on open.
            /// </summary>
            private readonly int[] fields;
            /// <summary>
            /// Per-command overrides keyed by exact, case-sensitive command text; only positive
            /// values are ever stored.
            /// </summary>
            private readonly Dictionary<String, Int32> commandTimeouts;

            #endregion

            public TimeoutParameters(DatabaseProvider provider) : base(provider)
            {
                commandTimeouts = new Dictionary<string, Int32>();
                fields = new int[] {15, 20};
            }

            #region Methods

            private void SetField(int index, bool initialNeeded, int value)
            {
                // Writing the current value returns before the state check, so reassigning an
                // unchanged timeout does not throw even while connected.
                if (fields[index] == value)
                    return;

                // Only the connection timeout requires a closed connection; the command timeout
                // can change at any time, affects stored procedures at once and reaches the
                // connection string at the next open.
                if (initialNeeded)
                    CheckState();
                fields[index] = value;
            }

            #endregion

            #region Timeouts

            /// <summary>
            /// Timeout of connection to database
            /// <para>Set timeout before open connection</para>
            /// </summary>
            public Int32 Connection
            {
                get { return fields[0]; }
                set
                {
                    SetField(0, true, value);
                }
            }
            /// <summary>
            /// Default timeout of any command
            /// </summary>
            public Int32 Command
            {
                get { return fields[1]; }
                set
                {
                    SetField(1, false, value);
                }
            }

            /// <summary>
            /// Timeout of commands with specific name in CommandText property of command
            /// </summary>
            /// <param name="commandName">Command text to store or get timeout for it</param>
            public Int32 this[String commandName]
            {
                get
                {
                    Int32 output;
                    // Falls back to Command when no override exists, so Execute gets the default
                    // (20 unless changed) for an unlisted procedure.
                    if (commandTimeouts.TryGetValue(commandName, out output))
                        return output;
                    return Command;
                }
                set
                {
                    // if you need set timeout for commands with specific name, then connection should be closed
                    CheckState();

                    // Zero or a negative value deletes the override instead of storing it, e.g.
                    // this["proc"] = 0 makes this["proc"] return Command again; the state check
                    // above still applies to removal.
                    if (value <= 0)
                    {
                        if (commandTimeouts.ContainsKey(commandName))
                            commandTimeouts.Remove(commandName);
                        return;
                    }

                    if (commandTimeouts.ContainsKey(commandName))
                        commandTimeouts[commandName] = value;
                    else
                        commandTimeouts.Add(commandName, value);
                }
            }

            #endregion
        }

        /// <summary>
        /// Nested <see cref="InternalParameters"/> that provide work with aditional parameters of database connection
        /// </summary>
        public sealed class AdditionParameters : InternalParameters
        {
            /// <summary>
            /// Extra connection-string pairs; null values are never stored, since assigning null
            /// removes the key.
            /// </summary>
            private readonly Dictionary<String, Object> values;

            public AdditionParameters(DatabaseProvider provider) : base(provider)
            {
                values = new Dictionary<string, object>();
            }

            #region Indexer

            /// <summary>
            /// Works with parameter values
            /// </summary>
            /// <param name="name">Parameter name</param>
            public Object this[String name]
            {
                get
                {
                    Object output;
                    // A missing name reads as null, the same as a removed one.
                    if (values.TryGetValue(name, out output))
                        return output;
                    return null;
                }
                set
                {
                    // can't change aditional parameters when connection opened
                    CheckState();

                    // if new parameter value is null then remove it from dictionary
                    if (value == null)
                    {
                        if (values.ContainsKey(name))
                            values.Remove(name);
                        return;
                    }
                    if (values.ContainsKey(name))
                        values[name] = value;
                    else
                        values.Add(name, value);
                }
            }

            #endregion

            /// <summary>
            /// Converts all parameters to string "key=value;key=value;..."
            /// </summary>
            /// <returns></returns>
            public override String ToString()
            {
                var result = new StringBuilder();

                foreach (var key in values.Keys)
                {
                    var value = values[key];
                    // Whitespace-only strings are skipped, so they stay stored but never reach the
                    // connection string.
                    if (value == null || (value is String && String.IsNullOrWhiteSpace((String)value)))
                        continue;

                    // Pairs are written as plain key=value; without the quoting that
                    // AppendKeyValuePair gives the known parameters, e.g. name "SSL" with value
                    // true yields "SSL=True;".
                    result.AppendFormat(PATTERN_PARAMETER, key, values[key]);
                }
                return result.ToString();
            }
        }

        #endregion

        #region Enums

        /// <summary>
        /// Enumerate known conection parameters
        /// </summary>
        protected enum KnownParamaters
        {
            /// <summary>
            /// Keys that GetParameterName maps to provider-specific connection-string names;
            /// DoConnectChanged uses all seven.
            /// </summary>
            Server,
            Port,
            Login,
            Password,
            DbName,
            ConnectTimeout,
            CommandTimeout
        }

        /// <summary>
        /// Cause of processing exception
        /// </summary>
        protected enum ExceptionStage
        {
            /// <summary>
            /// Passed to HandleException to tell which operation raised the DbException.
            /// </summary>
            Open, Close, Execute
        }

        #endregion

        #region Constants

        public const String PATTERN_DATETIME = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Returned by FloatToStr for null or NaN input.
        /// </summary>
        public const String PATTERN_NULL = "NULL";
        private const String PATTERN_PARAMETER = "{0}={1};";

        #endregion

        #region Connection

        #region Variables

        /// <summary>
        /// Fixed at construction; when false, Lock and Unlock do nothing and the provider does no
        /// synchronization of its own.
        /// </summary>
        private readonly Boolean threadSafe;
        /// <summary>
        /// Created lazily by the Connection getter and disposed when the property is set to null.
        /// </summary>
        private DbConnection connection;

        #endregion

        /// <summary>
        /// Called each time the connection field is null; returning null makes that Connection
        /// access throw InvalidOperationException.
        /// </summary>
        protected abstract DbConnection CreateConnection();
        /// <summary>
        /// Called once per Execute attempt in table mode; returning null makes that attempt throw
        /// InvalidOperationException.
        /// </summary>
        protected abstract DbDataAdapter CreateAdapter(DbCommand command);
        /// <summary>
        /// Called once per name/value pair while Execute builds the command, before the connection
        /// state is checked.
        /// </summary>
        protected abstract DbParameter CreateParameter(String name, Object value);

        protected abstract String GetParameterName(KnownParamaters param);

        protected DatabaseProvider(bool threadSafe = false)
        {
            this.threadSafe = threadSafe;

            // The parameter objects are created before any derived constructor runs and keep a
            // reference to this provider for their state checks.
            Options = new OptionsParameters(this);
            Timeouts = new TimeoutParameters(this);
            Parameters = new AdditionParameters(this);
        }

        /// <summary>
        /// Hook called for every failed attempt, not just the last, before the retry or the
        /// wrapping exception; the default does nothing, and an exception thrown here ends the
        /// retries.
        /// </summary>
        protected virtual void HandleException(DbException e, ExceptionStage stage) { }

        /// <summary>
        /// Current database connection, created on first use
        /// </summary>
        protected DbConnection Connection
        {
            get
            {
                // After the setter disposes the connection, the next read calls CreateConnection
                // again.
                if (connection == null)
                    connection = CreateConnection();
                if (connection == null)
                    throw new InvalidOperationException("Unable to initialize connection");
                return connection;
            }
            set
            {
                if (connection == value)
                    return;
                // Setting null disposes the current connection; a non-null value replaces the
                // field without disposing the old one, and assigning the same instance does
                // nothing.
                if (value == null)
                    connection.Dispose();
                connection = value;
            }
        }

        /// <summary>
        /// Options to connect database
        /// </summary>
        public OptionsParameters Options { get; private set; }
        /// <summary>
        /// Timeouts of connection and commands
        /// </summary>
        public TimeoutParameters Timeouts { get; private set; }
        /// <summary>
        /// Attached parameters in connection string
        /// </summary>
        public AdditionParameters Parameters { get; private set; }

        /// <summary>
        /// Get or set current connection state
        /// </summary>
        public Boolean Connected
        {
            get
            {
                Lock();
                try
                {
                    // Only the exact Open state counts; Connecting reads as false here.
                    return Connection.State == ConnectionState.Open;
                }
                finally
                {
                    Unlock();
                }
            }
            set
            {
                // The flag keeps ConnectChanged from firing when DoConnectChanged throws. The
                // event is raised after Unlock, but a caller such as Execute that already holds
                // the reentrant monitor still holds it while handlers run.
                bool success = false;
                Lock();
                try
                {
                    DoConnectChanged(value);
                    success = true;
                }
                finally
                {
                    Unlock();
                    if (success)
                        ConnectChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Get current connection state
        /// </summary>
        public Boolean Connecting
        {
            get
            {
                Lock();
                try
                {
                    return Connection.State == ConnectionState.Connecting;
                }
                finally
                {
                    Unlock();
                }
            }
        }

        /// <summary>
        /// Occurred when value of <see cref="Connected"/> changed
        /// </summary>
        public event EventHandler ConnectChanged;

        /// <summary>
        /// Occurred befor connection
        /// </summary>
        public event EventHandler BeforeConnect;

        public void NewDatabase(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException("name");

            // Wraps the name in double quotes and doubles any embedded quote, so my"db becomes
            // "my""db"; it runs through ExecuteSQL, so AutoConnect and the execute retries apply.
            ExecuteSQL(String.Format("CREATE DATABASE \"{0}\"", name.Replace("\"", "\"\"")));
        }

        public void DropDatabase(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException("name");

            // Same quoting and execution path as NewDatabase.
            ExecuteSQL(String.Format("DROP DATABASE \"{0}\"", name.Replace("\"", "\"\"")));
        }

        public void Dispose()
        {
            // Reading Connected creates a connection if none exists, so disposing an unused
            // provider still calls CreateConnection once; close failures are swallowed so the
            // dispose below still runs.
            if (Connected)
            {
                try
                {
                    Connected = false;
                }
                catch { }
            }
            // Disposes the connection through the setter; a later use of the provider would create
            // a fresh one.
            Connection = null;
        }

        private void DoConnectChanged(Boolean value)
        {
            // открываем соединение
            if (value)
            {
                // Broken counts as closed, so a broken connection can be reopened without an
                // explicit close.
                if (Connection.State != ConnectionState.Closed && Connection.State != ConnectionState.Broken)
                    throw new DatabaseStateException("Already opened or connecting");

                // Raised before the checks below while the state is still closed, so handlers can
                // still set host, port or login.
                BeforeConnect?.Invoke(this, EventArgs.Empty);

                #region Check initial parameters

                // A password without a login is rejected; a login without a password is allowed
                // and sends no password pair.
                if (String.IsNullOrWhiteSpace(Options.Host))
                    throw new InvalidOperationException("Host name required");
                else if (Options.Port < 0 || Options.Port > 65535)
                    throw new InvalidOperationException("Port is incorrect");
                else if (String.IsNullOrWhiteSpace(Options.Login) && !String.IsNullOrWhiteSpace(Options.Password))
                    throw new InvalidOperationException("Login required");
                #endregion

                var con_str = new StringBuilder();
                // private function, just for comfortable using; a value holding ';', '=' or quotes
                // is quoted, so it stays one value
                Action<KnownParamaters, object> append = (p, v) =>
                {
                    if (v != null)
                    {
                        // Null values, such as an unset database name, are skipped entirely, so no
                        // empty pair is written.
                        DbConnectionStringBuilder.AppendKeyValuePair(con_str, GetParameterName(p), v.ToString());
                        con_str.Append(';');
                    }
                };

                // The timeouts are ints and always written: with host db1, port 5432, no login and
                // no database, the string holds server, port, connect-timeout and command-timeout
                // pairs (db1, 5432, 15, 20) under GetParameterName's names, then the extra
                // parameters.
                append(KnownParamaters.Server, Options.Host);
                append(KnownParamaters.Port, Options.Port);
                if (!String.IsNullOrWhiteSpace(Options.Login))
                {
                    append(KnownParamaters.Login, Options.Login);
                    if (!String.IsNullOrWhiteSpace(Options.Password))
                        append(KnownParamaters.Password, Options.Password);
                }
                append(KnownParamaters.DbName, Options.Database);
                append(KnownParamaters.ConnectTimeout, Timeouts.Connection);
                append(KnownParamaters.CommandTimeout, Timeouts.Command);
                // StringBuilder.Append(object) calls AdditionParameters.ToString, adding the extra
                // pairs last.
                con_str.Append(Parameters);

                // Assigned on every open, so changes made while closed take effect at the next
                // connect.
                Connection.ConnectionString = con_str.ToString();

                // подключаемся с попытками
                var try_max = Math.Max(0, Options.TryConnectCount);
                // Inclusive bound gives try_max + 1 attempts, e.g. TryConnectCount 1 means an
                // initial Open plus one retry, with no delay between them.
                for (var try_index = 0; try_index <= try_max; try_index++)
                {
                    try
                    {
                        Connection.Open();
                        break;
                    }
                    catch (DbException e)
                    {
                        HandleException(e, ExceptionStage.Open);
                        // Only the last failure escapes, as DatabaseConnectException carrying just
                        // the message; exceptions other than DbException are neither caught nor
                        // retried.
                        if (try_index >= try_max)
                            throw new DatabaseConnectException(e.Message);
                    }
                }
                return;
            }
            // закрываем соединение
            if (Connection.State == ConnectionState.Closed || Connection.State == ConnectionState.Broken)
                throw new DatabaseStateException("Already closed");
            // with try catch
            try
            {
                // Closing a Closed or Broken connection throws DatabaseStateException above rather
                // than doing nothing.
                Connection.Close();
            }
            catch (DbException e)
            {
                HandleException(e, ExceptionStage.Close);
                // A failed close is not rethrown: the connection is disposed and dropped, so the
                // next access creates a new one and the Connected setter still reports success.
                Connection = null;
            }
        }

        protected void Lock()
        {
            // Monitor is reentrant, so locking members can call each other, as Execute does with
            // Connected and Connecting.
            if (threadSafe)
                Monitor.Enter(this);
        }

        protected void Unlock()
        {
            // Must pair with Lock; Monitor.Exit throws SynchronizationLockException when the
            // calling thread does not hold the monitor.
            if (threadSafe)
                Monitor.Exit(this);
        }

        #endregion

        #region Main execute
        /// <summary>
        /// data picks the mode: null runs ExecuteNonQuery, a DataTable is filled through
        /// CreateAdapter, and any other object is replaced by the ExecuteScalar result, which is
        /// why callers pass new object() for scalar mode.
        /// </summary>
        protected virtual void Execute(String commandText, Boolean isStoreProc, Object[] parmeters, ref Object data)
        {
            #region Create command

            // The command is built outside the lock; reading Connection here may create the
            // connection but does not open it.
            var command = Connection.CreateCommand();
            command.CommandText = commandText;
            if (isStoreProc)
                command.CommandType = CommandType.StoredProcedure;

            if (parmeters != null)
            {
                // parmeters alternates names and values, e.g. { "@id", 7, "@name", "x" } adds two
                // parameters; an odd length throws ArgumentOutOfRangeException.
                if (parmeters.Length%2 != 0)
                    throw new ArgumentOutOfRangeException();
                for (int i = 0; i < parmeters.Length; i += 2)
                {
                    if (parmeters[i] == null || !(parmeters[i] is String))
                        throw new ArgumentException("Invalid parameter name");
                    var parm_name = (String) parmeters[i];
                    // Null values are rejected rather than sent as database nulls; DBNull.Value is
                    // not null and passes.
                    if (parmeters[i + 1] == null)
                        throw new ArgumentNullException(parm_name);
                    command.Parameters.Add(CreateParameter(parm_name, parmeters[i + 1]));
                }
            }
            #endregion

            Lock();
            try
            {
                // check initial state
                if (!Connected)
                {
                    // Opening goes through the Connected setter, so BeforeConnect, the connect
                    // retries and ConnectChanged all happen here under the held lock.
                    if (Options.AutoConnect)
                        Connected = true;
                    else
                        throw new DatabaseStateException("Connection closed");
                }
                // Guards a connection still reported as connecting after the check above.
                if (Connecting)
                    throw new DatabaseStateException("Not connected");

                // trying to execute
                Int32 setTimeout, tryMax = Math.Max(0, Options.TryExecuteCount);
                // Same inclusive bound as connecting: TryExecuteCount 3 allows four runs of the
                // same command object, retried immediately.
                for (var tryIdx = 0; tryIdx <= tryMax; tryIdx++)
                {
                    // Only stored procedures get CommandTimeout from Timeouts, either the per-name
                    // override or Command; text commands keep the timeout the command was created
                    // with.
                    try
                    {
                        // set timeout if command is stored procedure
                        if (isStoreProc && (setTimeout = Timeouts[command.CommandText]) > 0)
                            command.CommandTimeout = setTimeout;

                        // execute some command
                        if (data == null)
                            command.ExecuteNonQuery();
                        else if (data is DataTable)
                        {
                            // A new adapter is created per attempt, and Fill adds rows to the
                            // caller's table.
                            var adapter = CreateAdapter(command);
                            if (adapter == null)
                                throw new InvalidOperationException("Unable to initialize data adapter");
                            adapter.Fill((DataTable) data);
                        }
                        else
                            data = command.ExecuteScalar();
                        break;
                    }
                    catch (DbException e)
                    {
                        HandleException(e, ExceptionStage.Execute);
                        // The final DbException is wrapped in DatabaseCommandException with the
                        // original as its first argument; other exception types escape at once
                        // without a retry.
                        if (tryIdx >= tryMax)
                            throw new DatabaseCommandException(e, e.Message);
                    }
                }
            }
            finally
            {
                Unlock();
            }
        }
        #endregion

        #region Typification

        /// <summary>
        /// Convert float-type number to string with dot seporator
        /// </summary>
        public static String FloatToStr(Object value)
        {
            // Null and NaN of either floating type map to the NULL literal, e.g. Double.NaN gives
            // "NULL".
            if (value == null || (value is Double && Double.IsNaN((Double) value)) ||
                (value is Single && Single.IsNaN((Single) value)))
                return PATTERN_NULL;

            // Only int, float and double are accepted; long or decimal values throw
            // ArgumentException.
            if (!(value is int || value is Single || value is Double))
                throw new ArgumentException("Value is not number");

            // ToString uses the current culture, so a comma decimal separator turns 1.5 into
            // "1,5", which the replace changes back to "1.5".
            return value.ToString().Replace(',', '.');
        }

        /// <summary>
        /// Maps each row to a new object from initProc by matching column names to public fields
        /// without regard to case; columns with no field, and fields with no column, are left
        /// alone.
        /// </summary>
        private static T[] SerializeDataTable<T>(DataTable sourceData, Func<T> initProc) where T : class
        {
            if (initProc == null)
                throw new ArgumentNullException("initProc");

            // A null table yields an empty array, while a null initProc throws before that.
            if (sourceData == null)
                return new T[0];
            var result = new T[sourceData.Rows.Count];
            for (var rIdx = 0; rIdx < sourceData.Rows.Count; rIdx++)
            {
                result[rIdx] = initProc();
                // Fields come from the created object's runtime type, so initProc may return a
                // subclass whose extra fields are filled too.
                var fields = result[rIdx].GetType().GetFields();

                // сопоставить ячейки строки и свойства объекта
                for (var cIdx = 0; cIdx < sourceData.Columns.Count; cIdx++)
                {
                    var colName = sourceData.Columns[cIdx].ColumnName.ToLower();

                    var field = fields.FirstOrDefault(f => f.Name.ToLower() == colName);
                    if (field == null)
                        continue;

                    // если нужно присвоить NULL, то сразу это делаем
                    if (sourceData.Rows[rIdx].IsNull(cIdx))
                    {
                        // Database null cells are written as null with no conversion.
                        field.SetValue(result[rIdx], null);
                        continue;
                    }

                    var fieldType = field.FieldType;
                    // Convert.ChangeType cannot target Nullable<T>, so the underlying type is
                    // used; an Int64 cell for an int? field is converted to int.
                    if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof (Nullable<>))
                        fieldType = Nullable.GetUnderlyingType(fieldType);

                    // The cell must be convertible to the field type, otherwise ChangeType throws
                    // and the whole call fails.
                    field.SetValue(result[rIdx], Convert.ChangeType(sourceData.Rows[rIdx][cIdx], fieldType));
                }
            }
            return result;
        }

        private static T[] SerializeDataTable<T>(DataTable sourceData) where T : class, new()
        {
            // Overload for types with a public parameterless constructor.
            return SerializeDataTable<T>(sourceData, () => new T());
        }

        public void ExecuteSQL(String sqlText, params Object[] parameters)
        {
            // Null data selects ExecuteNonQuery in Execute.
            var data = (Object) null;
            Execute(sqlText, false, parameters, ref data);
        }

        public Object ExecuteSQLScalar(String sqlText, params Object[] parameters)
        {
            // A plain object selects scalar mode; Execute replaces it with the first column of the
            // first row, and ADO.NET returns null when there is no row.
            var data = new object();
            Execute(sqlText, false, parameters, ref data);
            return data;
        }

        public DataTable ExecuteSQLTable(String sqlText, params Object[] parameters)
        {
            var data = (Object) new DataTable();
            Execute(sqlText, false, parameters, ref data);
            return (DataTable) data;
        }

        public T[] ExecuteSQLArray<T>(String sqlText, params Object[] parameters)
        {
            var data = (Object) new DataTable();
            Execute(sqlText, false, parameters, ref data);

            var table = (DataTable) data;
            // A result with no columns returns null, while columns with no rows give an empty
            // array.
            if (table.Columns.Count <= 0)
                return null;

            var output = new T[table.Rows.Count];
            // Only the first column is read, by cast rather than conversion, so T must match the
            // column's runtime type: an Int64 column read as int throws InvalidCastException, and
            // a database null cell throws unless T is object or DBNull.
            for (var row = 0; row < output.Length; row++)
                output[row] = (T) table.Rows[row][0];
            return output;
        }

        public T[] ExecuteSQLSerialize<T>(String sqlText, params Object[] parameters) where T : class, new()
        {
            var data = (Object) new DataTable();
            Execute(sqlText, false, parameters, ref data);

            return SerializeDataTable<T>((DataTable) data);
        }

        public T[] ExecuteSQLSerialize<T>(String sqlText, Func<T> initProc, params Object[] parameters) where T : class
        {
            var data = (Object) new DataTable();
            Execute(sqlText, false, parameters, ref data);
            // initProc supplies each row's object, for types without a parameterless constructor.
            return SerializeDataTable(((DataTable) data), initProc);
        }

        public void ExecuteProc(String procName, params Object[] parameters)
        {
            var data = (Object)null;
            // The procedure variants differ from the SQL ones only in setting
            // CommandType.StoredProcedure and applying the per-name timeout in Execute.
            Execute(procName, true, parameters, ref data);
        }

        public Object ExecuteProcScalar(String procName, params Object[] parameters)
        {
            var data = new object();
            Execute(procName, true, parameters, ref data);
            return data;
        }

        public DataTable ExecuteProcTable(String procName, params Object[] parameters)
        {
            var data = (Object)new DataTable();
            Execute(procName, true, parameters, ref data);
            return (DataTable)data;
        }

        public T[] ExecuteProcArray<T>(String procName, params Object[] parameters)
        {
            var data = (Object)new DataTable();
            Execute(procName, true, parameters, ref data);

            var table = (DataTable)data;
            // Same column and cast rules as ExecuteSQLArray.
            if (table.Columns.Count <= 0)
                return null;

            var output = new T[table.Rows.Count];
            for (var row = 0; row < output.Length; row++)
                output[row] = (T)table.Rows[row][0];
            return output;
        }

        public T[] ExecuteProcSerialize<T>(String procName, params Object[] parameters) where T : class, new()
        {
            var data = (Object)new DataTable();
            Execute(procName, true, parameters, ref data);

            return SerializeDataTable<T>((DataTable)data);
        }

        public T[] ExecuteProcSerialize<T>(String procName, Func<T> initProc, params Object[] parameters) where T : class
        {
            var data = (Object)new DataTable();
            Execute(procName, true, parameters, ref data);
            return SerializeDataTable(((DataTable)data), initProc);
        }

        #endregion
    }
}
