namespace PlatformTools
{
    using DeviceWork;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    /// <summary>
    /// Реализация модели промерщика.
    /// </summary>
    public sealed class MarkerModel : TreeModel
    {
        /// <summary>
        /// id attribute.
        /// </summary>
        private const string NAME_ATTRIBUTE_ID = "id";
        /// <summary>
        /// name attribute.
        /// </summary>
        private const string NAME_ATTRIBUTE_NAME = "name";
        /// <summary>
        /// root.
        /// </summary>
        private const string NAME_ELEMENT_ROOT = "root";
        /// <summary>
        /// device.
        /// </summary>
        private const string NAME_ELEMENT_DEVICE = "device";
        /// <summary>
        /// wideband.
        /// </summary>
        private const string NAME_ELEMENT_WBAND = "wideband";
        /// <summary>
        /// narrowband.
        /// </summary>
        private const string NAME_ELEMENT_NBAND = "narrowband";
        /// <summary>
        /// version.
        /// </summary>
        private const string NAME_ELEMENT_VERSION = "version";
        /// <summary>
        /// group.
        /// </summary>
        private const string NAME_ELEMENT_GROUP = "group";
        /// <summary>
        /// param.
        /// </summary>
        private const string NAME_ELEMENT_PARAM = "param";
        /// <summary>
        /// Доступные элементы.
        /// </summary>
        private static readonly Dictionary<string, Type> ELEMENTS = new Dictionary<string, Type>
        {
            { NAME_ELEMENT_ROOT, typeof (RootItem) },
            { NAME_ELEMENT_DEVICE, typeof (Device) },
            { NAME_ELEMENT_WBAND, typeof (Wideband) },
            { NAME_ELEMENT_NBAND, typeof (Narrowband) },
            { NAME_ELEMENT_VERSION, typeof (Version) },
            { NAME_ELEMENT_GROUP, typeof (Group) },
            { NAME_ELEMENT_PARAM, typeof (Parameter) },
        };
        /// <summary>
        /// Путь по умолчанию для файла модели.
        /// </summary>
        public const string DEFAULT_FILEPATH = @"Scripts\MarkerModels.xml";

        /// <summary>
        /// Инициализирует новый экземпляр с настройками по умолчанию.
        /// </summary>
        public MarkerModel()
        {
            // Root casts this base field to RootItem, so it must always hold a RootItem.
            root = new RootItem();
            FileName = DEFAULT_FILEPATH;
        }

        /// <summary>
        /// Подбор модели и версии для удаленного прибора.
        /// </summary>
        /// <param name="identify">Параметры удаленного подключения к прибору.</param>
        /// <param name="isNarrowband">Признак пакета УЗК.</param>
        /// <returns>Версия прошивки. <c>null</c> если одна из моделей/версий не найдена.</returns>
        public Version SelectVersion(IDeviceIdentify identify, bool isNarrowband = false)
        {
            // Item1 is matched against Device.Model and Item2 against Version.Index.
            var model = identify.GetModelRoadmap();
            // The first device with a matching Model wins; later devices with the same Model are
            // never chosen.
            var device = Devices.FirstOrDefault(d => d.Model == model.Item1);
            if (device == null)
            {
                return null;
            }

            // The cast to Band gives the conditional one common type; Wideband and Narrowband have
            // no conversion between them, so without it the expression does not compile.
            Band band = isNarrowband ? (Band)device.Narrowband : device.Wideband;
            // Versions are searched in child order. No matching Index gives null, the same result
            // as an unknown device.
            var version = band.Versions.FirstOrDefault(v => v.Index == model.Item2);
            return version;
        }
        /// <summary>
        /// Типизированнный элемент-родитель.
        /// </summary>
        public RootItem Root { get { return (RootItem)root; } }
        /// <summary>
        /// Доступные модели приборов.
        /// </summary>
        public IList<Device> Devices { get { return Root.Devices; } }

        /// <summary>
        /// Конвертер типов для параметра элемента модели промерщиков.
        /// </summary>
        sealed class ModelConverterAttribute : ExtConverterAttribute
        {
            /// <summary>
            /// Названия моделей приборов.
            /// </summary>
            private static readonly string[] DEVICE_NAMES;
            /// <summary>
            /// Идентификаторы моделей приборов.
            /// </summary>
            private static readonly object[] DEVICE_IDENTS;

