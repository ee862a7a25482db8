/*
 * Keeps settings in an XmlDocument and addresses them by paths such as "window[1]/size:width".
 * These paths are resolved below the document element, so the root's own name is never part of a
 * path. ResolvePath walks these paths and can create the missing parts, and the string indexer
 * reads or writes the text at the end of a path. The typed getters, SetKeyValue and
 * DeserializeObject are all built on the indexer. Assigning FileName loads the file at once, Save
 * writes the document back to that file, and NodeStream turns stream bytes into a base64 value
 * when the stream is closed.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Utils;

namespace PlatformTools
{
    public class XmlSettings
    {
        /// <summary>
        /// Path steps are split on "/", an optional ":" part names an attribute of the last
        /// element, and "[n]" picks the n-th same-named child, counting from zero.
        /// </summary>
        public const string SEPARATOR_NODE = "/";
        public const string SEPARATOR_ATTR = ":";
        /// <summary>
        /// Index 0 is the opening bracket and index 1 the closing bracket; ResolvePath reads each
        /// one separately.
        /// </summary>
        public const string SEPARATOR_BRACKET = "[]";

        /// <summary>
        /// Both serialization directions use these flags to reach public instance fields and
        /// properties, including inherited ones.
        /// </summary>
        public const System.Reflection.BindingFlags FIELD_SERACH_MASK = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy;

        private XmlDocument document;
        private string fileName;
        private readonly bool skipOpenErrors;
        private string rootNodeName;

        #region Construction
        /// <summary>
        /// ReinitializeDocument must run before FileName is set, so the document exists if Load
        /// fails. It calls the virtual InitializeDocument, so an override runs before a derived
        /// constructor's body.
        /// </summary>
        public XmlSettings(bool skipOpenErrors = false, string fileName = null)
        {
            this.skipOpenErrors = skipOpenErrors;
            ReinitializeDocument();
            FileName = fileName;
            RootNodeName = "settings";
        }
        #endregion

        #region Protected
        protected virtual XmlDocument InitializeDocument() { return new XmlDocument(); }
        protected virtual bool BeforeSave(XmlDocument document) { return true; }
        protected virtual bool AfterLoad(XmlDocument document) { return true; }

        /// <summary>
        /// Returns an XmlElement, or an XmlAttribute when the last step has ":attr". It returns
        /// null when something is missing and autoCreate is false, and throws FormatException for
        /// malformed paths.
        /// </summary>
        protected virtual XmlNode ResolvePath(string path, bool autoCreate = false)
        {
            // RemoveEmptyEntries makes leading, trailing or doubled slashes harmless, but a path
            // made only of slashes leaves no elements and throws.
            var elements = path.Split(SEPARATOR_NODE.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            if (!(elements.Length > 0)) throw new FormatException("Elements is empty");

            var root = document.DocumentElement;
            if (root == null)
            {
                if (!autoCreate) return null;

                root = document.CreateElement(RootNodeName);
                document.AppendChild(root);
            }

            for (var index = 0; index < elements.Length; index++)
            {
                string attrName = null;
                // "size:width" gives two parts, and an element such as "::" gives none, which
                // throws.
                var parts = elements[index].Split(SEPARATOR_ATTR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                switch (parts.Length)
                {
                    case 0: throw new FormatException(String.Format("Element at {0} is empty", index + 1));
                    case 1: break;
                    case 2:
                        // An attribute is accepted only on the final step, so "a:x/b" fails at
                        // step 1.
                        if (index < elements.Length - 1) throw new FormatException(String.Format("Attribute at {0} is not allowed", index + 1));
                        elements[index] = parts[0];
                        attrName = parts[1];
                        break;
                }

                var num = 0; // Номер узла в цикле поиска
                var open = elements[index].IndexOf(SEPARATOR_BRACKET[0]); // Символ [
                var close = elements[index].LastIndexOf(SEPARATOR_BRACKET[1]); // Символ ]
                // Brackets must both be present or both absent, and "]" must be the last
                // character; "item[2]x" is rejected.
                if (((open < 0) != (close < 0)) || (close >= 0 && close != (elements[index].Length - 1))) throw new FormatException(String.Format("Invalid brackets at {0}", index + 1));
                if (close >= 0)
                {
                    // For "item[2]", open is 4 and close is 6, so the substring is "2", num
                    // becomes 2 and the name becomes "item".
                    if (!int.TryParse(elements[index].Substring(open + 1, close - open - 1), out num) || num < 0) throw new FormatException(String.Format("Invalid bracket value at {0}", index + 1));
                    elements[index] = elements[index].Substring(0, open);
                }

                // nodeCount counts only the children whose name matches, so "item[2]" selects the
                // third "item" child even if other elements come between them.
                var nodeCount = 0;
                var found = false;
                for (var i = 0; i < root.ChildNodes.Count; i++)
                {
                    if (root.ChildNodes[i].Name != elements[index] || (nodeCount++ != num)) continue;

                    // A matching child that is not an XmlElement becomes null here, and the check
                    // after the loop turns that into FormatException.
                    root = root.ChildNodes[i] as XmlElement;
                    found = true;
                    break;
                }
                if (!found)
                {
                    if (!autoCreate) return null;

                    // Only one element is appended, after the existing children, whatever num
                    // asked for.
                    var element = document.CreateElement(elements[index]);
                    root.AppendChild(element);
                    root = element;
                }

                if (root == null) throw new FormatException(String.Format("Node is not element at {0}", index + 1));
                if (attrName != null)
                {
                    var attribute = root.Attributes[attrName];
                    if (attribute != null) return attribute;
                    if (autoCreate)
                    {
                        // A missing attribute is created with an empty value, so that the caller
                        // can then assign to it.
                        root.SetAttribute(attrName, string.Empty);
                        return root.Attributes[attrName];
                    }
                    return null;
                }

                if (index == elements.Length - 1) return root; // Последнний элемент пути и не является аттрибутом - тогда возвращается элемент
            }

            return null;
        } // ResolvePath
        #endregion

        #region Private
        private void ReinitializeDocument()
        {
            document = InitializeDocument();
        }

        /// <summary>
        /// Any exception, or a false result from AfterLoad, discards the partly loaded document and
        /// gives a fresh one, so the object never keeps a half-read file.
        /// </summary>
        private bool Load(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName)) throw new ArgumentNullException("fileName");

            try
            {
                document.Load(fileName);
                if (AfterLoad(document)) return true;
            }
            catch
            {
            }
            ReinitializeDocument();
            return false;
        }

        /// <summary>
        /// BeforeSave can cancel the write, and I/O or XML errors are swallowed and turned into
        /// false.
        /// </summary>
        private bool InternalSave(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName)) throw new ArgumentNullException("fileName");

            if (!BeforeSave(document)) return false;
            try
            {
                document.Save(fileName);
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Decimal, DateTime and enums are not primitive, so SetKeyValue skips them when they
        /// appear as members.
        /// </summary>
        private static bool IsSupportPrimitive(Type type)
        {
            return type.IsPrimitive || type == typeof(string);
        }
        #endregion

        #region Open properties
        /// <summary>
        /// This is read only when ResolvePath has to create a missing document element; a loaded
        /// root of any name is used as it is.
        /// </summary>
        public string RootNodeName
        {
            get { return rootNodeName; }
            set { rootNodeName = value; }
        }

        /// <summary>
        /// The getter returns null for a missing path and never creates nodes. The setter creates
        /// the whole path, and for an element it replaces all of that element's content with plain
        /// text.
        /// </summary>
        public string this[string path]
        {
            get
            {
                var node = ResolvePath(path);
                if (node == null) return null; // node not exist
                switch (node.NodeType)
                {
                    case XmlNodeType.Attribute: return (node as XmlAttribute).Value;
                    case XmlNodeType.Element: return (node as XmlElement).InnerText;
                    default: throw new InvalidProgramException(String.Format("Unknown node type {0}", node.NodeType));
                }
            }
            set
            {
                var node = ResolvePath(path, true);
                switch (node.NodeType)
                {
                    case XmlNodeType.Attribute: (node as XmlAttribute).Value = value; break;
                    case XmlNodeType.Element: (node as XmlElement).InnerText = value; break;
                    default: throw new InvalidProgramException(String.Format("Unknown node type {0}", node.NodeType));
                }
            }
        }
        #endregion

        #region Main properties
        public string FileName
        {
            get { return fileName; }
            set
            {
                // Assigning the current name again does nothing, so it cannot be used to reload
                // the file.
                if (fileName == value) return;

                // Clearing fileName first means that if Load throws, FileName stays null rather
                // than naming a file that failed to load.
                fileName = null; // Файл будет закрыт в любом случае
                if (value == null)
                {
                    ReinitializeDocument();
                }
                else
                {
                    // A blank name makes Load throw ArgumentNullException even when skipOpenErrors
                    // is set. An unreadable file with skipOpenErrors set keeps the name over an
                    // empty document, so Save creates the file.
                    if (!Load(value) && !skipOpenErrors) throw new InvalidOperationException("Error open or read XML file");
                    fileName = value;
                }
            }
        }

        /// <summary>
        /// This becomes true after a successful load, and also after any setter has created the
        /// root element.
        /// </summary>
        public bool Loaded { get { return document.HasChildNodes; } }

        public void Save()
        {
            if (string.IsNullOrWhiteSpace(FileName)) throw new ArgumentNullException("fileName");
            if (!InternalSave(FileName)) throw new InvalidOperationException("Error open or create XML file");
        }
        #endregion

        #region Get values
        public bool GetKeyBool(string path, bool defaultValue = false)
        {
            bool result = defaultValue;
            var value = this[path];
            // TryParse sets result to false when it fails, so the explicit default return below is
            // needed; a missing key keeps the default given at the start.
            if (value == null || bool.TryParse(value, out result)) return result;
            return defaultValue;
        }

        public int GetKeyInt(string path, int defaultValue = 0)
        {
            int result = defaultValue;
            var value = this[path];
            // "1.5" fails int parsing and yields defaultValue.
            if (value == null || int.TryParse(value, out result)) return result;
            return defaultValue;
        }

        public float GetKeyFloat(string path, float defaultValue = 0.0f)
        {
            float result = defaultValue;
            var value = this[path];
            // Parsing uses the current culture, so the decimal separator depends on the machine.
            if (value == null || float.TryParse(value, out result)) return result;
            return defaultValue;
        }

        public double GetKeyDouble(string path, double defaultValue = 0.0)
        {
            double result = defaultValue;
            var value = this[path];
            if (value == null || double.TryParse(value, out result)) return result;
            return defaultValue;
        }

        public string GetKeyString(string path, string defaultValue = "")
        {
            var result = this[path];
            return result ?? defaultValue;
        }

        public byte[] GetKeyRaw(string path)
        {
            var value = this[path];
            // A missing key gives an empty array, but text that is not valid base64 makes Convert
            // throw FormatException.
            if (value == null) return new byte[] { };
            return Convert.FromBase64String(value.Trim()) ?? new byte[] { };
        }

        public Stream GetKeyReadStream(string path)
        {
            // This stream only reads; its settings field is null, so closing it writes nothing.
            return new NodeStream(GetKeyRaw(path));
        }

        public Stream GetKeyWriteStream(string path)
        {
            // Bytes are written into memory and stored as base64 at path only when the stream is
            // closed or disposed.
            return new NodeStream(this, path);
        }

        public object DeserializeObject(string path, object value)
        {
            // Each member is read from an attribute of the element at path, so the path itself
            // must not name an attribute.
            if (path.IndexOf(SEPARATOR_ATTR) >= 0) throw new ArgumentException("Attribute not supperted for deserialization");

            var type = value.GetType();
            Func<Type, Type> typeResolver = t =>
            {
                // Nullable<int> is converted through int, because Convert.ChangeType cannot target
                // Nullable types.
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>)) t = Nullable.GetUnderlyingType(t);
                return t;
            };
            // Every public instance field is assigned. A missing attribute resets a value type to
            // its default (null for Nullable<T>) and a reference type to null, so values set
            // before the call are lost.
            foreach (var fieldInfo in type.GetFields(FIELD_SERACH_MASK))
            {
                var item = this[path + SEPARATOR_ATTR + StringHelper.LowerFirstChar(fieldInfo.Name)];
                var checkType = typeResolver(fieldInfo.FieldType);

                // Convert.ChangeType uses the current culture and throws for text that cannot be
                // converted, for example "abc" for an int field.
                if (item != null) fieldInfo.SetValue(value, Convert.ChangeType(item, checkType));
                else if (fieldInfo.FieldType.IsValueType) fieldInfo.SetValue(value, Activator.CreateInstance(fieldInfo.FieldType));
                else fieldInfo.SetValue(value, null);
            }
            foreach (var propertyInfo in type.GetProperties(FIELD_SERACH_MASK))
            {
                // Only properties that can be both read and written take part, the same rule
                // SetKeyValue applies, and a missing attribute resets them just as for fields.
                if (!propertyInfo.CanWrite || !propertyInfo.CanRead) continue;

                var item = this[path + SEPARATOR_ATTR + StringHelper.LowerFirstChar(propertyInfo.Name)];
                var checkType = typeResolver(propertyInfo.PropertyType);

                if (item != null) propertyInfo.SetValue(value, Convert.ChangeType(item, checkType), null);
                else if (propertyInfo.PropertyType.IsValueType) propertyInfo.SetValue(value, Activator.CreateInstance(propertyInfo.PropertyType), null);
                else propertyInfo.SetValue(value, null, null);
            }
            return value;
        }

        public T DeserializeObject<T>(string path)
        {
            // T needs a public parameterless constructor. For a struct, the boxed copy is filled
            // and then unboxed on return.
            var value = (T)Activator.CreateInstance(typeof(T));
            return (T)DeserializeObject(path, value);
        }
        #endregion

        #region Set values
        /// <summary>
        /// A byte array is stored as base64, and a primitive or string is stored through ToString
        /// at path, which may itself end in ":attr". Any other object is spread into one attribute
        /// per member under the element at path.
        /// </summary>
        public void SetKeyValue(string path, object value)
        {
            if (value == null) throw new ArgumentNullException("value");
            if (value is byte[]) { this[path] = Convert.ToBase64String((byte[])value); return; }

            var type = value.GetType();
            if (IsSupportPrimitive(type)) { this[path] = value.ToString(); return; }
            if (path.IndexOf(SEPARATOR_ATTR) >= 0) throw new ArgumentException("Attribute not supperted for serialization");

            foreach (var fieldInfo in type.GetFields(FIELD_SERACH_MASK))
            {
                if (fieldInfo.IsStatic) continue;

                var itemValue = fieldInfo.GetValue(value);
                // Null and non-primitive member values are skipped without any notice, so nested
                // objects are not stored. DeserializeObject then resets those members to their
                // defaults.
                if (itemValue == null || !IsSupportPrimitive(itemValue.GetType())) continue;

                // This recursive call always takes the primitive branch above, writing path plus
                // ":" plus the converted member name.
                SetKeyValue(path + SEPARATOR_ATTR + StringHelper.LowerFirstChar(fieldInfo.Name), itemValue);
            }

            foreach (var propertyInfo in type.GetProperties(FIELD_SERACH_MASK))
            {
                if (!propertyInfo.CanWrite || !propertyInfo.CanRead) continue;

                var itemValue = propertyInfo.GetValue(value, null);
                if (itemValue == null || !IsSupportPrimitive(itemValue.GetType())) continue;
                SetKeyValue(path + SEPARATOR_ATTR + StringHelper.LowerFirstChar(propertyInfo.Name), itemValue);
            }
        }
        #endregion

        #region Private class
        /// <summary>
        /// Wraps decoded bytes for reading, or gathers bytes for writing that go back to the
        /// settings when the stream is closed.
        /// </summary>
        private sealed class NodeStream : MemoryStream
        {
            private readonly string path;
            private readonly XmlSettings settings;

            public NodeStream(byte[] rawData)
                : base(rawData)
            {
            }

            public NodeStream(XmlSettings settings, string path)
            {
                this.path = path;
                this.settings = settings;
            }

            public override void Close()
            {
                // The base stream is closed first, and ToArray still returns the buffered bytes
                // from a closed MemoryStream.
                base.Close();
                if (settings != null) settings.SetKeyValue(path, this.ToArray());
            }
        }
        #endregion
    }
}
