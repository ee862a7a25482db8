using System;
using System.IO;
using System.Linq;

namespace PlatformTools
{
	/// <summary>
	/// Represent XML document for load/save settings
	/// </summary>
	public class XmlSettings
	{
		public string RootNodeName { get; set; }

		#region ResolvePath

		public const string SEPARATOR_NODE = "/";
		public const string SEPARATOR_ATTR = ":";
		public const string SEPARATOR_BRACKET = "[]";

		protected virtual System.Xml.XmlDocument InitializeDocument()
		{
			return new System.Xml.XmlDocument();
		}

		protected virtual bool BeforeSave(System.Xml.XmlDocument document)
		{
			return true;
		}

		protected virtual bool AfterLoad(System.Xml.XmlDocument document)
		{
			return true;
		}

		protected virtual System.Xml.XmlNode ResolvePath(string path, bool autoCreate = false)
		{			
			// make array of nodes: [ subpath, representation of ]
			string[] nodes = path.Split(SEPARATOR_NODE.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			if (nodes.Length <= 0)
				throw new FormatException("Elements is empty");

			System.Xml.XmlElement xmlNode = document.DocumentElement;
			if (xmlNode == null)
			{
				if (!autoCreate)
					return null;

				xmlNode = document.CreateElement(RootNodeName);
				document.AppendChild(xmlNode);
			}

			for (int i = 0; i < nodes.Length; i++)
			{
				string xmlAttr = null;

				// split nodes by attributes
				string[] attrs = nodes[i].Split(SEPARATOR_ATTR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				switch (attrs.Length)
				{
					case 0:
						throw new FormatException(string.Format("Element at {0} is empty", (i + 1)));

					case 2:
						// An attribute is accepted only on the last segment, because the attribute
						// node ends the walk.
						if (i < nodes.Length - 1)
							throw new FormatException(string.Format("Attribute at {0} is not allowed", (i + 1)));

						nodes[i] = attrs[0];
						xmlAttr  = attrs[1];
						break;
				}

				// watch for brackets contains in node
				int elemIndex = 0;
				int openIndex = nodes[i].IndexOf(SEPARATOR_BRACKET[0]);
				int closeIndex = nodes[i].LastIndexOf(SEPARATOR_BRACKET[1]);
				// Brackets must come as a pair, and the closing one must end the segment. "a[1]"
				// is valid, while "a[1]x" and "a1]" are rejected.
				if (((openIndex < 0) != (closeIndex < 0)) || ((closeIndex >= 0) && (closeIndex != nodes[i].Length - 1)))
					throw new FormatException(string.Format("Invalid brackets at {0}", (i + 1)));

				if (closeIndex >= 0)
				{
					if (!int.TryParse(nodes[i].Substring(openIndex + 1, closeIndex - openIndex - 1), out elemIndex) || (elemIndex < 0))
						throw new FormatException(string.Format("Invalid bracket value at {0}", (i + 1)));

					nodes[i] = nodes[i].Substring(0, openIndex);
				}

				// resolve element on next level
				int maxIndex = 0;
				bool resolved = false;
				for (int j = 0; j < xmlNode.ChildNodes.Count; j++)
				{
					if (xmlNode.ChildNodes[j].Name == nodes[i])
					{
						// maxIndex counts same-named children seen so far, and the count is
						// compared before it is incremented, so index 0 is the first match. For
						// "a/b[1]:id" this walks to root, then element a, then the second b under
						// it, then attribute id.
						if (maxIndex++ == elemIndex)
						{
							xmlNode = (xmlNode.ChildNodes[j] as System.Xml.XmlElement);
							resolved = true;
							break;
						}
					}
				}

				// When autoCreate is set, a missing step appends exactly one new element, whatever
				// the index. With two existing "item" children, "item[5]" creates a third item,
				// not a sixth.
				if (!resolved)
				{
					if (!autoCreate)
						return null;

					System.Xml.XmlElement node = document.CreateElement(nodes[i]);
					xmlNode.AppendChild(node);
					xmlNode = node;
				}

				// A matched child that is not an element casts to null and stops the walk here.
				if (xmlNode == null)
					throw new FormatException(string.Format("Node is not element at {0}", (i + 1)));

				// finished
				if (xmlAttr != null)
				{
					System.Xml.XmlAttribute xmlNodeAttr = xmlNode.Attributes[xmlAttr];
					if (xmlNodeAttr != null)
						return xmlNodeAttr;

					if (autoCreate)
					{
						xmlNode.SetAttribute(xmlAttr, string.Empty);
						return xmlNode.Attributes[xmlAttr];
					}

					return null;
				}

				// finished
				if (i == nodes.Length - 1)
					return xmlNode;
			}

			return null;
		}

		private System.Xml.XmlDocument document;

		private void ReinitializeDocument()
		{
			document = InitializeDocument();
		}

		private bool Load(string fileName)
		{
			if (string.IsNullOrWhiteSpace(fileName))
				throw new ArgumentNullException("fileName");

			try
			{
				// Without a resolver, external resources named in the file are not fetched during
				// load.
				document.XmlResolver = null;
				document.Load(fileName);
				if (AfterLoad(document))
					return true;
			}
			catch
			{
				/* ignore errors! */
			}

			// Any load error, or AfterLoad returning false, leaves a fresh empty document rather
			// than a partly read one.
			ReinitializeDocument();
			return false;
		}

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
				/* ignore errors! */
			}

			return false;
		}