            /// <summary>
            /// Initializes the <see cref="ModelConverterAttribute"/> class.
            /// </summary>
            static ModelConverterAttribute()
            {
                // Every public int constant of ModelDevice becomes a choice. This runs once per
                // AppDomain, on first use of the attribute.
                var idents = ReflectionHelper.GetAllPublicConstantValues<int>(typeof(ModelDevice)).ToArray();
                // Names and ids come from the same array in the same order, so DEVICE_NAMES[i] is
                // the name of DEVICE_IDENTS[i].
                DEVICE_NAMES = idents.Select(ModelDevice.DevName).ToArray();
                DEVICE_IDENTS = idents.Cast<object>().ToArray();
            }

            public override System.ComponentModel.TypeConverter GetConverter(PropertyDescriptor property, object context)
            {
                // Each call builds a new converter, but all of them share the static id and name
                // arrays.
                return new ExtTypeConverter.ListStringConvertor(DEVICE_IDENTS, DEVICE_NAMES, true);
            }
        }
        /// <summary>
        /// Базовый тип элемента модели.
        /// </summary>
        [TypeConverter(typeof(ExtTypeConverter))]
        public abstract class BaseItem : Item
        {
            /// <summary>
            /// Types of sub-items.
            /// </summary>
            /// <returns>Dictionary name/type. <c>null</c> if no subitems.</returns>
            protected override IDictionary<string, Type> GetElementTypes()
            {
                // Every item type returns this same name-to-type table. Which nesting is allowed
                // is checked by the Parent setters, not here.
                return ELEMENTS;
            }
        }
        /// <summary>
        /// Корневой элемент модели промерщика.
        /// </summary>
        public sealed class RootItem : BaseItem
        {
            /// <summary>
            /// Родительский элемент.
            /// </summary>
            /// <param name="item">Новый родитель.</param>
            /// <returns>Текущий родитель.</returns>
            /// <exception cref="ArgumentOutOfRangeException">Только <c>null</c> для корневого элемента.</exception>
            public override Item Parent
            {
                get { return base.Parent; }
                set
                {
                    if (value != null)
                    {
                        // The root must stay top-level, so any non-null parent is rejected.
                        throw new ArgumentOutOfRangeException();
                    }
                    base.Parent = value;
                }
            }
            /// <summary>
            /// Коллекция моделей приборов.
            /// </summary>
            [Browsable(false)]
            public IList<Device> Devices
            {
                get
                {
                    // A fresh list is built on each call, so adding to it does not change the
                    // tree. A child that is not a Device makes Cast throw InvalidCastException.
                    return this.Childs.Cast<Device>().ToList();
                }
            }
        }
        /// <summary>
        /// Модель прибора.
        /// </summary>
        public sealed class Device : BaseItem
        {
            /// <summary>
            /// Модель прибора.
            /// </summary>
            [DisplayName("Модель прибора"), ModelConverter]
            public int Model { get; set; }
            /// <summary>
            /// Родительский элемент.
            /// </summary>
            /// <param name="item">Новый родитель.</param>
            /// <returns>Текущий родитель.</returns>
            /// <exception cref="ArgumentOutOfRangeException">Только <see cref="RootItem"/> или <c>null</c>.</exception>
            public override Item Parent 
            {
                get { return base.Parent; }
                set
                {
                    // A device may only sit directly under the root; null detaches it.
                    if (value != null && !(value is RootItem))
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                    base.Parent = value;
                }
            }
            /// <summary>
            /// Широкополосный диапазон.
            /// </summary>
            [Browsable(false)]
            public Wideband Wideband { get { return this.Childs.OfType<Wideband>().FirstOrDefault(); } }
            /// <summary>
            /// Узкополосный диапазон.
            /// </summary>
            [Browsable(false)]
            public Narrowband Narrowband { get { return this.Childs.OfType<Narrowband>().FirstOrDefault(); } }
            /// <summary>
            /// Инициализирует экземпляр по умолчанию.
            /// </summary>
            public Device()
            {
                // Each new device gets one wideband and one narrowband child, with this device as
                // their parent.
                new Wideband { Parent = this };
                new Narrowband { Parent = this };
            }
            /// <summary>
            /// Загрузка данных из узла.
            /// </summary>
            /// <param name="node">Загружаемый узел.</param>
            /// <exception cref="ArgumentNullException"><paramref name="node"/> is null.</exception>
            public override void Load(System.Xml.XmlNode node)
            {
                base.Load(node);
                // An id that is not an integer makes Int32.Parse throw FormatException, or
                // OverflowException if it is outside the Int32 range.
                Model = Int32.Parse(GetAttribute(node, NAME_ATTRIBUTE_ID));
            }
            public override void Save(System.Xml.XmlNode node)
            {
                base.Save(node);
                // Written under the same id attribute that Load reads, so a save and load round
                // trip keeps Model.
                AddAttribute(node, NAME_ATTRIBUTE_ID, Model.ToString());
            }

