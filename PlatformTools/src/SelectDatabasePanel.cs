/*
 * Two-step connection panel. The user enters host, port, login and password, and Next connects to
 * the server's postgres database in the background to list its databases. A second Next stores the
 * chosen name in Database and raises RequestReady, Cancel raises RequestCanceled, and btnPrev goes
 * back through Reset. Known connections live in four parallel string arrays, one per CacheName,
 * kept in the same order and persisted under the current user's registry key. The constructor
 * reads that cache once, and a successful listing updates and rewrites it according to the
 * Remember check box.
 */
using System;
using System.Data;
using System.Linq;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

using PlatformTools.Database;
using Microsoft.Win32;

namespace PlatformTools
{
    public sealed class SelectDatabasePanel : UserControl
    {
        #region Construct a initialize

        /// <summary>
        /// Used both to join each cached array into one registry string and to split it back.
        /// </summary>
        static readonly string[] CacheSeparator = new[] { "<;>" };

        /// <summary>
        /// Each name is one registry value and one cache array; position i in every array describes
        /// the same connection.
        /// </summary>
        private enum CacheName { Hosts, Logins, Passwords, Ports }

        /// <summary>
        /// Path under HKEY_CURRENT_USER holding one value per CacheName.
        /// </summary>
        private const string CacheRegistryKey = @"Software\IASKUE\KnownDatabses";

        /// <summary>
        /// Not created in design mode, so it stays null in the designer.
        /// </summary>
        private readonly Dictionary<CacheName, string[]> cache;

        public SelectDatabasePanel()
        {
            InitializeComponent();

            // The designer stops here, before any registry access, so tbHost keeps its designer
            // contents.
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                return;

            cache = new Dictionary<CacheName, string[]>();

            // Starts with an empty array for every name so later lookups by name always find an
            // entry.
            foreach (CacheName name in EnumHelper<CacheName>.Values())
                cache.Add(name, new string[0]);

            //Пытаемся прочитать данные из реестра
            try
            {
                // When the key does not exist, OpenSubKey returns null; the first GetValue call
                // then throws into the catch below, which leaves an empty cache.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(CacheRegistryKey))
                {
                    object tempData;

                    foreach (CacheName name in EnumHelper<CacheName>.Values())
                    {
                        tempData = key.GetValue(EnumHelper<CacheName>.Name(name), null);

                        //Пароли хранятся зашифрованными средствами DPAPI для текущего пользователя
                        if (name == CacheName.Passwords && tempData is byte[])
                            tempData = Encoding.UTF8.GetString(
                                ProtectedData.Unprotect((byte[])tempData, null, DataProtectionScope.CurrentUser));

                        //Если значение не записано или вернулось не строковое значение
                        // An empty host list means no entries; splitting it would give one empty entry.
                        if ((tempData == null) || !(tempData is string) || (name == CacheName.Hosts && (string)tempData == ""))
                            throw new InvalidOperationException(); //делаем резет кэша (и будут значения по умолчанию)

                        // For example, a stored "a<;>b" gives {"a","b"}. StringSplitOptions.None
                        // keeps empty pieces, so blank logins or passwords keep their positions.
                        cache[name] = (tempData as string).Split(CacheSeparator, StringSplitOptions.None);
                    }
                }
            }
            catch
            {
                // Any failure resets the whole cache, so loaded and empty arrays are never mixed.
                // This covers a missing key or value, a value that is not a string, or a password
                // blob that cannot be unprotected.
                foreach (CacheName name in EnumHelper<CacheName>.Values())
                    cache[name] = new string[0];
            }

            //Зановсим данные в списки
            tbHost.Items.Clear();

            // Hosts are added in cache order, so a selected index in tbHost is also the index into
            // the other arrays.
            for (int i = 0; i < cache[CacheName.Hosts].Length; i++)
                tbHost.Items.Add(cache[CacheName.Hosts][i]);

            // Database stays empty until a name is confirmed on the second step or set through
            // SetConnectionParams.
            this.Database = string.Empty;
        }
        
