/*
 * Two-step PostgreSQL connection panel: the first step takes host, port, login and password, and
 * Next lists the server's databases in the background. The second step picks a database and raises
 * RequestReady. A per-user registry cache keeps known servers as four parallel lists where one
 * index describes one server, with passwords encrypted through DPAPI. Choosing a cached host fills
 * the other fields from that index, and after a successful listing the entry is updated, removed
 * or appended according to the remember checkbox, then written back.
 */
using Microsoft.Win32;
using PlatformTools.ext.Database;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace PlatformTools.ext
{
    public sealed partial class SelectDatabasePanel : UserControl
    {
        /// <summary>
        /// Each member names one parallel list in the cache and the registry value holding it.
        /// </summary>
        private enum CacheName
        {
            Hosts,
            Logins,
            Passwords,
            Ports
        }

        /// <summary>
        /// Joins a list's entries into one registry string and splits them apart on load.
        /// </summary>
        private static readonly string[] CacheSeparator = new string[] { "<;>" };
        private const string CacheRegistryKey = @"Software\IASKUE\KnownDatabses";
        /// <summary>
        /// Stays null in designer mode, because the constructor returns early there.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<CacheName, string[]> cache;

        public event EventHandler RequestReady;
        public event EventHandler RequestCanceled;

        public SelectDatabasePanel()
        {
            this.InitializeComponent();

            // In designer mode the registry is not read.
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime) return;

            this.cache = new Dictionary<CacheName, string[]>();
            // Every list starts empty, so each key exists even if loading fails.
            foreach (CacheName cn in EnumHelper<CacheName>.Values())
                this.cache.Add(cn, new string[0]);
            try
            {
                // OpenSubKey gives null when the key is missing; the GetValue call then throws and
                // the catch below resets the cache.
                using (var rk = Registry.CurrentUser.OpenSubKey(CacheRegistryKey))
                {
                    foreach (CacheName cn in EnumHelper<CacheName>.Values())
                    {
                        var stored = rk.GetValue(EnumHelper<CacheName>.Name(cn), null);
                        // An empty host list means no entries; splitting it would give one empty entry.
                        if ((stored == null) || (!(stored is string)) || (cn == CacheName.Hosts && (string)stored == ""))
                            throw new InvalidOperationException();
                        // StringSplitOptions.None keeps empty entries, so an empty password keeps
                        // its index; "a<;><;>c" gives three entries.
                        this.cache[cn] = ((string)stored).Split(CacheSeparator, StringSplitOptions.None);
                        // Stored passwords are turned back to plain text once, at load.
                        if (cn == CacheName.Passwords)
                            for (int i = 0; i < this.cache[cn].Length; i++)
                                this.cache[cn][i] = UnprotectPassword(this.cache[cn][i]);
                    }
                }
            }
            catch
            {
                // Any failure clears all four lists, so no partly loaded lists remain.
                foreach (CacheName cn in EnumHelper<CacheName>.Values())
                    this.cache[cn] = new string[0];
            }
            tbHost.Items.Clear();
            for (int i = 0; i < this.cache[CacheName.Hosts].Length; i++)          
                this.tbHost.Items.Add(this.cache[CacheName.Hosts][i]);

            // The database name is only filled in at the second step or through
            // SetConnectionParams.
            Database = string.Empty;
        }

        public string Host
        {
            get { return tbHost.Text ?? string.Empty; }
            set { tbHost.Text = value ?? string.Empty; }
        }

        public int Port
        {
            // The control's range is 500 to 65535, so the cast always fits; setting a value
            // outside that range makes NumericUpDown throw.
            get { return (int)tbPort.Value; }
            set { tbPort.Value = value; }
        }

        public string Login
        {
            get { return tbLogin.Text ?? string.Empty; }
            set { tbLogin.Text = value ?? string.Empty; }
        }

        public string Password
        {
            get { return tbPass.Text ?? string.Empty; }
            set { tbPass.Text = value ?? string.Empty; }
        }

        public string Database { get; set; }

        public bool CancelVisible
        {
            get { return this.btnCancel.Visible; }
            set { this.btnCancel.Visible = value; }
        }

        /// <summary>
        /// Returns to the first step: fields unlocked, loader hidden, Next restored and Cancel
        /// moved back beside it.
        /// </summary>
        public void Reset()
        {
            this.SetFieldsLock(true);
            btnNext.Text = "Далее";
            dbsPanel.Visible = false;
            dbFieldsPanel.Visible = true;
            btnPrev.Visible = false;
            btnCancel.Left = 85;
        }

        /// <summary>
        /// A given name overrides Database; UpdateDatabaseList passes "postgres" so it has a
        /// database to connect to for listing.
        /// </summary>
        public ConnectionParameters GetConnectionParams(string databaseName = null)
        {
            return new ConnectionParameters()
            {
                Host = this.Host,
                Port = this.Port,
                Login = this.Login,
                Password = this.Password,
                Database = databaseName ?? this.Database
            };
        }

        /// <summary>
        /// With null, the provider defaults are loaded but the database is left empty.
        /// </summary>
        public void SetConnectionParams(ConnectionParameters value = null)
        {
            if (value == null)
            {
                value = new ConnectionParameters();
                value.CopyFrom(PostgreSqlProvider.DEFAULT_PARAMS);
                value.Database = string.Empty;
            }
            this.Host = value.Host;
            this.Port = value.Port; ;
            this.Login = value.Login;
            this.Password = value.Password;
            this.Database = value.Database;
        }

        /// <summary>
        /// CurrentUser scope means only the same Windows user can decrypt; empty input is stored as
        /// empty, and null becomes empty.
        /// </summary>
        private static string ProtectPassword(string value)
        {
            if (string.IsNullOrEmpty(value)) return value ?? string.Empty;
            var data = ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// A value that is not Base64 or cannot be decrypted is returned unchanged.
        /// </summary>
        private static string UnprotectPassword(string value)
        {
            if (string.IsNullOrEmpty(value)) return value ?? string.Empty;
            try
            {
                var data = ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (FormatException)
            {
                return value;
            }
            catch (CryptographicException)
            {
                return value;
            }
        }

        /// <summary>
        /// True unlocks the inputs and hides the loader; false locks them during background work
        /// and shows the loader.
        /// </summary>
        private void SetFieldsLock(bool value)
        {
            tbHost.Enabled = value;
            tbLogin.Enabled = value;
            tbPass.Enabled = value;
            tbPort.Enabled = value;
            btnNext.Enabled = value;
            loaderImage.Visible = !value;
        }

        private void UpdateDatabaseList()
        {
            string[] databases = null;
            string error_msg = string.Empty;
            // Read on the UI thread before the background work starts; that work only writes
            // databases and error_msg, which the completion callback reads.
            ConnectionParameters curparams = GetConnectionParams("postgres");
            // The second delegate locks the fields, and the third unlocks them and goes on only
            // when its flag is true.
            new UiBackgroundProcess(this,
                () =>
                {
                    using (var pgp = new PostgreSqlProvider(false))
                    {
                        pgp.Options.CopyFrom(curparams);                        
                        try
                        {
                            pgp.Connected = true;
                            databases = pgp.GetAvailableDatabases();
                        }
                        catch
                        {
                            // Connected tells whether the failure came while connecting or while
                            // listing.
                            error_msg = pgp.Connected ? "Не удалось получить список" : "Не удалоcь подключится к серверу";
                        }
                    }
                },
                () => { this.SetFieldsLock(false); },
                (complete) =>
                {
                    this.SetFieldsLock(true);
                    if (!complete) return;
                    if (!string.IsNullOrEmpty(error_msg))
                    {
                        MessageBox.Show(error_msg, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    // Switches to the second step: Next becomes the finish button and Cancel moves
                    // left to make room for Back.
                    this.btnNext.Text = "Готово";
                    this.btnCancel.Left = 4;
                    this.dbsPanel.Visible = true;
                    this.dbFieldsPanel.Visible = false;
                    this.dbsList.Items.Clear();
                    if (databases != null)
                    {
                        foreach (var dbn in databases)
                        {
                            this.dbsList.Items.Add(dbn);
                        }
                    }
                    // With no databases listed, finishing is disabled.
                    if (this.dbsList.Items.Count > 0)
                        this.dbsList.SelectedIndex = 0;
                    else 
                        this.btnNext.Enabled = false;
                    this.btnPrev.Visible = true;
                    {
                        // The first cache index whose host equals the typed host, or -1 when none
                        // matches.
                        int i = -1;
                        for (int j = 0; j < this.cache[CacheName.Hosts].Length; j++)
                            if (this.cache[CacheName.Hosts][j] == this.tbHost.Text)
                            {
                                i = j;
                                break;
                            }
                        if (i >= 0)
                        {
                            // Checked overwrites the matching entry with the current values;
                            // unchecked removes index i from every list by shifting left and
                            // shrinking by one, so removing index 1 from [a,b,c] gives [a,c].
                            if (this.checkRemember.Checked)
                            {
                                this.cache[CacheName.Hosts][i] = curparams.Host;
                                this.cache[CacheName.Logins][i] = curparams.Login;
                                this.cache[CacheName.Passwords][i] = curparams.Password;
                                this.cache[CacheName.Ports][i] = curparams.Port.ToString();
                            }
                            else
                            {
                                foreach (CacheName cn in EnumHelper<CacheName>.Values())
                                {
                                    for (int ii = i; ii < this.cache[cn].Length - 1; ii++)
                                        this.cache[cn][ii] = this.cache[cn][ii + 1];
                                    var newArray = new string[this.cache[cn].Length - 1];
                                    for (int ii = 0; ii < newArray.Length; ii++)
                                        newArray[ii] = this.cache[cn][ii];
                                    this.cache[cn] = newArray;
                                }
                            }
                        }
                        else
                        {
                            // An unknown host without remembering returns before the host list is
                            // rebuilt and before anything is written.
                            if (!this.checkRemember.Checked) return;
                            // Appends the current values at the same new last index of every list.
                            foreach (CacheName cn in EnumHelper<CacheName>.Values())
                            {
                                var newArray = new string[this.cache[cn].Length + 1];
                                for (int ii = 0; ii < newArray.Length - 1; ii++)
                                    newArray[ii] = this.cache[cn][ii];
                                switch (cn)
                                {
                                    case CacheName.Hosts:
                                        newArray[newArray.Length - 1] = curparams.Host;
                                        break;
                                    case CacheName.Logins:
                                        newArray[newArray.Length - 1] = curparams.Login;
                                        break;
                                    case CacheName.Passwords:
                                        newArray[newArray.Length - 1] = curparams.Password;
                                        break;
                                    case CacheName.Ports:
                                        newArray[newArray.Length - 1] = curparams.Port.ToString();
                                        break;
                                }
                                this.cache[cn] = newArray;
                            }
                        }
                        // The combo is rebuilt from the Hosts list, so SelectedIndex still maps
                        // straight to a cache index after an entry is added or removed.
                        this.tbHost.Items.Clear();
                        // After the change, the combo is refilled from the Hosts list.
                        this.tbHost.Items.AddRange(this.cache[CacheName.Hosts]);
                        try
                        {
                            // Opened writable, and created when missing.
                            RegistryKey rk = Registry.CurrentUser.OpenSubKey(CacheRegistryKey, true);
                            if (rk == null)
                                rk = Registry.CurrentUser.CreateSubKey(CacheRegistryKey);
                            try
                            {
                                foreach (var cn in EnumHelper<CacheName>.Values())
                                {
                                    var sb = new StringBuilder();
                                    for (int k = 0; k < this.cache[cn].Length; k++)
                                    {
                                        // Each password is encrypted on its own before joining,
                                        // and the separator goes only between entries, so [a,b]
                                        // becomes "a<;>b".
                                        sb.Append(cn == CacheName.Passwords
                                            ? ProtectPassword(this.cache[cn][k])
                                            : this.cache[cn][k]);
                                        if (k != this.cache[cn].Length - 1)
                                            sb.Append(CacheSeparator[0]);
                                    }
                                    // The registry value is named after the list's enum member.
                                    rk.SetValue(Enum.GetName(typeof(CacheName), cn), sb.ToString());
                                }
                            }
                            finally
                            {
                                rk.Close();
                            }
                        }
                        catch
                        {
                        }
                    }
                }, "DatabaseListLoader", true);
        }

        private void tbLogin_TextChanged(object sender, EventArgs e)
        {
            // The same handler serves host, login and password, so Next is enabled only while all
            // three are non-empty.
            this.btnNext.Enabled = this.tbHost.Text.Length > 0 && this.tbPass.Text.Length > 0 && this.tbLogin.Text.Length > 0;
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            // A visible fields panel means the first step, where Next loads the list; otherwise
            // Next finishes.
            if (this.dbFieldsPanel.Visible)
                this.UpdateDatabaseList();
            else
            {
                // Takes the combo's text, which is the selected or typed database name.
                this.Database = this.dbsList.Text;
                if (RequestReady != null)
                    RequestReady(this, EventArgs.Empty);
            }
        }

        private void btnPrev_Click(object sender, EventArgs e)
        {
            this.Reset();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (RequestCanceled != null)
                RequestCanceled(this, EventArgs.Empty);
        }

        private void tbHost_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A selected index past the cached lists is ignored; otherwise login, password and
            // port come from the same index.
            int i = this.tbHost.SelectedIndex;
            if (i < 0 || i >= this.cache[CacheName.Logins].Length) return;
            this.tbLogin.Text = this.cache[CacheName.Logins][i];
            this.tbPass.Text = this.cache[CacheName.Passwords][i];
            int p = 0;
            if (int.TryParse(this.cache[CacheName.Ports][i], out p))
                this.tbPort.Value = p;
            else
            {
                // A stored port that cannot be parsed falls back to 5000 and the user is warned.
                this.tbPort.Value = 5000;
                MessageBox.Show(string.Format("Не удалось прочитать порт из реестра!\r\nЗначение '{0}'\r\nОбратитесь, пожалуиста, в техническую поддержку.",
                    this.cache[CacheName.Ports][i]));
            }
        }
    }
}
