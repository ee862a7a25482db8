/*
 * Drives the database selection panel from the root namespace and from ext against a live
 * PostgreSQL server whose address and credentials come from TestHost.Setting. Private controls are
 * reached by reflection and public members through dynamic, so one helper serves both panel types.
 * The helper lists the server's databases, picks one, checks the remembered host under HKCU, then
 * forgets it again. A separate test round-trips connection parameters and checks the defaults.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using PlatformTools.Database;
using Xunit;

namespace PlatformTools.Tests
{
    public class SelectDatabasePanelTests
    {
        /// <summary>
        /// The HKCU key where the panels remember hosts; PickDatabase deletes it first so that only
        /// this run's host is there.
        /// </summary>
        private const string CacheKey = @"Software\IASKUE\KnownDatabses";

        /// <summary>
        /// Reads a private instance field by name. A wrong name makes GetField return null, and
        /// GetValue then throws NullReferenceException; a wrong T gives InvalidCastException.
        /// </summary>
        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>
        /// Fills in the server, asks for its databases, confirms the first one and checks what the
        /// registry remembers.
        /// </summary>
        private static void PickDatabase(Func<UserControl> create, string database)
        {
            // false means no exception if the key does not exist yet.
            Registry.CurrentUser.DeleteSubKeyTree(CacheKey, false);
            var panel = create();
            // dynamic lets the same property calls bind to whichever panel type create returns.
            dynamic p = panel;
            using (var form = new Form { Width = 400, Height = 300 })
            {
                form.Controls.Add(panel);
                form.Show();
                p.Host = TestHost.Setting("PT_DB_HOST");
                p.Port = int.Parse(TestHost.Setting("PT_DB_PORT"));
                p.Login = TestHost.Setting("PT_DB_LOGIN");
                p.Password = TestHost.Setting("PT_DB_PASSWORD");
                // Remember is ticked, so listing the databases stores the host in the registry.
                Field<CheckBox>(panel, "checkRemember").Checked = true;
                var ready = false;
                // The event is attached through reflection; ready is expected to be true right
                // after the second Next.
                panel.GetType().GetEvent("RequestReady").AddEventHandler(panel, new EventHandler((s, e) => ready = true));

                // The first Next asks the server for its databases. The list page appears and Next
                // is enabled again only afterwards, so the test polls.
                Field<Button>(panel, "btnNext").PerformClick();
                var list = Field<ComboBox>(panel, "dbsList");
                Assert.True(TestHost.PumpUntil(() => Field<Panel>(panel, "dbsPanel").Visible && Field<Button>(panel, "btnNext").Enabled));
                Assert.Contains(database, list.Items.Cast<object>());
                list.Text = database;
                // The second Next confirms the chosen database; RequestReady must already have
                // fired when the click returns.
                Field<Button>(panel, "btnNext").PerformClick();

                Assert.True(ready);
                Assert.Equal(database, p.Database);
                Assert.Equal(database, p.GetConnectionParams().Database);
                // Passing a name replaces the database in the returned parameters; the chosen
                // database is kept otherwise.
                Assert.Equal("postgres", p.GetConnectionParams("postgres").Database);
            }
            using (var key = Registry.CurrentUser.OpenSubKey(CacheKey))
            {
                // Hosts holds every remembered host in one string, separated by "<;>".
                Assert.Contains(TestHost.Setting("PT_DB_HOST"), ((string)key.GetValue("Hosts")).Split(new[] { "<;>" }, StringSplitOptions.None));
            }

            // A new panel offers the remembered server and fills in its login and password.
            using (var form = new Form())
            {
                var again = create();
                form.Controls.Add(again);
                form.Show();
                var hosts = Field<ComboBox>(again, "tbHost");
                // The key was cleared at the start, so the only offered host is the one just
                // stored.
                Assert.Single(hosts.Items);
                // Selecting the remembered host fills in the login and password from the cache.
                hosts.SelectedIndex = 0;
                Assert.Equal(TestHost.Setting("PT_DB_PASSWORD"), ((dynamic)again).Password);
                Assert.Equal(TestHost.Setting("PT_DB_LOGIN"), ((dynamic)again).Login);

                // Listing it again with Remember unticked forgets the only server: no entry is left.
                Field<CheckBox>(again, "checkRemember").Checked = false;
                // With Remember unticked, listing the databases again removes this host from the
                // cache.
                Field<Button>(again, "btnNext").PerformClick();
                Assert.True(TestHost.PumpUntil(() => Field<Panel>(again, "dbsPanel").Visible));
                // Back on the fields page the forgotten server is no longer offered.
                Field<Button>(again, "btnPrev").PerformClick();
                // The host list is empty after returning, but the typed Host text is kept.
                Assert.Empty(hosts.Items);
                Assert.Equal(TestHost.Setting("PT_DB_HOST"), ((dynamic)again).Host);
            }
            // A third panel, never shown, is also expected to list no hosts.
            using (var forgotten = create())
                Assert.Empty(Field<ComboBox>(forgotten, "tbHost").Items);
        }

        [Fact]
        public void PanelsListTheServerDatabasesAndRememberTheServer()
        {
            // The first 8 hex digits of a GUID give a database name that differs from run to run.
            var name = "pt_panel_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var admin = new PostgreSqlProvider())
            {
                // The admin provider is pointed at the postgres database before it creates the
                // test database.
                TestHost.Db(admin.Options).Database = "postgres";
                admin.NewDatabase(name);
                // The finally block drops the test database even if a pick fails.
                try
                {
                    PickDatabase(() => new SelectDatabasePanel(), name);
                    PickDatabase(() => new ext.SelectDatabasePanel(), name);
                }
                finally
                {
                    admin.DropDatabase(name);
                }
            }
        }

        [Fact]
        public void ConnectionParamsRoundTripAndDefaultToTheLocalServer()
        {
            using (var panel = new SelectDatabasePanel())
            {
                panel.SetConnectionParams(new ConnectionParameters { Host = "db", Port = 6000, Login = "l", Password = "p", Database = "d" });
                // ToString gives host:port\database@login, without the password.
                Assert.Equal("db:6000\\d@l", panel.GetConnectionParams().ToString());
                // With no argument, the host returns to DEFAULT_PARAMS, while Database becomes
                // empty even though DEFAULT_PARAMS.Database is "postgres".
                panel.SetConnectionParams();
                Assert.Equal(PostgreSqlProvider.DEFAULT_PARAMS.Host, panel.Host);
                Assert.Equal(string.Empty, panel.Database);
                Assert.Equal("postgres", PostgreSqlProvider.DEFAULT_PARAMS.Database);
            }
            using (var panel = new ext.SelectDatabasePanel())
            {
                panel.SetConnectionParams(new ext.Database.ConnectionParameters { Host = "db", Port = 6000, Login = "l", Password = "p", Database = "d" });
                Assert.Equal("db:6000\\d@l", panel.GetConnectionParams().ToString());
            }
        }
    }
}
