// Plain stand-in for ACadSharp and its CSMath types (DWG drawing output). DWG is a closed binary
// format that is not written here: the types hold what MeshIO puts in them so its DWG export code
// runs, and DwgWriter.Write writes nothing to the stream. Written from the callers in this
// product, not from the library's source.
using System.Collections.Generic;
using System.IO;

namespace ACadSharp
{
    public class CadDocument
    {
        public List<Entities.Entity> Entities { get; } = new List<Entities.Entity>();
    }

    public class Color
    {
        public Color(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
    }

    /// <summary>Entity transparency in percent (0 opaque, 100 clear).</summary>
    public struct Transparency
    {
        public int Value { get; private set; }

        public static Transparency FromAlphaValue(int alpha) => new Transparency { Value = (255 - alpha) * 100 / 255 };
    }
}

namespace ACadSharp.Entities
{
    public abstract class Entity
    {
        public Color Color { get; set; }
        public Transparency Transparency { get; set; }
    }

    public class Mesh : Entity
    {
        public List<CSMath.XYZ> Vertices { get; } = new List<CSMath.XYZ>();
        public List<int[]> Faces { get; } = new List<int[]>();
    }
}

namespace ACadSharp.IO
{
    public class DwgWriterConfiguration
    {
    }

    public delegate void NotificationEventHandler(object sender, string message);

    public static class DwgWriter
    {
        /// <summary>Stand-in: writes no bytes (DWG output is not available).</summary>
        public static void Write(Stream stream, CadDocument document, DwgWriterConfiguration configuration, NotificationEventHandler notification)
        {
        }
    }
}

namespace CSMath
{
    public struct XYZ
    {
        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }
}
