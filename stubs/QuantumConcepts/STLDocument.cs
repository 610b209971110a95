// Stand-in for QuantumConcepts.Formats.StereoLithography (STL reading and writing): written from
// the callers in this product, not from the library's source. WriteText writes ASCII STL; Read
// reads ASCII STL and, when asked, binary STL (80-byte header, facet count, 50 bytes a facet).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace QuantumConcepts.Formats.StereoLithography
{
    public class STLDocument
    {
        public IList<Facet> Facets { get; set; } = new List<Facet>();

        /// <summary>
        /// Writes the document as ASCII STL, with numbers in the invariant culture; the stream is
        /// left open.
        /// </summary>
        public void WriteText(Stream stream)
        {
            using var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, leaveOpen: true) { NewLine = "\n" };
            // The solid is written as a bare "solid" and ReadText skips the name after it, because
            // this stub keeps no name; the library's STLDocument carries a Name and writes it
            // after "solid".
            writer.WriteLine("solid");
            foreach (var facet in Facets)
            {
                writer.WriteLine($"  facet normal {F(facet.Normal.X)} {F(facet.Normal.Y)} {F(facet.Normal.Z)}");
                writer.WriteLine("    outer loop");
                foreach (var v in facet.Vertices)
                {
                    writer.WriteLine($"      vertex {F(v.X)} {F(v.Y)} {F(v.Z)}");
                }
                writer.WriteLine("    endloop");
                writer.WriteLine("  endfacet");
            }
            writer.WriteLine("endsolid");
        }

        private static string F(float value) => value.ToString("R", CultureInfo.InvariantCulture);

        /// <summary>
        /// Reads an ASCII STL document; when that fails and tryBinaryIfTextFailed is set, reads the
        /// bytes as binary STL. Throws FormatException when the data is neither.
        /// </summary>
        public static STLDocument Read(Stream stream, bool tryBinaryIfTextFailed)
        {
            var memory = new MemoryStream();
            stream.CopyTo(memory);
            byte[] bytes = memory.ToArray();
            try
            {
                return ReadText(Encoding.UTF8.GetString(bytes));
            }
            catch (FormatException) when (tryBinaryIfTextFailed)
            {
                return ReadBinary(bytes);
            }
        }

        private static STLDocument ReadText(string text)
        {
            var tokens = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            int i = 0;
            string Next() => i < tokens.Length ? tokens[i++] : throw new FormatException("Unexpected end of STL text.");
            float Number() => float.TryParse(Next(), NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : throw new FormatException($"Number expected at STL token {i}.");
            void Expect(string word)
            {
                if (!string.Equals(Next(), word, StringComparison.OrdinalIgnoreCase)) throw new FormatException($"\"{word}\" expected at STL token {i}.");
            }

            if (tokens.Length == 0 || !string.Equals(tokens[0], "solid", StringComparison.OrdinalIgnoreCase))
            {
                throw new FormatException("ASCII STL starts with \"solid\".");
            }
            // The solid's name runs up to the first facet (or the end of the solid).
            i = 1;
            while (i < tokens.Length && !tokens[i].Equals("facet", StringComparison.OrdinalIgnoreCase) && !tokens[i].Equals("endsolid", StringComparison.OrdinalIgnoreCase)) i++;

            var doc = new STLDocument();
            while (true)
            {
                string word = Next();
                if (word.Equals("endsolid", StringComparison.OrdinalIgnoreCase))
                {
                    return doc;
                }
                if (!word.Equals("facet", StringComparison.OrdinalIgnoreCase))
                {
                    throw new FormatException($"\"facet\" expected at STL token {i}.");
                }
                Expect("normal");
                var normal = new Normal(Number(), Number(), Number());
                Expect("outer");
                Expect("loop");
                var vertices = new List<Vertex>();
                while (true)
                {
                    word = Next();
                    if (word.Equals("endloop", StringComparison.OrdinalIgnoreCase)) break;
                    if (!word.Equals("vertex", StringComparison.OrdinalIgnoreCase)) throw new FormatException($"\"vertex\" expected at STL token {i}.");
                    vertices.Add(new Vertex(Number(), Number(), Number()));
                }
                Expect("endfacet");
                doc.Facets.Add(new Facet(normal, vertices, 0));
            }
        }

        private static STLDocument ReadBinary(byte[] bytes)
        {
            if (bytes.Length < 84)
            {
                throw new FormatException("Binary STL is at least 84 bytes long.");
            }
            using var reader = new BinaryReader(new MemoryStream(bytes));
            reader.ReadBytes(80);
            uint count = reader.ReadUInt32();
            if (bytes.Length < 84 + 50L * count)
            {
                throw new FormatException("Binary STL is shorter than its facet count.");
            }
            var doc = new STLDocument();
            for (uint f = 0; f < count; f++)
            {
                var normal = new Normal(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                var vertices = Enumerable.Range(0, 3).Select(_ => new Vertex(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle())).ToList();
                doc.Facets.Add(new Facet(normal, vertices, reader.ReadUInt16()));
            }
            return doc;
        }
    }

    public class Facet
    {
        public Facet(Normal normal, IEnumerable<Vertex> vertices, ushort attributeByteCount)
        {
            Normal = normal;
            Vertices = vertices.ToList();
            AttributeByteCount = attributeByteCount;
        }

        public Normal Normal { get; set; }
        public IList<Vertex> Vertices { get; set; }
        public ushort AttributeByteCount { get; set; }
    }

    public class Vertex
    {
        public Vertex(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
    }

    public class Normal : Vertex
    {
        public Normal(float x, float y, float z) : base(x, y, z)
        {
        }
    }
}
