/*
 * Edits a MarkerModel tree: a TreeListView shows the model's devices and their descendants, and a
 * PropertyGrid edits the node selected in the tree. Selecting a node puts it in the grid, and
 * editing in the grid rebuilds the tree. The context menu adds or removes nodes under the item the
 * grid shows, or under the model root when nothing is selected. The menu is cancelled until Model
 * has been set.
 */
using System;
using System.Windows.Forms;
using BrightIdeasSoftware;
using System.Windows.Forms.Design;
using System.ComponentModel;

namespace PlatformTools.ext
{
    public sealed partial class MarkerModelEditor : UserControl
    {
        #region Components

        private TreeListView treeView;
        private OLVColumn chTreeMain;
        private ContextMenuStrip treeMenu;
        private ToolStripMenuItem cmAddDevice;
        private ToolStripMenuItem cmAddVersion;
        private ToolStripMenuItem cmAddGroup;
        private ToolStripMenuItem cmAddParam;
        private ToolStripMenuItem cmRemoveItem;
        private ImageList treeImageList;
        private ExtSplitter vertSplitter;
        private PropertyGrid itemPropertyGrid;

        #endregion

        #region Constructors & destructor

        public MarkerModelEditor()
        {
            InitializeComponent();

            chTreeMain.AspectGetter += delegate(object x)
            {
                return x.ToString();
            };

            chTreeMain.ImageGetter += delegate(object x)
            {
                // Indexes follow the image list order device, paper, group, param, wideband,
                // narrowband; any other node type throws.
                if (x is MarkerModel.Device) return 0;
                if (x is MarkerModel.Version) return 1;
                if (x is MarkerModel.Group) return 2;
                if (x is MarkerModel.Parameter) return 3;
                if (x is MarkerModel.Wideband) return 4;
                if (x is MarkerModel.Narrowband) return 5;
                throw new ArgumentOutOfRangeException("x");
            };

            treeView.CanExpandGetter = delegate(object x)
           {
               // Only parameters are leaves; every other node reports itself expandable even when
               // its Childs list is empty.
               return !(x is MarkerModel.Parameter);
           };

            treeView.ChildrenGetter += delegate(object x)
            {
                return ((MarkerModel.BaseItem)x).Childs;
            };

            treeView.TreeColumnRenderer = new TreeListView.TreeRenderer { IsShowLines = false };
        }

        #endregion

        #region Properties

        private MarkerModel model;

        [Browsable(false)]
        public MarkerModel Model
        {
            get { return model; }
            set
            {
                // Assigning the same model again does nothing, so the tree keeps its expansion
                // state.
                if (model == value) return;
                model = value;

                SyncRoots();
                // Everything is expanded first and then each device is collapsed, so the tree
                // opens showing only device rows; with a null model the roots are cleared and the
                // loop is skipped.
                treeView.ExpandAll();
                if (ModelReady) foreach (var device in model.Devices) treeView.Collapse(device);
            }
        }

        private bool ModelReady { get { return model != null; } }

        private MarkerModel.BaseItem SelectedItem
        {
            get
            {
                // Read from the grid, not the tree; with no selection the model root stands in,
                // which is how the menu offers Add device.
                return ModelReady ? (MarkerModel.BaseItem)(itemPropertyGrid.SelectedObject ?? model.Root) : null;
            }
        }

        #endregion

        #region Event implementation

        private void SyncRoots()
        {
            treeView.Roots = (ModelReady) ? model.Devices : null;
        }

        private void treeView_SelectionChanged(object sender, EventArgs e)
        {
            itemPropertyGrid.SelectedObject = treeView.SelectedObject;
        }

        private void itemPropertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // Row labels come from ToString, so an edited property can change them;
            // RebuildAll(true) redraws every row and keeps the expansion state.
            treeView.RebuildAll(true);
        }

        private MarkerModel.BaseItem lastSelectedItem;

        private void treeMenu_Opening(object sender, CancelEventArgs e)
        {
            // Cached because the click handler runs later and must act on this item.
            lastSelectedItem = SelectedItem;
            // The assignment doubles as the test: with no model the menu is cancelled and no item
            // visibility is changed.
            if ((e.Cancel = lastSelectedItem == null)) return;

            var isRootItem = (lastSelectedItem is MarkerModel.RootItem);

            // Root and band nodes can't be removed; devices go under the root, versions under
            // bands, and groups and parameters under versions or groups.
            cmRemoveItem.Visible = !isRootItem && !(lastSelectedItem is MarkerModel.Band);
            cmAddDevice.Visible = isRootItem;

            cmAddVersion.Visible = (lastSelectedItem is MarkerModel.Band);
            var isVersionOrGroup = (lastSelectedItem is MarkerModel.Version) || (lastSelectedItem is MarkerModel.Group);
            cmAddGroup.Visible = isVersionOrGroup;
            cmAddParam.Visible = isVersionOrGroup;
        }

        private void TreeContextMenu_Click(object sender, EventArgs e)
        {
            MarkerModel.BaseItem addItem = null;

            // Each add item builds a fresh node of its kind; removal only clears the selected
            // node's Parent.
            if (sender == cmAddDevice) addItem = new MarkerModel.Device();
            else if (sender == cmAddVersion) addItem = new MarkerModel.Version();
            else if (sender == cmAddGroup) addItem = new MarkerModel.Group();
            else if (sender == cmAddParam) addItem = new MarkerModel.Parameter();
            else if (sender == cmRemoveItem) lastSelectedItem.Parent = null;

            if (addItem != null) addItem.Parent = lastSelectedItem;

            // Roots are reassigned so the top level is rebuilt from the model's current device
            // list.
            SyncRoots();

            if (addItem != null)
            {
                // Selecting the new node fires the selection handler, which puts it in the grid;
                // after a removal the handler is called directly so the grid follows the tree's
                // current selection.
                treeView.Expand(lastSelectedItem);
                treeView.SelectedObject = addItem;
            }
            else treeView_SelectionChanged(treeView, EventArgs.Empty);
        }
        #endregion
    }
}
