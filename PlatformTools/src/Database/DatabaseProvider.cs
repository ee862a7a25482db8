/*
 * Defines a base class for database access that builds a connection string from its option
 * objects, opens and closes one lazily created DbConnection, and runs SQL text or stored
 * procedures with retries. Subclasses supply the provider-specific connection, adapter, parameter
 * and connection-string key names. Every public Execute* helper funnels into the protected
 * Execute, which picks a non-query, scalar or table result from the kind of object passed by
 * reference. The three option objects refuse most changes while the connection is open or opening.
 * When the provider is built as thread-safe, state checks, connecting and command execution run
 * under a Monitor lock on the provider instance.
 */
using System;
using System.Data.Common;
using System.Reflection;
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace PlatformTools.Database {
    public abstract class DatabaseProvider : IDisposable {
        
        /// <summary>
        /// Passed to HandleException so a subclass can tell whether opening, closing or executing
        /// failed.
        /// </summary>
        protected enum ExceptionStage {
            Open,
            Close,
            Execute
        }

        /// <summary>
        /// Logical connection-string keys; GetParameterName turns each into the key name the
        /// concrete driver expects.
        /// </summary>
        protected enum KnownParamaters {
            Server,
            Port,
            Login,
            Password,
            DbName,
            ConnectTimeout,
            CommandTimeout
        }

        /// <summary>
        /// Connection options plus retry counts and the auto-connect switch, stored in the base
        /// class's indexed fields at slots 5, 6 and 7.
        /// </summary>
        public sealed class OptionsParameters: ConnectionParameters {
            readonly DatabaseProvider provider;

            public OptionsParameters(DatabaseProvider provider): base(3) {
                if (provider == null) throw new ArgumentNullException("provider");
                this.provider = provider;
                // Calling base.SetField skips the active-connection check in the override below.
                // That check reads provider.Connected, which would create the connection through
                // the abstract CreateConnection while the provider is still being constructed.
                // Defaults are one extra connect attempt, three extra execute attempts and
                // auto-connect on.
                base.SetField(5, 1);
                base.SetField(6, 3);
                base.SetField(7, true);
            }

            /// <summary>
            /// Every later change, including those made through the inherited setters that route
            /// through SetField, is rejected while the connection is open or connecting.
            /// </summary>
            protected override void SetField(int index, object value) {
                if (provider.Connected || provider.Connecting)
                    throw new InvalidOperationException("Connection is active");
                base.SetField(index, value);
            }

            /// <summary>
            /// Number of extra Open attempts after the first one; DoConnectChanged clamps negative
            /// values to zero.
            /// </summary>
            public int TryConnectCount {
                get { return (int)this[5]; }
                set { SetField(5, value); }
            }

            public int TryExecuteCount {
                get { return (int)this[6]; }
                set { SetField(6, value); }
            }

            public bool AutoConnect {
                get { return (bool)this[7]; }
                set { SetField(7, value); }
            }
        }

        /// <summary>
        /// Base for option groups that belong to one provider and must not change while it is
        /// connected or connecting.
        /// </summary>
        public abstract class InternalParameters {
            protected readonly DatabaseProvider provider;

            protected InternalParameters(DatabaseProvider provider) {
                if (provider == null) throw new ArgumentNullException("provider");
                this.provider = provider;
            }

            protected void CheckState() {
                if (provider.Connected || provider.Connecting)
                    throw new InvalidOperationException("Connection is active");
            }
        }

        /// <summary>
        /// Connect timeout, default command timeout and per-command timeout overrides, all in
        /// seconds as written into the connection string and DbCommand.CommandTimeout.
        /// </summary>
        public sealed class TimeoutParameters : InternalParameters {
            readonly Dictionary<string, int> commandTimeouts;
            readonly int[] fields;

            public TimeoutParameters(DatabaseProvider provider): base(provider) {
                commandTimeouts = new Dictionary<string, int>();
                // Slot 0 is the connect timeout (default 15), slot 1 the command timeout (default
                // 20).
                fields = new int[] { 15, 20 };
            }

            /// <summary>
            /// Setting the current value is a no-op. Only the connect timeout is guarded by
            /// CheckState; the default command timeout can be changed while connected.
            /// </summary>
            void SetField(int index, bool initialNeeded, int value) {
                if (fields[index] == value) return;
                if (initialNeeded) CheckState();
                fields[index] = value;
            }

            public int Connection {
                get { return fields[0]; }
                set { SetField(0, true, value); }
            }

            public int Command {
                get { return fields[1]; }
                set { SetField(1, false, value); }
            }

            /// <summary>
            /// Per-command override keyed by the exact command text. Reads fall back to Command
            /// when no override exists, and writing zero or a negative value removes the override.
            /// Execute consults this only for stored procedures.
            /// </summary>
            public int this[string commandName] {
                get {
                    int result;
                    if (commandTimeouts.TryGetValue(commandName, out result))
                        return result;
                    return Command;
                }
                set {
                    CheckState();
                    if (value <= 0) {
                        if (commandTimeouts.ContainsKey(commandName))
                            commandTimeouts.Remove(commandName);
                    } else {
                        if (commandTimeouts.ContainsKey(commandName))
                            commandTimeouts[commandName] = value;
                        else commandTimeouts.Add(commandName, value);
                    }
                }
            }
        }

        /// <summary>
        /// Free-form extra connection-string entries; assigning null removes a key, and reads of
        /// missing keys return null.
        /// </summary>
        public sealed class AdditionParameters : InternalParameters {
            private readonly Dictionary<string, object> values;

            public AdditionParameters(DatabaseProvider provider) : base(provider) {
                values = new Dictionary<string, object>();
            }

            public object this[string name] {
                get {
                    object result;
                    if (values.TryGetValue(name, out result))
                        return result;
                    return null;
                }
                set {
                    CheckState();
                    if (value == null) {
                        if (values.ContainsKey(name))
                            values.Remove(name);
                    } else {
                        if (values.ContainsKey(name))
                            values[name] = value;
                        else values.Add(name, value);
                    }
                }
            }

            /// <summary>
            /// Renders entries as name=value; pairs with no quoting, skipping blank strings, e.g.
            /// {"Pooling": false} gives "Pooling=False;". DoConnectChanged appends this text after
            /// the known keys.
            /// </summary>
            public override string ToString() {
                StringBuilder sb = new StringBuilder();
                foreach (var key in values.Keys) {
                    var value = values[key];
                    if (value == null) continue;
                    if (value is string && string.IsNullOrWhiteSpace((string)value))
                        continue;
                    sb.AppendFormat(PATTERN_PARAMETER, key, values[key]);
                }
                return sb.ToString();
            }
        }

        private const string PATTERN_PARAMETER = "{0}={1};"; 

        public const string PATTERN_DATETIME = "yyyy-MM-dd HH:mm:ss";
        public const string PATTERN_NULL = "NULL";

        /// <summary>
        /// When false, Lock and Unlock do nothing and the provider offers no protection against
        /// concurrent use.
        /// </summary>
        private readonly bool threadSafe;
        private DbConnection connection;

        /// <summary>
        /// Backing delegates for the events below, updated only through the compare-and-swap
        /// accessors.
        /// </summary>
        private EventHandler connectChanged;
        private EventHandler beforeConnect;

        protected abstract DbConnection CreateConnection();
        protected abstract DbDataAdapter CreateAdapter(DbCommand command);
        protected abstract DbParameter CreateParameter(string name, object value);

        /// <summary>
        /// Called on each failed attempt before a retry or the final throw; the default does
        /// nothing.
        /// </summary>
        protected virtual void HandleException(DbException e, ExceptionStage stage) { }
        protected abstract string GetParameterName(KnownParamaters param);

        protected DatabaseProvider(bool threadSafe = false) {
            this.threadSafe = threadSafe;
            Options = new OptionsParameters(this);
            Timeouts = new TimeoutParameters(this);
            Parameters = new AdditionParameters(this);
        }

        /// <summary>
        /// Lock-free add: combine with the current delegate and publish only if no other thread
        /// replaced it in the meantime, otherwise retry with the newer value.
        /// </summary>
        public event EventHandler ConnectChanged {
            add {
                EventHandler prior;
                EventHandler read = connectChanged;
                do {
                    prior = read;
                    EventHandler next = (EventHandler)Delegate.Combine(prior, value);
                    read = System.Threading.Interlocked.CompareExchange(ref connectChanged, next, prior);
                } while (read != prior);
            }
            remove {
                EventHandler prior;
                EventHandler read = connectChanged;
                do {
                    prior = read;
                    EventHandler next = (EventHandler)Delegate.Remove(prior, value);
                    read = System.Threading.Interlocked.CompareExchange(ref connectChanged, next, prior);
                } while (read != prior);
            }
        }

        public event EventHandler BeforeConnect {
            add {
                EventHandler prior;
                EventHandler read = beforeConnect;
                do {
                    prior = read;
                    EventHandler next = (EventHandler)Delegate.Combine(prior, value);
                    read = System.Threading.Interlocked.CompareExchange(ref beforeConnect, next, prior);
                } while (read != prior);
            }
            remove {
                EventHandler prior;
                EventHandler read = beforeConnect;
                do {
                    prior = read;
                    EventHandler next = (EventHandler)Delegate.Remove(prior, value);
                    read = System.Threading.Interlocked.CompareExchange(ref beforeConnect, next, prior);
                } while (read != prior);
            }
        }
        
        /// <summary>
        /// Created on first use through CreateConnection; a null result throws instead of being
        /// cached.
        /// </summary>
        protected DbConnection Connection {
            get {
                if (connection == null) {
                    connection = CreateConnection();
                }
                if (connection == null)
                    throw new InvalidOperationException("Unable to initialize connection");
                return connection;
            }
            set {
                if (connection == value)
                    return;
                // Assigning null disposes the current connection, so the next read builds a fresh
                // one.
                if (value == null) connection.Dispose();
                connection = value;
            }
        }

        public OptionsParameters Options { get; private set; }
        public TimeoutParameters Timeouts { get; private set; }
        public AdditionParameters Parameters { get; private set; }

        /// <summary>
        /// Reading reports whether the state is Open. Setting true opens, setting false closes,
        /// both through DoConnectChanged.
        /// </summary>
        public bool Connected {
            get {
                Lock();
                try {
                    return Connection.State == System.Data.ConnectionState.Open;
                } finally {
                    Unlock();
                }
            }
            set {
                bool changed = false;
                Lock();
                try {
                    // changed becomes true only when DoConnectChanged returns normally, so
                    // ConnectChanged fires only after a successful open or close, and it is raised
                    // after Unlock so handlers run outside the lock.
                    DoConnectChanged(value);
                    changed = true;
                } finally {
                    Unlock();
                    var handler = connectChanged;
                    if (changed && handler != null)
                        handler.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool Connecting {
            get {
                Lock();
                try {
                    return Connection.State == System.Data.ConnectionState.Connecting;
                } finally {
                    Unlock();
                }
            }
        }
        
        /// <summary>
        /// The name is always quoted, with embedded quotes doubled, e.g. my"db becomes "my""db".
        /// </summary>
        public void NewDatabase(string name) {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException("name");
            ExecuteSQL(string.Format("CREATE DATABASE \"{0}\"", name.Replace("\"", "\"\"")));
        }

        public void DropDatabase(string name) {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException("name");
            ExecuteSQL(string.Format("DROP DATABASE \"{0}\"", name.Replace("\"", "\"\"")));
        }

        /// <summary>
        /// Close failures are swallowed so that the connection is always disposed afterwards.
        /// </summary>
        public void Dispose() {
            if (Connected)
                try {
                    Connected = false;
                } catch { }
            Connection = null;
        }
        
        /// <summary>
        /// Opening requires a Closed or Broken state; closing a connection that is already Closed
        /// or Broken throws DatabaseStateException.
        /// </summary>
        private void DoConnectChanged(bool value) {
            if (value) {
                if (Connection.State != System.Data.ConnectionState.Closed && Connection.State != System.Data.ConnectionState.Broken)
                    throw new DatabaseStateException("Already opened or connecting");
                // BeforeConnect runs before validation and before the connection string is built,
                // so a handler can still fill in Options, since the state is not yet Connecting.
                var before = beforeConnect;
                if (before != null)
                    before.Invoke(this, EventArgs.Empty);
                if (string.IsNullOrWhiteSpace(Options.Host))
                    throw new InvalidOperationException("Host name required");
                if (Options.Port < 0 || Options.Port > 65535)
                    throw new InvalidOperationException("Port is incorrect");
                // A password without a login is rejected; a login without a password is allowed
                // and writes no Password key.
                if (string.IsNullOrWhiteSpace(Options.Login) && !string.IsNullOrWhiteSpace(Options.Password))
                    throw new InvalidOperationException("Login required");
                // create connection string
                StringBuilder con_str = new StringBuilder();
                // Null values are left out. Port and the timeouts are ints, so they are always
                // written. A value holding ';', '=' or quotes is quoted, so it stays one value.
                Action<KnownParamaters, object> addpart = (p, v) => {
                    if (v != null) {
                        DbConnectionStringBuilder.AppendKeyValuePair(con_str, GetParameterName(p), v.ToString());
                        con_str.Append(';');
                    }
                };
                addpart(KnownParamaters.Server, Options.Host);
                addpart(KnownParamaters.Port, Options.Port);
                if (!string.IsNullOrWhiteSpace(Options.Login)) {
                    addpart(KnownParamaters.Login, Options.Login);
                    if (!string.IsNullOrWhiteSpace(Options.Password))
                        addpart(KnownParamaters.Password, Options.Password);
                }
                addpart(KnownParamaters.DbName, Options.Database);
                addpart(KnownParamaters.ConnectTimeout, Timeouts.Connection);
                addpart(KnownParamaters.CommandTimeout, Timeouts.Command);
                // Appends AdditionParameters.ToString(), so extra keys follow the known ones.
                con_str.Append(Parameters);
                // connection
                Connection.ConnectionString = con_str.ToString();
                // With the default TryConnectCount of 1 the loop runs i = 0 and i = 1, giving two
                // Open attempts; only the failure at i = 1 is rethrown as
                // DatabaseConnectException.
                int try_connect = Math.Max(0, Options.TryConnectCount);
                for (int i = 0; i <= try_connect; i++) {
                    try {
                        Connection.Open();
                        break;
                    } catch (DbException e) {
                        HandleException(e, ExceptionStage.Open);
                        if (i >= try_connect)
                            throw new DatabaseConnectException(e.Message);
                    }
                }
            } else {
                // A DbException on Close is not rethrown: the connection is disposed and
                // discarded, and the next access creates a new one.
                if (Connection.State == System.Data.ConnectionState.Closed || Connection.State == System.Data.ConnectionState.Broken)
                    throw new DatabaseStateException("Already closed");
                try {
                    Connection.Close();
                } catch (DbException e) {
                    HandleException(e, ExceptionStage.Close);
                    Connection = null;
                }
            }
        }

        /// <summary>
        /// Monitor is reentrant, so Execute can hold the lock while setting Connected, which locks
        /// again.
        /// </summary>
        protected void Lock() {
            if (threadSafe) System.Threading.Monitor.Enter(this);
        }

        protected void Unlock() {
            if (threadSafe) System.Threading.Monitor.Exit(this);
        }

        protected virtual void Execute(string commandText, bool isStoreProc, object[] parmeters, ref object data) {
            DbCommand cm = Connection.CreateCommand();
            cm.CommandText = commandText;
            if (isStoreProc)
                cm.CommandType = System.Data.CommandType.StoredProcedure;
            if (parmeters != null) {
                // An odd count means a name has no value; names must be strings and values must
                // not be null.
                if (parmeters.Length % 2 != 0)
                    throw new ArgumentOutOfRangeException();
                for (int i = 0; i < parmeters.Length; i += 2) {
                    if (parmeters[i] == null || !(parmeters[i] is string))
                        throw new ArgumentException("Invalid parameter name");
                    string name = (string)parmeters[i];
                    if (parmeters[i+1] == null)
                        throw new ArgumentNullException(name);
                    cm.Parameters.Add(CreateParameter(name, parmeters[i+1]));
                }
            }
            // The command is built before the lock; connecting, the checks and all attempts run
            // under it.
            Lock();
            try {
                if (!Connected) {
                    if (Options.AutoConnect)
                        Connected = true;
                    else throw new DatabaseStateException("Connection closed");
                }
                if (Connecting)
                    throw new DatabaseStateException("Not connected");
                // Only stored procedures use the per-command override, looked up by the final
                // CommandText.
                if (isStoreProc) {
                    int timeout = Timeouts[cm.CommandText];
                    if (timeout > 0)
                        cm.CommandTimeout = timeout;
                }
                // With the default TryExecuteCount of 3 the command is tried up to four times;
                // only the last DbException is wrapped in DatabaseCommandException.
                int try_execute = Math.Max(0, Options.TryExecuteCount);
                for (int i = 0; i <= try_execute; i++) {
                    try {
                        if (data == null)
                            cm.ExecuteNonQuery();
                        else {
                            if (data is System.Data.DataTable) {
                                DbDataAdapter da = CreateAdapter(cm);
                                if (da == null)
                                    throw new InvalidOperationException("Unable to initialize data adapter");
                                da.Fill((System.Data.DataTable)data);
                            } else data = cm.ExecuteScalar();
                        }
                        break;
                    } catch (DbException e) {
                        HandleException(e, ExceptionStage.Execute);
                        if (i >= try_execute)
                            throw new DatabaseCommandException(e, e.Message);
                    }
                }
            } finally { Unlock(); }
        }

        /// <summary>
        /// Null and NaN become the text NULL; int, float and double are printed with any comma
        /// replaced by a dot, e.g. 1,5 in a comma-decimal culture becomes 1.5. Any other type,
        /// including decimal and long, throws.
        /// </summary>
        public static string FloatToStr(object value) {
            if (value == null ||
                value is double && double.IsNaN((double)value) ||
                value is float && float.IsNaN((float)value))
                return PATTERN_NULL;
            if (value is int || value is float || value is double)
                return value.ToString().Replace(',', '.');
            throw new ArgumentException("Value is not number");
        }

        /// <summary>
        /// Maps each row to a new object from initProc, writing cells into public fields whose
        /// names match column names ignoring case; unmatched columns are skipped. A null table
        /// yields an empty array.
        /// </summary>
        static T[] SerializeDataTable<T>(System.Data.DataTable sourceData, System.Func<T> initProc) where T: class {
            if (initProc == null)
                throw new ArgumentNullException("initProc");
            if (sourceData == null)
                return new T[0];
            T[] result = new T[sourceData.Rows.Count];
            for (int i = 0; i < sourceData.Rows.Count; i++) {
                result[i] = initProc();
                // Fields are read per row from the runtime type, so initProc may return subclasses
                // of T.
                FieldInfo[] result_fields = result[i].GetType().GetFields();
                for (int j = 0; j < sourceData.Columns.Count; j++) {
                    var col_name = sourceData.Columns[j].ColumnName.ToLower();
                    var fd = result_fields.FirstOrDefault(f => (f.Name.ToLower() == col_name));
                    if (fd == null) continue;
                    if (sourceData.Rows[i].IsNull(j)) {
                        fd.SetValue(result[i], default(T));
                    } else {
                        Type t = fd.FieldType;
                        // Nullable fields are converted to their underlying type, since
                        // Convert.ChangeType cannot target Nullable<T> directly.
                        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>)) {
                            t = Nullable.GetUnderlyingType(t);
                        }
                        fd.SetValue(result[i], Convert.ChangeType(sourceData.Rows[i][j], t));
                    }
                }
            }
            return result;
        }

        static T[] SerializeDataTable<T>(System.Data.DataTable sourceData) where T: class, new() {
            return SerializeDataTable(sourceData, () => new T());
        }

        public void ExecuteSQL(string sqlText, params object[] parameters) {
            object data = null;
            Execute(sqlText, false, parameters, ref data);
        }

        /// <summary>
        /// A plain object is the sentinel that makes Execute run ExecuteScalar; the returned value
        /// replaces it.
        /// </summary>
        public object ExecuteSQLScalar(string sqlText, params object[] parameters) {
            object data = new object();
            Execute(sqlText, false, parameters, ref data);
            return data;
        }

        public System.Data.DataTable ExecuteSQLTable(string sqlText, params object[] parameters) {
            object data = new System.Data.DataTable();
            Execute(sqlText, false, parameters, ref data);
            return (System.Data.DataTable)data;
        }

        /// <summary>
        /// Returns the first column of every row cast to T, or null when the result has no columns.
        /// </summary>
        public T[] ExecuteSQLArray<T>(string sqlText, params object[] parameters) {
            object data = new System.Data.DataTable();
            Execute(sqlText, false, parameters, ref data);
            var temp = (System.Data.DataTable)data;
            if (temp.Columns.Count <= 0)
                return null;
            T[] result = new T[temp.Rows.Count];
            for (int i = 0; i < result.Length; i++)
                result[i] = (T)temp.Rows[i][0];
            return result;
        }

        public T[] ExecuteSQLSerialize<T>(string sqlText, params object[] parameters) where T : class, new() {
            object data = new System.Data.DataTable();
            Execute(sqlText, false, parameters, ref data);
            return SerializeDataTable<T>((System.Data.DataTable)data);
        }

        public T[] ExecuteSQLSerialize<T>(string sqlText, Func<T> initProc, params object[] parameters) where T : class {
            object data = new System.Data.DataTable();
            Execute(sqlText, false, parameters, ref data);
            return SerializeDataTable((System.Data.DataTable)data, initProc);
        }

        /// <summary>
        /// The Proc variants mirror the SQL ones but mark the command as a stored procedure, which
        /// also enables per-procedure timeouts.
        /// </summary>
        public void ExecuteProc(string procName, params object[] parameters) {
            object data = null;
            Execute(procName, true, parameters, ref data);
        }

        public object ExecuteProcScalar(string procName, params object[] parameters) {
            object data = new object();
            Execute(procName, true, parameters, ref data);
            return data;
        }

        public System.Data.DataTable ExecuteProcTable(string procName, params object[] parameters) {
            object data = new System.Data.DataTable();
            Execute(procName, true, parameters, ref data);
            return (System.Data.DataTable)data;
        }

        public T[] ExecuteProcArray<T>(string procName, params object[] parameters) {
            object data = new System.Data.DataTable();
            Execute(procName, true, parameters, ref data);
            var temp = (System.Data.DataTable)data;
            if (temp.Columns.Count <= 0)
                return null;
            T[] result = new T[temp.Rows.Count];
            for (int i = 0; i < result.Length; i++)
                result[i] = (T)temp.Rows[i][0];
            return result;
        }

        public T[] ExecuteProcSerialize<T>(string procName, params object[] parameters) where T : class, new() {
            object data = new System.Data.DataTable();
            Execute(procName, true, parameters, ref data);
            return SerializeDataTable<T>((System.Data.DataTable)data);
        }

        public T[] ExecuteProcSerialize<T>(string procName, Func<T> initProc, params object[] parameters) where T : class {
            object data = new System.Data.DataTable();
            Execute(procName, true, parameters, ref data);
            return SerializeDataTable((System.Data.DataTable)data, initProc);
        }
    }
}
