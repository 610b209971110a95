/*
 * Holds one mesh's data: flat float positions, normals and texcoords, byte colors, ushort indices
 * and a vertex count, plus the uint ids in VaoId and the Vbo fields.
 */
using LDViewport;

namespace LDViewport
{

    /// <summary>
    /// Represents a mesh of a 3D model.
    /// </summary>
    public class Mesh
    {
        public int VertexCount;
        public float[] Vertices = null!;
        public float[] Normals = null!;
        public float[] Texcoords = null!;
        public byte[] Colors = null!;
        public ushort[] Indices = null!;
        public uint VaoId;
        public uint VboVertices;
        public uint VboNormals;
        public uint VboTexcoords;
        public uint VboColors;
        public uint VboIndices;
    }
}
