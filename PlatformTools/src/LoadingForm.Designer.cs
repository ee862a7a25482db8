using System.Windows.Forms;
namespace PlatformTools
{
    public partial class LoadingForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel framePanel;
        private System.Windows.Forms.PictureBox loadingImage;
        private System.Windows.Forms.Label noticeLabel;
        private System.Windows.Forms.Label actionLabel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoadingForm));
            this.framePanel = new System.Windows.Forms.Panel();
            this.noticeLabel = new System.Windows.Forms.Label();
            this.actionLabel = new System.Windows.Forms.Label();
            this.loadingImage = new System.Windows.Forms.PictureBox();
            this.framePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.loadingImage)).BeginInit();
            this.SuspendLayout();
            // 
            // framePanel
            // 
            this.framePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.framePanel.Controls.Add(this.noticeLabel);
            this.framePanel.Controls.Add(this.actionLabel);
            this.framePanel.Controls.Add(this.loadingImage);
            this.framePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.framePanel.Location = new System.Drawing.Point(0, 0);
            this.framePanel.Name = "framePanel";
            this.framePanel.Size = new System.Drawing.Size(300, 160);
            this.framePanel.TabIndex = 0;
            // 
            // noticeLabel
            // 
            this.noticeLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.noticeLabel.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.noticeLabel.Location = new System.Drawing.Point(0, 102);
            this.noticeLabel.Name = "noticeLabel";
            this.noticeLabel.Padding = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this.noticeLabel.Size = new System.Drawing.Size(298, 28);
            this.noticeLabel.TabIndex = 0;
            this.noticeLabel.Text = "Пожалуиста, подождите...";
            this.noticeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // actionLabel
            // 
            this.actionLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.actionLabel.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.actionLabel.ForeColor = System.Drawing.SystemColors.Highlight;
            this.actionLabel.Location = new System.Drawing.Point(0, 130);
            this.actionLabel.Name = "actionLabel";
            this.actionLabel.Size = new System.Drawing.Size(298, 28);
            this.actionLabel.TabIndex = 2;
            this.actionLabel.Text = "123";
            this.actionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // loadingImage
            // 
            this.loadingImage.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.loadingImage.Image = ((System.Drawing.Image)(resources.GetObject("loadingImage.Image")));
            this.loadingImage.Location = new System.Drawing.Point(101, 6);
            this.loadingImage.Name = "loadingImage";
            this.loadingImage.Size = new System.Drawing.Size(96, 96);
            this.loadingImage.TabIndex = 1;
            this.loadingImage.TabStop = false;
            // 
            // LoadingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(300, 160);
            this.Controls.Add(this.framePanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "LoadingForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Ожидание";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LoadingForm_FormClosing);
            this.framePanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.loadingImage)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
