namespace PlatformTools.ext 
{
    partial class ExternalExecuteForm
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

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary>
        /// Требуемый метод для поддержки конструктора— не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExternalExecuteForm));
            this.carrierPanel = new System.Windows.Forms.Panel();
            this.timeLabel = new System.Windows.Forms.Label();
            this.pathLabel = new System.Windows.Forms.Label();
            this.waitImage = new System.Windows.Forms.PictureBox();
            this.cancelButton = new System.Windows.Forms.Button();
            this.refreshTimeTimer = new System.Windows.Forms.Timer(this.components);
            this.carrierPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.waitImage)).BeginInit();
            this.SuspendLayout();
            // 
            // carrierPanel
            // 
            this.carrierPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.carrierPanel.Controls.Add(this.timeLabel);
            this.carrierPanel.Controls.Add(this.pathLabel);
            this.carrierPanel.Controls.Add(this.waitImage);
            this.carrierPanel.Location = new System.Drawing.Point(12, 12);
            this.carrierPanel.Name = "carrierPanel";
            this.carrierPanel.Size = new System.Drawing.Size(308, 34);
            this.carrierPanel.TabIndex = 2;
            // 
            // timeLabel
            // 
            this.timeLabel.AutoSize = true;
            this.timeLabel.Location = new System.Drawing.Point(33, 15);
            this.timeLabel.Name = "timeLabel";
            this.timeLabel.Size = new System.Drawing.Size(142, 13);
            this.timeLabel.TabIndex = 4;
            this.timeLabel.Text = "Прошло времени: 00:00:00";
            // 
            // pathLabel
            // 
            this.pathLabel.AutoSize = true;
            this.pathLabel.Location = new System.Drawing.Point(33, 2);
            this.pathLabel.Name = "pathLabel";
            this.pathLabel.Size = new System.Drawing.Size(37, 13);
            this.pathLabel.TabIndex = 3;
            this.pathLabel.Text = "Путь: ";
            // 
            // waitImage
            // 
            this.waitImage.Image = ((System.Drawing.Image)(resources.GetObject("waitImage.Image")));
            this.waitImage.InitialImage = null;
            this.waitImage.Location = new System.Drawing.Point(3, 3);
            this.waitImage.Name = "waitImage";
            this.waitImage.Size = new System.Drawing.Size(24, 24);
            this.waitImage.TabIndex = 2;
            this.waitImage.TabStop = false;
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(109, 60);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(117, 26);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "Остановить";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // refreshTimeTimer
            // 
            this.refreshTimeTimer.Interval = 1000;
            this.refreshTimeTimer.Tick += new System.EventHandler(this.refreshTimeTimer_Tick);
            // 
            // ExternalExecuteForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(330, 98);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.carrierPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "ExternalExecuteForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Выполнение внешней программы";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ExternalExecuteForm_FormClosed);
            this.Shown += new System.EventHandler(this.ExternalExecuteForm_Shown);
            this.carrierPanel.ResumeLayout(false);
            this.carrierPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.waitImage)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Panel carrierPanel;
        private System.Windows.Forms.Label pathLabel;
        private System.Windows.Forms.PictureBox waitImage;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Timer refreshTimeTimer;
        private System.Windows.Forms.Label timeLabel;
    }
}
