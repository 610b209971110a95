/*
 * Tests camera projection, picking and manipulation in LDViewport against a mock drawer and a 200
 * × 200 screen. Begin3D's model-view and projection matrices are read back from RLGL2, and points
 * are pushed through them to normalised device coordinates. Screen rays are cast and intersected
 * with planes, and ray-plane intersection, box bounding boxes and manip box walls are each checked
 * directly. The cutting-plane tests drive ActionManager one frame per call through Frame, so a
 * hover, press, drag and release take four calls in that order.
 */
using LDViewport;
using Xunit;
using Color = System.Drawing.Color;

namespace Dips.Tests;

public class ViewportTests
{
    private const int ScreenWidth = 200;
    private const int ScreenHeight = 200;

    /// <summary>
    /// Every camera here aims at the origin with Vector3.Up as up; the tests treat that as world
    /// +Z, so a camera at (10, 0, 0) sees +Z as screen up.
    /// </summary>
    private static Camera LookingAtOriginFrom(Vector3d position, Projection projection, double fovy) => new()
    {
        Position = position,
        Target = Vector3d.Zero,
        Up = Vector3.Up.AsD(),
        Fovy = fovy,
        Projection = projection
    };

    /// <summary>
    /// Points through Begin3D's model-view and projection to normalised device coordinates.
    /// </summary>
    private static Vector3 ToNdc(Vector3 p, RLGL2.Matrix mvp)
    {
        // The transform supplies the clip-space x, y, z; w comes from the matrix's fourth row (m3,
        // m7, m11, m15), and dividing by it is the perspective divide. For an orthographic matrix
        // w is 1.
        var clip = Utils.Vector3Transform(p, mvp);
        float w = mvp.m3 * p.X + mvp.m7 * p.Y + mvp.m11 * p.Z + mvp.m15;
        return clip / w;
    }

    [Theory]
    // Perspective: 90° vertical field of view at distance 10 shows 10 units above the target at
    // the top edge. Orthographic: Fovy 10 shows 5 units above it.
    [InlineData(Projection.Perspective, 90.0, 10f)]
    [InlineData(Projection.Orthographic, 10.0, 5f)]
    public void Begin3D_maps_target_to_centre_and_view_edges_to_ndc_edges(Projection projection, double fovy, float halfHeightAtTarget)
    {
        var drawer = Drawer.CreateMock();
        // A 400 × 200 viewport gives the 2:1 aspect the right-edge check relies on.
        drawer.UpdateViewportSize(400, 200);
        // Looking along -X with Z up: screen right is world +Y.
        var camera = LookingAtOriginFrom(new Vector3d(10, 0, 0), projection, fovy);

        drawer.Begin3D(camera);
        // Read right after Begin3D sets them for this camera, then combined into one matrix for
        // ToNdc.
        var mvp = Utils.MatrixMultiply(RLGL2.rlGetMatrixModelview(), RLGL2.rlGetMatrixProjection());
        drawer.End3D();

        var centre = ToNdc(Vector3.Zero, mvp);
        var top = ToNdc(Vector3.Up * halfHeightAtTarget, mvp);
        // The 2:1 aspect makes the half-width twice the half-height.
        var right = ToNdc(Vector3.Forward * (2 * halfHeightAtTarget), mvp);

        Assert.Equal(0f, centre.X, 4);
        Assert.Equal(0f, centre.Y, 4);
        // Depth only has to fall inside the clip range; its exact value depends on the near and
        // far planes.
        Assert.InRange(centre.Z, -1f, 1f);
        Assert.Equal(0f, top.X, 4);
        Assert.Equal(1f, top.Y, 4);
        Assert.Equal(1f, right.X, 4);
        Assert.Equal(0f, right.Y, 4);
    }