            public override string ToString()
            {
                // Uses the same ModelDevice.DevName lookup that the converter uses for its names.
                return ModelDevice.DevName(Model);
            }
        }
        /// <summary>
        /// Диапазон частот промерщика.
        /// </summary>
        public abstract class Band : BaseItem
        {
            /// <summary>
            /// Родительский элемент.
            /// </summary>
            /// <param name="item">Новый родитель.</param>
            /// <returns>Текущий родитель.</returns>
            /// <exception cref="ArgumentOutOfRangeException">Только <see cref="Device"/> или <c>null</c>.</exception>
            public override Item Parent 
            {
                get { return base.Parent; }
                set
                {
                    // A band may only sit directly under a Device.
                    if (value != null && !(value is Device))
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                    base.Parent = value;
                }
            }
            /// <summary>
            /// Типизированнные зависимые элементы.
            /// </summary>
            [Browsable(false)]
            public IList<Version> Versions
            {
                // A copy of the version children in child order. SelectVersion takes the first one
                // whose Index matches.
                get { return this.Childs.OfType<Version>().ToList(); }
            }
        }
        /// <summary>
        /// Широкополосный диапазон.
        /// </summary>
        public sealed class Wideband : Band
        {
            public override string ToString()
            {
                return "Wideband";
            }
        }
        /// <summary>
        /// Узкополосный диапазон.
        /// </summary>
        public sealed class Narrowband : Band
        {
            public override string ToString()
            {
                return "Narrowband";
            }
        }
        /// <summary>
        /// Shared base for Version and named items. The Groups and Parameters lists are copies
        /// filtered from Childs.
        /// </summary>
        public abstract class GroupableItem : BaseItem
        {
            /// <summary>
            /// Типизированнный зависимый элемент.
            /// </summary>
            [Browsable(false)]
            public IList<Group> Groups { get { return this.Childs.OfType<Group>().ToList(); } }
            /// <summary>
            /// Типизированнный зависимый элемент.
            /// </summary>
            [Browsable(false)]
            public IList<Parameter> Parameters { get { return this.Childs.OfType<Parameter>().ToList(); } }
        }
        /// <summary>
        /// Версия прошивки прибора.
        /// </summary>
        public sealed class Version : GroupableItem
        {
            /// <summary>
            /// Индекс версии.
            /// </summary>
            private int index;
            /// <summary>
            /// Индекс версии.
            /// </summary>
            [DisplayName("Индекс версии")]
            public int Index
            {
                get { return index; }
                set
                {
                    // Values outside 0..127 are ignored and the old index is kept. For example,
                    // setting 200 leaves Index unchanged.
                    if (value < 0 || value > 127)
                    {
                        return;
                    }
                    index = value;
                }
            }
            /// <summary>
            /// Родительский элемент.
            /// </summary>
            /// <param name="item">Новый родитель.</param>
            /// <returns>Текущий родитель.</returns>
            /// <exception cref="ArgumentOutOfRangeException">Только <see cref="Band"/> или <c>null</c>.</exception>
            public override Item Parent
            {
                get { return base.Parent; }
                set
                {
                    // A version may sit under either Wideband or Narrowband.
                    if (value != null && !(value is Band))
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                    base.Parent = value;
                }
            }
            /// <summary>
            /// Загрузка данных из узла.
            /// </summary>
            /// <param name="node">Загружаемый узел.</param>
            /// <exception cref="ArgumentNullException"><paramref name="node"/> is null.</exception>
            public override void Load(System.Xml.XmlNode node)
            {
                base.Load(node);
                // An id that parses but is outside 0..127 is dropped by the setter, so a freshly
                // created version keeps 0.
                Index = Int32.Parse(GetAttribute(node, NAME_ATTRIBUTE_ID));
            }
            public override void Save(System.Xml.XmlNode node)
            {
                base.Save(node);
                AddAttribute(node, NAME_ATTRIBUTE_ID, Index.ToString());
            }
            /// <summary>
            /// Текстовое описание.
            /// </summary>
            /// <returns>Текстовое описание.</returns>
            public override string ToString()
            {
                return String.Format("Версия [{0}]", Index);
            }
        }
        /// <summary>
        /// Элемент модели с именем.
        /// </summary>
        public class NamedItem : GroupableItem
        {
            /// <summary>
            /// Пустое имя.
            /// </summary>
            private const string NO_NAME = "<Без имени>";
            /// <summary>
            /// Название.
            /// </summary>
            private string name = String.Empty;
            /// <summary>
            /// Название.
            /// </summary>
            [DisplayName("Название")]
            public string Name 
            {
                get { return name; }
                // Null becomes empty and whitespace is trimmed, so Name is never null. For
                // example, "  a " becomes "a" and "   " becomes "".
                set { name = (value ?? String.Empty).Trim(); }
            }
            /// <summary>
            /// Родительский элемент.
            /// </summary>
            /// <param name="item">Новый родитель.</param>
            /// <returns>Текущий родитель.</returns>
            /// <exception cref="ArgumentOutOfRangeException">Только <see cref="Version"/>, <see cref="Group"/> или <c>null</c>.</exception>
            public override Item Parent
            {
                get { return base.Parent; }
                set
                {
                    // Groups and parameters go under a Version or a Group, so groups can nest to
                    // any depth.
                    if (value != null && !(value is Version || value is Group))
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                    base.Parent = value;
                }
            }
            /// <summary>
            /// Загрузка данных из узла.
            /// </summary>
            /// <param name="node">Загружаемый узел.</param>
            /// <exception cref="ArgumentNullException"><paramref name="node"/> is null.</exception>
            public override void Load(System.Xml.XmlNode node)
            {
                base.Load(node);
                // Goes through the setter, so a loaded name is trimmed.
                Name = GetAttribute(node, NAME_ATTRIBUTE_NAME);
            }
            public override void Save(System.Xml.XmlNode node)
            {
                base.Save(node);
                AddAttribute(node, NAME_ATTRIBUTE_NAME, Name);
            }
            /// <summary>
            /// Текстовое описание.
            /// </summary>
            /// <returns>Текстовое описание.</returns>
            public override string ToString()
            {
                // Name cannot be null, so only an empty name shows the placeholder.
                return !String.IsNullOrEmpty(Name) ? Name : NO_NAME;
            }
        }
        /// <summary>
        /// Группа параметров.
        /// </summary>
        public sealed class Group : NamedItem
        {
        }
        /// <summary>
        /// Параметр.
        /// </summary>
        public sealed class Parameter : NamedItem
        {
            /// <summary>
            /// Индекс в пакете.
            /// </summary>
            private int index;
            /// <summary>
            /// Индекс в пакете.
            /// </summary>
            [DisplayName("Индекс поля")]
            public int Index
            {
                get { return index; }
                set
                {
                    // Negative values are ignored. Unlike Version.Index, there is no upper bound.
                    if (value >= 0)
                    {
                        index = value;
                    }
                }
            }
            /// <summary>
            /// Загрузка данных из узла.
            /// </summary>
            /// <param name="node">Загружаемый узел.</param>
            /// <exception cref="ArgumentNullException"><paramref name="node"/> is null.</exception>
            public override void Load(System.Xml.XmlNode node)
            {
                base.Load(node);
                // A negative id is dropped by the setter, leaving 0 on a fresh parameter.
                Index = Int32.Parse(GetAttribute(node, NAME_ATTRIBUTE_ID));
            }
            public override void Save(System.Xml.XmlNode node)
            {
                base.Save(node);
                AddAttribute(node, NAME_ATTRIBUTE_ID, Index.ToString());
            }
            /// <summary>
            /// Текстовое описание.
            /// </summary>
            /// <returns>Текстовое описание.</returns>
            public override string ToString()
            {
                // For example, name "Temp" with index 3 gives "Temp (3)", and an unnamed parameter
                // gives "<Без имени> (3)".
                return String.Format("{0} ({1})", base.ToString(), Index);
            }
        }
    }
}
