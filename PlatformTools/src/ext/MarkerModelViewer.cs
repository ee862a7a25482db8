/*
 * Shows a device's marker readings in a read-only, always-expanded two-column tree. One Display
 * overload lists current values: it picks the model version for the device and reads each
 * parameter on demand. The other lists archives: it builds a separate tree of archive, parameter
 * and reading nodes from the device prototype, and reads a parameter's readings only when its
 * children are first requested. Each overload installs its own getters before filling the tree,
 * returns an error text when it can't display, and returns null on success.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BrightIdeasSoftware;
using System.Drawing;
using System.Windows.Forms;
using DeviceWork;
using DeviceWork.CustomTransmitter;
using Item = DeviceWork.TreeModel.Item;
using DummyItem = DeviceWork.DummyTreeModel.DummyItem;

namespace PlatformTools.ext
{
    public sealed partial class MarkerModelViewer : UserControl
    {
        /// <summary>
        /// Returned by Display instead of thrown; a null result means the tree was filled.
        /// </summary>
        private const string STRING_ERROR_STRUCT = "Отсутствует структура прибора";
        private const string STRING_ERROR_PARAMS = "Нет параметров к отображению";
        private const string STRING_ERROR_DRIVER = "Отсутствует драйвер прибора";

        /// <summary>
        /// Kinds of archive-tree nodes; their numeric values double as image indexes for the group,
        /// paper and param images.
        /// </summary>
        private enum ArchiveTreeItem
        { 
            Archive, Param, Value
        }

        /// <summary>
        /// Emptied at each current-data Display, so a parameter keeps its first read text only
        /// for the repaints of that display.
        /// </summary>
        private readonly Dictionary<MarkerModel.Parameter, object> values;

        public MarkerModelViewer()
        {
            InitializeComponent();

            values = new Dictionary<MarkerModel.Parameter, object>();
            treeMsgView.TreeColumnRenderer = new ParameterTreeRenderer { IsShowLines = false };
        }

        public bool IsNarrowband { get; set; }

        private void FillTreeView(IEnumerable roots)
        {
            treeMsgView.Roots = roots;
            // Roots are expanded before the control is shown; the visibility change sits between
            // Freeze and Unfreeze so redrawing waits until Unfreeze.
            treeMsgView.ExpandAll();

            treeMsgView.Freeze();
            try
            {
                treeMsgView.Visible = true;
            }
            finally { treeMsgView.Unfreeze(); }
        }

        private static ArchiveTreeItem GetArchiveTreeItem(DummyTreeModel.DummyItem item)
        {
            // A node whose parent has no parent hangs straight off the dummy root and is an
            // archive; only reading nodes carry Columns, so anything else is a parameter.
            if (item.Parent.Parent == null) return ArchiveTreeItem.Archive;
            if (item.Columns != null) return ArchiveTreeItem.Value;
            return ArchiveTreeItem.Param;
        }

        private void treeView_Collapsing(object sender, TreeBranchCollapsingEventArgs e)
        {
            // Branches never close, and the renderer draws no glyph, so every level stays visible.
            e.Canceled = true;
        }

        private void treeMsgView_Resize(object sender, EventArgs e)
        {
            // Columns split the width left of the vertical scrollbar equally by integer division:
            // a 729-pixel view with a 17-pixel scrollbar gives two columns of 356.
            var w = (treeMsgView.Width - SystemInformation.VerticalScrollBarWidth) / treeMsgView.Columns.Count;
            foreach (OLVColumn c in treeMsgView.Columns) c.Width = w;
        }

        public string Display(MarkerModel model, DeviceWork.IDeviceIdentify identify, DeviceWork.IDeviceMarker data,
            IEnumerable<DummyTreeModel.DummyItem> extendedItems = null)
        {
            var version = model.SelectVersion(identify, IsNarrowband);
            // Nothing is shown unless the model has a version for this device and band, and that
            // version has at least one child.
            if (version == null) return STRING_ERROR_STRUCT;
            if (!(version.Childs.Count > 0)) return STRING_ERROR_PARAMS;

            chTreeMsgParam.AspectGetter = delegate(object x)
            {
                var nItem = x as MarkerModel.NamedItem;
                return nItem != null ? nItem.Name : x.ToString();
            };

            chTreeMsgParam.ImageGetter = delegate(object x)
            {
                var item = x as DummyTreeModel.DummyItem;
                // Dummy nodes use their kind as the image index; model groups get the group image
                // and other model nodes get the param image.
                return item != null ? (int)GetArchiveTreeItem(item) : x is MarkerModel.Group ? 0 : 2;
            };

            values.Clear();
            chTreeMsgValue.AspectGetter = delegate(object x)
            {
                var param = x as MarkerModel.Parameter;
                if (param == null)
                {
                    var item = x as DummyTreeModel.DummyItem;
                    // Caller-supplied dummy rows show a value only when they are reading nodes;
                    // other non-parameter rows stay blank.
                    return (item != null && GetArchiveTreeItem(item) == ArchiveTreeItem.Value)
                        ? item.Columns.OfType<object>().First()
                        : null;
                }

                // The device is read with the parameter's Index the first time this row's value is
                // requested.
                if (!values.ContainsKey(param)) values.Add(param, data.ReadData(param.Index).ToString());
                return values[param];
            };

            treeMsgView.CanExpandGetter = delegate(object x)
            {
                // The cast assumes every node is an Item; ChildrenGetter returns a copy of the
                // child list, and an empty list for a non-Item.
                return ((Item)x).Childs.Count > 0;
            };

            treeMsgView.ChildrenGetter = delegate(object x)
            {
                var childs = new List<Item>();
                var item = x as Item;
                if (item != null) childs.AddRange(item.Childs);

                return childs;
            };

            var resultTreeRoots = new List<Item>();
            resultTreeRoots.AddRange(version.Childs);
            if (extendedItems != null) resultTreeRoots.AddRange(extendedItems);

            FillTreeView(resultTreeRoots);
            return null;
        }

        public string Display(MarkerModel model, DeviceWork.IDeviceIdentify identify, 
            IEnumerable<DeviceWork.IDeviceMarker> data, IEnumerable<DummyTreeModel.DummyItem> extendedItems = null)
        {
            var proto = identify.GetMarkerPrototype();
            // Checks run in order: no driver prototype, then a prototype with no archives, then no
            // matching version; the first failure's text is returned.
            if (proto == null) return STRING_ERROR_DRIVER;

            var protoArchives = proto.ArchiveFields;
            if (!(protoArchives.Count > 0)) return STRING_ERROR_PARAMS;

            var version = model.SelectVersion(identify, IsNarrowband);
            if (version == null) return STRING_ERROR_STRUCT;

            var dummy = new DummyTreeModel();
            foreach (var type in protoArchives.Keys)
            {
                var rootItem = new DummyItem { Parent = dummy.Root, Tag = type };

                // Archive type keys 1, 2 and 3 name hourly, daily and monthly readings; any other
                // key throws before the view or its getters change.
                switch (type)
                {
                    case 1:
                        rootItem.Name = "Часовые показания";
                        break;
                    case 2:
                        rootItem.Name = "Суточные показания";
                        break;
                    case 3:
                        rootItem.Name = "Месячные показания";
                        break;
                    default:
                        throw new InvalidOperationException("type");
                }

                foreach (var prototypeGroup in protoArchives[type])
                {
                    // A group is matched by its first field: that field's position in the
                    // prototype must equal a parameter's Index in the version, otherwise the group
                    // is skipped.
                    var archiveData = prototypeGroup.Value.First();
                    var archiveIndex = proto.IndexOf(archiveData);

                    if (archiveIndex < 0)
                    {
                        continue;
                    }

                    var param = version.Visit(delegate(Item c)
                    {
                        var p = c as MarkerModel.Parameter;
                        if (p == null || p.Index != archiveIndex) return null;
                        return p;
                    }) as MarkerModel.Parameter;

                    if (param == null)
                    {
                        continue;
                    }

                    // The node is not kept in a variable; it is reached later only through its
                    // parent. Tag holds the prototype positions of every field in the group.
                    new DummyItem
                    {
                        Parent = rootItem,
                        Name = param.Name,
                        Tag = prototypeGroup.Value.Select(proto.IndexOf).ToArray()
                    };
                }
            }

            chTreeMsgParam.AspectGetter = delegate(object x)
            {
                // The archive tree's first column gets the node object itself as its value.
                return x;
            };

            chTreeMsgParam.ImageGetter = delegate(object x)
            {
                return (int)GetArchiveTreeItem((DummyTreeModel.DummyItem)x);
            };

            chTreeMsgValue.AspectGetter = delegate(object x)
            {
                var item = (DummyTreeModel.DummyItem)x;

                // Only reading nodes have Columns; their first entry, the reading, fills the value
                // cell.
                return item.Columns == null ? null : item.Columns.OfType<object>().First();
            };

            treeMsgView.CanExpandGetter = delegate(object x)
            {
                return GetArchiveTreeItem((DummyTreeModel.DummyItem)x) != ArchiveTreeItem.Value;
            };

            treeMsgView.ChildrenGetter = delegate(object x)
            {
                var childs = new List<Item>();
                var item = (DummyTreeModel.DummyItem)x;
                switch (GetArchiveTreeItem(item))
                {
                    case ArchiveTreeItem.Archive:
                        childs.AddRange(item.Childs);
                        break;
                    case ArchiveTreeItem.Param:
                        // A parameter's readings are built once, on the first children request;
                        // later requests reuse the nodes already attached.
                        if (!(item.Childs.Count > 0))
                        {

                            var list = new List<ParametrValue>();
                            foreach (var index in (int[])item.Tag)
                            {
                                // The readings of every field in the group are merged into one
                                // list.
                                list.AddRange(DeviceMarkerExtension.ReadData(data, index));
                            }

                            // Sorted by Time, ascending; List.Sort is not stable, so readings with
                            // equal times may come in any order.
                            list.Sort(delegate(ParametrValue a, ParametrValue b)
                            {
                                return a.Time.CompareTo(b.Time);
                            });

                            foreach (var value in list)
                            {
                                // Each reading becomes a leaf named by its time, with the reading
                                // as its only column.
                                new DummyItem
                                {
                                    Name = value.Time.ToString(),
                                    Columns = new object[] { value },
                                    Parent = item
                                };
                            }
                        }

                        childs.AddRange(item.Childs);
                        break;
                }

                return childs;
            };

            var resultTreeRoots = new List<Item>();
            // Only archive roots and the caller's nodes are passed in; parameters and readings
            // come later through ChildrenGetter.
            resultTreeRoots.AddRange(dummy.Root.Childs);
            if (extendedItems != null) resultTreeRoots.AddRange(extendedItems);
            FillTreeView(resultTreeRoots);

            return null;
        }

        /// <summary>
        /// Draws tree rows without an expansion glyph and moves the icon and text left into part of
        /// the space the glyph would use.
        /// </summary>
        private sealed class ParameterTreeRenderer : TreeListView.TreeRenderer
        {
            protected override void DrawExpansionGlyph(Graphics g, Rectangle r, bool isExpanded)
            {
            }

            protected override void DrawImageAndText(Graphics g, Rectangle r)
            {
                // The rectangle moves left and widens by half a level's indent, and the text
                // starts after the width DrawImage reports; if a level were 16 pixels, the icon
                // would start 8 pixels further left.
                var imageOffset = TreeListView.TreeRenderer.PIXELS_PER_LEVEL / 2;
                r.X -= imageOffset;
                r.Width += imageOffset;
                imageOffset = DrawImage(g, r, GetImageSelector());
                r.X += imageOffset;
                r.Width -= imageOffset;

                DrawText(g, r, GetText());
            }
        }
    }
}