		private string fileName;

		public string FileName
		{
			get { return fileName; } 
			set
			{
				if (fileName == value)
					return;

				// first disable settings file
				fileName = null;

				// set null to reinitialized document
				if (value == null)
				{
					ReinitializeDocument();
					return;
				}

				// try to load or initialized empty
				if (!Load(value) && !skipOpenErrors)
					throw new InvalidOperationException("Error open or read XML file");

				fileName = value;
			}
		}

		/// <summary>
		/// This becomes true as soon as a write creates the root, not only after a file has been
		/// loaded.
		/// </summary>
		public bool Loaded { get { return document.HasChildNodes; } }

		/// <summary>
		/// Save current state of settings document to XML file as <see cref="FileName" />
		/// </summary>
		public void Save()
		{
			if (string.IsNullOrWhiteSpace(FileName))
				throw new ArgumentNullException("fileName");

			if (!InternalSave(FileName))
				throw new InvalidOperationException("Error open or create XML file");
		}

		/// <summary>
		/// When <see cref="skipOpenErrors" /> is 'true', errors opening or reading the settings file are
		/// ignored and an empty document is used instead.
		/// </summary>
		private readonly bool skipOpenErrors;

		public XmlSettings(bool skipOpenErrors = false, string fileName = null)
		{
			this.skipOpenErrors = skipOpenErrors;
			ReinitializeDocument();

			// RootNodeName is only used when a write creates the root, so setting it after the
			// load still applies to new documents.
			FileName = fileName;
			RootNodeName = "settings";
		}

		public string this[string path]
		{
			get
			{
				// A missing node yields null, which is distinct from an existing but empty value.
				System.Xml.XmlNode xmlNode = ResolvePath(path);
				if (xmlNode == null)
					return null;

				switch (xmlNode.NodeType)
				{
					case System.Xml.XmlNodeType.Attribute: return (xmlNode as System.Xml.XmlAttribute).Value;
					case System.Xml.XmlNodeType.Element:   return (xmlNode as System.Xml.XmlElement).InnerText;

					default:
						throw new InvalidProgramException(string.Format("Unknown node type {0}", xmlNode.NodeType));
				}
			}

			set
			{
				// Writing creates any missing elements or attribute along the path.
				System.Xml.XmlNode xmlNode = ResolvePath(path, true);
				switch (xmlNode.NodeType)
				{
					case System.Xml.XmlNodeType.Attribute: (xmlNode as System.Xml.XmlAttribute).Value = value; break;
					case System.Xml.XmlNodeType.Element:   (xmlNode as System.Xml.XmlElement).InnerText = value; break;

					default:
						throw new InvalidProgramException(string.Format("Unknown node type {0}", xmlNode.NodeType));
				}
			}
		}
		#endregion

