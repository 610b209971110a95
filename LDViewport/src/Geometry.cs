/*
 * Builds and measures triangle-list models. Load reads an OBJ-style text file of v, vn, vt and f
 * lines. CreateCustomModel expands indexed triangles into flat-shaded vertices, and CreateBox
 * passes it a 24-point cube. Each of these wraps one Mesh in a Model with an identity transform,
 * then calls ComputeAABB to set the model's bounding box from the mesh positions. CreateDisc and
 * CreateQuad return bare Meshes in the XZ plane with up-facing normals, and leave wrapping and
 * bounds to the caller. None of these builders sets Indices, so every three floats are one
 * position and every three positions are one triangle.
 */
using System.IO;
using LDViewport;

namespace LDViewport
{
    /// <summary>
    /// Provides methods for creating and manipulating 3D geometry and models.
    /// </summary>
    public static class Geometry
    {
        /// <summary>
        /// Reads every mesh's Vertices as consecutive x, y, z triples and replaces
        /// model.BoundingBox with the smallest box that holds them all; it must be rerun after
        /// vertices change.
        /// </summary>
        public static void ComputeAABB(Model model)
        {
            if (model.Meshes.Length == 0)
            {
                // A model with no meshes gets a zero-size box at the origin.
                model.BoundingBox = new AABB(Vector3.Zero, Vector3.Zero);
                return;
            }

            // Starting min at float.MaxValue and max at float.MinValue lets the first vertex
            // replace both; if every mesh is skipped below, the box keeps these values, with min
            // above max.
            Vector3 min = new(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 max = new(float.MinValue, float.MinValue, float.MinValue);

            var meshes = model.Meshes;
            for (int i = 0; i < meshes.Length; i++)
            {
                var mesh = meshes[i];
                if (mesh.Vertices == null || mesh.Vertices.Length == 0)
                    continue;

                // Vertices must hold whole triples, since a length not divisible by three makes
                // the last step read past the array and throw.
                for (int j = 0; j < mesh.Vertices.Length; j += 3)
                {
                    float x = mesh.Vertices[j + 0];
                    float y = mesh.Vertices[j + 1];
                    float z = mesh.Vertices[j + 2];

                    // Example: vertices (1,2,3) and (-1,5,0) give min (-1,2,0) and max (1,5,3).
                    min.X = Math.Min(min.X, x);
                    min.Y = Math.Min(min.Y, y);
                    min.Z = Math.Min(min.Z, z);

                    max.X = Math.Max(max.X, x);
                    max.Y = Math.Max(max.Y, y);
                    max.Z = Math.Max(max.Z, z);
                }
            }

            model.BoundingBox = new AABB(min, max);
        }

        /// <summary>
        /// Loads a 3D model from a file.
        /// </summary>
        /// <param name="path">The path to the 3D model file.</param>
        /// <returns>A Model object representing the loaded 3D model.</returns>
        public static Model Load(string path)
        {
            // The whole file is read at once, so a missing or unreadable file throws here before
            // any parsing.
            string[] lines = File.ReadAllLines(path);

            // These per-corner output lists become the mesh, and a position shared by several
            // faces is copied once for each corner that uses it.
            List<float> vertices = new();
            List<float> normals = new();
            List<float> texcoords = new();

            // These pools hold every v, vn and vt line in file order, and face lines index into
            // them.
            List<Vector3> tempVerts = new();
            List<Vector3> tempNormals = new();
            List<Vector2> tempTexcoords = new();

            foreach (var line in lines)
            {
                // Each prefix includes its trailing space, so vn and vt lines are not read as v
                // lines; lines that match no prefix are ignored.
                if (line.StartsWith("v "))
                {
                    // Empty pieces are dropped so repeated spaces are tolerated; parts[0] is the
                    // keyword, and fewer than three numbers after it throws.
                    var parts = line.Split(' ').Where(s => s.Length > 0).ToList();
                    tempVerts.Add(new Vector3(
                        float.Parse(parts[1]),
                        float.Parse(parts[2]),
                        float.Parse(parts[3])
                    ));
                }
                else if (line.StartsWith("vn "))
                {
                    var parts = line.Split(' ').Where(s => s.Length > 0).ToList();
                    tempNormals.Add(new Vector3(
                        float.Parse(parts[1]),
                        float.Parse(parts[2]),
                        float.Parse(parts[3])
                    ));
                }
                else if (line.StartsWith("vt "))
                {
                    var parts = line.Split(' ').Where(s => s.Length > 0).ToList();
                    tempTexcoords.Add(new Vector2
                    {
                        X = float.Parse(parts[1]),
                        Y = float.Parse(parts[2])
                    });
                }
                else if (line.StartsWith("f "))
                {
                    // Only corners 1 to 3 of each face are read, so any extra corners on a face
                    // line are dropped.
                    var parts = line.Split(' ').Where(s => s.Length > 0).ToList();

                    for (int i = 1; i <= 3; i++)
                    {
                        // A corner has the form v, v/t, v//n or v/t/n; for example "7//3" splits
                        // into "7", "" and "3", which gives position 6, no texcoord and normal 2.
                        var faceParts = parts[i].Split('/');

                        // File indices are 1-based, so 1 maps to tempVerts[0]; an index of 0 or
                        // less gives a negative position and throws.
                        int vi = int.Parse(faceParts[0]) - 1;
                        vertices.Add(tempVerts[vi].X);
                        vertices.Add(tempVerts[vi].Y);
                        vertices.Add(tempVerts[vi].Z);

                        // The empty check skips the missing texture slot in the v//n form.
                        if (faceParts.Length > 1 && !string.IsNullOrEmpty(faceParts[1]))
                        {
                            int ti = int.Parse(faceParts[1]) - 1;
                            texcoords.Add(tempTexcoords[ti].X);
                            texcoords.Add(tempTexcoords[ti].Y);
                        }

                        // Normals and texcoords line up with positions only when every corner
                        // supplies them, because nothing is added for corners that lack them.
                        if (faceParts.Length > 2)
                        {
                            int ni = int.Parse(faceParts[2]) - 1;
                            normals.Add(tempNormals[ni].X);
                            normals.Add(tempNormals[ni].Y);
                            normals.Add(tempNormals[ni].Z);
                        }
                    }
                }
            }

            // Empty normal or texcoord lists become null rather than empty arrays, so readers must
            // null-check them; VertexCount is floats divided by three.
            var mesh = new Mesh
            {
                VertexCount = vertices.Count / 3,
                Vertices = vertices.ToArray(),
                Normals = normals.Count > 0 ? normals.ToArray() : null,
                Texcoords = texcoords.Count > 0 ? texcoords.ToArray() : null
            };

            Model model = new()
            {
                Meshes = new[] { mesh },
                Transform = Utils.MatrixIdentity()
            };

            // The bounding box is computed only after the mesh is attached, because ComputeAABB
            // reads model.Meshes.
            ComputeAABB(model);

            return model;
        }


        /// <summary>
        /// Creates a custom 3D model from provided points and triangles.
        /// </summary>
        /// <param name="points">Array of vertex positions defining the model's geometry.</param>
        /// <param name="triangles">Array of vertex indices that define how vertices are connected to form triangle faces.</param>
        /// <returns>A Model object representing the custom 3D model.</returns>
        public static Model CreateCustomModel(Vector3[] points, int[] triangles)
        {
            // Each triangle gets its own three vertices so that each corner can carry that face's
            // normal.
            var vertices = new List<float>();
            var normals = new List<float>();

            // triangles must hold whole triples of valid indices into points; a length not
            // divisible by three or an out-of-range index throws.
            for (int i = 0; i < triangles.Length; i += 3)
            {
                int i1 = triangles[i + 0];
                int i2 = triangles[i + 1];
                int i3 = triangles[i + 2];

                Vector3 v1 = points[i1];
                Vector3 v2 = points[i2];
                Vector3 v3 = points[i3];

                Vector3 edge1 = v2 - v1;
                Vector3 edge2 = v3 - v1;
                // Example: v1 (0,0,0), v2 (1,0,0) and v3 (0,1,0) give edges (1,0,0) and (0,1,0),
                // whose cross product is the normal (0,0,1).
                Vector3 normal = Vector3.Cross(edge1, edge2).Normalized();

                vertices.AddRange(new[] { v1.X, v1.Y, v1.Z });
                vertices.AddRange(new[] { v2.X, v2.Y, v2.Z });
                vertices.AddRange(new[] { v3.X, v3.Y, v3.Z });

                // Storing the same normal at all three corners gives faceted shading.
                for (int j = 0; j < 3; j++)
                {
                    normals.AddRange(new[] { normal.X, normal.Y, normal.Z });
                }
            }

            var mesh = new Mesh
            {
                VertexCount = vertices.Count / 3,
                Vertices = vertices.ToArray(),
                Normals = normals.ToArray()
            };

            Model model = new()
            {
                Meshes = new Mesh[] { mesh },
                Transform = Utils.MatrixIdentity()
            };

            ComputeAABB(model);

            return model;
        }

        /// <summary>
        /// Builds a box centered on position whose full edge lengths come from size; for example,
        /// size (2,4,6) puts the corners at ±1, ±2 and ±3 around the center.
        /// </summary>
        public static Model CreateBox(Vector3 position, Vector3 size)
        {
            float halfX = size.X / 2;
            float halfY = size.Y / 2;
            float halfZ = size.Z / 2;

            // Define 4 vertices per face relative to the size, and offset by position
            var points = new Vector3[]
            {
                // Front
                position + new Vector3(-halfX, -halfY,  halfZ),
                position + new Vector3( halfX, -halfY,  halfZ),
                position + new Vector3( halfX,  halfY,  halfZ),
                position + new Vector3(-halfX,  halfY,  halfZ),
                // Right
                position + new Vector3( halfX, -halfY,  halfZ),
                position + new Vector3( halfX, -halfY, -halfZ),
                position + new Vector3( halfX,  halfY, -halfZ),
                position + new Vector3( halfX,  halfY,  halfZ),
                // Back
                position + new Vector3( halfX, -halfY, -halfZ),
                position + new Vector3(-halfX, -halfY, -halfZ),
                position + new Vector3(-halfX,  halfY, -halfZ),
                position + new Vector3( halfX,  halfY, -halfZ),
                // Left
                position + new Vector3(-halfX, -halfY, -halfZ),
                position + new Vector3(-halfX, -halfY,  halfZ),
                position + new Vector3(-halfX,  halfY,  halfZ),
                position + new Vector3(-halfX,  halfY, -halfZ),
                // Top
                position + new Vector3(-halfX,  halfY,  halfZ),
                position + new Vector3( halfX,  halfY,  halfZ),
                position + new Vector3( halfX,  halfY, -halfZ),
                position + new Vector3(-halfX,  halfY, -halfZ),
                // Bottom
                position + new Vector3(-halfX, -halfY, -halfZ),
                position + new Vector3( halfX, -halfY, -halfZ),
                position + new Vector3( halfX, -halfY,  halfZ),
                position + new Vector3(-halfX, -halfY,  halfZ)
            };

            // Triangle mapping for 6 faces (2 triangles per face = 12 triangles total)
            var triangles = new int[]
            {
                 0,  1,  2,  0,  2,  3,  // Front
                 4,  5,  6,  4,  6,  7,  // Right
                 8,  9, 10,  8, 10, 11,  // Back
                12, 13, 14, 12, 14, 15,  // Left
                16, 17, 18, 16, 18, 19,  // Top
                20, 21, 22, 20, 22, 23   // Bottom
            };

            // Each face quad is split along its first-to-third-corner diagonal, and with positive
            // sizes every face's cross-product normal points outward; a negative size component
            // flips the affected faces.
            return CreateCustomModel(points, triangles);
        }

        /// <summary>
        /// Creates a disc mesh (circle) in the XZ plane with adjustable segment count.
        /// </summary>
        /// <param name="radius">Radius of the disc.</param>
        /// <param name="segments">Number of segments to approximate the circle.</param>
        /// <returns>A Mesh representing the disc.</returns>
        public static Mesh CreateDisc(float radius, int segments)
        {
            // Each segment emits its own triangle of center, first rim point and second rim point,
            // so the center is repeated once per segment.
            var vertices = new List<float>();
            var normals = new List<float>();

            // A segments value of zero or less skips the loop, which leaves the arrays empty while
            // VertexCount becomes segments * 3.
            for (int i = 0; i < segments; i++)
            {
                // Angles step by 2π/segments, and the last angle2 is 2π, which closes the circle;
                // for example, 4 segments give rim points (r,0,0), (0,0,-r), (-r,0,0) and (0,0,r).
                float angle1 = (float)(i * 2 * Math.PI / segments);
                float angle2 = (float)((i + 1) * 2 * Math.PI / segments);

                // Center vertex
                vertices.Add(0f);
                vertices.Add(0f);
                vertices.Add(0f);

                // First outer vertex
                vertices.Add((float)Math.Cos(angle1) * radius);
                vertices.Add(0f);
                // Negating the sine sends increasing angles toward -Z, so the cross product of
                // each triangle's edges points to +Y, matching the stored normals.
                vertices.Add(-(float)Math.Sin(angle1) * radius);

                // Second outer vertex
                vertices.Add((float)Math.Cos(angle2) * radius);
                vertices.Add(0f);
                vertices.Add(-(float)Math.Sin(angle2) * radius);

                // One normal per vertex (pointing up)
                for (int n = 0; n < 3; n++)
                {
                    normals.Add(0f);
                    normals.Add(1f);
                    normals.Add(0f);
                }
            }

            // The disc is centered on the origin; Texcoords is left at its null default, and no
            // Model or bounding box is built.
            return new Mesh
            {
                Vertices = vertices.ToArray(),
                Normals = normals.ToArray(),
                VertexCount = segments * 3
            };
        }

        /// <summary>
        /// Creates a quadrilateral mesh (flat square) with per-face normals.
        /// Split into two triangles.
        /// </summary>
        /// <param name="size">Length of each side.</param>
        /// <returns>A Mesh representing the quad.</returns>
        public static Mesh CreateQuad(float size)
        {
            // half is the distance from the center to each edge, so size 2 puts the corners at ±1
            // on X and Z.
            float half = size * 0.5f;

            // Both triangles have edge cross products along +Y, and U follows X while V follows Z,
            // so corner (-half, -half) maps to UV (0,0) and corner (half, half) maps to UV (1,1).
            return new Mesh
            {
                // Two triangles forming a square in the XZ plane
                Vertices = new float[]
                {
                -half, 0, -half,
                 half, 0,  half,
                 half, 0, -half,

                -half, 0, -half,
                -half, 0,  half,
                 half, 0,  half
                },

                // All normals pointing up
                Normals = new float[]
                {
                0, 1, 0,
                0, 1, 0,
                0, 1, 0,

                0, 1, 0,
                0, 1, 0,
                0, 1, 0
                },

                // UV coordinates
                Texcoords = new float[]
                {
                0, 0,
                1, 1,
                1, 0,

                0, 0,
                0, 1,
                1, 1
                },

                VertexCount = 6
            };
        }
    }
}
