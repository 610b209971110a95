/*
 * Collects triangle lists into one shared vertex and index pool, then splits that pool into meshes
 * small enough for 16-bit indices. Each AddTriangles call appends its vertices and offsets its
 * indices so they point into the pool. GenerateModel walks the indices three at a time and remaps
 * each pool vertex to a per-mesh index. It starts a new mesh when the vertex or triangle limit
 * would be crossed. BuildMesh turns each chunk into flat arrays with per-vertex normals taken from
 * faces, zero texture coordinates and white colors.
 */
using System.Linq;
using System.Numerics;

namespace LDViewport;

public class ModelBuilder
{
    /// <summary>
    /// 65535 is the largest vertex count whose indices, 0 to 65534, all fit in the ushort index
    /// array built by BuildMesh.
    /// </summary>
    private const int MaxVerticesPerMesh = 0xFFFF;
    private readonly List<Vector3> _vertices = new();
    private readonly List<int> _triangleIndices = new();

    public void AddTriangles(IReadOnlyList<int> triangleIndices, IReadOnlyList<Vector3> vertices)
    {
        // Incoming indices are local to the given vertex list; for example, if 4 vertices are
        // already stored, index 0 of this call is stored as 4.
        var baseIndex = _vertices.Count;
        foreach (var t in vertices) _vertices.Add(t);

        foreach (var t in triangleIndices) _triangleIndices.Add(baseIndex + t);
    }

    public Model GenerateModel()
    {
        // With nothing to triangulate, the model has no meshes but still carries an identity
        // transform.
        if (_vertices.Count == 0 || _triangleIndices.Count == 0)
            return new Model
            {
                Meshes = Array.Empty<Mesh>(),
                Transform = Utils.MatrixIdentity()
            };

        var meshes = new List<Mesh>();
        var processedVertices = 0;
        var currentVertices = new List<Vector3>();
        var currentTriangles = new List<int>();

        // Maps a pool index to its index in the current chunk, so a vertex shared by several
        // triangles in one chunk is copied only once.
        var vertexMap = new Dictionary<int, int>();

        // processedVertices counts the indices consumed, and trailing indices that do not form a
        // full triangle are ignored; for example, with 7 indices only the first 6 are used.
        while (processedVertices + 2 < _triangleIndices.Count)
        {
            var v0 = _triangleIndices[processedVertices];
            var v1 = _triangleIndices[processedVertices + 1];
            var v2 = _triangleIndices[processedVertices + 2];

            var newVertexCount = 0;
            if (!vertexMap.ContainsKey(v0)) newVertexCount++;
            if (!vertexMap.ContainsKey(v1)) newVertexCount++;
            if (!vertexMap.ContainsKey(v2)) newVertexCount++;

            // Only vertices not yet in this chunk add to its size, so a triangle that reuses
            // existing vertices never causes a split on vertex count.
            var shouldFlush = currentVertices.Count + newVertexCount > MaxVerticesPerMesh;
            var shouldFlushForTriangleCount = currentTriangles.Count / 3 >= MaxVerticesPerMesh;

            // The Count check stops an empty chunk from being flushed, and clearing the map
            // afterwards means vertices shared across the split are copied into both meshes.
            if ((shouldFlush || shouldFlushForTriangleCount) && currentTriangles.Count > 0)
            {
                if (BuildMesh(currentVertices, currentTriangles) is { } mesh) meshes.Add(mesh);
                currentVertices.Clear();
                currentTriangles.Clear();
                vertexMap.Clear();
            }

            // Remapping happens after any flush, so the new indices are relative to the chunk the
            // triangle lands in.
            if (!vertexMap.TryGetValue(v0, out var newV0))
            {
                newV0 = currentVertices.Count;
                vertexMap[v0] = newV0;
                currentVertices.Add(_vertices[v0]);
            }

            if (!vertexMap.TryGetValue(v1, out var newV1))
            {
                newV1 = currentVertices.Count;
                vertexMap[v1] = newV1;
                currentVertices.Add(_vertices[v1]);
            }

            if (!vertexMap.TryGetValue(v2, out var newV2))
            {
                newV2 = currentVertices.Count;
                vertexMap[v2] = newV2;
                currentVertices.Add(_vertices[v2]);
            }

            currentTriangles.Add(newV0);
            currentTriangles.Add(newV1);
            currentTriangles.Add(newV2);
            processedVertices += 3;
        }

        // The last partial chunk is emitted here, since the loop only flushes before adding a
        // triangle.
        if (currentTriangles.Count > 0)
            if (BuildMesh(currentVertices, currentTriangles) is { } mesh)
                meshes.Add(mesh);

        return new Model
        {
            Meshes = meshes.ToArray(),
            Transform = Utils.MatrixIdentity()
        };
    }

    private static Mesh BuildMesh(List<Vector3> points, List<int> triangles)
    {
        // Returns null, which GenerateModel skips, for empty input or for more vertices than
        // 16-bit indices can address.
        if (points.Count == 0 || triangles.Count == 0 || points.Count > MaxVerticesPerMesh)
            return null;

        // Each vertex takes the normal of the last triangle that references it; earlier values are
        // overwritten, not averaged.
        var faceNormals = new Vector3[points.Count];
        for (var i = 0; i < triangles.Count; i += 3)
        {
            var a = triangles[i];
            var b = triangles[i + 1];
            var c = triangles[i + 2];

            var v0 = points[a];
            var v1 = points[b];
            var v2 = points[c];

            var normal = Vector3.Cross(v1 - v0, v2 - v0).Normalized();
            faceNormals[a] = normal;
            faceNormals[b] = normal;
            faceNormals[c] = normal;
        }

        var vertices = new float[points.Count * 3];
        var normals = new float[points.Count * 3];
        var texcoords = new float[points.Count * 2];
        var colors = new byte[points.Count * 4];

        for (var i = 0; i < points.Count; i++)
        {
            vertices[i * 3] = points[i].X;
            vertices[i * 3 + 1] = points[i].Y;
            vertices[i * 3 + 2] = points[i].Z;

            normals[i * 3] = faceNormals[i].X;
            normals[i * 3 + 1] = faceNormals[i].Y;
            normals[i * 3 + 2] = faceNormals[i].Z;

            // Every vertex gets zero texture coordinates and an opaque white color, with 255 on
            // all four channels.
            texcoords[i * 2] = 0;
            texcoords[i * 2 + 1] = 0;

            colors[i * 4] = 255;
            colors[i * 4 + 1] = 255;
            colors[i * 4 + 2] = 255;
            colors[i * 4 + 3] = 255;
        }

        var indices = new ushort[triangles.Count];
        // The cast cannot wrap because points.Count is at most 65535, so every index is at most
        // 65534.
        for (var i = 0; i < triangles.Count; i++) indices[i] = (ushort)triangles[i];

        return new Mesh
        {
            VertexCount = points.Count,
            Vertices = vertices,
            Normals = normals,
            Texcoords = texcoords,
            Colors = colors,
            Indices = indices
        };
    }
}
