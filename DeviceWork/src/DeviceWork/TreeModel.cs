using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml;

namespace DeviceWork
{
    /// <summary>
    /// Tree of items kept in an XML file: the top element is "root", and each item is an element
    /// named after its type in its parent's element table.
    /// </summary>
    public class TreeModel
    {
        private const string NAME_ELEMENT_ROOT = "root";

        protected Item root;

        public string FileName { get; set; }

        /// <summary>
        /// Reads the file at FileName into the existing root, replacing its items.
        /// </summary>
        public void Load()
        {
            var document = new XmlDocument();
            document.Load(FileName);
            root.Load(document.DocumentElement);
        }

        /// <summary>
        /// Writes the tree to the file at FileName.
        /// </summary>
        public void Save()
        {
            var document = new XmlDocument();
            var node = document.AppendChild(document.CreateElement(NAME_ELEMENT_ROOT));
            root.Save(node);
            document.Save(FileName);
        }

        /// <summary>
        /// Tree item: its children are kept in the order they were attached.
        /// </summary>
        public abstract class Item
        {
            private readonly List<Item> childs = new List<Item>();
            private Item parent;

            /// <summary>
            /// Setting it detaches the item from its old parent and appends it to the new one;
            /// null only detaches.
            /// </summary>
            [Browsable(false)]
            public virtual Item Parent
            {
                get { return parent; }
                set
                {
                    if (parent == value)
                        return;
                    if (parent != null)
                        parent.childs.Remove(this);
                    parent = value;
                    if (parent != null)
                        parent.childs.Add(this);
                }
            }

            [Browsable(false)]
            public ReadOnlyCollection<Item> Childs
            {
                get { return childs.AsReadOnly(); }
            }

            /// <summary>
            /// Types of sub-items.
            /// </summary>
            /// <returns>Dictionary name/type. <c>null</c> if no subitems.</returns>
            protected virtual IDictionary<string, Type> GetElementTypes()
            {
                return null;
            }

            /// <summary>
            /// Replaces the children with the items of the node's child elements.
            /// </summary>
            /// <exception cref="ArgumentNullException"><paramref name="node"/> is null.</exception>
            /// <exception cref="XmlException">An element has no item type here.</exception>
            public virtual void Load(XmlNode node)
            {
                if (node == null)
                    throw new ArgumentNullException("node");

                foreach (var child in childs.ToArray())
                    child.Parent = null;

                var types = GetElementTypes();
                foreach (var element in node.ChildNodes.OfType<XmlElement>())
                {
                    Type type;
                    if (types == null || !types.TryGetValue(element.Name, out type))
                        throw new XmlException(string.Format("Unknown element '{0}'", element.Name));

                    var item = (Item)Activator.CreateInstance(type);
                    item.Parent = this;
                    item.Load(element);
                }
            }

            /// <summary>
            /// Writes each child as an element of the node, named by its type.
            /// </summary>
            /// <exception cref="ArgumentNullException"><paramref name="node"/> is null.</exception>
            public virtual void Save(XmlNode node)
            {
                if (node == null)
                    throw new ArgumentNullException("node");

                var types = GetElementTypes();
                foreach (var child in childs)
                {
                    var name = types == null ? null : types.FirstOrDefault(x => x.Value == child.GetType()).Key;
                    if (name == null)
                        throw new InvalidOperationException(string.Format("No element for '{0}'", child.GetType().Name));

                    var element = node.AppendChild(node.OwnerDocument.CreateElement(name));
                    child.Save(element);
                }
            }

            /// <returns>The attribute's value, <c>null</c> if the node has no such attribute.</returns>
            protected static string GetAttribute(XmlNode node, string name)
            {
                var attribute = node.Attributes == null ? null : node.Attributes[name];
                return attribute == null ? null : attribute.Value;
            }

            protected static void AddAttribute(XmlNode node, string name, string value)
            {
                var attribute = node.OwnerDocument.CreateAttribute(name);
                attribute.Value = value;
                node.Attributes.Append(attribute);
            }

            /// <summary>
            /// Walks this item and its descendants depth-first.
            /// </summary>
            /// <returns>The first non-null result of the visitor, or <c>null</c>.</returns>
            public X Visit<X>(Func<Item, X> visitor) where X : class
            {
                var result = visitor(this);
                foreach (var child in childs)
                {
                    if (result != null)
                        break;
                    result = child.Visit(visitor);
                }
                return result;
            }
        }
    }

    /// <summary>
    /// Tree of plain named items built in memory.
    /// </summary>
    public class DummyTreeModel : TreeModel
    {
        public DummyTreeModel()
        {
            root = new DummyItem();
        }

        public DummyItem Root
        {
            get { return (DummyItem)root; }
        }

        public class DummyItem : Item
        {
            public string Name { get; set; }

            public object Tag { get; set; }

            public object[] Columns { get; set; }

            public override string ToString()
            {
                return Name;
            }
        }
    }
}