    [Fact]
    public void Screen_rays_pass_through_the_pixels_Begin3D_draws_them_at()
    {
        var camera = LookingAtOriginFrom(new Vector3d(10, 0, 0), Projection.Perspective, 90.0);
        var facingCamera = Vector3.Right;

        // Pixel (100, 100) is the centre of the 200 × 200 screen, so its ray must pass through the
        // target.
        var centreRay = Utils.GetScreenToWorldRay(new Vector2(ScreenWidth / 2f, ScreenHeight / 2f), camera, ScreenWidth, ScreenHeight);
        // The plane through the origin with normal Vector3.Right, which here points from the
        // target toward the camera at x = 10.
        Assert.True(Utils.RayVsPlane(centreRay, Vector3.Zero, facingCamera, out var hit));
        Assert.Equal(0f, hit.Length(), 3);

        // The top-centre pixel sees the top edge: 10 units up at the target's distance.
        var topRay = Utils.GetScreenToWorldRay(new Vector2(ScreenWidth / 2f, 0), camera, ScreenWidth, ScreenHeight);
        Assert.True(Utils.RayVsPlane(topRay, Vector3.Zero, facingCamera, out var topHit));
        // A 90° field of view has a 45° half-angle, and tan 45° is 1, so at distance 10 the top
        // edge is 10 units above the target.
        Assert.Equal(10f, topHit.Z, 3);
        Assert.Equal(0f, topHit.Y, 3);
    }

    [Theory]
    [InlineData(0f, 0f, -1f, true)]   // straight at the plane
    [InlineData(1f, 0f, -1f, true)]   // slanted toward it
    [InlineData(1f, 0f, 0f, false)]   // parallel to it
    [InlineData(0f, 0f, 1f, false)]   // pointing away: the plane is behind
    public void Ray_plane_intersection_hits_only_in_front(float dx, float dy, float dz, bool expectedHit)
    {
        // Every ray starts 5 units above the plane z = 0 that the next call tests against.
        var ray = new Ray { Position = new Vector3(0, 0, 5), Direction = new Vector3(dx, dy, dz).Normalized() };

        bool hit = RayUtils.RayPlaneIntersection(ray, Vector3.Zero, Vector3.Up, out var point);

        Assert.Equal(expectedHit, hit);
        if (hit)
        {
            Assert.Equal(0f, point.Z, 5);
            // The direction (1, 0, -1) drops 5 in z while moving 5 in x, so it hits at x = 5; dx ×
            // 5 matches because |dz| is 1 whenever a hit is expected.
            Assert.Equal(dx * 5f, point.X, 4);
        }
    }

    [Fact]
    public void Box_model_gets_the_bounding_box_of_its_corners()
    {
        // Centre (1, 2, 3) with size (2, 4, 6) spans from (0, 0, 0) to (2, 4, 6), a volume of 2 ×
        // 4 × 6 = 48.
        var model = Geometry.CreateBox(new Vector3(1, 2, 3), new Vector3(2, 4, 6));

        Assert.Equal(new Vector3(0, 0, 0), model.BoundingBox.Min);
        Assert.Equal(new Vector3(2, 4, 6), model.BoundingBox.Max);
        Assert.Equal(48.0, model.BoundingBox.Volume(), 6);
        // Corners given the wrong way round still enclose the same volume.
        Assert.Equal(48.0, new AABB(model.BoundingBox.Max, model.BoundingBox.Min).Volume(), 6);
        // 36 is 6 faces × 2 triangles × 3 vertices.
        Assert.Equal(36, model.Meshes[0].VertexCount);
    }

    /// <summary>
    /// Each frame updates the actions, feeds the mouse state, then calls ShowCuttingPlane with a 4
    /// × 4 plane and no rotation. On the release frame the tests expect true after a drag that
    /// grabbed the plane and false when nothing was grabbed.
    /// </summary>
    private static bool Frame(ActionManager actions, Drawer drawer, Camera camera, ref Vector3 centre, Vector2 mouse, bool leftDown)
    {
        actions.Update();
        drawer.InputManager.UpdateInput(new Input { MousePosition = mouse, MouseButtonsDown = leftDown ? MouseButton.Left : MouseButton.None });
        return actions.ShowCuttingPlane(drawer, "plane", ref centre, Quaternion.Identity, new Vector2(4, 4), Color.Blue,
            camera, mouse, new Vector2(ScreenWidth, ScreenHeight));
    }

