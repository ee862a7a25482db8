/*
 * Describes a tree of marker settings kept in an XML file: a root holds devices, each device holds
 * a wideband and a narrowband range, each range holds versions, and versions hold groups and
 * parameters, which groups can nest in turn. Every node type overrides Parent to throw
 * ArgumentOutOfRangeException when attached under the wrong kind of node, so the tree shape is
 * enforced on assignment. Load and Save add each node's own id or name attribute after the base
 * Item handles the rest. SelectVersion walks this tree with a device's reported model and version
 * index to find the matching Version.
 */
using DeviceWork;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;

namespace PlatformTools.ext
{
	public sealed class MarkerModel: TreeModel
	{
		private const string NAME_ATTRIBUTE_ID = "id";
		private const string NAME_ATTRIBUTE_NAME = "name";
		private const string NAME_ELEMENT_ROOT = "root";
		private const string NAME_ELEMENT_DEVICE = "device";
		private const string NAME_ELEMENT_WBAND = "wideband";
		private const string NAME_ELEMENT_NBAND = "narrowband";
		private const string NAME_ELEMENT_VERSION = "version";
		private const string NAME_ELEMENT_GROUP = "group";
		private const string NAME_ELEMENT_PARAM = "param";

		/// <summary>
		/// Maps each XML element name to the node type it produces; BaseItem hands this table to
		/// the Item base through GetElementTypes.
		/// </summary>
		private static readonly Dictionary<string, Type> ELEMENTS = new Dictionary<string, Type> {
			{ NAME_ELEMENT_ROOT, typeof(RootItem) }
			, { NAME_ELEMENT_DEVICE, typeof(Device) }
			, { NAME_ELEMENT_WBAND, typeof(Wideband) }
			, { NAME_ELEMENT_NBAND, typeof(Narrowband) }
			, { NAME_ELEMENT_VERSION, typeof(Version) }
			, { NAME_ELEMENT_GROUP, typeof(Group) }
			, { NAME_ELEMENT_PARAM, typeof(Parameter) }
		};
		/// <summary>
		/// Property-grid converter for Device.Model that shows device names instead of raw numbers.
		/// </summary>
		private sealed class ModelConverterAttribute : ExtConverterAttribute
		{
			private static readonly string[] DEVICE_NAMES;
			private static readonly object[] DEVICE_IDENTS;

			/// <summary>
			/// Collects every public int constant of ModelDevice once, and builds two arrays in the
			/// same order, so DEVICE_IDENTS[i] is the value whose display text is DEVICE_NAMES[i].
			/// </summary>
			static ModelConverterAttribute() {
				var idents = ReflectionHelper.GetAllPublicConstantValues<int>(typeof(ModelDevice)).ToArray();
				DEVICE_NAMES = idents.Select<int, string>(ModelDevice.DevName).ToArray();
				DEVICE_IDENTS = idents.Cast<object>().ToArray();
			}

			public override TypeConverter GetConverter(PropertyDescriptor property, object context) => new ExtTypeConverter.ListStringConvertor(DEVICE_IDENTS, DEVICE_NAMES, true);
		}

		[TypeConverter(typeof(ExtTypeConverter))]
		public abstract class BaseItem: Item
		{
			protected override IDictionary<string, Type> GetElementTypes() => ELEMENTS;
		}

		public sealed class RootItem: BaseItem
		{
			/// <summary>
			/// The root must stay detached: any non-null parent throws.
			/// </summary>
			public override Item Parent {
				get { return base.Parent; }
				set { if (value != null) throw new ArgumentOutOfRangeException(); base.Parent = value; }
			}

			[Browsable(false)]
			public IList<Device> Devices => Childs.Cast<Device>().ToList();
		}

		public sealed class Device: BaseItem
		{
			/// <summary>
			/// Each new device gets one wideband and one narrowband node, created with this device
			/// as their parent.
			/// </summary>
			public Device() {
				new Wideband { Parent = this };
				new Narrowband { Parent = this };
			}

			[ModelConverter]
			[DisplayName("Модель прибора")]
			public Int32 Model { get; set; }

			public override Item Parent {
				get { return base.Parent; }
				set { if (value != null && value is RootItem == false) throw new ArgumentOutOfRangeException(); base.Parent = value; }
			}

			[Browsable(false)]
			public Wideband Wideband => Childs.OfType<Wideband>().FirstOrDefault();

			[Browsable(false)]
			public Narrowband Narrowband => Childs.OfType<Narrowband>().FirstOrDefault();

			public override void Load(XmlNode node) {
				base.Load(node);
				// The model number is read from the id attribute; Int32.Parse throws if that text
				// is not an integer.
				Model = Int32.Parse(GetAttribute(node, NAME_ATTRIBUTE_ID));
			}

			public override void Save(XmlNode node) {
				base.Save(node);
				AddAttribute(node, NAME_ATTRIBUTE_ID, Model.ToString());
			}