        #endregion

        #region public event batch

        /// <summary>
        /// Raised when Next is pressed on the database list, after Database has been set from it.
        /// </summary>
        public event EventHandler RequestReady;

        /// <summary>
        /// Raised by the Cancel button; the panel does nothing else on cancel.
        /// </summary>
        public event EventHandler RequestCanceled;

        #endregion

        #region public property batch

        public string Host
        {
            get { return this.tbHost.Text ?? string.Empty; }
            set { this.tbHost.Text = value ?? string.Empty; }
        }

        /// <summary>
        /// tbPort keeps values in 500..65535, and NumericUpDown throws ArgumentOutOfRangeException
        /// when Port is set outside that range.
        /// </summary>
        public int Port
        {
            get { return (int) this.tbPort.Value; }
            set { this.tbPort.Value = value; }
        }

        public string Login
        {
            get { return this.tbLogin.Text ?? string.Empty; }
            set { this.tbLogin.Text = value ?? string.Empty; }
        }

        public string Password
        {
            get { return this.tbPass.Text ?? string.Empty; }
            set { this.tbPass.Text = value ?? string.Empty; }
        }

        /// <summary>
        /// Not bound to any control; btnNext_Click fills it from dbsList on the second step.
        /// </summary>
        public string Database { get; set; }

        public bool CancelVisible
        {
            get { return btnCancel.Visible; }
            set { btnCancel.Visible = value; }
        }

        #endregion

        #region Public Methods metching

        /// <summary>
        /// Returns to the first step. It re-enables the inputs, hides the list and Back, and moves
        /// Cancel back to x = 85, where Back sits on the second step.
        /// </summary>
        public void Reset()
        {
            SetFieldsLock(true);

            //Set default fields
            btnNext.Text = "Далее";
            dbsPanel.Visible = false;
            dbFieldsPanel.Visible = true;
            btnPrev.Visible = false;
            btnCancel.Left = 85;
        }

        /// <summary>
        /// Snapshots the current field values. A non-null databaseName overrides Database, as
        /// UpdateDatabaseList does with "postgres".
        /// </summary>
        public ConnectionParameters GetConnectionParams(string databaseName = null)
        {
            return new ConnectionParameters
                       {
                           Host = Host,
                           Port = Port,
                           Login = Login,
                           Password = Password,
                           Database = databaseName ?? this.Database
                       };
        }

        /// <summary>
        /// With no argument, it takes the provider's default parameters but leaves Database empty.
        /// </summary>
        public void SetConnectionParams(ConnectionParameters value = null)
        {
            if (value == null)
            {
                value = new ConnectionParameters();
                value.CopyFrom(PostgreSqlProvider.DEFAULT_PARAMS);
                value.Database = string.Empty;
            }

            Host = value.Host;
            // Port goes through the NumericUpDown range check, so an out-of-range value throws
            // before Login, Password and Database are assigned.
            Port = value.Port;
            Login = value.Login;
            Password = value.Password;
            Database = value.Database;
        }

        #endregion

        #region Private Methods catching

        /// <summary>
        /// true enables the inputs and Next and hides the loader image; false locks them while the
        /// background query runs.
        /// </summary>
        private void SetFieldsLock(bool value)
        {
            this.tbHost.Enabled = value;
            this.tbLogin.Enabled = value;
            this.tbPass.Enabled = value;
            this.tbPort.Enabled = value;
            this.btnNext.Enabled = value;
            this.loaderImage.Visible = !value;
        }

