/*
 * Supplies the DatabaseProvider base with the Npgsql connection, adapter and parameter objects and
 * the connection-string keys that PostgreSQL needs, and lists the user databases on a server.
 */
using System.Data.Common;
using Npgsql;

namespace PlatformTools.ext.Database
{
    public class PostgreSqlProvider : DatabaseProvider
    {
        public const string DEFAULT_DATABASE = "postgres";

        public static readonly ConnectionParameters DEFAULT_PARAMS = new ConnectionParameters
        {
            Host = "localhost",
            Port = 5432,
            Login = "postgres",
            Password = "postgres",
            Database = DEFAULT_DATABASE
        };

        public PostgreSqlProvider(bool threadSafe = false) : base(threadSafe)
        {
        }

        protected sealed override DbConnection CreateConnection()
        {
            return new NpgsqlConnection();
        }

        protected sealed override DbDataAdapter CreateAdapter(DbCommand command)
        {
            // The command must be an NpgsqlCommand; any other DbCommand type makes the cast throw
            // InvalidCastException.
            return new NpgsqlDataAdapter((NpgsqlCommand)command);
        }

        protected sealed override DbParameter CreateParameter(string name, object value)
        {
            return new NpgsqlParameter(name, value);
        }

        /// <summary>
        /// Maps each known parameter to its Npgsql connection-string key; a parameter not listed
        /// here yields null.
        /// </summary>
        protected sealed override string GetParameterName(KnownParamaters param)
        {
            switch (param)
            {
                case KnownParamaters.Server: return "Server";
                case KnownParamaters.Port: return "Port";
                case KnownParamaters.Login: return "User Id";
                case KnownParamaters.Password: return "Password";
                case KnownParamaters.DbName: return "Database";
                case KnownParamaters.ConnectTimeout: return "Timeout";
                case KnownParamaters.CommandTimeout: return "CommandTimeout";
                default: return null;
            }
        }

        public string[] GetAvailableDatabases()
        {
            // pg_database lists every database on the server. The filter drops the postgres
            // maintenance database and the template databases; the string 'f' compares as boolean
            // false.
            const string query = "SELECT datname FROM pg_database WHERE datname <> 'postgres' AND datistemplate = 'f'";
            return ExecuteSQLArray<string>(query);
        }
    }
}
