// Stand-in for the ObjParser library's vertex and face types: written from the callers in this
// product, not from the library's source.
namespace ObjParser.Types
{
    public class Vertex
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public class Face
    {
        /// <summary>The face's vertex indices as written in the file (1-based).</summary>
        public int[] VertexIndexList { get; set; } = System.Array.Empty<int>();
    }
}
