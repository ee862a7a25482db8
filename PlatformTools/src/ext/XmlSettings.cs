/*
 * Keeps settings in an XmlDocument and addresses values by slash-separated paths relative to the
 * root element. The last segment may name an attribute after ":", and any segment may pick the
 * n-th same-named child with "[n]". Assigning FileName loads a file and Save writes it back;
 * virtual hooks can replace the document or veto a load or save. Reads and writes all go through
 * ResolvePath. On top of it sit typed getters with defaults, Base64 byte values, streams that
 * store their bytes when closed, and reflection that maps an object's public members to attributes
 * of one element.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;

namespace PlatformTools.ext
{
    public class XmlSettings
    {
        /// <summary>
        /// In read mode it wraps decoded bytes and settings stays null. In write mode it buffers
        /// writes and, on Close or Dispose, stores the buffer as Base64 at the path. ToArray still
        /// works after the base stream is closed.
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
                base.Close();
                if (settings != null)
                    settings.SetKeyValue(path, ToArray());
            }
        }

        public const string SEPARATOR_NODE = "/";

        public const string SEPARATOR_ATTR = ":";

        /// <summary>
        /// Index 0 is the opening and index 1 the closing bracket that ResolvePath looks for.
        /// </summary>
        public const string SEPARATOR_BRACKET = "[]";

        /// <summary>
        /// Limits reflection to public instance members, including inherited ones.
        /// </summary>
        public const BindingFlags FIELD_SERACH_MASK = BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy;

        private XmlDocument document;

        private string fileName;

        private readonly bool skipOpenErrors;

        /// <summary>
        /// skipOpenErrors and the document must be set before FileName, because its setter loads
        /// the file. RootNodeName is only needed later, when a write creates the root.
        /// </summary>
        public XmlSettings(bool skipOpenErrors = false, string fileName = null)
        {
            this.skipOpenErrors = skipOpenErrors;
            ReinitializeDocument();
            FileName = fileName;
            RootNodeName = "settings";
        }

        /// <summary>
        /// Called at construction, after a failed load and whenever FileName is set to null.
        /// </summary>
        protected virtual XmlDocument InitializeDocument()
        {
            return new XmlDocument();
        }

        /// <summary>
        /// Returning false cancels the write; Save then throws InvalidOperationException.
        /// </summary>
        protected virtual bool BeforeSave(XmlDocument document)
        {
            return true;
        }

        /// <summary>
        /// Returning false makes the load count as failed, and the document is reset to an empty
        /// one.
        /// </summary>
        protected virtual bool AfterLoad(XmlDocument document)
        {
            return true;
        }

        /// <summary>
        /// Example: "db/conn[1]:host" takes child "db" of the root element, then the second child
        /// named "conn", and returns its "host" attribute. Without autoCreate, any missing part
        /// returns null. With autoCreate, missing parts are created. An empty path or a segment
        /// that is only separators throws FormatException.
        /// </summary>
        protected virtual XmlNode ResolvePath(string path, bool autoCreate = false)
        {
            string[] elements = path.Split(XmlSettings.SEPARATOR_NODE.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            if (elements.Length == 0)
                throw new FormatException("Elements is empty");

            XmlElement element = document.DocumentElement;

            if (element == null)
            {
                if (!autoCreate)
                    return null;
                element = document.CreateElement(RootNodeName);
                document.AppendChild(element);
            }

            for (int i = 0; i < elements.Length; i++)
            {
                string attrName = null;

                string[] attrElems = elements[i].Split(XmlSettings.SEPARATOR_ATTR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                switch (attrElems.Length)
                {
                    case 0:
                        throw new FormatException(string.Format("Element at {0} is empty", i + 1));
                    case 1:
                        break;
                    // An attribute is allowed only on the last segment, as in "a/b:c".
                    case 2:
                        if (i < elements.Length - 1)
                            throw new FormatException(string.Format("Attribute at {0} is not allowed", i + 1));
                        elements[i] = attrElems[0];
                        attrName = attrElems[1];
                        break;
                }

                int nodeIndex = 0;
                int startBracket = elements[i].IndexOf(XmlSettings.SEPARATOR_BRACKET[0]);
                int finishBracket = elements[i].LastIndexOf(XmlSettings.SEPARATOR_BRACKET[1]);

                // Brackets must come as a pair, and "]" must be the last character, so "a[1]"
                // passes while "a[1" and "a[1]x" throw.
                if ((startBracket < 0) != (finishBracket < 0) || (finishBracket >= 0 && finishBracket != elements[i].Length - 1))
                    throw new FormatException(string.Format("Invalid brackets at {0}", i + 1));

                if (finishBracket >= 0)
                {
                    // "[]", "[x]" and "[-1]" all throw.
                    if (!int.TryParse(elements[i].Substring(startBracket + 1, finishBracket - startBracket - 1), out nodeIndex) || nodeIndex < 0)
                        throw new FormatException(string.Format("Invalid bracket value at {0}", i + 1));

                    elements[i] = elements[i].Substring(0, startBracket);
                }

                // Only children with the matching name are counted. With children b, c, b, the
                // path "b[1]" selects the third child.
                int nodeIndexCounter = 0;
                bool nodeIndexFound = false;
                for (int k = 0; k < element.ChildNodes.Count; k++)
                    if (element.ChildNodes[k].Name == elements[i])
                        if (nodeIndexCounter++ == nodeIndex)
                        {
                            element = element.ChildNodes[k] as XmlElement;
                            nodeIndexFound = true;
                            break;
                        }

                // Only one element is appended, whatever index was asked for. If "b[3]" is missing
                // but one "b" exists, the new element becomes "b[1]".
                if (!nodeIndexFound)
                {
                    if (!autoCreate)
                        return null;
                    XmlElement newElement = document.CreateElement(elements[i]);
                    element.AppendChild(newElement);
                    element = newElement;
                }

                // This happens when the matching child is a node other than an element.
                if (element == null)
                    throw new FormatException(string.Format("Node is not element at {0}", i + 1));

                // A missing attribute is created with an empty value only when autoCreate is set.
                if (attrName != null)
                {
                    XmlAttribute attr = element.Attributes[attrName];

                    if (attr != null)
                        return attr;

                    if (autoCreate)
                    {
                        element.SetAttribute(attrName, string.Empty);
                        return element.Attributes[attrName];
                    }
                    else
                        return null;
                }
                else
                    if (i == elements.Length - 1)
                        return element;
            }

            return null;
        }

        private void ReinitializeDocument()
        {
            document = InitializeDocument();
        }

        /// <summary>
        /// Loading replaces the document's contents. Any exception is swallowed, and a failed or
        /// vetoed load leaves a fresh empty document, never a partial one.
        /// </summary>
        private bool Load(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                throw new ArgumentNullException("fileName");
            try
            {
                document.Load(fileName);
                if (AfterLoad(document))
                    return true;
            }
            catch
            {
            }
            ReinitializeDocument();
            return false;
        }

        /// <summary>
        /// Returns false both for a hook veto and for any exception while writing.
        /// </summary>
        private bool InternalSave(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                throw new ArgumentNullException("fileName");

            if (!BeforeSave(document))
                return false;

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
        /// Types like decimal, DateTime and enums are not primitive, so SetKeyValue handles them as
        /// objects.
        /// </summary>
        private static bool IsSupportPrimitive(Type type)
        {
            return type.IsPrimitive || type == typeof(string);
        }

        /// <summary>
        /// Used only when a write must create the missing root element. Reads never compare it with
        /// the loaded root's name.
        /// </summary>
        public string RootNodeName
        {
            get;
            set;
        }

        /// <summary>
        /// Get returns null for a missing node and does not create it. For an element it returns
        /// InnerText, which joins the text of all descendants. Set creates the path first.
        /// </summary>
        public string this[string path]
        {
            get
            {
                XmlNode node = ResolvePath(path);

                if (node == null)
                    return null;

                switch (node.NodeType)
                {
                    case XmlNodeType.Attribute:
                        return (node as XmlAttribute).Value;
                    case XmlNodeType.Element:
                        return (node as XmlElement).InnerText;
                    default:
                        throw new InvalidProgramException(string.Format("Unknown node type {0}", node.NodeType));
                }
            }
            set
            {
                XmlNode node = ResolvePath(path, autoCreate: true);

                switch (node.NodeType)
                {
                    case XmlNodeType.Attribute:
                        (node as XmlAttribute).Value = value;
                        break;
                    case XmlNodeType.Element:
                        (node as XmlElement).InnerText = value;
                        break;
                    default:
                        throw new InvalidProgramException(string.Format("Unknown node type {0}", node.NodeType));
                }
            }
        }

        /// <summary>
        /// fileName is cleared before loading. If a load fails and skipOpenErrors is false, the
        /// exception leaves FileName null. If skipOpenErrors is true, the name is kept over an
        /// empty document, so a later Save creates the file. Assigning the current name does not
        /// reload.
        /// </summary>
        public string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                if (fileName == value)
                    return;
                fileName = null;

                if (value == null)
                    ReinitializeDocument();
                else
                {
                    if (!Load(value) && !skipOpenErrors)
                        throw new InvalidOperationException("Error open or read XML file");
                    fileName = value;
                }
            }
        }

        /// <summary>
        /// Also becomes true once any write has created the root, even if no file was loaded.
        /// </summary>
        public bool Loaded
        {
            get { return document.HasChildNodes; }
        }

        /// <summary>
        /// Throws when FileName is blank, when BeforeSave vetoes or when the write fails.
        /// </summary>
        public void Save()
        {
            if (string.IsNullOrWhiteSpace(FileName))
                throw new ArgumentNullException("fileName");

            if (!InternalSave(FileName))
                throw new InvalidOperationException("Error open or create XML file");
        }

        /// <summary>
        /// A missing key returns the default, because result starts as the default. An unparsable
        /// value also returns the default, for example "yes" gives defaultValue, not the false
        /// written by TryParse.
        /// </summary>
        public bool GetKeyBool(string path, bool defaultValue = false)
        {
            bool result = defaultValue;
            string value = this[path];

            if (value == null || bool.TryParse(value, out result))
                return result;

            return defaultValue;
        }

        public int GetKeyInt(string path, int defaultValue = 0)
        {
            int result = defaultValue;
            string value = this[path];

            if (value == null || int.TryParse(value, out result))
                return result;
            else
                return defaultValue;
        }

        /// <summary>
        /// TryParse uses the current culture, as does the ToString in SetKeyValue, so a file
        /// written under one culture may not parse under another.
        /// </summary>
        public float GetKeyFloat(string path, float defaultValue = 0)
        {
            float result = defaultValue;
            string value = this[path];

            if (value == null || float.TryParse(value, out result))
                return result;
            else
                return defaultValue;
        }

        public double GetKeyDouble(string path, double defaultValue = 0)
        {
            double result = defaultValue;
            string value = this[path];

            if (value == null || double.TryParse(value, out result))
                return result;
            else
                return defaultValue;
        }

        public string GetKeyString(string path, string defaultValue = "")
        {
            return this[path] ?? defaultValue;
        }

        /// <summary>
        /// A missing key yields an empty array. Surrounding whitespace is trimmed before decoding,
        /// and text that is not Base64 throws FormatException.
        /// </summary>
        public byte[] GetKeyRaw(string path)
        {
            string rawData = this[path];
            return (rawData == null) ? new byte[0] : (Convert.FromBase64String(rawData.Trim()) ?? new byte[0]);
        }

        public Stream GetKeyReadStream(string path)
        {
            return new NodeStream(GetKeyRaw(path));
        }

        /// <summary>
        /// Nothing is stored until the stream is closed or disposed. Closing an empty stream stores
        /// an empty string.
        /// </summary>
        public Stream GetKeyWriteStream(string path)
        {
            return new NodeStream(this, path);
        }

        /// <summary>
        /// Fills public instance fields and read-write properties of value from attributes of the
        /// element at path. Each attribute name is the member name passed through LowerFirstChar.
        /// Members with no attribute are overwritten with their type's default, not left alone.
        /// Convert.ChangeType converts the text and throws when it cannot.
        /// </summary>
        public object DeserializeObject(string path, object value)
        {
            if (path.IndexOf(SEPARATOR_ATTR) >= 0)
                throw new ArgumentException("Attribute not supperted for deserialization");
            Type typeOfObject = value.GetType();
            // Unwraps Nullable<T> so ChangeType converts to T; a missing value takes the default
            // of the declared type, which is null for Nullable<T>.
            Func<Type, Type> underlyingType = t =>
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>))
                    t = Nullable.GetUnderlyingType(t);
                return t;
            };

            foreach (FieldInfo field in typeOfObject.GetFields(FIELD_SERACH_MASK))
            {
                string rawValue = this[path + SEPARATOR_ATTR + field.Name.LowerFirstChar()];
                Type typeOfField = underlyingType(field.FieldType);

                if (rawValue != null)
                    field.SetValue(value, Convert.ChangeType(rawValue, typeOfField));
                else if (field.FieldType.IsValueType)
                    field.SetValue(value, Activator.CreateInstance(field.FieldType));
                else
                    field.SetValue(value, null);
            }

            foreach (PropertyInfo property in typeOfObject.GetProperties(FIELD_SERACH_MASK))
            {
                // Skipping read-only and write-only properties keeps this set the same as the one
                // SetKeyValue writes.
                if (!property.CanWrite || !property.CanRead)
                    continue;

                string rawValue = this[path + SEPARATOR_ATTR + property.Name.LowerFirstChar()];
                Type typeOfField = underlyingType(property.PropertyType);

                if (rawValue != null)
                    property.SetValue(value, Convert.ChangeType(rawValue, typeOfField), null);
                else if (property.PropertyType.IsValueType)
                    property.SetValue(value, Activator.CreateInstance(property.PropertyType), null);
                else
                    property.SetValue(value, null, null);
            }
            return value;
        }

        /// <summary>
        /// Needs a public parameterless constructor, or a value type. For a struct the boxed copy
        /// is filled and then unboxed.
        /// </summary>
        public T DeserializeObject<T>(string path)
        {
            T result = (T)Activator.CreateInstance(typeof(T));
            return (T)DeserializeObject(path, result);
        }

        /// <summary>
        /// A byte array is stored as Base64, and a primitive or string as its ToString text. Any
        /// other object is written member by member. Example: {Host = "h", Port = 5} at "db/conn"
        /// gives &lt;conn host="h" port="5" /&gt;.
        /// </summary>
        public void SetKeyValue(string path, object value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            if (value is Byte[])
            {
                this[path] = Convert.ToBase64String((Byte[])value);
                return;
            }

            Type typeOfObject = value.GetType();
            if (IsSupportPrimitive(typeOfObject))
            {
                this[path] = value.ToString();
                return;
            }

            // This check comes after the scalar cases, so scalars may target an attribute path but
            // objects may not.
            if (path.IndexOf(SEPARATOR_ATTR) >= 0)
                throw new ArgumentException("Attribute not supperted for serialization");

            foreach (FieldInfo field in typeOfObject.GetFields(FIELD_SERACH_MASK))
            {
                if (field.IsStatic)
                    continue;

                object fieldValue = field.GetValue(value);
                // Null and non-primitive members are skipped, so attributes already stored for
                // them stay unchanged. A Nullable<int> holding a value boxes to int and is
                // written.
                if (fieldValue == null || !IsSupportPrimitive(fieldValue.GetType()))
                    continue;

                SetKeyValue(path + SEPARATOR_ATTR + field.Name.LowerFirstChar(), fieldValue);
            }

            foreach (PropertyInfo property in typeOfObject.GetProperties(FIELD_SERACH_MASK))
            {
                if (!property.CanWrite || !property.CanRead)
                    continue;

                object propertyValue = property.GetValue(value, null);
                if (propertyValue == null || !IsSupportPrimitive(propertyValue.GetType()))
                    continue;

                SetKeyValue(path + SEPARATOR_ATTR + property.Name.LowerFirstChar(), propertyValue);
            }
        }
    }
}