    [Fact]
    public void Cutting_plane_is_dragged_along_its_normal_when_grabbed_on_the_plane()
    {
        var drawer = Drawer.CreateMock();
        var actions = new ActionManager();
        // From (0, -10, 10) the camera looks down at 45°, so the centre pixel sees the origin on
        // the XY plane.
        var camera = LookingAtOriginFrom(new Vector3d(0, -10, 10), Projection.Perspective, 45.0);
        var centre = Vector3.Zero;
        var onPlane = new Vector2(ScreenWidth / 2f, ScreenHeight / 2f);

        // Hover, press, then drag 30 pixels up while held; the centre is captured before the
        // release frame.
        Frame(actions, drawer, camera, ref centre, onPlane, leftDown: false);
        Frame(actions, drawer, camera, ref centre, onPlane, leftDown: true);
        Frame(actions, drawer, camera, ref centre, onPlane - new Vector2(0, 30), leftDown: true);
        var movedWhileHeld = centre;
        bool released = Frame(actions, drawer, camera, ref centre, onPlane - new Vector2(0, 30), leftDown: false);

        // Dragging the mouse up moves the XY plane up its normal, and never sideways.
        Assert.True(movedWhileHeld.Z > 0.5f);
        Assert.Equal(0f, movedWhileHeld.X, 4);
        Assert.Equal(0f, movedWhileHeld.Y, 4);
        Assert.True(released);
        // Releasing the button leaves the plane where the drag put it.
        Assert.Equal(movedWhileHeld, centre);
    }

    [Fact]
    public void Cutting_plane_is_not_grabbed_by_a_press_beside_it()
    {
        var drawer = Drawer.CreateMock();
        var actions = new ActionManager();
        var camera = LookingAtOriginFrom(new Vector3d(0, -10, 10), Projection.Perspective, 45.0);
        var centre = Vector3.Zero;
        // Pixel (5, 5) is near the screen corner, well away from the 4 × 4 plane at the origin.
        var besidePlane = new Vector2(5, 5);

        Frame(actions, drawer, camera, ref centre, besidePlane, leftDown: false);
        Frame(actions, drawer, camera, ref centre, besidePlane, leftDown: true);
        Frame(actions, drawer, camera, ref centre, besidePlane - new Vector2(0, 30), leftDown: true);
        bool released = Frame(actions, drawer, camera, ref centre, besidePlane - new Vector2(0, 30), leftDown: false);

        Assert.False(released);
        Assert.Equal(Vector3.Zero, centre);
    }

    [Fact]
    public void Manip_box_walls_face_outward_and_moving_one_keeps_the_opposite_wall()
    {
        // A quarter turn about Z puts the box's local X along world Y.
        var box = new ManipBox3
        {
            Position = new Vector3(1, 1, 1),
            Size = new Vector3(4, 2, 2),
            Rotation = Quaternion.CreateFromAxisAngle(Vector3.Up, MathF.PI / 2)
        };

        // Rotating Up by each wall's rotation gives that wall's normal; a dot product of 1 with
        // the centre-to-wall direction means the normal points straight out.
        foreach (var (_, _, wallCentre, rotation, _) in box.GetBoxWalls())
        {
            var outward = (wallCentre - box.Position).Normalized();
            Assert.Equal(1f, Vector3.Dot(Vector3.Rotate(Vector3.Up, rotation), outward), 4);
        }

        // Item1 is the wall kind; the left wall's point is compared before and after the right
        // wall moves.
        var leftWallBefore = box.GetBoxWalls().Single(w => w.Item1 == ManipBox3.WallKind.Left).positionOnWall;
        box.MoveWall(ManipBox3.WallKind.Right, 2);
        var leftWallAfter = box.GetBoxWalls().Single(w => w.Item1 == ManipBox3.WallKind.Left).positionOnWall;

        // Moving the right wall by 2 grows the local X size from 4 to 6 and shifts the centre by
        // half of that, 1, along local X, which the quarter turn makes world Y: 1 becomes 2.
        Assert.Equal(6f, box.Size.X, 5);
        Assert.Equal(2f, box.Position.Y, 5);
        Assert.Equal(1f, box.Position.X, 5);
        Assert.Equal(0f, (leftWallAfter - leftWallBefore).Length(), 5);
    }
}
