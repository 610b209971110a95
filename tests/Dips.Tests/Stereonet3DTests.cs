/*
 * Checks the 3D stereonet geometry and shader loading by building each mesh with known parameters
 * and testing its vertices against the expected shape. The hemisphere test turns each vertex's
 * trend and plunge back into a unit vector and sums the flat triangle areas against 2π, the area
 * of half the unit sphere. The cone test walks the flat float array segment by segment, and the
 * arrow test reads the private _vertices field by reflection. Renaming that field breaks the arrow
 * test.
 */
using System.Reflection;
using DipsData.BearingData;
using Stereonet3D;
using Xunit;
using Vector3 = OpenTK.Mathematics.Vector3;

namespace Dips.Tests;

public class Stereonet3DTests
{
    /// <summary>
    /// Half the length of the cross product of two edge vectors is the triangle's area; corners
    /// (0,0,0), (1,0,0), (0,1,0) give a cross product (0,0,1) and an area of 0.5.
    /// </summary>
    private static double TriangleArea(Vector3D a, Vector3D b, Vector3D c)
    {
        var ab = new Vector3D(b.X - a.X, b.Y - a.Y, b.Z - a.Z);
        var ac = new Vector3D(c.X - a.X, c.Y - a.Y, c.Z - a.Z);
        var n = ab.Cross(ac);
        return 0.5 * Math.Sqrt(n.X * n.X + n.Y * n.Y + n.Z * n.Z);
    }

    [Theory]
    [InlineData(72, 18)]
    [InlineData(180, 45)]
    public void Hemisphere_mesh_tiles_one_hemisphere_of_the_unit_sphere(int trendSegments, int plungeSegments)
    {
        var mesh = new HemisphereMesh(trendSegments, plungeSegments);

        // Six vertices per grid cell, two triangles of three each: 72 × 18 cells give 7776
        // vertices.
        Assert.Equal(trendSegments * plungeSegments * 6, mesh.Vertices.Length);
        double area = 0;
        for (int i = 0; i < mesh.Vertices.Length; i += 3)
        {
            var corners = new Vector3D[3];
            for (int k = 0; k < 3; k++)
            {
                var v = mesh.Vertices[i + k];
                // Angles are in radians, plunge from horizontal to vertical and trend over a full
                // turn; the small tolerance admits float rounding at the upper ends.
                Assert.InRange(v.Plunge, 0f, MathF.PI / 2 + 1e-6f);
                Assert.InRange(v.Trend, 0f, 2 * MathF.PI + 1e-6f);
                corners[k] = new TrendPlunge(v.Trend, v.Plunge).GetVector3D();
                Assert.Equal(1.0, Math.Sqrt(corners[k].X * corners[k].X + corners[k].Y * corners[k].Y + corners[k].Z * corners[k].Z), 3);
            }
            area += TriangleArea(corners[0], corners[1], corners[2]);
        }

        // Flat triangles under-fill the curved surface slightly; a missing or doubled cell would
        // change the total by far more than that.
        Assert.InRange(area, 2 * Math.PI * 0.98, 2 * Math.PI);
    }

    [Theory]
    [InlineData(3)]
    [InlineData(16)]
    public void Cone_mesh_is_a_closed_fan_from_the_base_ring_to_the_tip(int segments)
    {
        const float radius = 0.5f, height = 2f;
        var v = ConeMesh.Generate(radius, height, segments, 1f, 0f, 0f);

        // Each segment is one triangle of three vertices with six floats each, so three segments
        // give 54 floats.
        Assert.Equal(segments * 3 * 6, v.Length);
        for (int t = 0; t < segments; t++)
        {
            // 18 floats per triangle: corners 0 and 1 start at offsets 0 and 6 and lie on the base
            // ring, and corner 2 at offset 12 is the tip.
            int o = t * 18;
            for (int corner = 0; corner < 2; corner++)
            {
                int b = o + corner * 6;
                // Base corners lie at the given radius around the z axis and at z = -height/2,
                // with the tip at +height/2, so the cone is centred on the origin.
                Assert.Equal(radius, MathF.Sqrt(v[b] * v[b] + v[b + 1] * v[b + 1]), 5);
                Assert.Equal(-height / 2, v[b + 2], 5);
            }
            Assert.Equal((0f, 0f, height / 2), (v[o + 12], v[o + 13], v[o + 14]));

            // Each triangle starts where the previous one ended, and the last one closes the ring.
            int next = ((t + 1) % segments) * 18;
            Assert.Equal((v[o + 6], v[o + 7]), (v[next], v[next + 1]));
        }
    }

    [Theory]
    [InlineData(0f, 0f, 1f)]     // the arrow's own axis
    [InlineData(0f, 0f, -1f)]    // straight down: the half-turn case
    [InlineData(1f, 0f, 0f)]
    [InlineData(1f, 1f, 1f)]
    [InlineData(0.1f, 0f, 1f)]   // steep: built on the other helper axis
    public void Arrow_mesh_lies_along_its_direction(float x, float y, float z)
    {
        var position = new Vector3(0.2f, -0.3f, 0.1f);
        // Normalised only for the projections below; the arrow gets the raw vector, so an
        // unnormalised input such as (1,1,1) is covered too.
        var direction = new Vector3(x, y, z).Normalized();
        const float totalHeight = 1f, shaftRadius = 0.02f;
        var arrow = new Arrow3D(position, new Vector3(x, y, z), totalHeight, System.Drawing.Color.Red, shaftRadius);

        var vertices = (Arrow3D.ArrowVertex[])typeof(Arrow3D)
            .GetField("_vertices", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(arrow)!;

        float minAlong = float.MaxValue, maxAlong = float.MinValue, tipRadial = float.NaN;
        foreach (var vertex in vertices)
        {
            var offset = new Vector3(vertex.X, vertex.Y, vertex.Z) - position;
            // along is the offset's length projected onto the axis, and radial is what remains
            // perpendicular to it.
            float along = Vector3.Dot(offset, direction);
            float radial = (offset - direction * along).Length;
            // Nothing sticks out further than the cone's base radius (twice the shaft's).
            Assert.True(radial <= 2 * shaftRadius + 1e-5f, $"radial {radial}");
            minAlong = Math.Min(minAlong, along);
            // The vertex furthest along the axis is taken as the tip, and its radial distance must
            // be zero.
            if (along > maxAlong)
            {
                maxAlong = along;
                tipRadial = radial;
            }
        }

        // The span along the axis equals totalHeight, and no vertex lies behind the anchor, so the
        // arrow runs from position toward direction.
        Assert.Equal(totalHeight, maxAlong - minAlong, 4);
        Assert.True(minAlong >= 0f, $"arrow starts {minAlong} behind its anchor");
        Assert.Equal(0f, tipRadial, 4);
    }

    [Fact]
    public void Shader_programs_load_from_the_Shaders_folder_beside_the_binaries()
    {
        // Every program reads its GLSL files from disk, so a file left out of the copy throws here.
        ShaderRegistry.InitializeShaders();

        Assert.NotNull(ShaderRegistry.SelectingPlane);
        Assert.NotNull(ShaderRegistry.TexturedQuad);
    }
}
