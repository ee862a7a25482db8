// Stand-in for ObjectListView's BrightIdeasSoftware.TreeListView (not served by the package
// registry): a virtual, owner-drawn ListView that shows a tree of model objects given by
// delegates. Only the members this library uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public delegate bool CanExpandGetterDelegate(object model);

    public delegate IEnumerable ChildrenGetterDelegate(object model);

    public class TreeBranchCollapsingEventArgs : EventArgs
    {
        public TreeBranchCollapsingEventArgs(object model)
        {
            Model = model;
        }

        public object Model { get; private set; }

        public bool Canceled { get; set; }
    }

    public class TreeListView : ListView, ISupportInitialize
    {
        private sealed class Row
        {
            public object Model;
            public int Level;
        }

        private readonly List<Row> rows = new List<Row>();
        private readonly HashSet<object> expanded = new HashSet<object>();
        private IEnumerable roots;
        private TreeRenderer treeColumnRenderer;

        public TreeListView()
        {
            AllColumns = new List<OLVColumn>();
            TreeColumnRenderer = new TreeRenderer();
            View = View.Details;
            VirtualMode = true;
            OwnerDraw = true;
        }

        public event EventHandler<TreeBranchCollapsingEventArgs> Collapsing;

        public List<OLVColumn> AllColumns { get; private set; }

        /// <summary>
        /// These style settings are only stored in this stub and never read when drawing, whereas
        /// ObjectListView uses them to theme the header, colour the selection and show sort arrows.
        /// </summary>
        public bool HeaderUsesThemes { get; set; }

        public Color HighlightBackgroundColor { get; set; }

        public Color HighlightForegroundColor { get; set; }

        public bool ShowSortIndicators { get; set; }

        public bool UseExplorerTheme { get; set; }

        public bool UseTranslucentSelection { get; set; }

        public CanExpandGetterDelegate CanExpandGetter { get; set; }

        public ChildrenGetterDelegate ChildrenGetter { get; set; }

        /// <summary>
        /// Draws the cells of the first column.
        /// </summary>
        public TreeRenderer TreeColumnRenderer
        {
            get { return treeColumnRenderer; }
            set { treeColumnRenderer = value ?? new TreeRenderer(); }
        }

        /// <summary>
        /// The top-level objects; branches keep their expansion when the roots are set again.
        /// </summary>
        public IEnumerable Roots
        {
            get { return roots; }
            set
            {
                roots = value;
                Rebuild();
            }
        }

        public object SelectedObject
        {
            get { return SelectedIndices.Count > 0 ? rows[SelectedIndices[0]].Model : null; }
            set
            {
                var index = rows.FindIndex(r => r.Model == value);
                SelectedIndices.Clear();
                if (index >= 0)
                {
                    SelectedIndices.Add(index);
                    EnsureVisible(index);
                }
                OnSelectedIndexChanged(EventArgs.Empty);
            }
        }

        public bool CanExpand(object model)
        {
            return CanExpandGetter != null && CanExpandGetter(model);
        }

        public bool IsExpanded(object model)
        {
            return expanded.Contains(model);
        }

        public void Expand(object model)
        {
            if (CanExpand(model) && expanded.Add(model))
                Rebuild();
        }

        public void Collapse(object model)
        {
            if (!expanded.Contains(model))
                return;
            var e = new TreeBranchCollapsingEventArgs(model);
            if (Collapsing != null)
                Collapsing(this, e);
            if (e.Canceled)
                return;
            expanded.Remove(model);
            Rebuild();
        }

        public void ExpandAll()
        {
            if (roots != null)
                foreach (var model in roots)
                    ExpandBranch(model);
            Rebuild();
        }

        private void ExpandBranch(object model)
        {
            if (!CanExpand(model))
                return;
            expanded.Add(model);
            foreach (var child in GetChildren(model))
                ExpandBranch(child);
        }

        public void Freeze()
        {
            BeginUpdate();
        }

        public void Unfreeze()
        {
            EndUpdate();
        }

        /// <summary>
        /// Asks the delegates again for every branch; without preserveState all branches collapse.
        /// </summary>
        public void RebuildAll(bool preserveState)
        {
            if (!preserveState)
                expanded.Clear();
            Rebuild();
        }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
            Rebuild();
        }

        private IEnumerable<object> GetChildren(object model)
        {
            var children = ChildrenGetter == null ? null : ChildrenGetter(model);
            return children == null ? Enumerable.Empty<object>() : children.Cast<object>().ToList();
        }

        private void Rebuild()
        {
            var selected = SelectedIndices.Count > 0 && SelectedIndices[0] < rows.Count ? rows[SelectedIndices[0]].Model : null;
            rows.Clear();
            if (roots != null)
                foreach (var model in roots)
                    AddRow(model, 0);

            SelectedIndices.Clear();
            VirtualListSize = rows.Count;
            var index = rows.FindIndex(r => r.Model == selected);
            if (selected != null && index >= 0)
                SelectedIndices.Add(index);
            FillFreeSpace();
            Invalidate();
        }

        private void AddRow(object model, int level)
        {
            rows.Add(new Row { Model = model, Level = level });
            if (expanded.Contains(model) && CanExpand(model))
                foreach (var child in GetChildren(model))
                    AddRow(child, level + 1);
        }

        private void FillFreeSpace()
        {
            var columns = Columns.OfType<OLVColumn>().ToList();
            var filler = columns.FirstOrDefault(c => c.FillsFreeSpace);
            if (filler == null)
                return;
            var free = ClientSize.Width - columns.Where(c => c != filler).Sum(c => c.Width);
            filler.Width = Math.Max(free, 0);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            FillFreeSpace();
        }

        protected override void OnRetrieveVirtualItem(RetrieveVirtualItemEventArgs e)
        {
            var row = rows[e.ItemIndex];
            var columns = Columns.OfType<OLVColumn>().ToList();
            var item = new ListViewItem(columns.Count > 0 ? columns[0].GetStringValue(row.Model) : row.Model.ToString());
            foreach (var column in columns.Skip(1))
                item.SubItems.Add(column.GetStringValue(row.Model));
            item.IndentCount = row.Level;
            e.Item = item;
            base.OnRetrieveVirtualItem(e);
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
            base.OnDrawColumnHeader(e);
        }

        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            if (SelectedIndices.Contains(e.ItemIndex))
                e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds);
            base.OnDrawItem(e);
        }

        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            var row = rows[e.ItemIndex];
            var column = Columns[e.ColumnIndex] as OLVColumn;
            var selected = SelectedIndices.Contains(e.ItemIndex);
            var color = selected ? SystemColors.HighlightText : ForeColor;
            if (e.ColumnIndex == 0)
            {
                TreeColumnRenderer.Render(e.Graphics, e.Bounds, this, column, row.Model, row.Level, color);
            }
            else
            {
                var flags = TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis;
                if (Columns[e.ColumnIndex].TextAlign == HorizontalAlignment.Right) flags |= TextFormatFlags.Right;
                else if (Columns[e.ColumnIndex].TextAlign == HorizontalAlignment.Center) flags |= TextFormatFlags.HorizontalCenter;
                TextRenderer.DrawText(e.Graphics, column == null ? e.SubItem.Text : column.GetStringValue(row.Model), Font, e.Bounds, color, flags);
            }
            base.OnDrawSubItem(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            var item = GetItemAt(e.X, e.Y);
            if (item != null && Columns.Count > 0)
            {
                var row = rows[item.Index];
                var left = item.Bounds.Left + row.Level * TreeRenderer.PIXELS_PER_LEVEL;
                if (e.X >= left && e.X < left + TreeRenderer.PIXELS_PER_LEVEL && CanExpand(row.Model))
                {
                    if (IsExpanded(row.Model)) Collapse(row.Model);
                    else Expand(row.Model);
                    return;
                }
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Draws a cell of the tree column: indent, expansion glyph, image and text.
        /// </summary>
        public class TreeRenderer
        {
            public static int PIXELS_PER_LEVEL = 17;

            private TreeListView listView;
            private OLVColumn column;
            private object rowObject;
            private Color textColor;

            public TreeRenderer()
            {
                IsShowLines = true;
            }

            public bool IsShowLines { get; set; }

            internal void Render(Graphics g, Rectangle r, TreeListView listView, OLVColumn column, object rowObject, int level, Color textColor)
            {
                this.listView = listView;
                this.column = column;
                this.rowObject = rowObject;
                this.textColor = textColor;

                var glyph = new Rectangle(r.X + level * PIXELS_PER_LEVEL, r.Y, PIXELS_PER_LEVEL, r.Height);
                if (IsShowLines)
                    using (var pen = new Pen(Color.Gray) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dot })
                        g.DrawLine(pen, glyph.Left + glyph.Width / 2, glyph.Top + glyph.Height / 2, glyph.Right, glyph.Top + glyph.Height / 2);
                if (listView.CanExpand(rowObject))
                    DrawExpansionGlyph(g, glyph, listView.IsExpanded(rowObject));

                DrawImageAndText(g, new Rectangle(glyph.Right, r.Y, Math.Max(r.Right - glyph.Right, 0), r.Height));
            }

            protected virtual void DrawExpansionGlyph(Graphics g, Rectangle r, bool isExpanded)
            {
                var box = new Rectangle(r.X + (r.Width - 9) / 2, r.Y + (r.Height - 9) / 2, 8, 8);
                g.FillRectangle(Brushes.White, box);
                g.DrawRectangle(Pens.Gray, box);
                var middle = box.Y + box.Height / 2;
                g.DrawLine(Pens.Black, box.X + 2, middle, box.Right - 2, middle);
                if (!isExpanded)
                    g.DrawLine(Pens.Black, box.X + box.Width / 2, box.Y + 2, box.X + box.Width / 2, box.Bottom - 2);
            }

            protected virtual void DrawImageAndText(Graphics g, Rectangle r)
            {
                var offset = DrawImage(g, r, GetImageSelector());
                r.X += offset;
                r.Width -= offset;
                DrawText(g, r, GetText());
            }

            /// <returns>The width taken by the image.</returns>
            protected virtual int DrawImage(Graphics g, Rectangle r, object imageSelector)
            {
                var images = listView.SmallImageList;
                if (images == null || imageSelector == null)
                    return 0;

                Image image = null;
                // Only an int index or a string key yields an image here; an Image object returned
                // by the getter draws nothing in this stub, while ObjectListView draws such an
                // Image directly.
                if (imageSelector is int && (int)imageSelector >= 0 && (int)imageSelector < images.Images.Count)
                    image = images.Images[(int)imageSelector];
                else if (imageSelector is string && images.Images.ContainsKey((string)imageSelector))
                    image = images.Images[(string)imageSelector];
                if (image == null)
                    return 0;

                g.DrawImage(image, r.X, r.Y + (r.Height - image.Height) / 2, image.Width, image.Height);
                return image.Width + 2;
            }

            protected virtual object GetImageSelector()
            {
                return column == null ? null : column.GetImage(rowObject);
            }

            protected virtual string GetText()
            {
                return column == null ? Convert.ToString(rowObject) : column.GetStringValue(rowObject);
            }

            protected virtual void DrawText(Graphics g, Rectangle r, string txt)
            {
                TextRenderer.DrawText(g, txt, listView.Font, r, textColor,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            }
        }
    }
}
