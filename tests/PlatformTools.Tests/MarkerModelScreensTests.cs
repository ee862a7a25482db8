/*
 * Drives the WinForms MarkerModelEditor and MarkerModelViewer, and their ext versions, inside real
 * shown forms, reaching their private controls by field name through reflection. The editor test
 * loads a model, grows it by context-menu commands, edits a device's model through the property
 * grid, removes a version, then saves and reloads to check that the edits persist. The viewer
 * tests feed one packet or an array of packets against a version's parameters and read the
 * rendered rows back, including the error texts Display returns. Rows and tree contents are
 * compared as display strings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BrightIdeasSoftware;
using DeviceWork;
using DeviceWork.CustomTransmitter;
using Xunit;

namespace PlatformTools.Tests
{
    public class MarkerModelScreensTests
    {
        /// <summary>
        /// Reads a private instance field by name; if a control is renamed, GetField yields null
        /// and the test fails with NullReferenceException.
        /// </summary>
        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>
        /// Reads one column of every row the virtual list currently holds, so collapsed tree nodes
        /// are not included.
        /// </summary>
        private static string[] Rows(ListView view, int column = 0)
        {
            return Enumerable.Range(0, view.VirtualListSize).Select(i => view.Items[i].SubItems[column].Text).ToArray();
        }

        /// <summary>
        /// Selects an item, opens the tree's context menu on it and clicks a command.
        /// </summary>
        private static void Command(UserControl editor, object item, string command)
        {
            var tree = Field<TreeListView>(editor, "treeView");
            tree.SelectedObject = item;
            var menu = Field<ContextMenuStrip>(editor, "treeMenu");
            // A ToolStripItem reports Visible true only while its menu is displayed, so the menu
            // must be shown before the check.
            menu.Show(tree, 5, 5);
            var entry = Field<ToolStripMenuItem>(editor, command);
            Assert.True(entry.Visible, command + " is offered");
            entry.PerformClick();
            // Closing the menu leaves the next command to open it afresh for the new selection.
            menu.Close();
        }

        [Fact]
        public void EditorShowsTheModelAndEditsItFromTheMenu()
        {
            var file = Path.GetTempFileName();
            try
            {
                // The model carries the temp file name so Save at the end writes there.
                var model = MarkerModelTests.BuildModel(file);
                using (var form = new Form { Width = 700, Height = 400 })
                {
                    var editor = new MarkerModelEditor { Dock = DockStyle.Fill };
                    form.Controls.Add(editor);
                    form.Show();
                    editor.Model = model;
                    var tree = Field<TreeListView>(editor, "treeView");
                    // Only the device row shows at first because the tree starts collapsed.
                    Assert.Equal(new[] { "VisT" }, Rows(tree));

                    // With nothing selected the menu offers a new device.
                    Command(editor, null, "cmAddDevice");
                    // The new device is appended after the existing one, selected, and put in the
                    // property grid.
                    var added = model.Devices[1];
                    Assert.Same(added, tree.SelectedObject);
                    Assert.Same(added, Field<PropertyGrid>(editor, "itemPropertyGrid").SelectedObject);
                    // Expanding the device makes its Wideband node reachable for the next command.
                    tree.Expand(added);
                    Command(editor, added.Wideband, "cmAddVersion");
                    var version = added.Wideband.Versions.Single();
                    Command(editor, version, "cmAddGroup");
                    Command(editor, version.Groups.Single(), "cmAddParam");
                    // Each added node ends up shown: the new device as "0", its Wideband chain
                    // down to the unnamed parameter with index 0, and the still-collapsed
                    // Narrowband.
                    Assert.Equal(new[] { "VisT", "0", "Wideband", "Версия [0]", "<Без имени>", "<Без имени> (0)", "Narrowband" }, Rows(tree));

                    // The grid edits Device.Model by device name, and the tree follows the edit.
                    tree.SelectedObject = added;
                    var grid = Field<PropertyGrid>(editor, "itemPropertyGrid");
                    Assert.Same(added, grid.SelectedObject);
                    // Converts the text as the grid would, through the type's converter, which
                    // maps device names to model numbers.
                    var property = TypeDescriptor.GetConverter(grid.SelectedObject).GetProperties(grid.SelectedObject)["Model"];
                    property.SetValue(added, property.Converter.ConvertFromString("SE3"));
                    // Setting through the descriptor raises no grid event, so
                    // OnPropertyValueChanged is invoked by reflection with VisT as the old value;
                    // the tree row updates only after that event.
                    typeof(PropertyGrid).GetMethod("OnPropertyValueChanged", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(grid, new object[] { new PropertyValueChangedEventArgs(grid.SelectedGridItem, ModelDevice.VisT) });
                    Assert.Equal("SE3", Rows(tree)[1]);
                    Command(editor, version, "cmRemoveItem");
                    Assert.Empty(added.Wideband.Versions);
                    // Forces a paint of the changed tree while the form is still alive.
                    form.Refresh();
                }

                model.Save();
                // A fresh model read from the file must hold both devices, the second now SE3.
                var loaded = new MarkerModel { FileName = file };
                loaded.Load();
                Assert.Equal(new[] { "VisT", "SE3" }, loaded.Devices.Select(d => d.ToString()));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ExtEditorAddsADevice()
        {
            using (var form = new Form())
            {
                var editor = new ext.MarkerModelEditor { Dock = DockStyle.Fill };
                form.Controls.Add(editor);
                form.Show();
                // An ext model with no file starts empty, so the command is the first device.
                var model = new ext.MarkerModel(null);
                editor.Model = model;
                Command(editor, null, "cmAddDevice");
                Assert.Single(model.Devices);
                Assert.Equal(new[] { "0" }, Rows(Field<TreeListView>(editor, "treeView")));
            }
        }

        /// <summary>
        /// Minimal packet: Time is settable and GetField returns the field at that index.
        /// </summary>
        private sealed class Marker : IDeviceMarker
        {
            public DateTime Time { get; set; }
            public object[] Fields;
            public object GetField(int index) { return Fields[index]; }
        }

        [Fact]
        public void ViewerShowsCurrentAndArchiveDataAgainstTheVersion()
        {
            var model = MarkerModelTests.BuildModel(null);
            // The prototype has four fields: Energy at 0, a spare at 1, and two Volume fields at 2
            // and 3; the version defines Energy at index 0 and Volume at index 2 inside group
            // Water.
            var energy = new DataFieldPrototype("Energy");
            var hourly = new[] { new DataFieldPrototype("Volume", 1), new DataFieldPrototype("Volume", 1) };
            var identify = new MarkerModelTests.Identify(ModelDevice.VisT, 3)
            {
                Prototype = new MarkerPrototype(new[] { energy, new DataFieldPrototype("Spare"), hourly[0], hourly[1] })
            };
            var day = new DateTime(2026, 12, 1);
            // The packets are out of time order: the first is an hour later than the second.
            var markers = new[]
            {
                new Marker { Time = day.AddHours(2), Fields = new object[] { 10.5, 0, 7, 8 } },
                new Marker { Time = day.AddHours(1), Fields = new object[] { 11.5, 0, 5, 6 } },
            };

            using (var form = new Form { Width = 700, Height = 400 })
            {
                var viewer = new MarkerModelViewer { Dock = DockStyle.Fill };
                form.Controls.Add(viewer);
                form.Show();
                // Display returns null on success and an error text otherwise.
                Assert.Null(viewer.Display(model, identify, markers[0]));
                var view = Field<TreeListView>(viewer, "treeMsgView");
                // Rows follow the version's tree: Energy, the group Water with no value, then
                // Volume read from field 2, which is 7 in the first packet.
                Assert.Equal(new[] { "Energy", "Water", "Volume" }, Rows(view));
                // The comma is swapped for a dot so the check holds under any culture's decimal
                // separator.
                Assert.Equal(new[] { "10.5", "", "7" }, Rows(view, 1).Select(x => x.Replace(',', '.')));
                form.Refresh();
                // Each display reads the packet it is given, not the first one shown.
                Assert.Null(viewer.Display(model, identify, markers[1]));
                Assert.Equal(new[] { "11.5", "", "5" }, Rows(view, 1).Select(x => x.Replace(',', '.')));

                // An array switches to the archive view: a header row, then the hourly fields of
                // each packet in time order, earlier packet (5, 6) before later (7, 8), with row 2
                // named by the earlier packet's time.
                Assert.Null(viewer.Display(model, identify, markers));
                Assert.Equal("Часовые показания", Rows(view)[0]);
                Assert.Equal(new[] { "", "", "5", "6", "7", "8" }, Rows(view, 1));
                Assert.Equal(day.AddHours(1).ToString(), Rows(view)[2]);

                // The model has no SE3 device, so display fails with the missing-structure text.
                Assert.Equal("Отсутствует структура прибора", viewer.Display(model, new MarkerModelTests.Identify(ModelDevice.SE3, 3), markers[0]));
                // This identify has no prototype, so the archive view fails with the
                // missing-driver text.
                Assert.Equal("Отсутствует драйвер прибора", viewer.Display(model, new MarkerModelTests.Identify(ModelDevice.VisT, 3), markers));
            }
        }

        [Fact]
        public void ExtViewerShowsCurrentData()
        {
            var model = MarkerModelTests.BuildModel(null);
            var extModel = new ext.MarkerModel(null);
            // Same shape as BuildModel but with Energy only, so the single row reads field 0.
            var device = new ext.MarkerModel.Device { Model = ModelDevice.VisT, Parent = extModel.Root };
            var version = new ext.MarkerModel.Version { Index = 3, Parent = device.Wideband };
            new ext.MarkerModel.Parameter { Name = "Energy", Index = 0, Parent = version };
            using (var form = new Form())
            {
                var viewer = new ext.MarkerModelViewer { Dock = DockStyle.Fill };
                form.Controls.Add(viewer);
                form.Show();
                Assert.Null(viewer.Display(extModel, new MarkerModelTests.Identify(ModelDevice.VisT, 3), new Marker { Fields = new object[] { 42 } }));
                Assert.Equal(new[] { "42" }, Rows(Field<TreeListView>(viewer, "treeMsgView"), 1));
                // A second packet replaces the shown value, so the viewer must not keep the first
                // one.
                Assert.Null(viewer.Display(extModel, new MarkerModelTests.Identify(ModelDevice.VisT, 3), new Marker { Fields = new object[] { 43 } }));
                Assert.Equal(new[] { "43" }, Rows(Field<TreeListView>(viewer, "treeMsgView"), 1));
            }
        }
    }
}