		#region Settings accessors

		public bool GetKeyBool(string path, bool defaultValue = false)
		{
			// A missing or unparsable value returns defaultValue.
			bool value = defaultValue;

			string str = this[path];
			if (str == null)
				return value;

			if (!bool.TryParse(str, out value))
				return defaultValue;

			return value;
		}

		public int GetKeyInt(string path, int defaultValue = 0)
		{
			int value = defaultValue;

			string str = this[path];
			if (str == null)
				return value;

			if (!int.TryParse(str, out value))
				return defaultValue;

			return value;
		}

		public float GetKeyFloat(string path, float defaultValue = 0)
		{
			float value = defaultValue;

			string str = this[path];
			if (str == null)
				return value;

			if (!float.TryParse(str, out value))
				return defaultValue;

			return value;
		}

		public double GetKeyDouble(string path, double defaultValue = 0)
		{
			double value = defaultValue;

			string str = this[path];
			if (str == null)
				return value;

			if (!double.TryParse(str, out value))
				return defaultValue;

			return value;
		}

		public string GetKeyString(string path, string defaultValue = "")
		{
			return this[path] ?? defaultValue;
		}

		public byte[] GetKeyRaw(string path)
		{
			// A missing key gives an empty array. Text that is not valid base64 makes
			// FromBase64String throw a FormatException.
			string str = this[path];
			if (str == null)
				return new byte[0];
			else
				return Convert.FromBase64String(str.Trim()) ?? new byte[0];
		}

		#endregion

		#region Serialization & deserialization

		#region NodeStream

		sealed class NodeStream : MemoryStream
		{
			private readonly string path;
			private readonly XmlSettings settings;

			public NodeStream(byte[] rawData) : base(rawData)
			{
			}

			public NodeStream(XmlSettings settings, string path)
			{
				this.path = path;
				this.settings = settings;
			}

			/// <summary>
			/// Disposing the stream also calls Close, so a using block stores the written bytes as
			/// base64 at path. They reach the file only on Save. Read streams have no settings and
			/// store nothing.
			/// </summary>
			public override void Close()
			{
				base.Close();

				if (settings != null)
					settings.SetKeyValue(path, ToArray());
			}
		}

		#endregion

		/// <summary>
		/// Flags for filter which field of struct and class is supported are serialized / deserialized
		/// </summary>
	    public const System.Reflection.BindingFlags	FIELD_SERACH_MASK =
								System.Reflection.BindingFlags.Instance |
								System.Reflection.BindingFlags.Public | 
								System.Reflection.BindingFlags.FlattenHierarchy;

		public System.IO.Stream GetKeyReadStream(string path)
		{
			return new NodeStream(GetKeyRaw(path));
		}

		public System.IO.Stream GetKeyWriteStream(string path)
		{
			return new NodeStream(this, path);
		}

