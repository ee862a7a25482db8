/*
 * A two-step user control for choosing a database: first the user enters a server host, port,
 * login and password, then picks one name from the list that server returns. Connection details
 * are kept per host in four parallel arrays. They are loaded from the current user's registry at
 * construction and saved back after a list fetch succeeds, with passwords DPAPI-encrypted. In step
 * one the next button runs the fetch through UiBackgroundProcess and locks the fields meanwhile.
 * In step two it stores the chosen name in Database and raises RequestReady; Reset returns to step
 * one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.Security.Cryptography;
using Microsoft.Win32;
using Utils;
using Storgs;

namespace PlatformTools
{
	public sealed class SelectDatabasePanel : UserControl
	{
		/// <summary>
		/// Registry subkey under the current user's hive, holding one value per CacheName member,
		/// named after that member.
		/// </summary>
		private const string CacheRegistryKey = @"Software\IASKUE\KnownDatabses";
		/// <summary>
		/// Joins each array's entries into one registry string and splits them apart again on load.
		/// </summary>
		private static readonly string[] CacheSeparator = new string[] { "<;>" };
		private enum CacheName { Hosts, Logins, Passwords, Ports }
		/// <summary>
		/// Four arrays kept at equal length, so index i of each belongs to the same host entry.
		/// </summary>
		private readonly Dictionary<CacheName, string[]> cache;

		public SelectDatabasePanel()
		{
			InitializeComponent();
			// In the designer, the constructor returns before any registry access, so cache stays
			// null.
			if( LicenseManager.UsageMode == LicenseUsageMode.Designtime )
				return;

			cache = new Dictionary<CacheName, string[]>();
			foreach( CacheName c in EnumHelper<CacheName>.Values() )
				cache.Add( c, new string[ 0 ] );
			
			// A missing key, a non-string value or an empty host list throws here. The catch then
			// empties all four arrays together, so a partial load never leaves them at different
			// lengths.
			try {
				using( var key = Registry.CurrentUser.OpenSubKey( CacheRegistryKey ) )
				{
					object value;
					foreach( CacheName c in EnumHelper<CacheName>.Values() )
					{
						value = key.GetValue( EnumHelper<CacheName>.Name( c ), null );
						// Passwords are kept DPAPI-encrypted for the current user.
						if( c == CacheName.Passwords && value is byte[] )
							value = Encoding.UTF8.GetString( ProtectedData.Unprotect( (byte[])value, null, DataProtectionScope.CurrentUser ) );
						// An empty host list means no entries; splitting it would give one empty entry.
						if( value == null || !(value is string) || ( c == CacheName.Hosts && (string)value == "" ) )
							throw new InvalidOperationException();
						// StringSplitOptions.None keeps empty entries so positions stay aligned
						// across arrays, e.g. "a<;>b" gives ["a","b"].
						cache[ c ] = ( value as string ).Split( CacheSeparator, StringSplitOptions.None );
					}
				}
			}
			catch {
				foreach( CacheName c in Enum.GetValues( typeof( CacheName ) ) )
					cache[ c ] = new string[ 0 ];
			}

			tbHost.Items.Clear();
			// The combo items are filled in cache order, so a selected index doubles as the cache
			// index.
			for( int i = 0; i < cache[ CacheName.Hosts ].Length; i++ )
				tbHost.Items.Add( cache[ CacheName.Hosts ][ i ] );

			Database = string.Empty;
		}

		public event EventHandler RequestReady;
		public event EventHandler RequestCanceled;

		public string Host { get { return tbHost.Text ?? string.Empty; }
			set { tbHost.Text = value ?? string.Empty; }
		}
		/// <summary>
		/// Reads the NumericUpDown decimal as an int; setting a value outside 500..32000 throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public int Port { get { return (int)tbPort.Value; }
			set { tbPort.Value = value; }
		}
		public string Login { get { return tbLogin.Text ?? string.Empty; }
			set { tbLogin.Text = value ?? string.Empty; }
		}
		public string Password { get { return tbPass.Text ?? string.Empty; }
			set { tbPass.Text = value ?? string.Empty; }
		}

		private string database;
		public string Database { get { return database; } private set { database = value; } }

		public bool CancelVisible { get { return btnCancel.Visible; } set { btnCancel.Visible = value; } }

		/// <summary>
		/// Shows step one. Cancel moves back to the spot the hidden previous button uses in step
		/// two.
		/// </summary>
		public void Reset()
		{
			SetFieldsLock( true );
			btnNext.Text = "Далее";
			dbsPanel.Visible = false;
			dbFieldsPanel.Visible = true;
			btnPrev.Visible = false;
			btnCancel.Left = 85;
		}

		/// <summary>
		/// True enables the inputs and hides the loader image; false disables them and shows it
		/// while a fetch runs.
		/// </summary>
		private void SetFieldsLock( bool value )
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
			string[] list = null;
			var errorMsg = String.Empty;
			// Field values are copied to locals because the work delegate runs off the UI thread
			// and must not read controls.
			var host = Host;
			var port = Port;
			var login = Login;
			var pass = Password;
			new UiBackgroundProcess( this, () => {
					var p = new PostGR1(null);
					// Connects to the server's template1 database only to ask for the list;
					// Disconnect runs in finally even if listing fails.
					if( p.Connect( new InfoConnectPostGr {
							HostName = host,
							Port = port,
							BDName = "template1",
							UserName = login,
							Password = pass
						} ) != StorageResponce.OK )
					{
						errorMsg = "Не удалоcь подключится к серверу";
						return;
					}
					try 	{
						if( !p.GetDatabaseList( ref list ) )
							errorMsg = "Не удалось получить список";
					}
					finally {
						p.Disconnect();
					}
				},
				() => SetFieldsLock( false ),
				(complete) => {
					SetFieldsLock( true );
					if( !complete ) return;
					if ( !String.IsNullOrEmpty( errorMsg ) ) {	
						MessageBox.Show( errorMsg, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error );
						return;
					}

					// Switches to step two; cancel moves left to make room for the previous
					// button.
					btnNext.Text = "Готово";
					btnCancel.Left = 4;
					dbsPanel.Visible = true;
					dbFieldsPanel.Visible = false;
					dbsList.Items.Clear();
					if( list != null )
						foreach( var l in list )
							dbsList.Items.Add( l );
					if( dbsList.Items.Count > 0 )
						dbsList.SelectedIndex = 0;
					else
						btnNext.Enabled = false;
					btnPrev.Visible = true;

					// Finds the cached entry whose host exactly matches the typed host text.
					var idx = -1;
					for( int j = 0; j < cache[ CacheName.Hosts ].Length; j++ )
						if( cache[ CacheName.Hosts ][ j ] == tbHost.Text ) {
							idx = j;
							break;
						}

					if( idx >= 0 ) {
						if( checkRemember.Checked ) {
							cache[ CacheName.Hosts ][ idx ] = host;
							cache[ CacheName.Logins ][ idx ] = login;
							cache[ CacheName.Passwords ][ idx ] = pass;
							cache[ CacheName.Ports ][ idx ] = port.ToString();
						}
						else {
							// Unchecking remember deletes the entry from all four arrays by
							// shifting left and truncating, e.g. removing index 1 from [a,b,c]
							// gives [a,c].
							foreach( CacheName c in EnumHelper<CacheName>.Values() ) {
								for( int i = idx; i < cache[ c ].Length - 1; i++ )
									cache[ c ][ i ] = cache[ c ][ i + 1 ];
								var tmp = new string[ cache[ c ].Length - 1 ];
								for( int i = 0; i < tmp.Length; i++ )
									tmp[ i ] = cache[ c ][ i ];
								cache[ c ] = tmp;
							}
						}
					}
					else {
						// A new host with remember unchecked returns here, so the cache, host list
						// and registry are left untouched.
						if( !checkRemember.Checked ) return;
						foreach( CacheName c in EnumHelper<CacheName>.Values() )
						{
							// A remembered new host is appended at the end of every array, keeping
							// the indexes aligned.
							var tmp = new string[ cache[ c ].Length + 1 ];
							for( int i = 0; i < tmp.Length - 1; i++ )
								tmp[ i ] = cache[ c ][ i ];
							var idxNew = tmp.Length - 1;
							switch( c ) {
							case CacheName.Hosts:		tmp[ idxNew ] = host; break;
							case CacheName.Logins:		tmp[ idxNew ] = login; break;
							case CacheName.Passwords:	tmp[ idxNew ] = pass; break;
							case CacheName.Ports:		tmp[ idxNew ] = port.ToString(); break;
							}
							cache[ c ] = tmp;
						}
					}

					// The host list follows the cache, so an item's index stays its cache index.
					tbHost.Items.Clear();
					tbHost.Items.AddRange( cache[ CacheName.Hosts ] );

					// Opens the key writable or creates it, then joins each array with the
					// separator. Passwords are DPAPI-protected and stored as binary, the rest as
					// strings. Any failure is swallowed, so a registry problem never blocks the
					// selection.
					try {
						var key = Registry.CurrentUser.OpenSubKey( CacheRegistryKey, true );
						if( key == null )
							key = Registry.CurrentUser.CreateSubKey( CacheRegistryKey );
						try {
							foreach( CacheName c in EnumHelper<CacheName>.Values() ) {
								var value = new StringBuilder();
								for( int i = 0; i < cache[ c ].Length; i++ ) {
									value.Append( cache[ c ][ i ] );
									if( i != cache[ c ].Length - 1 )
										value.Append( CacheSeparator[ 0 ] );
								}
								if( c == CacheName.Passwords )
									key.SetValue( Enum.GetName( typeof( CacheName ), c ),
										ProtectedData.Protect( Encoding.UTF8.GetBytes( value.ToString() ), null, DataProtectionScope.CurrentUser ),
										RegistryValueKind.Binary );
								else
									key.SetValue( Enum.GetName( typeof( CacheName ), c ), value.ToString() );
							}
						}
						finally { key.Close(); }
					}
					catch(Exception) { }// не страшно :)
				},
				"DatabaseListLoader",
				true
			);
		}

		/// <summary>
		/// Shared TextChanged handler for host, login and password. Next requires all three to be
		/// non-empty; the port is not checked.
		/// </summary>
		private void tbLogin_TextChanged( object sender, EventArgs e )
		{
			btnNext.Enabled = tbHost.Text.Length > 0 && tbPass.Text.Length > 0 && tbLogin.Text.Length > 0;
		}

		/// <summary>
		/// The visible panel decides the step: in step one it fetches the list, in step two it
		/// captures the combo text and raises RequestReady.
		/// </summary>
		private void btnNext_Click( object sender, EventArgs e )
		{
			if( dbFieldsPanel.Visible )
				UpdateDatabaseList();
			else {
				Database = dbsList.Text;
				if( RequestReady != null )
					RequestReady( this, EventArgs.Empty );
			}
		}

		private void btnPrev_Click( object sender, EventArgs e )
		{
			Reset();
		}

		private void btnCancel_Click( object sender, EventArgs e )
		{
			if( RequestCanceled != null )
				RequestCanceled( this, EventArgs.Empty );
		}

		/// <summary>
		/// Picking a cached host fills login, password and port from the same index; the port
		/// string is parsed with int.Parse.
		/// </summary>
		private void tbHost_SelectedIndexChanged( object sender, EventArgs e )
		{
			int idx = tbHost.SelectedIndex;
			if( idx < 0 ) return;
			tbLogin.Text = cache[ CacheName.Logins ][ idx ];
			tbPass.Text = cache[ CacheName.Passwords ][ idx ];
			tbPort.Value = int.Parse( cache[ CacheName.Ports ][ idx ] );
		}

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
		private IContainer components = null;

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		/// <summary>
		/// Both panels share one location and size, and only one is visible at a time. Port is
		/// limited to 500..32000, and remember starts checked.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new ComponentResourceManager( typeof( SelectDatabasePanel ) );
			btnPrev = new Button();
			lbDataBases = new Label();
			dbsList = new ComboBox();
			checkRemember = new CheckBox();
			tbHost = new ComboBox();
			dbFiledsNotice = new Label();
			tbPass = new TextBox();
			tbLogin = new TextBox();
			tbPort = new NumericUpDown();
			passLabel = new Label();
			dbSelectBaseNotice = new Label();
			btnCancel = new Button();
			dbsPanel = new Panel();
			loginLabel = new Label();
			portLabel = new Label();
			hostLabel = new Label();
			loaderImage = new PictureBox();
			dbFieldsPanel = new Panel();
			btnNext = new Button();
			( (ISupportInitialize)tbPort ).BeginInit();
			dbsPanel.SuspendLayout();
			( (ISupportInitialize)loaderImage ).BeginInit();
			dbFieldsPanel.SuspendLayout();
			SuspendLayout();

			btnPrev.Location = new System.Drawing.Point( 85, 157 );
			btnPrev.Name = "btnPrev";
			btnPrev.Size = new System.Drawing.Size( 75, 23 );
			btnPrev.TabIndex = 40;
			btnPrev.Text = "Назад";
			btnPrev.UseVisualStyleBackColor = true;
			btnPrev.Visible = false;
			btnPrev.Click += btnPrev_Click;

			lbDataBases.AutoSize = true;
			lbDataBases.Location = new System.Drawing.Point( 33, 53 );
			lbDataBases.Name = "lbDataBases";
			lbDataBases.Size = new System.Drawing.Size( 78, 13 );
			lbDataBases.TabIndex = 1;
			lbDataBases.Text = "База данных :";

			dbsList.FormattingEnabled = true;
			dbsList.Location = new System.Drawing.Point( 120, 49 );
			dbsList.Name = "dbsList";
			dbsList.Size = new System.Drawing.Size( 120, 21 );
			dbsList.TabIndex = 0;

			checkRemember.AutoSize = true;
			checkRemember.Checked = true;
			checkRemember.CheckState = CheckState.Checked;
			checkRemember.Location = new System.Drawing.Point( 150, 133 );
			checkRemember.Name = "checkRemember";
			checkRemember.Size = new System.Drawing.Size( 88, 17 );
			checkRemember.TabIndex = 33;
			checkRemember.Text = "Запомнить?";
			checkRemember.UseVisualStyleBackColor = true;

			tbHost.FormattingEnabled = true;
			tbHost.Location = new System.Drawing.Point( 120, 82 );
			tbHost.Name = "tbHost";
			tbHost.Size = new System.Drawing.Size( 120, 21 );
			tbHost.TabIndex = 32;
			tbHost.Text = "localhost";
			tbHost.SelectedIndexChanged += tbHost_SelectedIndexChanged;
			tbHost.TextChanged += tbLogin_TextChanged;

			dbFiledsNotice.AutoSize = true;
			dbFiledsNotice.Location = new System.Drawing.Point( 0, 0 );
			dbFiledsNotice.Name = "dbFiledsNotice";
			dbFiledsNotice.Size = new System.Drawing.Size( 246, 26 );
			dbFiledsNotice.TabIndex = 25;
			dbFiledsNotice.Text = "Введите удаленный адрес, порт сервера базы,\r\nа так же данные авторизации(логин и пароль).";

			tbPass.Location = new System.Drawing.Point( 120, 58 );
			tbPass.Name = "tbPass";
			tbPass.Size = new System.Drawing.Size( 120, 20 );
			tbPass.TabIndex = 16;
			tbPass.Text = "postgres";
			tbPass.TextChanged += tbLogin_TextChanged;

			tbLogin.Location = new System.Drawing.Point( 120, 34 );
			tbLogin.Name = "tbLogin";
			tbLogin.Size = new System.Drawing.Size( 120, 20 );
			tbLogin.TabIndex = 15;
			tbLogin.Text = "postgres";
			tbLogin.TextChanged += tbLogin_TextChanged;

			tbPort.Location = new System.Drawing.Point( 120, 107 );
			tbPort.Maximum = new decimal( new int[] { 32000, 0, 0, 0 } );
			tbPort.Minimum = new decimal( new int[] { 500, 0, 0, 0 } );
			tbPort.Name = "tbPort";
			tbPort.Size = new System.Drawing.Size( 120, 20 );
			tbPort.TabIndex = 19;
			tbPort.Value = new decimal( new int[] { 5432, 0, 0, 0 } );

			passLabel.AutoSize = true;
			passLabel.Location = new System.Drawing.Point( 0, 61 );
			passLabel.Name = "passLabel";
			passLabel.Size = new System.Drawing.Size( 111, 13 );
			passLabel.TabIndex = 23;
			passLabel.Text = "Пароль PostgreSQL :";

			dbSelectBaseNotice.AutoSize = true;
			dbSelectBaseNotice.Location = new System.Drawing.Point( 0, 0 );
			dbSelectBaseNotice.Name = "dbSelectBaseNotice";
			dbSelectBaseNotice.Size = new System.Drawing.Size( 218, 26 );
			dbSelectBaseNotice.TabIndex = 2;
			dbSelectBaseNotice.Text = "Выберите из списка существующую базу\r\nданных.";

			btnCancel.Location = new System.Drawing.Point( 85, 157 );
			btnCancel.Name = "btnCancel";
			btnCancel.Size = new System.Drawing.Size( 75, 23 );
			btnCancel.TabIndex = 36;
			btnCancel.Text = "Отмена";
			btnCancel.UseVisualStyleBackColor = true;
			btnCancel.Click += btnCancel_Click;

			dbsPanel.Controls.Add( dbSelectBaseNotice );
			dbsPanel.Controls.Add( lbDataBases );
			dbsPanel.Controls.Add( dbsList );
			dbsPanel.Location = new System.Drawing.Point( 0, 0 );
			dbsPanel.Name = "dbsPanel";
			dbsPanel.Size = new System.Drawing.Size( 240, 153 );
			dbsPanel.TabIndex = 38;
			dbsPanel.Visible = false;

			loginLabel.AutoSize = true;
			loginLabel.Location = new System.Drawing.Point( 7, 37 );
			loginLabel.Name = "loginLabel";
			loginLabel.Size = new System.Drawing.Size( 104, 13 );
			loginLabel.TabIndex = 22;
			loginLabel.Text = "Логин PostgreSQL :";

			portLabel.AutoSize = true;
			portLabel.Location = new System.Drawing.Point( 73, 109 );
			portLabel.Name = "portLabel";
			portLabel.Size = new System.Drawing.Size( 38, 13 );
			portLabel.TabIndex = 20;
			portLabel.Text = "Порт :";

			hostLabel.AutoSize = true;
			hostLabel.Location = new System.Drawing.Point( 74, 85 );
			hostLabel.Name = "hostLabel";
			hostLabel.Size = new System.Drawing.Size( 37, 13 );
			hostLabel.TabIndex = 18;
			hostLabel.Text = "Хост :";

			loaderImage.Image = (System.Drawing.Image)resources.GetObject( "loaderImage.Image" );
			loaderImage.Location = new System.Drawing.Point( 54, 156 );
			loaderImage.Name = "loaderImage";
			loaderImage.Size = new System.Drawing.Size( 24, 24 );
			loaderImage.TabIndex = 39;
			loaderImage.TabStop = false;
			loaderImage.Visible = false;

			dbFieldsPanel.Controls.Add( checkRemember );
			dbFieldsPanel.Controls.Add( tbHost );
			dbFieldsPanel.Controls.Add( dbFiledsNotice );
			dbFieldsPanel.Controls.Add( tbPass );
			dbFieldsPanel.Controls.Add( tbLogin );
			dbFieldsPanel.Controls.Add( tbPort );
			dbFieldsPanel.Controls.Add( passLabel );
			dbFieldsPanel.Controls.Add( loginLabel );
			dbFieldsPanel.Controls.Add( portLabel );
			dbFieldsPanel.Controls.Add( hostLabel );
			dbFieldsPanel.Location = new System.Drawing.Point( 0, 0 );
			dbFieldsPanel.Name = "dbFieldsPanel";
			dbFieldsPanel.Size = new System.Drawing.Size( 240, 153 );
			dbFieldsPanel.TabIndex = 35;

			btnNext.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)204 );
			btnNext.Location = new System.Drawing.Point( 166, 157 );
			btnNext.Name = "btnNext";
			btnNext.Size = new System.Drawing.Size( 75, 23 );
			btnNext.TabIndex = 37;
			btnNext.Text = "Далее";
			btnNext.UseVisualStyleBackColor = true;
			btnNext.Click += btnNext_Click;

			AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add( btnPrev );
			Controls.Add( btnCancel );
			Controls.Add( dbsPanel );
			Controls.Add( loaderImage );
			Controls.Add( dbFieldsPanel );
			Controls.Add( btnNext );
			Name = "SelectDatabasePanel";
			Size = new System.Drawing.Size( 240, 180 );
			( (ISupportInitialize)tbPort ).EndInit();
			dbsPanel.ResumeLayout( false );
			dbsPanel.PerformLayout();
			( (ISupportInitialize)loaderImage ).EndInit();
			dbFieldsPanel.ResumeLayout( false );
			dbFieldsPanel.PerformLayout();
			ResumeLayout( false );
		}
	}
}
