/*
 * Writes OBJ text lines to a caller-supplied stream through a StreamWriter, one call per line.
 * Finish must run before the stream's bytes are read, because lines stay buffered until it is
 * called.
 */
using System.Globalization;
using System.IO;

namespace GeometryIO;

public class ObjWriter
{
    private readonly StreamWriter _writer;
    /// <summary>
    /// Starts at 1 to match OBJ's numbering, so Vertex returns the number that a face line would
    /// use for that vertex.
    /// </summary>
    private int _currentVertexIndex = 1;

    public ObjWriter(Stream stream)
    {
        _writer = new StreamWriter(stream);
    }

    public void Comment(string text)
    {
        _writer.WriteLine("# " + text);
    }

    public void Group(string name)
    {
        _writer.WriteLine("g " + name);
    }

    public int Vertex(double x, double y, double z)
    {
        int index = _currentVertexIndex;
        _writer.WriteLine($"v {x.ToString(CultureInfo.InvariantCulture)} {y.ToString(CultureInfo.InvariantCulture)} {z.ToString(CultureInfo.InvariantCulture)}");
        _currentVertexIndex++;
        return index;
    }

    /// <summary>
    /// Adds 1 to each index so callers can pass zero-based indices.
    /// </summary>
    public void TriangleZeroBased(int v1, int v2, int v3)
    {
        _writer.WriteLine($"f {v1+1} {v2+1} {v3+1}");
    }

    public void Smoothing(bool enabled)
    {
        _writer.WriteLine($"s {(enabled ? 1 : 0)}");
    }

    public void Finish()
    {
        _writer.Flush();
    }
}
