/*
 * Integration tests for the two PostgreSQL providers, the main one and the one under ext, run
 * against a live server whose settings TestHost.Db fills in. The first test uses an admin provider
 * on the postgres database to create a throwaway database. A second provider bound to that
 * database then runs plain, parameterised, scalar, array, table and serialised queries and stored
 * functions. The finally block closes the sessions and drops the database. The other tests check
 * which exception type each kind of failure raises.
 */
using System;
using System.Linq;
using PlatformTools.Database;
using Xunit;
using Ext = PlatformTools.ext.Database;

namespace PlatformTools.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// Target of ExecuteSQLSerialize: columns land on the public fields by name, and a SQL NULL
        /// weight becomes null in the nullable double.
        /// </summary>
        public class Row
        {
            public int id;
            public string name;
            public double? weight;
        }

        /// <summary>
        /// Only builds the provider and sets its database; nothing here opens a connection, so the
        /// first command or an explicit Connected = true does that.
        /// </summary>
        private static PostgreSqlProvider Connect(string database = "postgres")
        {
            var provider = new PostgreSqlProvider(true);
            TestHost.Db(provider.Options).Database = database;
            return provider;
        }

        [Fact]
        public void ProviderRunsSqlAndProceduresInItsOwnDatabase()
        {
            // ';' and '=' in the name must reach the server whole, not split the connection string.
            var name = "pt_test;x=" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var admin = Connect())
            {
                var changes = 0;
                // The final check expects exactly two events, one for the connect just below and
                // one for the disconnect at the end; creating, listing and dropping databases must
                // not raise more.
                admin.ConnectChanged += (s, e) => changes++;
                admin.Connected = true;
                admin.NewDatabase(name);
                Assert.Contains(name, admin.GetAvailableDatabases());
                try
                {
                    // A separate provider works inside the new database while admin stays on
                    // postgres, because PostgreSQL will not drop a database from a session
                    // connected to it.
                    using (var db = Connect(name))
                    {
                        db.ExecuteSQL("CREATE SCHEMA app; CREATE TABLE app.rows (id int, name text, weight float8)");
                        // Parameters are alternating name and value arguments; the first row gets
                        // a NULL weight, which rows[0].weight checks.
                        db.ExecuteSQL("INSERT INTO app.rows VALUES (@id, @name, NULL), (2, 'b', 1.5)", "id", 1, "name", "a");
                        // The double quotes keep the mixed-case name RowName, which the procedure
                        // call below passes as is.
                        db.ExecuteSQL("CREATE FUNCTION app.\"RowName\"(key int) RETURNS text AS 'SELECT name FROM app.rows WHERE id = key' LANGUAGE sql");
                        // Only row 2 has a weight, so heavy returns the single row (2, 'b', 1.5).
                        db.ExecuteSQL("CREATE FUNCTION app.heavy() RETURNS SETOF app.rows AS 'SELECT * FROM app.rows WHERE weight IS NOT NULL' LANGUAGE sql");

                        // count(*) is bigint in PostgreSQL, hence the long 2L.
                        Assert.Equal(2L, db.ExecuteSQLScalar("SELECT count(*) FROM app.rows"));
                        Assert.Equal(new[] { "a", "b" }, db.ExecuteSQLArray<string>("SELECT name FROM app.rows ORDER BY id"));
                        Assert.Equal(2, db.ExecuteSQLTable("SELECT * FROM app.rows").Rows.Count);
                        var rows = db.ExecuteSQLSerialize<Row>("SELECT id, name, weight FROM app.rows ORDER BY id");
                        Assert.Equal(new int[] { 1, 2 }, rows.Select(r => r.id));
                        Assert.Null(rows[0].weight);
                        Assert.Equal(1.5, rows[1].weight);

                        // Procedures and <SCHEME> take the default schema only while disconnected.
                        db.Connected = false;
                        // The calls below leave the provider connected again, so the later attempt
                        // to change the schema fails with DatabaseStateException.
                        db.DefaultScheme = "app";
                        Assert.Equal("b", db.ExecuteProcScalar("RowName", "key", 2));
                        Assert.Equal("b", db.ExecuteProcSerialize<Row>("heavy").Single().name);
                        // The array takes the first column of heavy's single row, its id 2.
                        Assert.Equal(new[] { 2 }, db.ExecuteProcArray<int>("heavy"));
                        // No dot follows the placeholder, so it must expand to the schema together
                        // with its separator, giving app.rows.
                        Assert.Equal(2L, db.ExecuteSQLScalar("SELECT count(*) FROM <SCHEME>rows"));
                        Assert.Throws<DatabaseStateException>(() => db.DefaultScheme = "other");
                    }
                    using (var db = new Ext.PostgreSqlProvider())
                    {
                        TestHost.Db(db.Options).Database = name;
                        // current_database() returning the full name shows that ';' and '='
                        // survived the ext provider's connection string.
                        Assert.Equal(name, db.ExecuteSQLScalar("SELECT current_database()"));
                    }
                }
                finally
                {
                    // Closes any sessions still open on the test database, since DROP DATABASE
                    // fails while connections remain.
                    admin.ExecuteSQL("SELECT pg_terminate_backend(pid) FROM pg_stat_activity WHERE datname = @n", "n", name);
                    admin.DropDatabase(name);
                }
                Assert.DoesNotContain(name, admin.GetAvailableDatabases());
                admin.Connected = false;
                Assert.Equal(2, changes);
            }
        }

        [Fact]
        public void FailuresRaiseTheDatabaseExceptionTypes()
        {
            using (var provider = Connect())
            {
                // With a wrong password and TryConnectCount 0, the connect must fail at once and
                // leave Connected false.
                provider.Options.Password = "wrong";
                provider.Options.TryConnectCount = 0;
                Assert.Throws<DatabaseConnectException>(() => provider.Connected = true);
                Assert.False(provider.Connected);
            }
            using (var provider = Connect("pt_no_such_database"))
                Assert.Throws<DatabaseConnectException>(() => provider.ExecuteSQL("SELECT 1"));
            using (var provider = Connect())
            {
                // With AutoConnect off, a command on a closed provider is a state error rather
                // than an implicit connect.
                provider.Options.AutoConnect = false;
                Assert.Throws<DatabaseStateException>(() => provider.ExecuteSQL("SELECT 1"));
                provider.Connected = true;
                Assert.Throws<DatabaseStateException>(() => provider.Connected = true);
                // Options are locked while connected.
                Assert.Throws<InvalidOperationException>(() => provider.Options.Login = "other");
                // A server-side error is wrapped with the driver's exception in OwnerException and
                // does not drop the connection.
                var error = Assert.Throws<DatabaseCommandException>(() => provider.ExecuteSQL("SELECT * FROM pt_missing_table"));
                Assert.NotNull(error.OwnerException);
                Assert.True(provider.Connected);
                Assert.Throws<ArgumentNullException>(() => provider.ExecuteSQL("SELECT @a", "a", null));
                // A name without a value leaves the pairs unbalanced and is rejected as out of
                // range.
                Assert.Throws<ArgumentOutOfRangeException>(() => provider.ExecuteSQL("SELECT @a", "a"));
            }
        }

        [Fact]
        public void ExtProviderListsDatabasesAndRunsSql()
        {
            using (var provider = new Ext.PostgreSqlProvider())
            {
                // The test expects the listing to leave out the postgres database.
                TestHost.Db(provider.Options).Database = Ext.PostgreSqlProvider.DEFAULT_DATABASE;
                provider.Connected = true;
                Assert.DoesNotContain("postgres", provider.GetAvailableDatabases());
                Assert.Equal(42, provider.ExecuteSQLScalar("SELECT @v::int", "v", 42));
                // The ext provider raises its own DatabaseCommandException type, not the one from
                // PlatformTools.Database.
                Assert.Throws<Ext.DatabaseCommandException>(() => provider.ExecuteSQL("SELEKT"));
            }
        }
    }
}
