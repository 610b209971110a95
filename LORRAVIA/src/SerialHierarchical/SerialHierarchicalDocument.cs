using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace LORRAVIA
{
    /// <summary>
    /// Writes a binary document of nested named objects, headed by version metadata. Layout
    /// (little-endian, strings as BinaryWriter writes them): the magic text, the metadata count,
    /// each metadata entry as name, version and its formatted text, then the root object. An
    /// object is its name, its content length in bytes (Int64) and its content: a sequence of
    /// values, each a one-byte tag and the value, where a nested object has the tag Object.
    /// </summary>
    public class SerialHierarchicalDocumentWithMetadata
    {
        public const string Magic = "LORRAVIA_SERIAL_HIERARCHICAL";

        private readonly List<(string Name, double Version, string Text)> _metadata = new List<(string, double, string)>();
        private Stream _stream;
        private SerialHierarchicalObjectElement _root;

        public void addVersionMetadata(string name, double version, string format)
        {
            _metadata.Add((name, version, version.ToString(format, CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Starts a document written to stream when endSave is called; the returned root object
        /// takes the content.
        /// </summary>
        public SerialHierarchicalObjectElement beginSave(Stream stream, string rootName, out string log)
        {
            _stream = stream;
            _root = new SerialHierarchicalObjectElement(rootName);
            log = "";
            return _root;
        }

        /// <summary>
        /// Writes the metadata and the root object to the stream given to beginSave, closing the
        /// stream when closeStream is set.
        /// </summary>
        public void endSave(bool closeStream)
        {
            using (var writer = new BinaryWriter(_stream, Encoding.UTF8, leaveOpen: true))
            {
                writer.Write(Magic);
                writer.Write(_metadata.Count);
                foreach (var (name, version, text) in _metadata)
                {
                    writer.Write(name);
                    writer.Write(version);
                    writer.Write(text);
                }
                _root.WriteTo(writer);
            }
            _stream.Flush();
            if (closeStream)
            {
                _stream.Close();
            }
        }
    }

    /// <summary>
    /// One object of a SerialHierarchicalDocumentWithMetadata. Values are kept in order; a nested
    /// object begun here is added to this object's content when this object's
    /// endWriteNewObject is called.
    /// </summary>
    public class SerialHierarchicalObjectElement
    {
        public enum Tag : byte { Int32 = 1, Double = 2, Boolean = 3, String = 4, Byte = 5, Object = 6 }

        private readonly string _name;
        private readonly MemoryStream _content = new MemoryStream();
        private readonly BinaryWriter _writer;
        private SerialHierarchicalObjectElement _openChild;

        internal SerialHierarchicalObjectElement(string name)
        {
            _name = name;
            _writer = new BinaryWriter(_content, Encoding.UTF8, leaveOpen: true);
        }

        public void Write(int value) { _writer.Write((byte)Tag.Int32); _writer.Write(value); }
        public void Write(double value) { _writer.Write((byte)Tag.Double); _writer.Write(value); }
        public void Write(bool value) { _writer.Write((byte)Tag.Boolean); _writer.Write(value); }
        public void Write(string value) { _writer.Write((byte)Tag.String); _writer.Write(value); }
        public void Write(byte value) { _writer.Write((byte)Tag.Byte); _writer.Write(value); }

        public SerialHierarchicalObjectElement beginWriteNewObject(string name)
        {
            if (_openChild != null)
            {
                throw new InvalidOperationException($"Object \"{_openChild._name}\" in \"{_name}\" was not ended.");
            }
            _openChild = new SerialHierarchicalObjectElement(name);
            return _openChild;
        }

        /// <summary>
        /// Ends the object last begun from this one and appends it to this object's content.
        /// </summary>
        public void endWriteNewObject()
        {
            if (_openChild == null)
            {
                throw new InvalidOperationException($"No object begun in \"{_name}\" to end.");
            }
            _writer.Write((byte)Tag.Object);
            _openChild.WriteTo(_writer);
            _openChild = null;
        }

        internal void WriteTo(BinaryWriter writer)
        {
            _writer.Flush();
            writer.Write(_name);
            writer.Write(_content.Length);
            writer.Write(_content.GetBuffer(), 0, (int)_content.Length);
        }
    }
}
