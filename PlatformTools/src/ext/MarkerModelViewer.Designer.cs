namespace PlatformTools.ext
{
    partial class MarkerModelViewer
    {
        /// <summary>
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MarkerModelViewer));
            this.treeImageList = new System.Windows.Forms.ImageList(this.components);
            this.treeMsgView = new BrightIdeasSoftware.TreeListView();
            this.chTreeMsgParam = new BrightIdeasSoftware.OLVColumn();
            this.chTreeMsgValue = new BrightIdeasSoftware.OLVColumn();
            ((System.ComponentModel.ISupportInitialize)(this.treeMsgView)).BeginInit();
            this.SuspendLayout();
            // 
            // treeImageList
            // 
            this.treeImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("treeImageList.ImageStream")));
            this.treeImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.treeImageList.Images.SetKeyName(0, "group");
            this.treeImageList.Images.SetKeyName(1, "paper");
            this.treeImageList.Images.SetKeyName(2, "param");
            // 
            // treeMsgView
            // 
            this.treeMsgView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.treeMsgView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chTreeMsgParam,
            this.chTreeMsgValue});
            this.treeMsgView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeMsgView.FullRowSelect = true;
            this.treeMsgView.GridLines = true;
            this.treeMsgView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.treeMsgView.HeaderUsesThemes = true;
            this.treeMsgView.HighlightBackgroundColor = System.Drawing.Color.Transparent;
            this.treeMsgView.HighlightForegroundColor = System.Drawing.Color.Transparent;
            this.treeMsgView.Location = new System.Drawing.Point(0, 0);
            this.treeMsgView.MultiSelect = false;
            this.treeMsgView.Name = "treeMsgView";
            this.treeMsgView.OwnerDraw = true;
            this.treeMsgView.ShowGroups = false;
            this.treeMsgView.ShowSortIndicators = false;
            this.treeMsgView.Size = new System.Drawing.Size(729, 462);
            this.treeMsgView.SmallImageList = this.treeImageList;
            this.treeMsgView.TabIndex = 5;
            this.treeMsgView.UseCompatibleStateImageBehavior = false;
            this.treeMsgView.UseExplorerTheme = true;
            this.treeMsgView.UseTranslucentSelection = true;
            this.treeMsgView.View = System.Windows.Forms.View.Details;
            this.treeMsgView.VirtualMode = true;
            this.treeMsgView.Collapsing += new System.EventHandler<BrightIdeasSoftware.TreeBranchCollapsingEventArgs>(this.treeView_Collapsing);
            this.treeMsgView.Resize += new System.EventHandler(this.treeMsgView_Resize);
            // 
            // chTreeMsgParam
            // 
            this.chTreeMsgParam.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.chTreeMsgParam.IsEditable = false;
            this.chTreeMsgParam.Sortable = false;
            this.chTreeMsgParam.Text = "Параметр";
            this.chTreeMsgParam.Width = 302;
            // 
            // chTreeMsgValue
            // 
            this.chTreeMsgValue.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.chTreeMsgValue.IsEditable = false;
            this.chTreeMsgValue.Sortable = false;
            this.chTreeMsgValue.Text = "Показание";
            this.chTreeMsgValue.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.chTreeMsgValue.Width = 120;
            // 
            // MarkerModelViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.treeMsgView);
            this.Name = "MarkerModelViewer";
            this.Size = new System.Drawing.Size(729, 462);
            ((System.ComponentModel.ISupportInitialize)(this.treeMsgView)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private BrightIdeasSoftware.TreeListView treeMsgView;
        private BrightIdeasSoftware.OLVColumn chTreeMsgParam;
        private BrightIdeasSoftware.OLVColumn chTreeMsgValue;
        private System.Windows.Forms.ImageList treeImageList;
}
}
