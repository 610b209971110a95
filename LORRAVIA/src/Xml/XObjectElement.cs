using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// An XML element standing for one object: it records the object's type, and holds its items
    /// (named values, each a child element with its value as text) and child objects. Elements
    /// made here are for saving; elements from XDocumentWithMetadata.Load are for loading. Values are
    /// written and read in the invariant culture, so files read the same on every machine.
    /// </summary>
    public class XObjectElement
    {
        internal readonly XElement Element;
        private readonly bool _loaded;

        public XObjectElement(string name, Type type) : this(name, type, null)
        {
        }

        public XObjectElement(string name, Type type, object value)
        {
            Element = new XElement(name, new XAttribute("type", type.FullName ?? type.Name));
            if (value != null)
            {
                Element.Value = ToText(value);
            }
        }

        internal XObjectElement(XElement element, bool loaded)
        {
            Element = element;
            _loaded = loaded;
        }

        public void Add(XObjectElement child)
        {
            Element.Add(child.Element);
        }

        /// <summary>
        /// One call for both directions: on an element being built for saving it writes the named
        /// item (replacing one of the same name) and returns value; on an element that was loaded
        /// it reads the item and returns it, or value when the item is missing or cannot be read
        /// as T.
        /// </summary>
        public T Item<T>(string name, T value)
        {
            var child = Element.Element(name);
            if (!_loaded)
            {
                child?.Remove();
                Element.Add(new XObjectElement(name, typeof(T), value).Element);
                return value;
            }
            if (child == null)
            {
                return value;
            }
            try
            {
                return (T)FromText(child.Value, typeof(T));
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException || e is NotSupportedException)
            {
                return value;
            }
        }

        /// <summary>
        /// The first child element of that name, or null.
        /// </summary>
        public XObjectElement ObjectElement(string name)
        {
            var child = Element.Element(name);
            return child == null ? null : new XObjectElement(child, _loaded);
        }

        public IEnumerable<XObjectElement> ObjectElements()
        {
            return Element.Elements().Select(e => new XObjectElement(e, _loaded));
        }

        public override bool Equals(object obj) => obj is XObjectElement other && other.Element == Element;

        public override int GetHashCode() => Element.GetHashCode();

        private static string ToText(object value) => value switch
        {
            string s => s,
            double d => d.ToString("R", CultureInfo.InvariantCulture),
            float f => f.ToString("R", CultureInfo.InvariantCulture),
            bool b => b ? "true" : "false",
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString()
        };

        private static object FromText(string text, Type type)
        {
            if (type == typeof(string))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            if (typeof(IConvertible).IsAssignableFrom(type))
            {
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
        }
    }

    /// <summary>
    /// Saves and loads a tree of XObjectElements as an XML file. The root element carries the
    /// metadata of the save (the format version and the time of saving).
    /// </summary>
    public class XDocumentWithMetadata
    {
        public const string FormatVersion = "1";

        public bool Save(string path, XObjectElement root, out string log)
        {
            try
            {
                root.Element.SetAttributeValue("format_version", FormatVersion);
                root.Element.SetAttributeValue("saved_utc", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
                new XDocument(new XDeclaration("1.0", "utf-8", null), root.Element).Save(path);
                log = "";
                return true;
            }
            catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException || e is System.Xml.XmlException)
            {
                log = e.Message;
                return false;
            }
        }

        /// <summary>
        /// The root element of the file, or null with the reason in log.
        /// </summary>
        public XObjectElement Load(string path, out string log)
        {
            try
            {
                var doc = XDocument.Load(path);
                log = "";
                return doc.Root == null ? null : new XObjectElement(doc.Root, true);
            }
            catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException || e is System.Xml.XmlException)
            {
                log = e.Message;
                return null;
            }
        }
    }
}
