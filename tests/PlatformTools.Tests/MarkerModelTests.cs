/*
 * Tests the MarkerModel tree, in which a Device holds a Wideband and a Narrowband list, each list
 * holds Versions, and a Version holds Groups and Parameters. Items are attached by setting Parent
 * rather than by add calls. The tests cover a save and reload round trip through XML files, for
 * the main and ext models, the errors Load raises on XML that does not fit the tree, moving items
 * between parents, and editing a device's model by name through its type converter. BuildModel and
 * Identify are shared with the screen tests.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using DeviceWork;
using Xunit;

namespace PlatformTools.Tests
{
    public class MarkerModelTests
    {
        /// <summary>
        /// Builds one VisT device whose Wideband version 3 holds parameter Energy (0) and group
        /// Water with Volume (2), plus Narrowband version 1; a null file gives an in-memory model.
        /// </summary>
        internal static MarkerModel BuildModel(string file)
        {
            var model = new MarkerModel { FileName = file };
            var device = new MarkerModel.Device { Model = ModelDevice.VisT, Parent = model.Root };
            var version = new MarkerModel.Version { Index = 3, Parent = device.Wideband };
            // The padded name is expected to come back as plain "Energy" after a save and load.
            new MarkerModel.Parameter { Name = " Energy ", Index = 0, Parent = version };
            var group = new MarkerModel.Group { Name = "Water", Parent = version };
            new MarkerModel.Parameter { Name = "Volume", Index = 2, Parent = group };
            new MarkerModel.Version { Index = 1, Parent = device.Narrowband };
            return model;
        }

        [Fact]
        public void ModelSavedToItsFileLoadsBackAsTheSameTree()
        {
            var file = Path.GetTempFileName();
            try
            {
                BuildModel(file).Save();
                var model = new MarkerModel { FileName = file };
                model.Load();
                // A second Load must replace the tree rather than append to it, so still one
                // device follows.
                model.Load();

                var device = model.Devices.Single();
                Assert.Equal("VisT", device.ToString());
                // The two children are the Wideband and Narrowband lists.
                Assert.Equal(2, device.Childs.Count);
                var version = device.Wideband.Versions.Single();
                Assert.Equal(new[] { "Energy (0)", "Water" }, version.Childs.Select(x => x.ToString()));
                Assert.Equal("Volume (2)", version.Groups.Single().Parameters.Single().ToString());
                Assert.Equal(1, device.Narrowband.Versions.Single().Index);

                Assert.Same(version, model.SelectVersion(new Identify(ModelDevice.VisT, 3)));
                // The flag switches the search to the narrowband list, which holds only version 1
                // here, so version 3 is not found.
                Assert.Null(model.SelectVersion(new Identify(ModelDevice.VisT, 3), true));
                Assert.Null(model.SelectVersion(new Identify(ModelDevice.SE3, 3)));
                // Visit walks the subtree, nested groups included, and returns the callback's
                // non-null result.
                Assert.Equal("Volume", version.Visit(x => (x as MarkerModel.Parameter)?.Index == 2 ? ((MarkerModel.Parameter)x).Name : null));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ExtModelSavedToItsFileLoadsBackAsTheSameTree()
        {
            var file = Path.GetTempFileName();
            try
            {
                var model = new ext.MarkerModel(file);
                var device = new ext.MarkerModel.Device { Model = ModelDevice.Gamma_23, Parent = model.Root };
                var version = new ext.MarkerModel.Version { Index = 5, Parent = device.Narrowband };
                new ext.MarkerModel.Parameter { Name = "Heat", Index = 7, Parent = version };
                model.Save();

                var loaded = new ext.MarkerModel(file);
                loaded.Load();
                Assert.Equal("Gamma_23", loaded.Devices.Single().ToString());
                Assert.Equal("Heat (7)", loaded.SelectVersion(new Identify(ModelDevice.Gamma_23, 5), true).Parameters.Single().ToString());
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Loads the element straight into Root, skipping files, so each invalid shape can be tried
        /// on its own.
        /// </summary>
        private static MarkerModel LoadXml(string xml)
        {
            var model = new MarkerModel();
            var document = new XmlDocument();
            document.LoadXml(xml);
            model.Root.Load(document.DocumentElement);
            return model;
        }

        [Fact]
        public void LoadRejectsWhatTheModelCannotHold()
        {
            // An unknown element fails as XML, an element in the wrong place or a root inside root
            // is out of range, and a device without id or a null element is a null argument.
            Assert.Throws<XmlException>(() => LoadXml("<root><device id='1'><probe/></device></root>"));
            Assert.Throws<ArgumentOutOfRangeException>(() => LoadXml("<root><device id='1'><param name='x' id='1'/></device></root>"));
            Assert.Throws<ArgumentOutOfRangeException>(() => LoadXml("<root><root/></root>"));
            Assert.Throws<ArgumentNullException>(() => LoadXml("<root><device/></root>"));
            Assert.Throws<ArgumentNullException>(() => new MarkerModel().Root.Load(null));

            // A version index outside 0..127 is dropped and the version keeps 0.
            var model = LoadXml("<root><device id='9'><wideband><version id='200'/></wideband><narrowband/></device></root>");
            Assert.Equal(0, model.Devices.Single().Wideband.Versions.Single().Index);
        }

        [Fact]
        public void ParentMovesAnItemBetweenItsParentsChilds()
        {
            var model = BuildModel(null);
            var version = model.Devices.Single().Wideband.Versions.Single();
            var group = version.Groups.Single();
            var energy = version.Parameters.Single();

            // Reparenting removes the item from its old parent's Childs and appends it to the new
            // one's.
            energy.Parent = group;
            Assert.Equal(new[] { "Water" }, version.Childs.Select(x => x.ToString()));
            Assert.Equal(new[] { "Volume (2)", "Energy (0)" }, group.Childs.Select(x => x.ToString()));
            energy.Parent = null;
            Assert.Single(group.Childs);
            // A group may not sit under Root, and the failed assignment leaves its parent
            // unchanged.
            Assert.Throws<ArgumentOutOfRangeException>(() => group.Parent = model.Root);
            Assert.Same(version, group.Parent);
        }

        [Fact]
        public void DeviceModelIsEditedByDeviceName()
        {
            var device = new MarkerModel.Device();
            // Goes through the descriptor's converter, as a property grid would.
            var property = TypeDescriptor.GetConverter(device).GetProperties(device)["Model"];
            Assert.Equal("Pulsar256_M", property.Converter.ConvertToString(ModelDevice.Pulsar256_M));
            property.SetValue(device, property.Converter.ConvertFromString("SE3"));
            Assert.Equal(0x11, device.Model);
            Assert.Contains(0x1C9, property.Converter.GetStandardValues().Cast<int>());
            // A code with no name is shown as its decimal number: 0x12 gives "18".
            Assert.Equal("18", ModelDevice.DevName(0x12));
        }

        /// <summary>
        /// Fixed identity: GetModelRoadmap returns the given model and version, and
        /// GetMarkerPrototype returns Prototype, which stays null unless set.
        /// </summary>
        internal sealed class Identify : IDeviceIdentify
        {
            private readonly int model;
            private readonly int version;
            public DeviceWork.CustomTransmitter.MarkerPrototype Prototype;

            public Identify(int model, int version)
            {
                this.model = model;
                this.version = version;
            }

            public Tuple<int, int> GetModelRoadmap() { return Tuple.Create(model, version); }

            public DeviceWork.CustomTransmitter.MarkerPrototype GetMarkerPrototype() { return Prototype; }
        }
    }
}