		/// <summary>
		/// Action to get underlying type from ative type - is nullable type return type of based model
		/// </summary>
		private static Func<Type, Type> underlyingType = new Func<Type, Type>((t) => 
							 {
							     // Nullable<int> maps to int, so Convert.ChangeType can convert
							     // the text, and the boxed int is accepted by the nullable member.
							     if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>))
							         t = Nullable.GetUnderlyingType(t);
							     return t;
							 } );

		/// <summary>
		/// 	Deserialize object from fields/properties of values
		///     none recursed serialization!
		/// </summary>
		/// <param name="path">Node path of object</param>
		/// <param name="value">Value instance what will be set</param>
		/// <returns>Deserialized from XML settings instance of value</returns>
		/// <see cref="FIELD_SERACH_MASK" >Flags for filter which field of struct
		///  and class is supported are serialized / deserialized</see>
		public object DeserializeObject(string path, object value)
		{
			if (path.IndexOf(SEPARATOR_ATTR) >= 0
			    ) 
				throw new ArgumentException("Attribute not supperted for deserialization");

			Type t = value.GetType();

			// for all fields by this scheme path of rootNode:/FieldName
			foreach (System.Reflection.FieldInfo fi in t.GetFields(FIELD_SERACH_MASK))
			{
				// Each member is read from an attribute of the element at path, named by the
				// member name through LowerFirstChar.
				string str = this[path + SEPARATOR_ATTR + StringHelper.LowerFirstChar(fi.Name)];
				Type ft = underlyingType(fi.FieldType);

				// A member with no stored attribute is reset to its default or null, not left as
				// it was on the passed instance.
				if (str != null) fi.SetValue(value, Convert.ChangeType(str, ft));             
				else if (fi.FieldType.IsValueType) fi.SetValue(value, Activator.CreateInstance(fi.FieldType)); // set to default instance of
				else fi.SetValue(value, null);					   // set default value of value type or NULL reference
            }

			// for all properties by this scheme path of rootNode:/FieldName
			foreach (System.Reflection.PropertyInfo pi in t.GetProperties(FIELD_SERACH_MASK))
			{
				// Only properties with both a getter and a setter take part, matching the members
				// SetKeyValue writes.
				if (!pi.CanWrite || !pi.CanRead)
					continue;
				
				string str = this[path + SEPARATOR_ATTR + StringHelper.LowerFirstChar(pi.Name)];
                Type pt = underlyingType(pi.PropertyType);

				if (str != null) pi.SetValue(value, Convert.ChangeType(str, pt), null);       
                else if (pi.PropertyType.IsValueType) pi.SetValue(value, Activator.CreateInstance(pi.PropertyType), null); // set to default instance of
				else pi.SetValue(value, null, null);						// set default value of value type or NULL reference
			}

			return value;
		}

		/// <summary>
		/// Create settings object instance, deserialize it from fields / properties of base <see cref="path" />
		/// </summary>
		/// <typeparam name="T">Type of deserialized object</typeparam>
		/// <param name="path">Path to object configuration values - as <see cref="DeserializeObject" /></param>
		/// <returns>Deserialized from XML settings instance</returns>
		public T DeserializeObject<T> (string path)
		{
			// T needs a public parameterless constructor, or must be a value type.
			T obj = (T) Activator.CreateInstance(typeof(T));
			return (T) DeserializeObject(path, obj);
		}

		public void SetKeyValue(string path, object value)
		{
            if (value == null)
                throw new ArgumentNullException("value");
            
			// special case for RAW
			if (value is byte[])
				this[path] = Convert.ToBase64String((byte[]) value);       
			
			else
			{
				Type t = value.GetType();
				if (IsSupportPrimitive(t))
				{
					// ToString uses the current culture, as do the TryParse calls in the GetKey
					// methods, so numbers written with one culture may not read back under
					// another.
					this[path] = value.ToString();
					return;
				}
            
				// The attribute check comes after the primitive case, so a primitive may go to an
				// attribute path, but an object may not.
				if (path.IndexOf(":") >= 0)
					throw new ArgumentException("Attribute not supperted for serialization");

				// ONLY base object by fields and properies
				foreach (System.Reflection.FieldInfo fi in t.GetFields(FIELD_SERACH_MASK))
				{
					if (fi.IsStatic)							// omit static fields
						continue;
					
					object frv = fi.GetValue(value);			// try get real value
					if (    frv == null 
						|| !IsSupportPrimitive(frv.GetType()))	// omit type unsupported values
						continue;

					SetKeyValue(path + SEPARATOR_ATTR + StringHelper.LowerFirstChar(fi.Name), frv);
				}

				foreach (System.Reflection.PropertyInfo pi in t.GetProperties(FIELD_SERACH_MASK))
				{
					if (!pi.CanWrite || !pi.CanRead)			// omit  do not write  or read only properties
						continue;
					
					object prv = pi.GetValue(value, null);		// try get real value
					if (    prv == null
						|| !IsSupportPrimitive(prv.GetType()))	// omit NULL or type unsupported values
						continue;

					SetKeyValue(path + SEPARATOR_ATTR + StringHelper.LowerFirstChar(pi.Name), prv);
				} 
			}
		}

		private static bool IsSupportPrimitive (Type type)
		{
			return type.IsPrimitive || type == typeof(string);
		}

		#endregion
	}
}