        /// <summary>
        /// list and error_msg are captured locals. The worker delegate writes them, and the
        /// completion delegate reads them on the UI side.
        /// </summary>
        private void UpdateDatabaseList()
        {
            string[] list = null;
            string error_msg = string.Empty;

            // Captured on the UI thread before the worker starts, so the worker never reads the
            // controls; the database is forced to postgres for the listing query.
            ConnectionParameters cp = this.GetConnectionParams("postgres");

            new UiBackgroundProcess(this, //Получаем список баз данных опрашивая сервер на новом потоке чтобы интерфейс не зависал
                //Do it
                () => {
                    using (var provider = new PostgreSqlProvider(false))
                    {
                        provider.Options.CopyFrom(cp);

                        try
                        { //Исполняем запрос
                            provider.Connected = true;

                            list = provider.GetAvailableDatabases();
                        }
                        catch //В случае ошибки получаем сообщение с причиной
                        {
                            // provider.Connected tells a failed connection apart from a failure
                            // while listing databases.
                            error_msg = provider.Connected ?
                                "Не удалось получить список" :
                                "Не удалоcь подключится к серверу";
                        }
                    }
                },
                //onUIProcess
                () => { SetFieldsLock(false); },
                //onUIComplete
                (complete) => {
                    SetFieldsLock(true); //Разблокируем поля интерфейса

                    if (!complete) //Если результат не получен и ошибки не возникло - погашем результат
                        return;
                    
                    if (!String.IsNullOrEmpty(error_msg)) //Если в процессе возникла ошибка - выводим ее пользователю
                    {
                        MessageBox.Show(error_msg, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    //Отключаем правую панель ввода данных и подключаем список
                    btnNext.Text = "Готово";
                    // Cancel moves to the left edge so the now-visible Back button can take its
                    // place at x = 85.
                    btnCancel.Left = 4;
                    dbsPanel.Visible = true;
                    dbFieldsPanel.Visible = false;
                    dbsList.Items.Clear();

                    //Добавляем в список полученные имена
                    if (list != null)
                        foreach (string dbname in list)
                            this.dbsList.Items.Add(dbname);

                    // The first database is preselected. With an empty list Next stays disabled
                    // because there is nothing to confirm.
                    if (dbsList.Items.Count > 0)
                        dbsList.SelectedIndex = 0;
                    else 
                        btnNext.Enabled = false;

                    btnPrev.Visible = true;

                    //Обновляем кэш
                    int foundIndex = -1;

                    // Exact, case-sensitive match of the host text against cached hosts; the first
                    // match wins.
                    for (int i = 0; i < cache[CacheName.Hosts].Length; i++)
                        if (cache[CacheName.Hosts][i] == tbHost.Text)
                        {
                            foundIndex = i;
                            break;
                        }

                    if(foundIndex >= 0) //иземенение или удаление существующии данных
                    {
                        if (checkRemember.Checked) //Обновляем запись в кэше
                        {
                            // Overwrites the entry in place. The host matched already, but login,
                            // password and port take the values just used.
                            cache[CacheName.Hosts][foundIndex] = cp.Host;
                            cache[CacheName.Logins][foundIndex] = cp.Login;
                            cache[CacheName.Passwords][foundIndex] = cp.Password;
                            cache[CacheName.Ports][foundIndex] = cp.Port.ToString();
                        }
                        else //удаляем запись из кэша
                            foreach (CacheName name in EnumHelper<CacheName>.Values())
                            {
                                // Removal example: {a,b,c} with foundIndex 1 shifts to {a,c,c},
                                // then the copy drops the last slot to give {a,c}. The same is
                                // done for every array so they stay aligned.
                                for (int i = foundIndex; i < cache[name].Length-1; i++)
                                    cache[name][i] = cache[name][i + 1];

                                string[] newArray = new string[cache[name].Length-1];

                                for (int i = 0; i < newArray.Length; i++)
                                    newArray[i] = cache[name][i];

                                cache[name] = newArray;
                            }
                    }
                    else //Добавление новых данных в список (если новых данных нет, то просто обновится БД, лист не изменится)
                    {
                        // An unknown host with Remember cleared returns here, so neither the host
                        // list nor the registry is touched.
                        if (!checkRemember.Checked)
                            return;

                        foreach (CacheName name in EnumHelper<CacheName>.Values())
                        {
                            // Each array grows by one and the new connection takes the last slot.
                            // For example, two cached hosts become three, with the new one at
                            // index 2.
                            string[] newArray = new string[cache[name].Length + 1];
                            for (int i = 0; i < newArray.Length - 1; i++)
                                newArray[i] = cache[name][i];

                            int newIndex = newArray.Length - 1;

                            switch (name)
                            {
                                case CacheName.Hosts:
                                    newArray[newIndex] = cp.Host;
                                    break;
                                case CacheName.Logins:
                                    newArray[newIndex] = cp.Login;
                                    break;
                                case CacheName.Passwords:
                                    newArray[newIndex] = cp.Password;
                                    break;
                                case CacheName.Ports:
                                    newArray[newIndex] = cp.Port.ToString();
                                    break;
                            }

                            cache[name] = newArray;
                        }
                    }

                    // The host list is rebuilt from the cache, so an item's index stays its cache
                    // index after an entry is added or removed.
                    tbHost.Items.Clear();
                    tbHost.Items.AddRange(cache[CacheName.Hosts]);

                    //Пытаемся записать данные в реестр
                    try
                    {
                        // Opened for writing and created if absent. Every array is then written in
                        // full, so removals and updates replace the stored values instead of
                        // merging with them.
                        RegistryKey regKey = Registry.CurrentUser.OpenSubKey(CacheRegistryKey, true);

                        if (regKey == null)
                            regKey = Registry.CurrentUser.CreateSubKey(CacheRegistryKey);

                        try
                        {
                            foreach (CacheName name in EnumHelper<CacheName>.Values())
                            {
                                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                                // Puts the separator only between items, so {"a","b"} becomes
                                // "a<;>b". An empty array is stored as an empty string, which the
                                // constructor treats as no Hosts value and resets the cache.
                                for (int i = 0; i < cache[name].Length; i++)
                                {
                                    builder.Append(cache[name][i]); 
                                    if(i != cache[name].Length-1)
                                        builder.Append( CacheSeparator[0] );
                                }

                                // All passwords are joined first and encrypted as one binary
                                // value, so the constructor decrypts once and then splits.
                                if (name == CacheName.Passwords)
                                    regKey.SetValue(Enum.GetName(typeof(CacheName), name),
                                        ProtectedData.Protect(Encoding.UTF8.GetBytes(builder.ToString()), null, DataProtectionScope.CurrentUser),
                                        RegistryValueKind.Binary);
                                else
                                    regKey.SetValue(Enum.GetName(typeof(CacheName), name), builder.ToString());
                            }
                        }
                        finally
                        {
                            // Closes the key even when a SetValue fails. The outer catch then
                            // swallows the failure, and the in-memory cache stays updated.
                            regKey.Close();
                        }
                    }
                    catch
                    {
                        //Если нет доступа на запись в реестр - кэша не будет
                    }
                },
                "DatabaseListLoader",
                true
                ); //Запускаем операцию с ожиданием результата
        }

        private void tbLogin_TextChanged(object sender, EventArgs e)
        {
            // Shared TextChanged handler for host, login and password. Next is enabled only when
            // all three are non-empty; the port control always holds a value.
            btnNext.Enabled = tbHost.Text.Length > 0
                && tbPass.Text.Length > 0
                && tbLogin.Text.Length > 0;
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            // The visible panel shows which step is active. On the fields step Next starts the
            // listing; on the list step it confirms the choice.
            if (dbFieldsPanel.Visible)
            {
                UpdateDatabaseList();
                return;
            }

            // dbsList keeps the default editable ComboBox style, so its Text may be a typed name
            // as well as a picked one.
            Database = dbsList.Text;

            if (RequestReady != null)
                RequestReady(this, EventArgs.Empty);
        }

        private void btnPrev_Click(object sender, EventArgs e)
        {
            Reset();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (RequestCanceled != null)
                RequestCanceled(this, EventArgs.Empty);
        }

        private void tbHost_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Negative when the text is typed rather than picked from the list; then the other
            // fields are left as they are.
            int i = tbHost.SelectedIndex;

            if (i < 0)
                return;

            // The selected index is a cache index because tbHost items are filled from the Hosts
            // array in order.
            this.tbLogin.Text = cache[CacheName.Logins][i];
            this.tbPass.Text = cache[CacheName.Passwords][i];

            int value;

            if (int.TryParse(cache[CacheName.Ports][i], out value))
                tbPort.Value = value;
            else
            {
                // An unreadable stored port falls back to 5000, inside the 500..65535 range, and
                // the raw value is shown to the user.
                tbPort.Value = 5000;

                MessageBox.Show(
                    String.Format("Не удалось прочитать порт из реестра!\r\nЗначение '{0}'\r\nОбратитесь, пожалуиста, в техническую поддержку."
                    , cache[CacheName.Ports][i]));
            }
        }
        #endregion

        #region Component Designer generated code

        private IContainer components = null;

        private Button btnPrev;
        private Label lbDataBases;
        private ComboBox dbsList;
        private CheckBox checkRemember;
        private ComboBox tbHost;
        private Label dbFiledsNotice;
        private TextBox tbPass;
        private TextBox tbLogin;
        private NumericUpDown tbPort;
        private Label passLabel;
        private Label dbSelectBaseNotice;
        private Button btnCancel;
        private Panel dbsPanel;
        private Label loginLabel;
        private Label portLabel;
        private Label hostLabel;
        private PictureBox loaderImage;
        private Panel dbFieldsPanel;
        private Button btnNext;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Both step panels occupy the same 240x153 area, and only one is visible at a time. Back
        /// and Cancel share the position (85,157) until Cancel moves on the second step.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SelectDatabasePanel));
            this.btnPrev = new Button();
            this.lbDataBases = new Label();
            this.dbsList = new ComboBox();
            this.checkRemember = new CheckBox();
            this.tbHost = new ComboBox();
            this.dbFiledsNotice = new Label();
            this.tbPass = new TextBox();
            this.tbLogin = new TextBox();
            this.tbPort = new NumericUpDown();
            this.passLabel = new Label();
            this.dbSelectBaseNotice = new Label();
            this.btnCancel = new Button();
            this.dbsPanel = new Panel();
            this.loginLabel = new Label();
            this.portLabel = new Label();
            this.hostLabel = new Label();
            this.loaderImage = new PictureBox();
            this.dbFieldsPanel = new Panel();
            this.btnNext = new Button();
            ((ISupportInitialize)(this.tbPort)).BeginInit();
            this.dbsPanel.SuspendLayout();
            ((ISupportInitialize)(this.loaderImage)).BeginInit();
            this.dbFieldsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnPrev
            // 
            this.btnPrev.Location = new Point(85, 157);
            this.btnPrev.Name = "btnPrev";
            this.btnPrev.Size = new Size(75, 23);
            this.btnPrev.TabIndex = 40;
            this.btnPrev.Text = "Назад";
            this.btnPrev.UseVisualStyleBackColor = true;
            this.btnPrev.Visible = false;
            this.btnPrev.Click += new EventHandler(this.btnPrev_Click);
            // 
            // lbDataBases
            // 
            this.lbDataBases.AutoSize = true;
            this.lbDataBases.Location = new Point(33, 53);
            this.lbDataBases.Name = "lbDataBases";
            this.lbDataBases.Size = new Size(78, 13);
            this.lbDataBases.TabIndex = 1;
            this.lbDataBases.Text = "База данных :";
            // 
            // dbsList
            // 
            this.dbsList.FormattingEnabled = true;
            this.dbsList.Location = new Point(120, 49);
            this.dbsList.Name = "dbsList";
            this.dbsList.Size = new Size(120, 21);
            this.dbsList.TabIndex = 0;
            // 
            // checkRemember
            // 
            this.checkRemember.AutoSize = true;
            this.checkRemember.Checked = true;
            this.checkRemember.CheckState = CheckState.Checked;
            this.checkRemember.Location = new Point(150, 133);
            this.checkRemember.Name = "checkRemember";
            this.checkRemember.Size = new Size(88, 17);
            this.checkRemember.TabIndex = 33;
            this.checkRemember.Text = "Запомнить?";
            this.checkRemember.UseVisualStyleBackColor = true;
            // 
            // tbHost
            // 
            this.tbHost.FormattingEnabled = true;
            this.tbHost.Location = new Point(120, 82);
            this.tbHost.Name = "tbHost";
            this.tbHost.Size = new Size(120, 21);
            this.tbHost.TabIndex = 32;
            this.tbHost.Text = "localhost";
            this.tbHost.SelectedIndexChanged += new EventHandler(this.tbHost_SelectedIndexChanged);
            this.tbHost.TextChanged += new EventHandler(this.tbLogin_TextChanged);
            // 
            // dbFiledsNotice
            // 
            this.dbFiledsNotice.AutoSize = true;
            this.dbFiledsNotice.Location = new Point(0, 0);
            this.dbFiledsNotice.Name = "dbFiledsNotice";
            this.dbFiledsNotice.Size = new Size(246, 26);
            this.dbFiledsNotice.TabIndex = 25;
            this.dbFiledsNotice.Text = "Введите удаленный адрес, порт сервера базы,\r\nа так же данные авторизации(логин и пароль).";
            // 
            // tbPass
            // 
            this.tbPass.Location = new Point(120, 58);
            this.tbPass.Name = "tbPass";
            this.tbPass.Size = new Size(120, 20);
            this.tbPass.TabIndex = 16;
            this.tbPass.Text = "postgres";
            this.tbPass.TextChanged += new EventHandler(this.tbLogin_TextChanged);
            // 
            // tbLogin
            // 
            this.tbLogin.Location = new Point(120, 34);
            this.tbLogin.Name = "tbLogin";
            this.tbLogin.Size = new Size(120, 20);
            this.tbLogin.TabIndex = 15;
            this.tbLogin.Text = "postgres";
            this.tbLogin.TextChanged += new EventHandler(this.tbLogin_TextChanged);
            // 
            // tbPort
            // 
            this.tbPort.Location = new Point(120, 107);
            this.tbPort.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            this.tbPort.Minimum = new decimal(new int[] { 500, 0, 0, 0 });
            this.tbPort.Name = "tbPort";
            this.tbPort.Size = new Size(120, 20);
            this.tbPort.TabIndex = 19;
            this.tbPort.Value = new decimal(new int[] { 5432, 0, 0, 0 });
            // 
            // passLabel
            // 
            this.passLabel.AutoSize = true;
            this.passLabel.Location = new Point(0, 61);
            this.passLabel.Name = "passLabel";
            this.passLabel.Size = new Size(111, 13);
            this.passLabel.TabIndex = 23;
            this.passLabel.Text = "Пароль PostgreSQL :";
            // 
            // dbSelectBaseNotice
            // 
            this.dbSelectBaseNotice.AutoSize = true;
            this.dbSelectBaseNotice.Location = new Point(0, 0);
            this.dbSelectBaseNotice.Name = "dbSelectBaseNotice";
            this.dbSelectBaseNotice.Size = new Size(218, 26);
            this.dbSelectBaseNotice.TabIndex = 2;
            this.dbSelectBaseNotice.Text = "Выберите из списка существующую базу\r\nданных.";
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new Point(85, 157);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 36;
            this.btnCancel.Text = "Отмена";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // dbsPanel
            // 
            this.dbsPanel.Controls.Add(this.dbSelectBaseNotice);
            this.dbsPanel.Controls.Add(this.lbDataBases);
            this.dbsPanel.Controls.Add(this.dbsList);
            this.dbsPanel.Location = new Point(0, 0);
            this.dbsPanel.Name = "dbsPanel";
            this.dbsPanel.Size = new Size(240, 153);
            this.dbsPanel.TabIndex = 38;
            this.dbsPanel.Visible = false;
            // 
            // loginLabel
            // 
            this.loginLabel.AutoSize = true;
            this.loginLabel.Location = new Point(7, 37);
            this.loginLabel.Name = "loginLabel";
            this.loginLabel.Size = new Size(104, 13);
            this.loginLabel.TabIndex = 22;
            this.loginLabel.Text = "Логин PostgreSQL :";
            // 
            // portLabel
            // 
            this.portLabel.AutoSize = true;
            this.portLabel.Location = new Point(73, 109);
            this.portLabel.Name = "portLabel";
            this.portLabel.Size = new Size(38, 13);
            this.portLabel.TabIndex = 20;
            this.portLabel.Text = "Порт :";
            // 
            // hostLabel
            // 
            this.hostLabel.AutoSize = true;
            this.hostLabel.Location = new Point(74, 85);
            this.hostLabel.Name = "hostLabel";
            this.hostLabel.Size = new Size(37, 13);
            this.hostLabel.TabIndex = 18;
            this.hostLabel.Text = "Хост :";
            // 
            // loaderImage
            // 
            this.loaderImage.Image = ((Image)(resources.GetObject("loaderImage.Image")));
            this.loaderImage.Location = new Point(54, 156);
            this.loaderImage.Name = "loaderImage";
            this.loaderImage.Size = new Size(24, 24);
            this.loaderImage.TabIndex = 39;
            this.loaderImage.TabStop = false;
            this.loaderImage.Visible = false;
            // 
            // dbFieldsPanel
            // 
            this.dbFieldsPanel.Controls.Add(this.checkRemember);
            this.dbFieldsPanel.Controls.Add(this.tbHost);
            this.dbFieldsPanel.Controls.Add(this.dbFiledsNotice);
            this.dbFieldsPanel.Controls.Add(this.tbPass);
            this.dbFieldsPanel.Controls.Add(this.tbLogin);
            this.dbFieldsPanel.Controls.Add(this.tbPort);
            this.dbFieldsPanel.Controls.Add(this.passLabel);
            this.dbFieldsPanel.Controls.Add(this.loginLabel);
            this.dbFieldsPanel.Controls.Add(this.portLabel);
            this.dbFieldsPanel.Controls.Add(this.hostLabel);
            this.dbFieldsPanel.Location = new Point(0, 0);
            this.dbFieldsPanel.Name = "dbFieldsPanel";
            this.dbFieldsPanel.Size = new Size(240, 153);
            this.dbFieldsPanel.TabIndex = 35;
            // 
            // btnNext
            // 
            this.btnNext.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            this.btnNext.Location = new Point(166, 157);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new Size(75, 23);
            this.btnNext.TabIndex = 37;
            this.btnNext.Text = "Далее";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new EventHandler(this.btnNext_Click);
            // 
            // SelectDatabasePanel
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.btnPrev);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.dbsPanel);
            this.Controls.Add(this.loaderImage);
            this.Controls.Add(this.dbFieldsPanel);
            this.Controls.Add(this.btnNext);
            this.Name = "SelectDatabasePanel";
            this.Size = new Size(240, 180);
            ((ISupportInitialize)(this.tbPort)).EndInit();
            this.dbsPanel.ResumeLayout(false);
            this.dbsPanel.PerformLayout();
            ((ISupportInitialize)(this.loaderImage)).EndInit();
            this.dbFieldsPanel.ResumeLayout(false);
            this.dbFieldsPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
