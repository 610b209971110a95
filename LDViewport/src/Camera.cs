namespace LDViewport;

/// <summary>
/// A 3D camera: where it stands, what it looks at and which way is up. Positions are kept in
/// double precision. In perspective mode Fovy is the vertical field of view in degrees; in
/// orthographic mode it is the full visible height in world units.
/// </summary>
public class Camera
{
    public Vector3d Position;
    public Vector3d Target;
    public Vector3d Up;
    public double Fovy;
    public Projection Projection;

    /// <summary>
    /// Orbit speed in radians per pixel of mouse movement.
    /// </summary>
    private const double OrbitRadiansPerPixel = 0.01;
    /// <summary>
    /// Each wheel notch moves the camera this fraction of its distance toward the target.
    /// </summary>
    private const double ZoomFractionPerNotch = 0.1;
    private const double MinimumDistance = 1e-3;

    /// <summary>
    /// A perspective camera with a 45° field of view at (10, 10, 10), looking at the origin with +Z
    /// up.
    /// </summary>
    public static Camera Create()
    {
        return new Camera
        {
            Position = new Vector3d(10, 10, 10),
            Target = Vector3d.Zero,
            Up = Vector3.Up.AsD(),
            Fovy = 45.0,
            Projection = Projection.Perspective
        };
    }

    /// <summary>
    /// Moves the camera from this frame's mouse input: dragging with the right button orbits
    /// around the target, dragging with the middle button pans camera and target together, and the
    /// wheel zooms toward the target. Nothing moves while a UI item is active.
    /// </summary>
    public static void MovementUpdate(InputManager input, Camera camera)
    {
        if (input.IsAnyItemActive())
            return;

        var delta = input.GetMouseDelta();
        var offset = camera.Position - camera.Target;
        double distance = offset.Length();
        var up = camera.Up.Normalized();

        if (input.IsMouseDown(MouseButton.Right) && distance > 0)
        {
            // Yaw turns about the up axis; pitch turns about the camera's right axis and stops short
            // of the poles so the view never flips over.
            var yaw = Quaternion.CreateFromAxisAngle(up.AsF(), (float)(-delta.X * OrbitRadiansPerPixel));
            var turned = Vector3.Rotate(offset.AsF(), yaw).AsD();
            var right = Vector3d.Cross(up, turned).Normalized();
            var pitched = Vector3.Rotate(turned.AsF(),
                Quaternion.CreateFromAxisAngle(right.AsF(), (float)(delta.Y * OrbitRadiansPerPixel))).AsD();
            double cosToUp = Vector3d.Dot(pitched.Normalized(), up);
            if (Math.Abs(cosToUp) < 0.995)
                turned = pitched;
            camera.Position = camera.Target + turned.Normalized() * distance;
        }
        else if (input.IsMouseDown(MouseButton.Middle) && distance > 0)
        {
            // The pan is scaled by the distance so the scene follows the mouse at any zoom.
            var forward = (camera.Target - camera.Position).Normalized();
            var right = Vector3d.Cross(forward, up).Normalized();
            var screenUp = Vector3d.Cross(right, forward).Normalized();
            double unitsPerPixel = distance * 0.002;
            var shift = right * (-delta.X * unitsPerPixel) + screenUp * (delta.Y * unitsPerPixel);
            camera.Position = camera.Position + shift;
            camera.Target = camera.Target + shift;
        }

        float scroll = input.GetScrollDelta();
        if (scroll != 0 && distance > 0)
        {
            double newDistance = Math.Max(MinimumDistance, distance * (1.0 - ZoomFractionPerNotch * scroll));
            camera.Position = camera.Target + (camera.Position - camera.Target).Normalized() * newDistance;
        }
    }
}
