/*
 * Writes meshes with GeometryIO and reads them back for OBJ, STL, DXF and OFF, and checks how
 * hand-written OBJ and OFF text is triangulated or refused. Comparisons go through Corners, which
 * turns index lists into the coordinates of each triangle corner. Formats that repeat vertices per
 * triangle then still match the source meshes. One test switches the current culture to German to
 * show numbers are written with a point, and restores it in finally.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using GeometryIO;
using Xunit;
using GIO = GeometryIO.GeometryIO;

namespace Dips.Tests;

public class GeometryIOTests
{
    // A quad of two triangles sharing an edge, and a separate triangle; every coordinate is
    // exact in float, as STL keeps it.
    private static MeshIO[] TwoMeshes() =>
    [
        new MeshIO
        {
            Name = "Part A",
            Vertex3Components = [0, 0, 0, 1.5, 0, 0, 1.5, 2, 0.25, 0, 2, -1],
            Triangle3Indices = [0, 1, 2, 0, 2, 3],
        },
        new MeshIO
        {
            Vertex3Components = [10, 10, 10, 11, 10, 10, 10, 11, 10.5],
            Triangle3Indices = [0, 1, 2],
        },
    ];

    // Each triangle as its three corners' coordinates, so meshes that share vertices compare
    // equal to meshes that repeat them.
    private static List<double[]> Corners(IEnumerable<int> triangles, IReadOnlyList<double> vertices) =>
        triangles.Select(i => new[] { vertices[i * 3], vertices[i * 3 + 1], vertices[i * 3 + 2] }).ToList();

    [Theory]
    [InlineData(GeometryExtension.Obj)]
    [InlineData(GeometryExtension.Stl)]
    [InlineData(GeometryExtension.Dxf)]
    public void Mesh_written_and_read_back_keeps_its_triangles(GeometryExtension ext)
    {
        var meshes = TwoMeshes();
        Assert.True(GIO.MeshWrite(ext, meshes, out byte[] bytes));

        // All written meshes come back as one triangle list and one vertex list, so the expected
        // corners are the two meshes' corners concatenated in order.
        Assert.True(GIO.MeshExtract(ext, bytes, out var triangles, out var vertices));

        var expected = Corners(meshes[0].Triangle3Indices, meshes[0].Vertex3Components)
            .Concat(Corners(meshes[1].Triangle3Indices, meshes[1].Vertex3Components)).ToList();
        Assert.Equal(expected, Corners(triangles, vertices));
        if (ext == GeometryExtension.Obj)
        {
            // OBJ keeps shared vertices shared.
            Assert.Equal(meshes[0].Vertex3Components.Concat(meshes[1].Vertex3Components), vertices);
            // The second mesh's indices are offset by the first mesh's four vertices, so 0,1,2
            // becomes 4,5,6.
            Assert.Equal([0, 1, 2, 0, 2, 3, 4, 5, 6], triangles);
        }
    }

    [Theory]
    [InlineData(GeometryExtension.Obj)]
    [InlineData(GeometryExtension.Off)]
    public void Mesh_written_where_the_decimal_mark_is_a_comma_uses_a_point_and_reads_back_the_same(GeometryExtension ext)
    {
        var culture = CultureInfo.CurrentCulture;
        // In German formatting 1.5 prints as "1,5". The original culture is saved so the finally
        // block can restore it for the other tests.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var meshes = TwoMeshes();
            Assert.True(GIO.MeshWrite(ext, meshes, out byte[] bytes));
            Assert.DoesNotContain(",", Encoding.UTF8.GetString(bytes));

            Assert.True(GIO.MeshExtract(ext, bytes, out var triangles, out var vertices));
            var expected = Corners(meshes[0].Triangle3Indices, meshes[0].Vertex3Components)
                .Concat(Corners(meshes[1].Triangle3Indices, meshes[1].Vertex3Components)).ToList();
            Assert.Equal(expected, Corners(triangles, vertices));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void Off_file_faces_are_read_and_a_quad_is_fanned_around_its_centre()
    {
        // Five vertices and two faces. The quad 0-1-2-3 gains a centre point and is fanned into
        // four triangles, 12 corners. The triangle 4-0-1 adds 3 more, giving 15.
        string off = "OFF\n5 2 0\n0 0 0\n2 0 0\n2 2 0\n0 2 0\n5 5 5\n4 0 1 2 3\n3 4 0 1\n";

        Assert.True(GIO.MeshExtract(GeometryExtension.Off, Encoding.UTF8.GetBytes(off), out var triangles, out var vertices));

        var corners = Corners(triangles, vertices);
        Assert.Equal(15, corners.Count);
        double[] centre = [1, 1, 0];
        // The first fan triangle uses edge 0→1 and the centre (1,1,0), the mean of the quad's
        // corners.
        Assert.Equal(new[] { [0, 0, 0], [2, 0, 0], centre }, corners.Take(3));
        // The fourth fan triangle closes the loop with edge 3→0.
        Assert.Equal(new[] { [0, 2, 0], [0, 0, 0], centre }, corners.Skip(9).Take(3));
        Assert.Equal(new double[][] { [5, 5, 5], [0, 0, 0], [2, 0, 0] }, corners.Skip(12));
    }

    [Fact]
    public void Obj_file_face_with_five_corners_is_fanned_from_its_first_corner()
    {
        // OBJ face indices are 1-based, so "f 1 2 3 4 5" refers to vertices 0 to 4.
        string obj = "v 0 0 0\nv 2 0 0\nv 3 2 0\nv 1 3 0\nv -1 2 0\nf 1 2 3 4 5\n";

        Assert.True(GIO.MeshExtract(GeometryExtension.Obj, Encoding.UTF8.GetBytes(obj), out var triangles, out var vertices));

        // Five corners fan from the first into (0,1,2), (0,2,3), (0,3,4). Unlike the OFF quad, no
        // centre vertex is added, so the vertex list equals the input.
        Assert.Equal([0, 1, 2, 0, 2, 3, 0, 3, 4], triangles);
        Assert.Equal([0, 0, 0, 2, 0, 0, 3, 2, 0, 1, 3, 0, -1, 2, 0], vertices);
    }

    /// <summary>
    /// The cases are a lowercase "off" header, a face index 3 where only 0 to 2 exist, and a header
    /// promising three vertices and one face with only two vertex lines present.
    /// </summary>
    [Theory]
    [InlineData("off\n3 1 0\n0 0 0\n1 0 0\n0 1 0\n3 0 1 2\n")]
    [InlineData("OFF\n3 1 0\n0 0 0\n1 0 0\n0 1 0\n3 0 1 3\n")]
    [InlineData("OFF\n3 1 0\n0 0 0\n1 0 0\n")]
    public void Off_file_with_bad_header_index_or_missing_data_is_refused(string off)
    {
        Assert.False(GIO.MeshExtract(GeometryExtension.Off, Encoding.UTF8.GetBytes(off), out _, out _));
    }
}
