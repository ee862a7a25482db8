namespace PlatformTools.ext
{
    partial class SelectDatabasePanel
    {
        /// <summary> 
        /// Требуется переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором компонентов

        /// <summary> 
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            global::System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectDatabasePanel));
            this.btnPrev = new global::System.Windows.Forms.Button();
            this.lbDataBases = new global::System.Windows.Forms.Label();
            this.dbsList = new global::System.Windows.Forms.ComboBox();
            this.checkRemember = new global::System.Windows.Forms.CheckBox();
            this.tbHost = new global::System.Windows.Forms.ComboBox();
            this.dbFiledsNotice = new global::System.Windows.Forms.Label();
            this.tbPass = new global::System.Windows.Forms.TextBox();
            this.tbLogin = new global::System.Windows.Forms.TextBox();
            this.tbPort = new global::System.Windows.Forms.NumericUpDown();
            this.passLabel = new global::System.Windows.Forms.Label();
            this.dbSelectBaseNotice = new global::System.Windows.Forms.Label();
            this.btnCancel = new global::System.Windows.Forms.Button();
            this.dbsPanel = new global::System.Windows.Forms.Panel();
            this.loginLabel = new global::System.Windows.Forms.Label();
            this.portLabel = new global::System.Windows.Forms.Label();
            this.hostLabel = new global::System.Windows.Forms.Label();
            this.loaderImage = new global::System.Windows.Forms.PictureBox();
            this.dbFieldsPanel = new global::System.Windows.Forms.Panel();
            this.btnNext = new global::System.Windows.Forms.Button();
            ((global::System.ComponentModel.ISupportInitialize)(this.tbPort)).BeginInit();
            this.dbsPanel.SuspendLayout();
            ((global::System.ComponentModel.ISupportInitialize)(this.loaderImage)).BeginInit();
            this.dbFieldsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnPrev
            // 
            this.btnPrev.Location = new System.Drawing.Point(85, 157);
            this.btnPrev.Name = "btnPrev";
            this.btnPrev.Size = new System.Drawing.Size(75, 23);
            this.btnPrev.TabIndex = 40;
            this.btnPrev.Text = "Назад";
            this.btnPrev.UseVisualStyleBackColor = true;
            this.btnPrev.Visible = false;
            this.btnPrev.Click += new System.EventHandler(this.btnPrev_Click);
            // 
            // lbDataBases
            // 
            this.lbDataBases.AutoSize = true;
            this.lbDataBases.Location = new System.Drawing.Point(33, 53);
            this.lbDataBases.Name = "lbDataBases";
            this.lbDataBases.Size = new System.Drawing.Size(78, 13);
            this.lbDataBases.TabIndex = 1;
            this.lbDataBases.Text = "База данных :";
            // 
            // dbsList
            // 
            this.dbsList.FormattingEnabled = true;
            this.dbsList.Location = new System.Drawing.Point(120, 49);
            this.dbsList.Name = "dbsList";
            this.dbsList.Size = new System.Drawing.Size(120, 21);
            this.dbsList.TabIndex = 0;
            // 
            // checkRemember
            // 
            this.checkRemember.AutoSize = true;
            this.checkRemember.Checked = true;
            this.checkRemember.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkRemember.Location = new System.Drawing.Point(150, 133);
            this.checkRemember.Name = "checkRemember";
            this.checkRemember.Size = new System.Drawing.Size(88, 17);
            this.checkRemember.TabIndex = 33;
            this.checkRemember.Text = "Запомнить?";
            this.checkRemember.UseVisualStyleBackColor = true;
            // 
            // tbHost
            // 
            this.tbHost.FormattingEnabled = true;
            this.tbHost.Location = new System.Drawing.Point(120, 82);
            this.tbHost.Name = "tbHost";
            this.tbHost.Size = new System.Drawing.Size(120, 21);
            this.tbHost.TabIndex = 32;
            this.tbHost.Text = "localhost";
            this.tbHost.SelectedIndexChanged += new System.EventHandler(this.tbHost_SelectedIndexChanged);
            this.tbHost.TextChanged += new System.EventHandler(this.tbLogin_TextChanged);
            // 
            // dbFiledsNotice
            // 
            this.dbFiledsNotice.AutoSize = true;
            this.dbFiledsNotice.Location = new System.Drawing.Point(0, 0);
            this.dbFiledsNotice.Name = "dbFiledsNotice";
            this.dbFiledsNotice.Size = new System.Drawing.Size(246, 26);
            this.dbFiledsNotice.TabIndex = 25;
            this.dbFiledsNotice.Text = "Введите удаленный адрес, порт сервера базы,\r\nа так же данные авторизации(логин и " +
    "пароль).";
            // 
            // tbPass
            // 
            this.tbPass.Location = new System.Drawing.Point(120, 58);
            this.tbPass.Name = "tbPass";
            this.tbPass.Size = new System.Drawing.Size(120, 20);
            this.tbPass.TabIndex = 16;
            this.tbPass.Text = "postgres";
            this.tbPass.TextChanged += new System.EventHandler(this.tbLogin_TextChanged);
            // 
            // tbLogin
            // 
            this.tbLogin.Location = new System.Drawing.Point(120, 34);
            this.tbLogin.Name = "tbLogin";
            this.tbLogin.Size = new System.Drawing.Size(120, 20);
            this.tbLogin.TabIndex = 15;
            this.tbLogin.Text = "postgres";
            this.tbLogin.TextChanged += new System.EventHandler(this.tbLogin_TextChanged);
            // 
            // tbPort
            // 
            this.tbPort.Location = new System.Drawing.Point(120, 107);
            this.tbPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.tbPort.Minimum = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.tbPort.Name = "tbPort";
            this.tbPort.Size = new System.Drawing.Size(120, 20);
            this.tbPort.TabIndex = 19;
            this.tbPort.Value = new decimal(new int[] {
            5432,
            0,
            0,
            0});
            // 
            // passLabel
            // 
            this.passLabel.AutoSize = true;
            this.passLabel.Location = new System.Drawing.Point(0, 61);
            this.passLabel.Name = "passLabel";
            this.passLabel.Size = new System.Drawing.Size(111, 13);
            this.passLabel.TabIndex = 23;
            this.passLabel.Text = "Пароль PostgreSQL :";
            // 
            // dbSelectBaseNotice
            // 
            this.dbSelectBaseNotice.AutoSize = true;
            this.dbSelectBaseNotice.Location = new System.Drawing.Point(0, 0);
            this.dbSelectBaseNotice.Name = "dbSelectBaseNotice";
            this.dbSelectBaseNotice.Size = new System.Drawing.Size(218, 26);
            this.dbSelectBaseNotice.TabIndex = 2;
            this.dbSelectBaseNotice.Text = "Выберите из списка существующую базу\r\nданных.";
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(85, 157);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 36;
            this.btnCancel.Text = "Отмена";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // dbsPanel
            // 
            this.dbsPanel.Controls.Add(this.dbSelectBaseNotice);
            this.dbsPanel.Controls.Add(this.lbDataBases);
            this.dbsPanel.Controls.Add(this.dbsList);
            this.dbsPanel.Location = new System.Drawing.Point(0, 0);
            this.dbsPanel.Name = "dbsPanel";
            this.dbsPanel.Size = new System.Drawing.Size(240, 153);
            this.dbsPanel.TabIndex = 38;
            this.dbsPanel.Visible = false;
            // 
            // loginLabel
            // 
            this.loginLabel.AutoSize = true;
            this.loginLabel.Location = new System.Drawing.Point(7, 37);
            this.loginLabel.Name = "loginLabel";
            this.loginLabel.Size = new System.Drawing.Size(104, 13);
            this.loginLabel.TabIndex = 22;
            this.loginLabel.Text = "Логин PostgreSQL :";
            // 
            // portLabel
            // 
            this.portLabel.AutoSize = true;
            this.portLabel.Location = new System.Drawing.Point(73, 109);
            this.portLabel.Name = "portLabel";
            this.portLabel.Size = new System.Drawing.Size(38, 13);
            this.portLabel.TabIndex = 20;
            this.portLabel.Text = "Порт :";
            // 
            // hostLabel
            // 
            this.hostLabel.AutoSize = true;
            this.hostLabel.Location = new System.Drawing.Point(74, 85);
            this.hostLabel.Name = "hostLabel";
            this.hostLabel.Size = new System.Drawing.Size(37, 13);
            this.hostLabel.TabIndex = 18;
            this.hostLabel.Text = "Хост :";
            // 
            // loaderImage
            // 
            this.loaderImage.Image = ((System.Drawing.Image)(resources.GetObject("loaderImage.Image")));
            this.loaderImage.Location = new System.Drawing.Point(54, 156);
            this.loaderImage.Name = "loaderImage";
            this.loaderImage.Size = new System.Drawing.Size(24, 24);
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
            this.dbFieldsPanel.Location = new System.Drawing.Point(0, 0);
            this.dbFieldsPanel.Name = "dbFieldsPanel";
            this.dbFieldsPanel.Size = new System.Drawing.Size(240, 153);
            this.dbFieldsPanel.TabIndex = 35;
            // 
            // btnNext
            // 
            this.btnNext.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btnNext.Location = new System.Drawing.Point(166, 157);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(75, 23);
            this.btnNext.TabIndex = 37;
            this.btnNext.Text = "Далее";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // SelectDatabasePanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnPrev);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.dbsPanel);
            this.Controls.Add(this.loaderImage);
            this.Controls.Add(this.dbFieldsPanel);
            this.Controls.Add(this.btnNext);
            this.Name = "SelectDatabasePanel";
            this.Size = new global::System.Drawing.Size(240, 180);
            ((global::System.ComponentModel.ISupportInitialize)(this.tbPort)).EndInit();
            this.dbsPanel.ResumeLayout(false);
            this.dbsPanel.PerformLayout();
            ((global::System.ComponentModel.ISupportInitialize)(this.loaderImage)).EndInit();
            this.dbFieldsPanel.ResumeLayout(false);
            this.dbFieldsPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private global::System.Windows.Forms.Button btnPrev;
        private global::System.Windows.Forms.Label lbDataBases;
        private global::System.Windows.Forms.ComboBox dbsList;
        private global::System.Windows.Forms.CheckBox checkRemember;
        private global::System.Windows.Forms.ComboBox tbHost;
        private global::System.Windows.Forms.Label dbFiledsNotice;
        private global::System.Windows.Forms.TextBox tbPass;
        private global::System.Windows.Forms.TextBox tbLogin;
        private global::System.Windows.Forms.NumericUpDown tbPort;
        private global::System.Windows.Forms.Label passLabel;
        private global::System.Windows.Forms.Label dbSelectBaseNotice;
        private global::System.Windows.Forms.Button btnCancel;
        private global::System.Windows.Forms.Panel dbsPanel;
        private global::System.Windows.Forms.Label loginLabel;
        private global::System.Windows.Forms.Label portLabel;
        private global::System.Windows.Forms.Label hostLabel;
        private global::System.Windows.Forms.PictureBox loaderImage;
        private global::System.Windows.Forms.Panel dbFieldsPanel;
        private global::System.Windows.Forms.Button btnNext;
    }
}
