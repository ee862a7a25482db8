/*
 * Supplies the PostgreSQL pieces of the base provider through Npgsql: connection, adapter,
 * parameter objects and connection-string key names. It also adds an optional default schema,
 * which Execute applies by prefixing bare stored procedure names and by expanding a schema token
 * in command text before handing it to the base Execute. Changing that schema is refused while the
 * connection is open or opening.
 */
using System;
using System.Data.Common;
using Npgsql;

namespace PlatformTools.Database {
    public class PostgreSqlProvider : DatabaseProvider {
        public const string DEFAULT_DATABASE = "postgres";
        
        public static readonly ConnectionParameters DEFAULT_PARAMS = new ConnectionParameters {
            Host = "localhost",
            Port = 5432,
            Login = "postgres",
            Password = "postgres",
            Database = DEFAULT_DATABASE
        };

        /// <summary>
        /// An empty default schema makes Execute pass commands through unchanged.
        /// </summary>
        public PostgreSqlProvider(bool threadSafe = false): base(threadSafe) {
            defaultScheme = string.Empty;
        }

        protected sealed override DbConnection CreateConnection() {
            return new NpgsqlConnection();
        }

        protected sealed override DbDataAdapter CreateAdapter(DbCommand command) {
            return new NpgsqlDataAdapter((NpgsqlCommand)command);
        }

        protected sealed override DbParameter CreateParameter(string name, object value) {
            return new NpgsqlParameter(name, value);
        }

        /// <summary>
        /// Sealed as a no-op, so failures only surface through the base class's retry and wrap
        /// logic.
        /// </summary>
        protected sealed override void HandleException(DbException e, ExceptionStage stage) {
        }

        protected sealed override string GetParameterName(KnownParamaters param) {
            switch (param) {
                case KnownParamaters.Server:
                    return "Server";
                case KnownParamaters.Port:
                    return "Port";
                case KnownParamaters.Login:
                    return "User Id";
                case KnownParamaters.Password:
                    return "Password";
                case KnownParamaters.DbName:
                    return "Database";
                case KnownParamaters.ConnectTimeout:
                    return "Timeout";
                case KnownParamaters.CommandTimeout:
                    return "CommandTimeout";
                default: return null;
            }
        }

        string defaultScheme;

        /// <summary>
        /// With scheme app, procedure GetUser becomes app."GetUser" (mixed case is quoted),
        /// get_user becomes app.get_user, and names already containing a dot are left alone. The
        /// token &lt;SCHEME&gt; in any command becomes app., e.g. SELECT * FROM
        /// &lt;SCHEME&gt;users. Per-procedure timeouts are then looked up under the prefixed name.
        /// </summary>
        protected override void Execute(string commandText, bool isStoreProc, object[] parmeters, ref object data) {
            if (string.IsNullOrWhiteSpace(defaultScheme)) {
                base.Execute(commandText, isStoreProc, parmeters, ref data);
                return;
            }
            string text = commandText;
            if (isStoreProc) {
                if (text.IndexOf('.') < 0) {
                    if (!string.IsNullOrWhiteSpace(defaultScheme)) {
                        if (text.ToLower() != text && text.Length > 0 && text[0]!='"')
                            text = defaultScheme + ".\"" + text + '\"';
                        else text = defaultScheme + '.' + text;
                    }
                }
            }
            text = text.Replace("<SCHEME>", DefaultScheme + '.');
            base.Execute(text, isStoreProc, parmeters, ref data);
        }

        public string DefaultScheme {
            get { return defaultScheme; }
            // Taken under the provider lock so the check and assignment are not split by a
            // concurrent connect.
            set {
                Lock();
                try {
                    if (Connected || Connecting)
                        throw new DatabaseStateException("Connection is active");
                    defaultScheme = value;
                } finally { Unlock(); }
            }
        }

        public string[] GetAvailableDatabases() {
            // Lists non-template databases other than postgres, one name per row.
            const string query = "SELECT datname FROM pg_database WHERE datname <> 'postgres' AND datistemplate = 'f'";
            return ExecuteSQLArray<string>(query);
        }
    }
}
