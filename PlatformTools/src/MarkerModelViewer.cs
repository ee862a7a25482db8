/*
 * A WinForms user control that shows a device reading model as a two-column tree of names and
 * values in a TreeListView. Each Display overload first checks its inputs and returns an error
 * string if they fail. On success it replaces the column getters and the child and expand
 * delegates on the shared tree view, builds a list of roots with any caller items appended, and
 * passes it to FillTreeView. Current readings are read from the device data on demand and cached
 * per parameter. Archive readings form a three-level tree of archive, parameter and timestamped
 * value rows, and the value rows are built when a parameter node is first expanded.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using BrightIdeasSoftware;
using DeviceWork;
using DeviceWork.CustomTransmitter;
using Item = DeviceWork.TreeModel.Item;
using DummyItem = DeviceWork.DummyTreeModel.DummyItem;

namespace PlatformTools
{
    /// <summary>
    /// Представляет генератор вида объектной модели показаний.
    /// </summary>
    public sealed class MarkerModelViewer : UserControl
    {
        /// <summary>
        /// Failure reasons returned by the Display overloads; each is returned before any delegate
        /// or root on the tree view is changed.
        /// </summary>
        private const string STRING_ERROR_STRUCT = "Отсутствует структура прибора";
        private const string STRING_ERROR_PARAMS = "Нет параметров к отображению";
        private const string STRING_ERROR_DRIVER = "Отсутствует драйвер прибора";

        /// <summary>
        /// Node level in the archive tree. The member values are also image indexes: Archive is 0
        /// ("group"), Param is 1 ("paper") and Value is 2 ("param"), so this order must match the
        /// image list.
        /// </summary>
        private enum ArchiveTreeItem
        {
            Archive,
            Param,
            Value,
        }

        private IContainer components;
        private TreeListView treeMsgView;
        private OLVColumn chTreeMsgParam;
        private OLVColumn chTreeMsgValue;
        private ImageList treeImageList;
        /// <summary>
        /// Formatted current readings, keyed by parameter and filled on first request from the
        /// value column; emptied at each current-data Display.
        /// </summary>
        private readonly Dictionary<MarkerModel.Parameter, object> values;

        /// <summary>
        /// Tree renderer that draws no expansion glyph and moves the image into the space the glyph
        /// would have used.
        /// </summary>
        private sealed class ParameterTreeRenderer : TreeListView.TreeRenderer
        {
            /// <summary>
            /// Intentionally empty. Together with the cancelled Collapsing event, no branch can be
            /// folded.
            /// </summary>
            protected override void DrawExpansionGlyph(System.Drawing.Graphics g, System.Drawing.Rectangle r, bool isExpanded)
            {
            }

            protected override void DrawImageAndText(System.Drawing.Graphics g, System.Drawing.Rectangle r)
            {
                // Shifts the rectangle left and widens it by half an indent level to reuse the
                // glyph area.
                int offset = TreeListView.TreeRenderer.PIXELS_PER_LEVEL / 2;

                // Make room for the image
                r.X -= (offset);
                r.Width += (offset);

                // Draw any image that the delegate may return
                offset = this.DrawImage(g, r, this.GetImageSelector());
                r.X += offset;
                r.Width -= offset;

                this.DrawText(g, r, this.GetText());
            }
        }

        /// <summary>
        /// Инициализирует новый экземпляр <see cref="MarkerModelViewer" />.
        /// </summary>
        public MarkerModelViewer()
        {
            InitializeComponent();
            this.values = new Dictionary<MarkerModel.Parameter, object>();
            // The custom renderer replaces the default one and also turns off tree lines.
            this.treeMsgView.TreeColumnRenderer = new ParameterTreeRenderer() { IsShowLines = false };
        }

        /// <summary>
        /// Получает или задает значение, показывающее использование узкополосного канала передачи при
        /// отображении архивов.
        /// </summary>
        /// <value>
        /// <c>true</c> если используется узкополосный канал передачи; иначе, <c>false</c>. Значение по умолчанию — <c>false</c>.
        /// </value>
        public bool IsNarrowband { get; set; }

        /// <summary>
        /// Sets the roots and expands every branch, using the ChildrenGetter and CanExpandGetter
        /// that Display assigned. Those delegates must be set before this call.
        /// </summary>
        private void FillTreeView(System.Collections.IEnumerable roots)
        {
            this.treeMsgView.Roots = roots;
            this.treeMsgView.ExpandAll();
            
            // Unfreeze in the finally block keeps the view from staying frozen if showing it
            // throws.
            this.treeMsgView.Freeze();
            try
            {
                this.treeMsgView.Visible = true;
            }
            finally
            {
                this.treeMsgView.Unfreeze();
            }
        }

        /// <summary>
        /// Classifies a node by its position. A node whose parent has no parent (a child of
        /// tree.Root) is an archive. A node with Columns set is a value row. Any other node is a
        /// parameter. For example, a parameter node under the daily archive has Parent.Parent equal
        /// to the root, which is not null, and has null Columns, so it is a Param.
        /// </summary>
        private static ArchiveTreeItem GetArchiveTreeItem(DummyTreeModel.DummyItem item)
        {
            if (item.Parent.Parent == null) {
                return ArchiveTreeItem.Archive;
            }

            if (item.Columns != null) {
                return ArchiveTreeItem.Value;
            }

            return ArchiveTreeItem.Param;
        }

        /// <summary>
        /// Cancelling every collapse keeps the fully expanded tree open.
        /// </summary>
        private void treeView_Collapsing(object sender, TreeBranchCollapsingEventArgs e)
        {
            e.Canceled = true;
        }

        private void treeMsgView_Resize(object sender, EventArgs e)
        {
            // Splits the width evenly between the columns after reserving room for a vertical
            // scroll bar. For example, with a width of 729 and a 17-pixel scroll bar, (729 − 17) /
            // 2 gives 356 for each of the two columns.
            int width = (this.treeMsgView.Width - SystemInformation.VerticalScrollBarWidth) / this.treeMsgView.Columns.Count;
            foreach (OLVColumn column in this.treeMsgView.Columns) {
                column.Width = width;
            }
        }

        /// <summary>
        /// Отображает текущие показания прибора соответственно указанной объектной модели.
        /// </summary>
        /// <param name="model">Объектная модель встроенного ПО.</param>
        /// <param name="identify">Представляет идентификационные данные прибора, содержащиеся в поле ИД передаваемого пакета.</param>
        /// <param name="data">Объект, декодирующий поле ИД передаваемого пакета.</param>
        /// <param name="extendedItems">
        /// Последовательность точек расширени при отображении объектной модели встроенного ПО. Объекты последовательности
        /// отображаются в конце первого уровня.
        /// </param>
        /// <returns>
        /// null, если отображение успешно выполнено; иначе — причина ошибки.
        /// </returns>
        public string Display(MarkerModel model, IDeviceIdentify identify, IDeviceMarker data, IEnumerable<DummyItem> extendedItems = null)
        {
            // The version depends on IsNarrowband. A null result or a version with no children
            // ends the call with an error.
            MarkerModel.Version schema = model.SelectVersion(identify, this.IsNarrowband);
            if (schema == null) {
                return STRING_ERROR_STRUCT;
            }
            else if (schema.Childs.Count <= 0) {
                return STRING_ERROR_PARAMS;
            }

            // These delegates are reassigned on every call, so the most recent Display decides how
            // all nodes are drawn.
            this.chTreeMsgParam.AspectGetter = delegate(object x)
            {
                MarkerModel.NamedItem item = x as MarkerModel.NamedItem;
                if (item == null) {
                    return x.ToString();
                }

                return item.Name;
            };

            // Archive-style items get their level image, groups get image 0, and any other node
            // gets image 2.
            this.chTreeMsgParam.ImageGetter = delegate(object x)
            {
                DummyItem item = x as DummyItem;
                if (item != null) {
                    return (int) GetArchiveTreeItem(item);
                }

                return (x is MarkerModel.Group ? 0 : 2);
            };

            // Clearing the cache before the new getter is set stops readings from earlier data
            // from showing.
            this.values.Clear();
            this.chTreeMsgValue.AspectGetter = delegate(object x)
            {
                MarkerModel.Parameter item = x as MarkerModel.Parameter;
                if (item == null) {
                    DummyItem dummy = x as DummyItem;
                    if (dummy == null || GetArchiveTreeItem(dummy) != ArchiveTreeItem.Value) {
                        return null;
                    }

                    // Value rows from the extended items show their first column.
                    return dummy.Columns.First();
                }

                // Each parameter is read from data once per Display; later repaints reuse the cached string.
                if (!this.values.ContainsKey(item)) {
                    this.values.Add(item, DeviceMarkerExtension.ReadData(data, item.Index).ToString());
                }

                return values[item];
            };

            // Casts to Item, so every root, including the extended items, must derive from Item.
            this.treeMsgView.CanExpandGetter = delegate(object x)
            {
                return ((Item) x).Childs.Count > 0;
            };

            this.treeMsgView.ChildrenGetter = delegate(object x)
            {
                List<Item> childs = new List<Item>();
                Item item = x as Item;
                if (item != null) {
                    childs.AddRange(item.Childs);
                }

                return childs;
            };

            var roots = new List<Item>();
            roots.AddRange(schema.Childs);
            if (extendedItems != null) {
                roots.AddRange(extendedItems);
            }

            this.FillTreeView(roots);

            return null;
        }

        /// <summary>
        /// Отображает архивы прибора соответственно указанной объектной модели.
        /// </summary>
        /// <param name="model">Объектная модель встроенного ПО.</param>
        /// <param name="identify">Объект, декодирующий идентификационные данные прибора, содержащиеся в поле ИД передаваемого пакета.</param>
        /// <param name="data">Архивные данные прибора.</param>
        /// <param name="extendedItems">
        /// Последовательность точек расширени при отображении объектной модели встроенного ПО. Объекты последовательности
        /// отображаются в конце первого уровня.
        /// </param>
        /// <returns>
        /// null, если отображение успешно выполнено; иначе — причина ошибки.
        /// </returns>
        public string Display(MarkerModel model, IDeviceIdentify identify, IEnumerable<IDeviceMarker> data, IEnumerable<DummyItem> extendedItems = null)
        {
            // Получить драйвер прибора.
            MarkerPrototype proto = identify.GetMarkerPrototype();
            if (proto == null) {
                return STRING_ERROR_DRIVER;
            }

            // Archive fields are keyed by archive type. Each entry pairs a parameter with a
            // sequence of field prototypes.
            var fields = proto.ArchiveFields;
            if (fields.Count <= 0) {
                return STRING_ERROR_PARAMS;
            }

            MarkerModel.Version schema = model.SelectVersion(identify, this.IsNarrowband);
            if (schema == null) {
                return STRING_ERROR_STRUCT;
            }

            DummyTreeModel tree = new DummyTreeModel();
            // Setting Parent is what places each node in tree.Root.Childs, and those children
            // become the roots below.
            foreach (var type in fields.Keys) {
                DummyItem item = new DummyItem() { Parent = tree.Root, Tag = type };
                // Only types 1 to 3 are known. Any other key throws before the view is changed.
                switch (type)
                {
                    case 1: item.Name = "Часовые показания"; break;
                    case 2: item.Name = "Суточные показания"; break;
                    case 3: item.Name = "Месячные показания"; break;
                    default:
                        throw new InvalidOperationException("type");
                }

                foreach (var pair in fields[type])
                {
                    // The first prototype of the group locates the schema parameter that supplies
                    // the node's name.
                    DataFieldPrototype field = pair.Value.First();
                    int index = proto.IndexOf(field);
                    if (index >= 0)
                    {
                        // The delegate matches only a Parameter whose Index equals the prototype's
                        // index.
                        MarkerModel.Parameter param = schema.Visit(delegate(Item x)
                        {
                            MarkerModel.Parameter meta = x as MarkerModel.Parameter;
                            if (meta == null || meta.Index != index) {
                                return null;
                            }

                            return meta;
                        }) as MarkerModel.Parameter;

                        // A field with no matching schema parameter gets no node, so its archive
                        // node may end up with no children.
                        if (param != null)
                        {
                            DummyItem column = new DummyItem() { Parent = item, Name = param.Name };
                            // Stores the indexes of all prototypes in the group. Rows are later
                            // read from every one of them.
                            column.Tag = pair.Value.Select(x => proto.IndexOf(x)).ToArray();
                        }
                    }
                }
            }

            // Returns the node itself, so the cell text comes from the node's ToString.
            this.chTreeMsgParam.AspectGetter = delegate(object x)
            {
                return x;
            };

            this.chTreeMsgParam.ImageGetter = delegate(object x)
            {
                // Every root here is a DummyItem, since extendedItems is typed as such.
                return (int)GetArchiveTreeItem((DummyItem)x);
            };

            this.chTreeMsgValue.AspectGetter = delegate(object x)
            {
                DummyItem item = (DummyItem) x;
                if (item.Columns == null) {
                    return null;
                }

                return item.Columns.First();
            };

            this.treeMsgView.CanExpandGetter = delegate(object x)
            {
                // Value rows are leaves. Archive and parameter nodes can always be expanded.
                return (GetArchiveTreeItem((DummyItem)x) != ArchiveTreeItem.Value);
            };

            this.treeMsgView.ChildrenGetter = delegate(object x)
            {
                List<Item> childs = new List<Item>();
                DummyItem item = (DummyItem) x;
                switch (GetArchiveTreeItem(item))
                {
                    case ArchiveTreeItem.Archive: {
                        childs.AddRange(item.Childs);
                        break;
                    }

                    case ArchiveTreeItem.Param: {
                        // Rows are built only while the node has no children, so later calls reuse
                        // them. A parameter with no data stays empty and is read again on each
                        // call.
                        if (item.Childs.Count <= 0) {
                            List<ParametrValue> values = new List<ParametrValue>();
                            // Merges readings from every index across all records and sorts them
                            // oldest first. For example, indexes {4, 7} give one combined,
                            // time-ordered list.
                            foreach (int index in (int[]) item.Tag) {
                                values.AddRange(DeviceMarkerExtension.ReadData(data, index));
                            }

                            values.Sort((a, b) => a.Time.CompareTo(b.Time));
                            foreach (ParametrValue value in values) {
                                // A non-null Columns array is what marks this row as a Value for
                                // GetArchiveTreeItem.
                                var row = new DummyItem() { Name = value.Time.ToString(), Columns = new object[] { value } };
                                row.Parent = item;
                            }
                        }

                        childs.AddRange(item.Childs);
                        break;
                    }
                }

                return childs;
            };

            var roots = new List<Item>();
            roots.AddRange(tree.Root.Childs);
            if (extendedItems != null) {
                roots.AddRange(extendedItems);
            }

            this.FillTreeView(roots);

            return null;
        }

        /// <summary>
        /// Освобождает неуправляемые и управляемые ресурсы, используемые <see cref="MarkerModelViewer" />.
        /// </summary>
        /// <param name="disposing">
        /// <b>true</b> для освобождения управляемых и неуправляемых ресурсов;
        /// <b>false</b> для освобождения только неуправляемых ресурсов.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the container that owns the image list.
            if (disposing && (components != null)) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the tree view, its two columns, and the image list whose positions 0 to 2 the
        /// image getters return. It also connects the Collapsing and Resize handlers.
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
    }
}
