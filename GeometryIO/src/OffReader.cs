/*
 * Parses the text OFF format into a flat list of vertex doubles and one index array per face.
 * Parse reads whitespace-separated tokens in order: the "OFF" keyword, three counts, vertexCount
 * coordinate triples, and then each face as a corner count followed by that many indices. Any
 * token that is missing or malformed makes Parse return false.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace GeometryIO;

class OffReader
{
    /// <summary>
    /// Skips leading whitespace and then collects characters until whitespace, end of input or a
    /// full buffer; it returns false only when the input ends before a token begins.
    /// </summary>
    private bool nextString(StreamReader reader, out string token)
    {
        token = "";
        int c;
        do
        {
            c = reader.Read();
        } while (c >= 0 && char.IsWhiteSpace((char)c));
        if (c < 0)
        {
            return false;
        }
        int b = 0;
        buffer[b++] = (char)c;
        while (true)
        {
            if (b >= buffer.Length) { break; }
            c = reader.Read();
            if (c < 0 || char.IsWhiteSpace((char)c)) break;
            buffer[b++] = (char)c;
        }
        token = new string(buffer, 0, b);
        return true;
    }

    private bool nextInt(StreamReader reader, out int token)
    {
        token = -1;
        bool success = nextString(reader, out string str);
        if (!success) return false;
        bool success2 = int.TryParse(str, out token);
        return success2;
    }

    private bool nextDouble(StreamReader reader, out double token)
    {
        token = double.NaN;
        bool success = nextString(reader, out string str);
        if (!success) return false;
        // The invariant culture is used, matching how MeshWrite formats OFF numbers.
        bool success2 = double.TryParse(str, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out token);
        return success2;
    }
    
    public bool Parse(Stream stream)
    {
        var reader = new StreamReader(stream);
        // The keyword must be exactly "OFF" as its own token, so a variant such as "COFF" or "off"
        // is rejected.
        bool success = nextString(reader, out string format);
        if (!success) return false;
        if (format != "OFF")
        {
            return false;
        }

        success = nextInt(reader, out int vertexCount);
        if (!success) return false;
        success = nextInt(reader, out int faceCount);
        if (!success) return false;
        // The edge count must parse as an integer, although its value plays no part in the rest of
        // the parse.
        success = nextInt(reader, out int edgeCount);
        if (!success) return false;
        // A file with no vertices or no faces counts as a failed parse.
        if (vertexCount == 0 || faceCount == 0)
        {
            return false;
        }

        for (int i = 0; i < vertexCount; i++)
        {
            success = nextDouble(reader, out double x);
            if (!success) return false;
            success = nextDouble(reader, out double y);
            if (!success) return false;
            success = nextDouble(reader, out double z);
            if (!success) return false;
            VertexDoublesIn3s.Add(x);
            VertexDoublesIn3s.Add(y);
            VertexDoublesIn3s.Add(z);
        }

        for (int i = 0; i < faceCount; i++)
        {
            success = nextInt(reader, out int indexCount);
            if (!success) return false;
            // A zero corner count gives an empty index array, which the mesh readers later skip
            // because it has fewer than 3 corners.
            if (indexCount < 0) return false;
            var indices = new List<int>();
            for (int j = 0; j < indexCount; j++)
            {
                success = nextInt(reader, out int index);
                if (!success) return false;
                // Each index is checked against vertexCount here so that consumers can look up
                // vertices without further range checks.
                if (index < 0 || index >= vertexCount) return false;
                indices.Add(index);
            }
            FaceIndices.Add(indices.ToArray());
        }
        
        return true;
    }

    /// <summary>
    /// These lists are only ever appended to, so calling Parse a second time on the same instance
    /// adds to the earlier results.
    /// </summary>
    public List<double> VertexDoublesIn3s = new List<double>();
    public List<int[]> FaceIndices = new List<int[]>();
    /// <summary>
    /// Caps the length of a single token; a longer run of characters is split into more than one
    /// token.
    /// </summary>
    private char[] buffer = new char[1000000];
}
