/*
 * Converts triangle meshes between flat in-memory arrays and several file formats held as byte
 * arrays. A MeshIO holds one mesh as a flat run of x,y,z doubles plus a flat run of zero-based
 * vertex indices read three per triangle. Merge joins several meshes into one by shifting each
 * mesh's indices past the vertices before it. MeshWrite turns an array of meshes into RsGeomObj,
 * OBJ, STL, DXF, DWG or OFF bytes, and MeshExtract reads OBJ, STL, DXF or OFF bytes back into two
 * flat lists. When reading, the OBJ path shares vertices through an index map, while the STL, DXF
 * and OFF paths emit a fresh vertex for every triangle corner and fan polygons of more than three
 * corners into triangles.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ACadSharp.Entities;
using CSMath;
using netDxf.Entities;
using ObjParser;
using QuantumConcepts.Formats.StereoLithography;
using LORRAVIA;
using Color = System.Drawing.Color;
using Face = ObjParser.Types.Face;
using Vector3 = netDxf.Vector3;
using Vertex = QuantumConcepts.Formats.StereoLithography.Vertex;

namespace GeometryIO
{
    /// <summary>
    /// One mesh with a name and a colour; vertex i occupies Vertex3Components[3i..3i+2], and each
    /// group of three Triangle3Indices entries names the corners of one triangle.
    /// </summary>
    public class MeshIO
    {
        /// <summary>
        /// Empty input gives an empty mesh, a single mesh goes through DeepCopyClone, and otherwise
        /// name and colour come from the first mesh while geometry from all meshes is concatenated
        /// in array order.
        /// </summary>
        public static MeshIO Merge(MeshIO[] meshes)
        {
            if (meshes.Length == 0)
            {
                return new MeshIO();
            }
            if (meshes.Length == 1)
            {
                return meshes.First().DeepCopyClone();
            }
            var ret = new MeshIO();
            ret.Name = meshes.First().Name;
            ret.Color = meshes.First().Color;
            // The output arrays are sized up front from the summed lengths, so the loop below only
            // fills slots and never resizes.
            var vertices = new double[meshes.Select(x => x.Vertex3Components.Length).Sum()];
            var triangles = new int[meshes.Select(x => x.Triangle3Indices.Length).Sum()];
            int sumVertices = 0;
            int iTriangle = 0;
            foreach (var mesh in meshes)
            {
                for (int i = 0; i < mesh.Triangle3Indices.Length; i++)
                {
                    // Indices are shifted by the number of vertices already copied; with a first
                    // mesh of 4 vertices and triangles [0,1,2, 0,2,3] and a second mesh of 3
                    // vertices with [0,1,2], the second mesh's triangle becomes [4,5,6].
                    triangles[iTriangle] = mesh.Triangle3Indices[i] + sumVertices;
                    iTriangle++;
                }
                for (int i = 0; i < mesh.Vertex3Components.Length; i++)
                {
                    // sumVertices counts vertices, not doubles, so it is multiplied by 3 to find
                    // the next free slot; in the example above, the second mesh's doubles start at
                    // index 12.
                    vertices[sumVertices * 3 + i] = mesh.Vertex3Components[i];
                }
                // Updated only after both copies so that this mesh's index shift and write offset
                // both use the count from the meshes before it.
                sumVertices += mesh.Vertex3Components.Length / 3;
            }
            ret.Vertex3Components = vertices;
            ret.Triangle3Indices = triangles;
            return ret;
        }

        /// <summary>
        /// Defaults keep every field non-null, which Merge and MeshWrite rely on when they read
        /// Length.
        /// </summary>
        public string Name = "";
        public Color Color = Color.White;
        /// <summary>
        /// MeshWrite drops any mesh whose length here is not a multiple of 3.
        /// </summary>
        public double[] Vertex3Components = Array.Empty<double>();
        /// <summary>
        /// Zero-based indices into the vertices; MeshWrite also drops a mesh whose length here is
        /// not a multiple of 3.
        /// </summary>
        public int[] Triangle3Indices = Array.Empty<int>();
    }

    public static class GeometryIO
    {
        /// <summary>
        /// Matching is exact and case-sensitive and expects the leading dot, so ".OBJ" or "obj"
        /// maps to Error.
        /// </summary>
        public static GeometryExtension GeometryExtensionFromFileName(string extension) => extension switch
        {
            ".obj" => GeometryExtension.Obj,
            ".stl" => GeometryExtension.Stl,
            ".ply" => GeometryExtension.Ply,
            ".off" => GeometryExtension.Off,
            ".dxf" => GeometryExtension.Dxf,
            ".dwg" => GeometryExtension.Dwg,
            ".shp" => GeometryExtension.Shp,
            ".rsgeomobj" => GeometryExtension.RsGeomObj,
            _ => GeometryExtension.Error
        };

        /// <summary>
        /// Returns false with an empty byte array when no mesh survives the length filter or the
        /// format has no writer; on success bytes holds the whole encoded file.
        /// </summary>
        public static bool MeshWrite(GeometryExtension ext, MeshIO[] meshes, out byte[] bytes)
        {
            bytes = Array.Empty<byte>();
            // Reassigning the parameter replaces the caller's array only locally; from here on
            // every branch sees just the meshes whose arrays split into whole triples.
            meshes = meshes.Where(mesh => mesh.Triangle3Indices.Length % 3 == 0 && mesh.Vertex3Components.Length % 3 == 0).ToArray();
            if (meshes.Length == 0)
            {
                return false;
            }

            switch (ext)
            {
                case GeometryExtension.RsGeomObj:
                {
                    // The document is written into the MemoryStream as objects are begun and
                    // ended, so the stream is read only after endSave.
                    var hier = new SerialHierarchicalDocumentWithMetadata();
                    hier.addVersionMetadata("RALTEVIO_GEOM_OBJ_FILE_VERSION", 1.001, "F3");
                    hier.addVersionMetadata("EYESHOT_FILE_WRITER_VERSION_LABEL", 1.005, "F3");

                    var stream = new MemoryStream();
                    string s;
                    // Each child object opened with beginWriteNewObject is later closed by
                    // endWriteNewObject on the same parent that opened it.
                    SerialHierarchicalObjectElement root = hier.beginSave(stream, "RALTEVIO_GEOM_OBJ_ROOT", out s);

                    {
                        var enttList = root.beginWriteNewObject("EntityList");

                        // The entity count precedes the Mesh objects, so it must equal the number
                        // of meshes written in the loop.
                        enttList.Write(meshes.Length);

                        foreach (var mesh in meshes)
                        {
                            // Everything written inside one Mesh object forms its layout in
                            // sequence; adding, removing or reordering a Write call changes the
                            // bytes for every mesh.
                            var meshEntity = enttList.beginWriteNewObject("Mesh");

                            meshEntity.Write(1);
                            meshEntity.Write(0);
                            // The vertex count is written before the V object that holds the 3
                            // doubles per vertex.
                            meshEntity.Write(mesh.Vertex3Components.Length/3);
                            var vertices = meshEntity.beginWriteNewObject("V");

                            for (int i = 0; i < mesh.Vertex3Components.Length; i+=3)
                            {
                                double x = mesh.Vertex3Components[i];
                                double y = mesh.Vertex3Components[i+1];
                                double z = mesh.Vertex3Components[i+2];
                                vertices.Write(x);
                                vertices.Write(y);
                                vertices.Write(z);
                            }
                            // Closes the V child on its parent, following the same pairing used
                            // for every object here.
                            meshEntity.endWriteNewObject();
                        
                            // The triangle count is written twice ahead of the T object, which
                            // holds three ints per triangle.
                            meshEntity.Write(mesh.Triangle3Indices.Length/3);
                            meshEntity.Write(mesh.Triangle3Indices.Length/3);
                            var triangles = meshEntity.beginWriteNewObject("T");

                            for (int i = 0; i < mesh.Triangle3Indices.Length; i+=3)
                            {
                                int t1 = mesh.Triangle3Indices[i];
                                int t2 = mesh.Triangle3Indices[i+1];
                                int t3 = mesh.Triangle3Indices[i+2];
                                triangles.Write(t1);
                                triangles.Write(t2);
                                triangles.Write(t3);
                            }
                            
                            meshEntity.endWriteNewObject();

                            meshEntity.Write(0);
                            meshEntity.Write(0);
                            
                            //rgba color 4 x byte
                            meshEntity.Write(mesh.Color.R);
                            meshEntity.Write(mesh.Color.G);
                            meshEntity.Write(mesh.Color.B);
                            meshEntity.Write(mesh.Color.A);

                            meshEntity.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");

                            meshEntity.Write(1.0);
                            
                            meshEntity.Write(true);
                            
                            meshEntity.Write(0);
                            meshEntity.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");

                            // Closes this Mesh object through the EntityList that opened it,
                            // before the next mesh begins.
                            enttList.endWriteNewObject();
                        }
                    }
                    // Closes the EntityList child; endSave then finishes the document before the
                    // stream is read.
                    root.endWriteNewObject();
                    hier.endSave(false);
                    bytes = stream.ToArray();
                    return true;
                }
                case GeometryExtension.Obj:
                {
                    var memStr = new MemoryStream();
                    var writer = new ObjWriter(memStr);
                    writer.Comment("Dips 9");
                    writer.Comment("www.vendor.example");
                    // OBJ indices count across the whole file, not per group, so each mesh's
                    // indices are shifted by the vertices already written; if the first mesh has 4
                    // vertices, the second mesh's local index 0 becomes 4 and is written as "f 5
                    // ...".
                    int prevVertices = 0;
                    for (int i = 0; i < meshes.Length; i++)
                    {
                        var mesh = meshes[i];
                        string meshName = $"mesh_{i+1}";
                        if (mesh.Name != "")
                        {
                            // Names are compared before spaces are replaced; a name shared by
                            // several meshes gets the 1-based position appended, so two meshes
                            // called "part" at positions 1 and 2 become "part_1" and "part_2", and
                            // an unnamed mesh at position 3 becomes "mesh_3".
                            if (meshes.Count(x => x.Name == mesh.Name) > 1)
                            {
                                meshName = $"{mesh.Name}_{i+1}".Replace(' ', '_');
                            }
                            else
                            {
                                meshName = $"{mesh.Name}".Replace(' ', '_');
                            }
                        }
                        writer.Group(meshName);
                        
                        for (int j = 0; j < mesh.Vertex3Components.Length; j+=3)
                        {
                            var x = mesh.Vertex3Components[j];
                            var y = mesh.Vertex3Components[j+1];
                            var z = mesh.Vertex3Components[j+2];
                            writer.Vertex(x, y, z);
                        }
                        writer.Smoothing(false);
                        for (int j = 0; j < mesh.Triangle3Indices.Length; j+=3)
                        {
                            var t1 = mesh.Triangle3Indices[j] + prevVertices;
                            var t2 = mesh.Triangle3Indices[j+1] + prevVertices;
                            var t3 = mesh.Triangle3Indices[j+2] + prevVertices;
                            writer.TriangleZeroBased(t1, t2, t3);
                        }
                        prevVertices += mesh.Vertex3Components.Length/3;
                    }

                    // Flushes the StreamWriter so that all buffered lines are in memStr before
                    // ToArray.
                    writer.Finish();
                    bytes = memStr.ToArray();
                    return true;
                }
                case GeometryExtension.Stl:
                {
                    // STL has no groups, so all meshes are merged first and the triangles come
                    // from one shared index space.
                    var mesh = MeshIO.Merge(meshes);
                    STLDocument doc = new STLDocument();
                    doc.Facets = new List<Facet>(mesh.Triangle3Indices.Length/3);
                    for (int i = 0; i < mesh.Triangle3Indices.Length; i+=3)
                    {
                        int i1 = mesh.Triangle3Indices[i];
                        int i2 = mesh.Triangle3Indices[i+1];
                        int i3 = mesh.Triangle3Indices[i+2];
                        var p1 = indexToStlVertex(i1);
                        var p2 = indexToStlVertex(i2);
                        var p3 = indexToStlVertex(i3);
                        // The edges run from p1 to p2 and from p1 to p3, and their cross product
                        // gives the facet normal in the winding order of the triangle.
                        float edge1x = p2.X - p1.X;
                        float edge1y = p2.Y - p1.Y;
                        float edge1z = p2.Z - p1.Z;

                        float edge2x = p3.X - p1.X;
                        float edge2y = p3.Y - p1.Y;
                        float edge2z = p3.Z - p1.Z;

                        // For p1=(0,0,0), p2=(1,0,0), p3=(0,1,0), the edges are (1,0,0) and
                        // (0,1,0), so the normal is (0,0,1), which already has magnitude 1.
                        float normalX = (edge1y * edge2z) - (edge1z * edge2y);
                        float normalY = (edge1z * edge2x) - (edge1x * edge2z);
                        float normalZ = (edge1x * edge2y) - (edge1y * edge2x);
                        float normalMagnitude = (float)System.Math.Sqrt((normalX * normalX) + (normalY * normalY) + (normalZ * normalZ));
                        // A degenerate triangle with collinear or repeated corners has magnitude 0
                        // and keeps the zero normal rather than dividing by zero.
                        if (normalMagnitude > 0)
                        {
                            normalX /= normalMagnitude;
                            normalY /= normalMagnitude;
                            normalZ /= normalMagnitude;
                        }

                        var facet = new Facet(new Normal(normalX, normalY, normalZ), new[] { p1, p2, p3 }, 0);
                        doc.Facets.Add(facet);
                    }
                    var memStr = new MemoryStream();
                    // Writes the text form of STL into the stream.
                    doc.WriteText(memStr);
                    bytes = memStr.ToArray();
                    return true;

                    // A local function that reads the merged mesh captured from the enclosing
                    // block and converts a vertex index into a float STL vertex, so coordinates
                    // lose double precision here.
                    Vertex indexToStlVertex(int index)
                    {
                        var x = mesh.Vertex3Components[index*3+0];
                        var y = mesh.Vertex3Components[index*3+1];
                        var z = mesh.Vertex3Components[index*3+2];
                        return new Vertex((float)x, (float)y, (float)z);
                    }
                }
                case GeometryExtension.Dxf:
                {
                    // Each mesh becomes its own DXF mesh entity with its own vertex list, so
                    // indices stay local to each mesh and need no shift.
                    var doc = new netDxf.DxfDocument();
                    foreach (var m in meshes)
                    {
                        List<Vector3> vertices = new List<Vector3>(m.Vertex3Components.Length/3);
                        for (int i = 0; i < m.Vertex3Components.Length; i+=3)
                        {
                            var x = m.Vertex3Components[i];
                            var y = m.Vertex3Components[i+1];
                            var z = m.Vertex3Components[i+2];
                            var v = new Vector3(x, y, z);
                            vertices.Add(v);
                        }
                        List<int[]> faces = new List<int[]>(m.Triangle3Indices.Length/3);
                        for (int i = 0; i < m.Triangle3Indices.Length; i+=3)
                        {
                            var t1 = m.Triangle3Indices[i];
                            var t2 = m.Triangle3Indices[i+1];
                            var t3 = m.Triangle3Indices[i+2];
                            var face = new[] { t1, t2, t3 };
                            faces.Add(face);
                        }
                        var dxfMesh = new netDxf.Entities.Mesh(vertices, faces);
                        // Only the RGB channels are passed here; alpha is not carried into the DXF
                        // entity.
                        dxfMesh.Color = new netDxf.AciColor(m.Color.R, m.Color.G, m.Color.B);
                        doc.Entities.Add(dxfMesh);
                    }
                    var memStr = new MemoryStream();
                    doc.Save(memStr);
                    bytes = memStr.ToArray();
                    return true;
                }
                case GeometryExtension.Dwg:
                {
                    var doc = new ACadSharp.CadDocument();
                    foreach (var m in meshes)
                    {
                        ACadSharp.Entities.Mesh dwgMesh = new ACadSharp.Entities.Mesh();
                        dwgMesh.Color = new ACadSharp.Color(m.Color.R, m.Color.G, m.Color.B);
                        // Unlike the DXF branch, the alpha channel is kept by turning it into the
                        // entity's transparency.
                        dwgMesh.Transparency = ACadSharp.Transparency.FromAlphaValue((int)m.Color.A);
                        for (int i = 0; i < m.Vertex3Components.Length; i+=3)
                        {
                            var x = m.Vertex3Components[i];
                            var y = m.Vertex3Components[i+1];
                            var z = m.Vertex3Components[i+2];
                            dwgMesh.Vertices.Add(new CSMath.XYZ(x,y,z));
                        }
                        for (int i = 0; i < m.Triangle3Indices.Length; i+=3)
                        {
                            var t1 = m.Triangle3Indices[i];
                            var t2 = m.Triangle3Indices[i+1];
                            var t3 = m.Triangle3Indices[i+2];
                            dwgMesh.Faces.Add(new[] { t1, t2, t3 });
                        }
                        doc.Entities.Add(dwgMesh);
                    }
                    var memStr = new MemoryStream();
                    ACadSharp.IO.DwgWriter.Write(memStr, doc, null, null);
                    bytes = memStr.ToArray();
                    return true;
                }
                case GeometryExtension.Off:
                {
                    // OFF has a single vertex and face list, so the meshes are merged first, as
                    // for STL.
                    var mesh = MeshIO.Merge(meshes);
                    var builder = new StringBuilder();
                    builder.Append("OFF");
                    builder.Append(Environment.NewLine);
                    int vertices = mesh.Vertex3Components.Length / 3;
                    int triangles = mesh.Triangle3Indices.Length / 3;
                    // The header line gives the vertex count, face count and edge count, with the
                    // edge count always written as 0.
                    builder.Append($"{vertices} {triangles} 0");
                    builder.Append(Environment.NewLine);
                    for (int i = 0; i < mesh.Vertex3Components.Length; i+=3)
                    {
                        var x = mesh.Vertex3Components[i];
                        var y = mesh.Vertex3Components[i+1];
                        var z = mesh.Vertex3Components[i+2];
                        // Doubles are formatted with the invariant culture, which is the same
                        // culture that OffReader uses when it parses them.
                        builder.Append($"{x.ToString(CultureInfo.InvariantCulture)} {y.ToString(CultureInfo.InvariantCulture)} {z.ToString(CultureInfo.InvariantCulture)}");
                        builder.Append(Environment.NewLine);
                    }
                    for (int i = 0; i < mesh.Triangle3Indices.Length; i+=3)
                    {
                        var t1 = mesh.Triangle3Indices[i];
                        var t2 = mesh.Triangle3Indices[i+1];
                        var t3 = mesh.Triangle3Indices[i+2];
                        // Each face line begins with its corner count, which is always 3 here
                        // because every face is a triangle.
                        builder.Append($"3 {t1} {t2} {t3}");
                        builder.Append(Environment.NewLine);
                    }
                    // Lines end with Environment.NewLine; OffReader splits tokens on any
                    // whitespace, so it reads either line ending.
                    bytes = Encoding.UTF8.GetBytes(builder.ToString());
                    return true;
                }
                // Error, Ply and Shp have no writer and fall through to false.
                default: return false;
            }
        }

        /// <summary>
        /// Both out lists are created fresh before dispatch, so they are empty on every false
        /// return from the early cases; they hold flat vertex triples and zero-based triangle index
        /// triples.
        /// </summary>
        public static bool MeshExtract(GeometryExtension ext, byte[] bytes, out List<int> trianglesIndicesIn3s, out List<double> vertexDoublesIn3s)
        {
            trianglesIndicesIn3s = new List<int>();
            vertexDoublesIn3s = new List<double>();
            switch (ext)
            {
                case GeometryExtension.Error: return false;
                case GeometryExtension.Obj: return extractMeshFromObj(bytes, trianglesIndicesIn3s, vertexDoublesIn3s);
                case GeometryExtension.Stl: return extractMeshFromStl(bytes, trianglesIndicesIn3s, vertexDoublesIn3s);
                case GeometryExtension.Dxf: return extractMeshFromDxf(bytes, trianglesIndicesIn3s, vertexDoublesIn3s);
                case GeometryExtension.Off: return extractMeshFromOff(bytes, trianglesIndicesIn3s, vertexDoublesIn3s);
                // Ply is recognised by GeometryExtensionFromFileName but has no reader, and Dwg,
                // RsGeomObj and Shp reach default, so all of them report false.
                case GeometryExtension.Ply: return false;
                default: return false;
            }
        }

        /// <summary>
        /// Reads every mesh entity in the DXF and copies its corners into the output; each corner
        /// is added as a new vertex, so the output has as many vertices as indices.
        /// </summary>
        private static bool extractMeshFromDxf(byte[] bytes, List<int> trianglesIndicesIn3s,
            List<double> vertexDoublesIn3s)
        {
            var doc = netDxf.DxfDocument.Load(new MemoryStream(bytes));
            foreach (var dxfMesh in doc.Entities.Meshes)
            {
                var vertices = dxfMesh.Vertexes;
                foreach (var face in dxfMesh.Faces)
                {
                    // Faces with fewer than three indices are skipped without error.
                    if (face.Length >= 3)
                    {
                        if (face.Length == 3)
                        {
                            addVert(vertices[face[0]], ref trianglesIndicesIn3s, ref vertexDoublesIn3s);
                            addVert(vertices[face[1]], ref trianglesIndicesIn3s, ref vertexDoublesIn3s);
                            addVert(vertices[face[2]], ref trianglesIndicesIn3s, ref vertexDoublesIn3s);
                        }
                        else
                        {
                            // A polygon is fanned around its centroid, giving one triangle per
                            // edge; a square with corners a,b,c,d and centre m becomes (a,b,m),
                            // (b,c,m), (c,d,m) and (d,a,m), which is 4 triangles and 12 output
                            // vertices.
                            double sx = 0, sy = 0, sz = 0;
                            for (int i = 0; i < (face.Length); i++)
                            {
                                var v = vertices[face[i]];
                                sx += v.X;
                                sy += v.Y;
                                sz += v.Z;
                            }
                            sx /= face.Length;
                            sy /= face.Length;
                            sz /= face.Length;
                            var fanCenter = new Vector3((float)sx, (float)sy, (float)sz);
                            var ip1 = 0;
                            for (int i = 0; i < face.Length; i++)
                            {
                                ip1 = i + 1;
                                // Wraps the last corner back to the first so that the closing edge
                                // also gets a triangle.
                                if (ip1 >= face.Length)
                                {
                                    ip1 = 0;
                                }
                                addVert(vertices[face[i]], ref trianglesIndicesIn3s, ref vertexDoublesIn3s);
                                addVert(vertices[face[ip1]], ref trianglesIndicesIn3s, ref vertexDoublesIn3s);
                                addVert(fanCenter, ref trianglesIndicesIn3s, ref vertexDoublesIn3s);
                            }
                        }
                    }
                }
            }
            return true;
        }
        
        /// <summary>
        /// Each call appends a new vertex and pushes its index, which is the previous vertex count;
        /// three consecutive calls therefore form one triangle whose corners are never shared with
        /// other triangles.
        /// </summary>
        internal static void addVert(QuantumConcepts.Formats.StereoLithography.Vertex vertex, ref List<int> triangleIndices,
            ref List<double> vertexDoubles)
        {
            int prevIndex = vertexDoubles.Count / 3;
            vertexDoubles.Add(vertex.X);
            vertexDoubles.Add(vertex.Y);
            vertexDoubles.Add(vertex.Z);
            triangleIndices.Add(prevIndex);
        }

        internal static void addVert(netDxf.Vector3 vertex, ref List<int> triangleIndices, ref List<double> vertexDoubles)
        {
            int prevIndex = vertexDoubles.Count / 3;
            vertexDoubles.Add(vertex.X);
            vertexDoubles.Add(vertex.Y);
            vertexDoubles.Add(vertex.Z);
            triangleIndices.Add(prevIndex);
        }

        internal static void addVert(double x, double y, double z, ref List<int> triangleIndices, ref List<double> vertexDoubles)
        {
            int prevIndex = vertexDoubles.Count / 3;
            vertexDoubles.Add(x);
            vertexDoubles.Add(y);
            vertexDoubles.Add(z);
            triangleIndices.Add(prevIndex);
        }

        /// <summary>
        /// Relies on OffReader having already checked that every face index lies in [0,
        /// vertexCount), so the v3s lookups below stay in range; a parse failure returns false and
        /// leaves the output lists empty.
        /// </summary>
        private static bool extractMeshFromOff(byte[] bytes, List<int> trianglesIndicesIn3s, List<double> vertexDoublesIn3s)
        {
            var memStr = new MemoryStream(bytes);
            var reader = new OffReader();
            bool success = reader.Parse(memStr);
            if (!success) return false;
            var v3s = reader.VertexDoublesIn3s;
            foreach (var face in reader.FaceIndices)
            {
                if (face.Length >= 3)
                {
                    if (face.Length == 3)
                    {
                        addVert(v3s[face[0]*3], v3s[face[0]*3+1], v3s[face[0]*3+2], ref trianglesIndicesIn3s, ref vertexDoublesIn3s);
                        addVert(v3s[face[1]*3], v3s[face[1]*3+1], v3s[face[1]*3+2], ref trianglesIndicesIn3s, ref vertexDoublesIn3s);
                        addVert(v3s[face[2]*3], v3s[face[2]*3+1], v3s[face[2]*3+2], ref trianglesIndicesIn3s, ref vertexDoublesIn3s);
                    }
                    else
                    {
                        // The same centroid fan as in the DXF reader, computed in doubles straight
                        // from the flat vertex list.
                        double sx = 0, sy = 0, sz = 0;
                        for (int i = 0; i < (face.Length); i++)
                        {
                            sx += v3s[face[i]*3];
                            sy += v3s[face[i]*3+1];
                            sz += v3s[face[i]*3+2];
                        }

                        sx /= face.Length;
                        sy /= face.Length;
                        sz /= face.Length;
                        int ip1 = 0;
                        for (int i = 0; i < face.Length; i++)
                        {
                            ip1 = i + 1;
                            if (ip1 >= face.Length)
                            {
                                ip1 = 0;
                            }
                            addVert(v3s[face[i]*3], v3s[face[i]*3+1], v3s[face[i]*3+2], ref trianglesIndicesIn3s, ref vertexDoublesIn3s);
                            addVert(v3s[face[ip1]*3], v3s[face[ip1]*3+1], v3s[face[ip1]*3+2], ref trianglesIndicesIn3s, ref vertexDoublesIn3s);
                            addVert(sx, sy, sz, ref trianglesIndicesIn3s, ref vertexDoublesIn3s);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Follows the same per-corner and fan rules as the DXF and OFF readers, applied to each
        /// STL facet.
        /// </summary>
        private static bool extractMeshFromStl(byte[] bytes, List<int> trianglesIndicesIn3s,
            List<double> vertexDoublesIn3s)
        {
            var doc = STLDocument.Read(new MemoryStream(bytes), false);
            foreach (var facet in doc.Facets)
            {
                if (facet.Vertices.Count >= 3)
                {
                    if (facet.Vertices.Count == 3)
                    {
                        addVert(facet.Vertices[0], ref trianglesIndicesIn3s, ref vertexDoublesIn3s);
                        addVert(facet.Vertices[1], ref trianglesIndicesIn3s, ref vertexDoublesIn3s);
                        addVert(facet.Vertices[2], ref trianglesIndicesIn3s, ref vertexDoublesIn3s);
                    }
                    else
                    {
                        // The centroid is summed and divided in float because the STL Vertex
                        // stores its coordinates as floats.
                        var center = facet.Vertices.Aggregate(new Vertex(0f, 0f, 0f), (sum, v) => new Vertex(sum.X + v.X, sum.Y + v.Y, sum.Z + v.Z));
                        center = new Vertex(center.X / facet.Vertices.Count, center.Y / facet.Vertices.Count, center.Z / facet.Vertices.Count);
                        for (int i = 0; i < facet.Vertices.Count; i++)
                        {
                            int ip1 = i + 1;
                            if (ip1 >= facet.Vertices.Count)
                            {
                                ip1 = 0;
                            }

                            var p1 = facet.Vertices[i];
                            var p2 = facet.Vertices[ip1];
                            addVert(p1, ref trianglesIndicesIn3s, ref vertexDoublesIn3s);
                            addVert(p2, ref trianglesIndicesIn3s, ref vertexDoublesIn3s);
                            addVert(center, ref trianglesIndicesIn3s, ref vertexDoublesIn3s);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Unlike the other readers, this one shares vertices: each OBJ vertex that a face uses is
        /// emitted once, in order of first use, and later uses point back to it. False is returned
        /// only when the file has neither faces nor vertices.
        /// </summary>
        private static bool extractMeshFromObj(byte[] bytes, List<int> trianglesIndicesIn3s, List<double> vertexDoublesIn3s)
        {
            // Maps a 1-based OBJ vertex number to its zero-based position in the output list.
            var vertexMap = new Dictionary<int, int>();

            var obj = new ObjModel();
            var memStr = new MemoryStream(bytes);
            obj.Load(memStr);
            if (obj.Faces.Count == 0 && obj.Vertices.Count == 0)
            {
                return false;
            }

            foreach (var face in obj.Faces)
            {
                if (face.VertexIndexList.Length >= 3)
                {
                    // A face is dropped entirely if any of its indices falls outside
                    // 1..totalVertices; this also rejects 0 and the negative relative indices that
                    // OBJ allows.
                    int totalVertices = obj.Vertices.Count;
                    if (face.VertexIndexList.Length == 3)
                    {
                        // Triangle: v1 v2 v3
                        var t1 = face.VertexIndexList[0];
                        var t2 = face.VertexIndexList[1];
                        var t3 = face.VertexIndexList[2];
                        if (t1 >= 1 && t1 <= totalVertices && t2 >= 1 && t2 <= totalVertices && t3 >= 1 && t3 <= totalVertices)
                        {
                            addTri(t1, t2, t3, ref trianglesIndicesIn3s, ref vertexDoublesIn3s, ref vertexMap, ref obj);
                        }
                    }
                    else if (face.VertexIndexList.Length == 4)
                    {
                        // Quad: v1 v2 v3 v4 -> triangulate as Tri(1,2,3) + Tri(1,3,4)
                        var q1 = face.VertexIndexList[0];
                        var q2 = face.VertexIndexList[1];
                        var q3 = face.VertexIndexList[2];
                        var q4 = face.VertexIndexList[3];
                        if (q1 >= 1 && q1 <= totalVertices && q2 >= 1 && q2 <= totalVertices && q3 >= 1 && q3 <= totalVertices && q4 >= 1 && q4 <= totalVertices)
                        {
                            addTri(q1, q2, q3, ref trianglesIndicesIn3s, ref vertexDoublesIn3s, ref vertexMap, ref obj);
                            addTri(q1, q3, q4, ref trianglesIndicesIn3s, ref vertexDoublesIn3s, ref vertexMap, ref obj);
                        }
                    }
                    else
                    {
                        // Larger polygons are fanned from their first corner the same way:
                        // Tri(1,2,3) + Tri(1,3,4) + Tri(1,4,5) ...
                        var corners = face.VertexIndexList;
                        if (corners.All(c => c >= 1 && c <= totalVertices))
                        {
                            // A face with n corners gives n-2 triangles; a pentagon with corners
                            // 1..5 gives (1,2,3), (1,3,4) and (1,4,5).
                            for (int i = 1; i + 1 < corners.Length; i++)
                            {
                                addTri(corners[0], corners[i], corners[i + 1], ref trianglesIndicesIn3s, ref vertexDoublesIn3s, ref vertexMap, ref obj);
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// On first sight of a vertex, its coordinates are appended and its new zero-based index is
        /// recorded in vertexMap; every call then pushes that index, so repeated corners reuse one
        /// vertex.
        /// </summary>
        private static void addVertexToOutput(int vertexIndex1Based, ref List<int> triangleIndices, ref List<double> vertexDoubles, ref Dictionary<int, int> vertexMap, ref ObjModel obj)
        {
            if (!vertexMap.TryGetValue(vertexIndex1Based, out int glIndex))
            {
                glIndex = vertexDoubles.Count / 3;
                vertexMap[vertexIndex1Based] = glIndex;
                // OBJ numbers vertices from 1, hence the minus one; the callers' range checks keep
                // this lookup in bounds.
                var v = obj.Vertices[vertexIndex1Based - 1];
                vertexDoubles.Add(v.X);
                vertexDoubles.Add(v.Y);
                vertexDoubles.Add(v.Z);
            }
            triangleIndices.Add(glIndex);
        }

        /// <summary>
        /// Adds one triangle in the given corner order, so the winding of the source face is kept.
        /// </summary>
        private static void addTri(
            int v1, 
            int v2, 
            int v3, 
            ref List<int> triangleIndices, 
            ref List<double> vertexDoubles,
            ref Dictionary<int, int> vertexMap, 
            ref ObjModel obj)
        {
            addVertexToOutput(v1, ref triangleIndices, ref vertexDoubles, ref vertexMap, ref obj);
            addVertexToOutput(v2, ref triangleIndices, ref vertexDoubles, ref vertexMap, ref obj);
            addVertexToOutput(v3, ref triangleIndices, ref vertexDoubles, ref vertexMap, ref obj);
        }
    }

    /// <summary>
    /// Error is the first member, so it is the default value of this enum.
    /// </summary>
    public enum GeometryExtension
    {
        Error,
        Obj,
        Stl,
        Dxf,
        Dwg,
        Off,
        RsGeomObj,
        Ply,
        Shp
    }
}