			/// <summary>
			/// Shows the device's name from ModelDevice instead of its number.
			/// </summary>
			public override string ToString() => ModelDevice.DevName(Model);
		}

		public abstract class Band: BaseItem
		{
			public override Item Parent {
				get { return base.Parent; }
				set { if (value != null && value is Device == false) throw new ArgumentOutOfRangeException(); base.Parent = value; }
			}

			[Browsable(false)]
			public IList<Version> Versions => Childs.OfType<Version>().ToList();
		}

		public sealed class Wideband: Band
		{
			public override string ToString() => "Wideband";
		}

		public sealed class Narrowband: Band
		{
			public override string ToString() => "Narrowband";
		}

		public abstract class GroupableItem: BaseItem
		{
			[Browsable(false)]
			public IList<Group> Groups => Childs.OfType<Group>().ToList();

			[Browsable(false)]
			public IList<Parameter> Parameters => Childs.OfType<Parameter>().ToList();
		}

		public sealed class Version: GroupableItem
		{
			private Int32 index = 0;

			[DisplayName("Индекс версии")]
			public Int32 Index {
				get {
					return index;
				}
				set {
					if (value < 0 || value > 999)
						return;
					index = value;
				}
			}

			public override Item Parent {
				get { return base.Parent; }
				set { if (value != null && value is Band == false) throw new ArgumentOutOfRangeException(); base.Parent = value; }
			}

			public override void Load(XmlNode node) {
				base.Load(node);
				// A parsed id outside 0 to 999 goes through the Index setter and is dropped,
				// leaving the index at 0 for a fresh node.
				Index = Int32.Parse(GetAttribute(node, NAME_ATTRIBUTE_ID));
			}

			public override void Save(XmlNode node) {
				base.Save(node);
				AddAttribute(node, NAME_ATTRIBUTE_ID, Index.ToString());
			}

			public override string ToString() => string.Format("Версия [{0}]", Index);
		}

		public class NamedItem: GroupableItem
		{
			private const string NO_NAME = "<Без имени>";

			private string name = string.Empty;

			[DisplayName("Название")]
			public string Name {
				get { return name; }
				// Null becomes empty and surrounding spaces are trimmed, so "  Gain " is stored as
				// "Gain".
				set { name = (value ?? string.Empty).Trim(); }
			}

			/// <summary>
			/// Groups and parameters may sit only under a version or another group, which is what
			/// lets groups nest.
			/// </summary>
			public override Item Parent {
				get { return base.Parent; }
				set { if (value != null && value is Version == false && value is Group == false) throw new ArgumentOutOfRangeException(); base.Parent = value; }
			}

			public override void Load(XmlNode node) {
				base.Load(node);
				Name = GetAttribute(node, NAME_ATTRIBUTE_NAME);
			}

			public override void Save(XmlNode node) {
				base.Save(node);
				AddAttribute(node, NAME_ATTRIBUTE_NAME, Name);
			}

			/// <summary>
			/// An empty name is displayed as the NO_NAME placeholder.
			/// </summary>
			public override string ToString() => string.IsNullOrEmpty(Name) ? NO_NAME : Name;
		}

		public sealed class Group: NamedItem
		{ }

		public sealed class Parameter: NamedItem
		{
			private Int32 index;

			[DisplayName("Индекс поля")]
			public Int32 Index {
				get { return index; }
				// Negative values are ignored and the previous index kept.
				set { if (value >= 0) index = value; }
			}

			public override void Load(XmlNode node) {
				base.Load(node);
				Index = Int32.Parse(GetAttribute(node, NAME_ATTRIBUTE_ID));
			}

			public override void Save(XmlNode node) {
				base.Save(node);
				AddAttribute(node, NAME_ATTRIBUTE_ID, Index.ToString());
			}

			/// <summary>
			/// Shows the name (or placeholder) followed by the index, e.g. "Gain (3)".
			/// </summary>
			public override string ToString() => string.Format("{0} ({1})", base.ToString(), Index);
		}

		/// <summary>
		/// Starts with an empty root; the relative default path resolves against the current
		/// directory.
		/// </summary>
		public MarkerModel(string filePath = "Scripts\\MarkerModels.xml") {
			root = new RootItem();
			FileName = filePath;
		}

		/// <summary>
		/// Returns null when no device has the reported model or its chosen range has no version
		/// with the reported index; with duplicates, the first match wins.
		/// </summary>
		public Version SelectVersion(IDeviceIdentify identify, bool isNarrowband = false) {
			// ищем подходящую модель
			var indexes = identify.GetModelRoadmap();
			var model = Devices.FirstOrDefault(d => d.Model == indexes.Item1);
			if (model == null)
				return null;

			// ищем подходящий диапазон
			var band = isNarrowband ? (Band)model.Narrowband : (Band)model.Wideband;
			var result = band.Versions.FirstOrDefault(v => v.Index == indexes.Item2);

			// отдаем выбранную версию
			return result;
		}

		public RootItem Root => (RootItem)root;

		public IList<Device> Devices => Root.Devices;
	}
}
