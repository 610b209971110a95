// Stand-in for the netDxf library (DXF drawing files): written from the callers in this product,
// not from the library's source. A document holds MESH entities; Save writes them as an ASCII
// DXF file (HEADER with $ACADVER AC1024, ENTITIES with one MESH, subclass AcDbSubDMesh, per mesh)
// and Load reads the MESH entities of an ASCII DXF file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using netDxf.Collections;
using netDxf.Entities;

namespace netDxf
{
    public class DxfDocument
    {
        public DrawingEntities Entities { get; } = new DrawingEntities();

        /// <summary>Writes the document as ASCII DXF; the stream is left open.</summary>
        public void Save(Stream stream)
        {
            using var w = new StreamWriter(stream, new UTF8Encoding(false), 4096, leaveOpen: true) { NewLine = "\r\n" };
            void Pair(int code, string value)
            {
                w.WriteLine(code.ToString(CultureInfo.InvariantCulture).PadLeft(3));
                w.WriteLine(value);
            }
            void Int(int code, long value) => Pair(code, value.ToString(CultureInfo.InvariantCulture));
            void Num(int code, double value) => Pair(code, value.ToString("R", CultureInfo.InvariantCulture));

            // Only a HEADER holding $ACADVER and an ENTITIES section are written in this stub,
            // unlike netDxf's Save, which also writes the document's tables, blocks and objects
            // sections.
            Pair(0, "SECTION");
            Pair(2, "HEADER");
            Pair(9, "$ACADVER");
            Pair(1, "AC1024");
            Pair(0, "ENDSEC");
            Pair(0, "SECTION");
            Pair(2, "ENTITIES");
            int handle = 0x100;
            foreach (var mesh in Entities.Meshes)
            {
                Pair(0, "MESH");
                Pair(5, (handle++).ToString("X", CultureInfo.InvariantCulture));
                Pair(100, "AcDbEntity");
                Pair(8, "0");
                if (mesh.Color != null)
                {
                    Int(420, (mesh.Color.R << 16) | (mesh.Color.G << 8) | mesh.Color.B);
                }
                Pair(100, "AcDbSubDMesh");
                Int(71, 2);
                Int(72, 0);
                Int(91, 0);
                Int(92, mesh.Vertexes.Count);
                foreach (var v in mesh.Vertexes)
                {
                    Num(10, v.X);
                    Num(20, v.Y);
                    Num(30, v.Z);
                }
                Int(93, mesh.Faces.Sum(f => f.Length + 1));
                foreach (var face in mesh.Faces)
                {
                    Int(90, face.Length);
                    foreach (int index in face)
                    {
                        Int(90, index);
                    }
                }
                Int(94, 0);
                Int(95, 0);
                Int(90, 0);
            }
            Pair(0, "ENDSEC");
            Pair(0, "EOF");
        }

        /// <summary>
        /// Reads the MESH entities of an ASCII DXF file (vertices and faces; other entities are
        /// skipped). Throws FormatException on a malformed group code or number.
        /// </summary>
        public static DxfDocument Load(Stream stream)
        {
            var pairs = new List<(int Code, string Value)>();
            using (var reader = new StreamReader(stream, leaveOpen: true))
            {
                string codeLine;
                while ((codeLine = reader.ReadLine()) != null)
                {
                    if (codeLine.Trim().Length == 0 && reader.Peek() < 0) break;
                    string value = reader.ReadLine() ?? throw new FormatException("DXF group code without a value.");
                    if (!int.TryParse(codeLine.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int code))
                    {
                        throw new FormatException($"Bad DXF group code \"{codeLine}\".");
                    }
                    pairs.Add((code, value.Trim()));
                }
            }

            var doc = new DxfDocument();
            bool inEntities = false;
            for (int i = 0; i < pairs.Count; i++)
            {
                var (code, value) = pairs[i];
                if (code != 0) continue;
                if (value == "SECTION" && i + 1 < pairs.Count && pairs[i + 1].Code == 2)
                {
                    inEntities = pairs[i + 1].Value == "ENTITIES";
                }
                else if (value == "ENDSEC")
                {
                    inEntities = false;
                }
                else if (inEntities && value == "MESH")
                {
                    int end = i + 1;
                    while (end < pairs.Count && pairs[end].Code != 0) end++;
                    // This stub reads only the MESH entities inside ENTITIES, unlike netDxf's
                    // Load, which also reads the header, the tables and every other entity type
                    // into the document.
                    doc.Entities.Add(ReadMesh(pairs, i + 1, end));
                    i = end - 1;
                }
            }
            return doc;
        }

        private static Mesh ReadMesh(List<(int Code, string Value)> pairs, int start, int end)
        {
            static double D(string s) => double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
            static int I(string s) => int.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture);

            var vertexes = new List<Vector3>();
            var faces = new List<int[]>();
            bool inSubDMesh = false;
            for (int i = start; i < end; i++)
            {
                var (code, value) = pairs[i];
                if (code == 100)
                {
                    inSubDMesh = value == "AcDbSubDMesh";
                    continue;
                }
                if (!inSubDMesh) continue;
                if (code == 92)
                {
                    int count = I(value);
                    for (int v = 0; v < count; v++)
                    {
                        int at = i + 1 + 3 * v;
                        if (at + 2 >= end || pairs[at].Code != 10 || pairs[at + 1].Code != 20 || pairs[at + 2].Code != 30)
                        {
                            throw new FormatException("MESH vertex expected as group codes 10, 20, 30.");
                        }
                        vertexes.Add(new Vector3(D(pairs[at].Value), D(pairs[at + 1].Value), D(pairs[at + 2].Value)));
                    }
                    i += 3 * count;
                }
                else if (code == 93)
                {
                    int size = I(value);
                    int at = i + 1;
                    int stop = at + size;
                    if (stop > end) throw new FormatException("MESH face list is longer than the entity.");
                    while (at < stop)
                    {
                        int n = I(pairs[at].Value);
                        var face = new int[n];
                        for (int k = 0; k < n; k++)
                        {
                            face[k] = I(pairs[at + 1 + k].Value);
                        }
                        faces.Add(face);
                        at += n + 1;
                    }
                    i = stop - 1;
                }
                else if (code == 94 || code == 95)
                {
                    // Edges and creases come last and are not kept.
                    break;
                }
            }
            // The true colour (group 420) that Save writes is not read back here, so a loaded
            // mesh's Color stays null, unlike netDxf, which restores the entity colour on load.
            return new Mesh(vertexes, faces);
        }
    }

    /// <summary>A double precision 3D point.</summary>
    public struct Vector3
    {
        public Vector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    /// <summary>An entity colour given as true colour (red, green, blue).</summary>
    public class AciColor
    {
        public AciColor(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
    }
}

namespace netDxf.Entities
{
    /// <summary>A polygon mesh: vertices, and faces as lists of zero-based vertex indices.</summary>
    public class Mesh
    {
        public Mesh(IEnumerable<Vector3> vertexes, IEnumerable<int[]> faces)
        {
            Vertexes = vertexes.ToList();
            Faces = faces.ToList();
        }

        public IReadOnlyList<Vector3> Vertexes { get; }
        public IReadOnlyList<int[]> Faces { get; }
        public AciColor Color { get; set; }
    }
}

namespace netDxf.Collections
{
    public class DrawingEntities
    {
        private readonly List<Mesh> _meshes = new List<Mesh>();

        public void Add(Mesh mesh) => _meshes.Add(mesh);

        public IEnumerable<Mesh> Meshes => _meshes;
    }
}
