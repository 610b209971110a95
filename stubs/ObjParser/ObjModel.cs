// Stand-in for the ObjParser library (Wavefront OBJ reading): written from the callers in this
// product, not from the library's source. Load really reads OBJ text: "v x y z" lines become
// Vertices and "f a b c ..." lines become Faces, each corner's vertex index as written (1-based,
// negative for relative indices; the "/vt/vn" parts are dropped). Other lines are skipped.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ObjParser.Types;

namespace ObjParser
{
    public class ObjModel
    {
        public List<Vertex> Vertices { get; } = new List<Vertex>();
        public List<Face> Faces { get; } = new List<Face>();

        public void Load(Stream stream)
        {
            using var reader = new StreamReader(stream, leaveOpen: true);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                var parts = line.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                {
                    continue;
                }
                switch (parts[0])
                {
                    case "v" when parts.Length >= 4:
                        Vertices.Add(new Vertex
                        {
                            X = double.Parse(parts[1], CultureInfo.InvariantCulture),
                            Y = double.Parse(parts[2], CultureInfo.InvariantCulture),
                            Z = double.Parse(parts[3], CultureInfo.InvariantCulture),
                        });
                        break;
                    case "f":
                        var indices = new int[parts.Length - 1];
                        for (int i = 1; i < parts.Length; i++)
                        {
                            indices[i - 1] = int.Parse(parts[i].Split('/')[0], CultureInfo.InvariantCulture);
                        }
                        Faces.Add(new Face { VertexIndexList = indices });
                        break;
                }
            }
        }
    }
}
