namespace PlatformTools.ext
{
    partial class MarkerModelEditor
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
            // components owns treeMenu and treeImageList because both were created with it, so
            // disposing it releases them.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Controls in the Controls collection are disposed by the base class.
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором компонентов

        /// <summary>
        /// Обязательный метод для поддержки конструктора - не изменяйте
        /// содержимое данного метода при помощи редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MarkerModelEditor));
            this.treeView = new BrightIdeasSoftware.TreeListView();
            this.chTreeMain = new BrightIdeasSoftware.OLVColumn();
            this.treeMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.cmAddDevice = new System.Windows.Forms.ToolStripMenuItem();
            this.cmAddVersion = new System.Windows.Forms.ToolStripMenuItem();
            this.cmAddGroup = new System.Windows.Forms.ToolStripMenuItem();
            this.cmAddParam = new System.Windows.Forms.ToolStripMenuItem();
            this.cmRemoveItem = new System.Windows.Forms.ToolStripMenuItem();
            this.treeImageList = new System.Windows.Forms.ImageList(this.components);
            this.vertSplitter = new ExtSplitter();
            this.itemPropertyGrid = new System.Windows.Forms.PropertyGrid();
            ((System.ComponentModel.ISupportInitialize)(this.treeView)).BeginInit();
            this.treeMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeView
            // 
            this.treeView.AllColumns.Add(this.chTreeMain);
            this.treeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.treeView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chTreeMain});
            this.treeView.ContextMenuStrip = this.treeMenu;
            this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView.FullRowSelect = true;
            this.treeView.GridLines = true;
            this.treeView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.treeView.HighlightBackgroundColor = System.Drawing.Color.Transparent;
            this.treeView.HighlightForegroundColor = System.Drawing.Color.Transparent;
            this.treeView.Location = new System.Drawing.Point(0, 0);
            this.treeView.MultiSelect = false;
            this.treeView.Name = "treeView";
            this.treeView.OwnerDraw = true;
            this.treeView.ShowGroups = false;
            this.treeView.Size = new System.Drawing.Size(334, 357);
            this.treeView.SmallImageList = this.treeImageList;
            this.treeView.TabIndex = 9;
            this.treeView.UseCompatibleStateImageBehavior = false;
            this.treeView.UseExplorerTheme = true;
            this.treeView.UseTranslucentSelection = true;
            this.treeView.View = System.Windows.Forms.View.Details;
            this.treeView.VirtualMode = true;
            this.treeView.SelectedIndexChanged += new System.EventHandler(this.treeView_SelectionChanged);
            // 
            // chTreeMain
            // 
            this.chTreeMain.FillsFreeSpace = true;
            this.chTreeMain.Sortable = false;
            this.chTreeMain.Text = "";
            this.chTreeMain.Width = 0;
            // 
            // treeMenu
            // 
            this.treeMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmAddDevice,
            this.cmAddVersion,
            this.cmAddGroup,
            this.cmAddParam,
            this.cmRemoveItem});
            this.treeMenu.Name = "treeMenu";
            this.treeMenu.Size = new System.Drawing.Size(183, 136);
            this.treeMenu.Opening += new System.ComponentModel.CancelEventHandler(this.treeMenu_Opening);
            // 
            // cmAddDevice
            // 
            this.cmAddDevice.Image = ((System.Drawing.Image)(resources.GetObject("cmAddDevice.Image")));
            this.cmAddDevice.Name = "cmAddDevice";
            this.cmAddDevice.Size = new System.Drawing.Size(182, 22);
            this.cmAddDevice.Text = "Добавить прибор";
            this.cmAddDevice.Click += new System.EventHandler(this.TreeContextMenu_Click);
            // 
            // cmAddVersion
            // 
            this.cmAddVersion.Image = ((System.Drawing.Image)(resources.GetObject("cmAddVersion.Image")));
            this.cmAddVersion.Name = "cmAddVersion";
            this.cmAddVersion.Size = new System.Drawing.Size(182, 22);
            this.cmAddVersion.Text = "Добавить версию";
            this.cmAddVersion.Click += new System.EventHandler(this.TreeContextMenu_Click);
            // 
            // cmAddGroup
            // 
            this.cmAddGroup.Image = ((System.Drawing.Image)(resources.GetObject("cmAddGroup.Image")));
            this.cmAddGroup.Name = "cmAddGroup";
            this.cmAddGroup.Size = new System.Drawing.Size(182, 22);
            this.cmAddGroup.Text = "Добавить группу";
            this.cmAddGroup.Click += new System.EventHandler(this.TreeContextMenu_Click);
            // 
            // cmAddParam
            // 
            this.cmAddParam.Image = ((System.Drawing.Image)(resources.GetObject("cmAddParam.Image")));
            this.cmAddParam.Name = "cmAddParam";
            this.cmAddParam.Size = new System.Drawing.Size(182, 22);
            this.cmAddParam.Text = "Добавить параметр";
            this.cmAddParam.Click += new System.EventHandler(this.TreeContextMenu_Click);
            // 
            // cmRemoveItem
            // 
            this.cmRemoveItem.Image = ((System.Drawing.Image)(resources.GetObject("cmRemoveItem.Image")));
            this.cmRemoveItem.Name = "cmRemoveItem";
            this.cmRemoveItem.Size = new System.Drawing.Size(182, 22);
            this.cmRemoveItem.Text = "Удалить";
            this.cmRemoveItem.Click += new System.EventHandler(this.TreeContextMenu_Click);
            // 
            // treeImageList
            // 
            this.treeImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("treeImageList.ImageStream")));
            this.treeImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.treeImageList.Images.SetKeyName(0, "device");
            this.treeImageList.Images.SetKeyName(1, "paper");
            this.treeImageList.Images.SetKeyName(2, "group");
            this.treeImageList.Images.SetKeyName(3, "param");
            this.treeImageList.Images.SetKeyName(4, "wideband");
            this.treeImageList.Images.SetKeyName(5, "narrowband");
            // 
            // vertSplitter
            // 
            this.vertSplitter.BackColor = System.Drawing.SystemColors.ControlDark;
            this.vertSplitter.Dock = System.Windows.Forms.DockStyle.Right;
            this.vertSplitter.FillAlpha = 0;
            this.vertSplitter.Location = new System.Drawing.Point(334, 0);
            this.vertSplitter.MainColor = System.Drawing.SystemColors.Control;
            this.vertSplitter.Name = "vertSplitter";
            this.vertSplitter.Size = new System.Drawing.Size(5, 357);
            this.vertSplitter.TabIndex = 11;
            this.vertSplitter.TabStop = false;
            // 
            // itemPropertyGrid
            // 
            this.itemPropertyGrid.Dock = System.Windows.Forms.DockStyle.Right;
            this.itemPropertyGrid.HelpVisible = false;
            this.itemPropertyGrid.Location = new System.Drawing.Point(339, 0);
            this.itemPropertyGrid.Name = "itemPropertyGrid";
            this.itemPropertyGrid.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
            this.itemPropertyGrid.Size = new System.Drawing.Size(251, 357);
            this.itemPropertyGrid.TabIndex = 10;
            this.itemPropertyGrid.ToolbarVisible = false;
            this.itemPropertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.itemPropertyGrid_PropertyValueChanged);
            // 
            // DeviceModelPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.treeView);
            this.Controls.Add(this.vertSplitter);
            this.Controls.Add(this.itemPropertyGrid);
            this.Name = "DeviceModelPage";
            this.Size = new System.Drawing.Size(590, 357);
            ((System.ComponentModel.ISupportInitialize)(this.treeView)).EndInit();
            this.treeMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
}
}
