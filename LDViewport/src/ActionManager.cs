/*
 * Interactive drag handles for a viewport: a plane handle that moves along its own normal, and a
 * six-walled box whose walls can each be pushed or pulled. ActionManager keeps two trackers shared
 * by every handle drawn through it: a hover candidate, which Update clears, and the one active
 * drag. ShowCuttingPlane hit-tests the mouse ray, promotes a hovered handle to active on a
 * left-button press, and moves the handle while the button stays down. ShowManipBox3 builds one
 * such plane per wall from GetBoxWalls, then feeds any wall movement back through MoveWall.
 */
namespace LDViewport;

/// <summary>
/// A box stored as a center, full edge lengths and an orientation, so each wall sits half a size
/// away from Position along a rotated local axis.
/// </summary>
public struct ManipBox3 {
	public Vector3 Position, Size;
	public Quaternion Rotation;
	public enum WallKind { Right, Left, Top, Bottom, Front, Back }
	/// <summary>
	/// Each tuple holds the wall kind, its center twice, its orientation and its 2D extent;
	/// ShowManipBox3 keeps the second field as a reference and passes a copy of the third to
	/// ShowCuttingPlane.
	/// </summary>
	public (WallKind, Vector3 buffer, Vector3 positionOnWall, Quaternion rotation, Vector2 size)[] GetBoxWalls() {
		var position = this.Position;
		var size = this.Size;
		var extX = size.X * 0.5f;
		var extY = size.Y * 0.5f;
		var extZ = size.Z * 0.5f;
		var extXVec = new Vector3(extX, 0, 0);
		var extNXVec = new Vector3(-extX, 0, 0);
		var extZVec = new Vector3(0, 0, extZ);
		var extNZVec = new Vector3(0, 0, -extZ);
		var extYVec = new Vector3(0, extY, 0);
		var extNYVec = new Vector3(0, -extY, 0);
		var posRight = position + Vector3.Rotate(extXVec, Rotation);
		var posLeft = position + Vector3.Rotate(extNXVec, Rotation);
		var posTop = position + Vector3.Rotate(extZVec, Rotation);
		var posBottom = position + Vector3.Rotate(extNZVec, Rotation);
		var posFront = position + Vector3.Rotate(extYVec, Rotation);
		var posBack = position + Vector3.Rotate(extNYVec, Rotation);
		// Each wall orientation is the box rotation composed with a turn of Up onto that wall's
		// direction, so ShowCuttingPlane's normal, Up rotated by this value, points along that
		// direction.
		var rotationRight = this.Rotation * Quaternion.FromToRotation(Vector3.Up, Vector3.Right);
		var rotationLeft = this.Rotation * Quaternion.FromToRotation(Vector3.Up, Vector3.Left);
		var rotationTop = this.Rotation;
		var rotationBottom = this.Rotation * Quaternion.FromToRotation(Vector3.Up, -Vector3.Up);
		var rotationFront = this.Rotation * Quaternion.FromToRotation(Vector3.Up, Vector3.Forward);
		var rotationBack = this.Rotation * Quaternion.FromToRotation(Vector3.Up, Vector3.Back);
        return new[]
		{
			(WallKind.Right, posRight, posRight, rotationRight, new Vector2(size.Z, size.Y)),
			(WallKind.Left, posLeft, posLeft, rotationLeft, new Vector2(size.Z, size.Y)),
			(WallKind.Top, posTop, posTop, rotationTop, new Vector2(size.X, size.Y)),
			(WallKind.Bottom, posBottom, posBottom, rotationBottom, new Vector2(size.X, size.Y)),
			(WallKind.Front, posFront, posFront, rotationFront, new Vector2(size.X, size.Z)),
			(WallKind.Back, posBack, posBack, rotationBack, new Vector2(size.X, size.Z)),
		};
	}
	/// <summary>
	/// Grows the axis by distance and shifts the center half that far toward the moved wall, so the
	/// opposite wall stays put: Right with Size.X 4 and distance 2 gives Size.X 6 and the center
	/// moves +1 on local X, leaving Left at -2.
	/// </summary>
	public void MoveWall(WallKind wall, float distance) {
		var buffer = Vector3.Zero;
		switch (wall) {
			case WallKind.Right: {
					this.Size.X += distance;
					buffer.X = distance * 0.5f;
					break;
				}
			case WallKind.Left: {
					this.Size.X += distance;
					buffer.X = -distance * 0.5f;
					break;
				}
			case WallKind.Front: {
					this.Size.Y += distance;
					buffer.Y = distance * 0.5f;
					break;
				}
			case WallKind.Back: {
					this.Size.Y += distance;
					buffer.Y = -distance * 0.5f;
					break;
				}
			case WallKind.Top: {
					this.Size.Z += distance;
					buffer.Z = distance * 0.5f;
					break;
				}
			case WallKind.Bottom: {
					this.Size.Z += distance;
					buffer.Z = -distance * 0.5f;
					break;
				}
		}
		// The shift is computed in box-local axes and rotated into world space.
		this.Position += Vector3.Rotate(buffer, Rotation);
	}
}
public class ActionManager
{
	// action priority should be like this
	//	manip button (rotate center, cutting plane, manip box)
	//	cutting plane manip button (cutting plane)
	//	hover intersection test
	private ActionTracker _active = new ActionTracker();// active moving stuff.
	private ActionTracker _candidate = new ActionTracker();// candidate of active.

	/// <summary>
	/// Holds at most one ID; an empty ActiveID means nothing is held.
	/// </summary>
	class ActionTracker
	{
		public string ActiveID = "";
		/// <summary>
		/// The first claimant wins until Done, which is why handles drawn earlier in a frame take
		/// priority.
		/// </summary>
		public void Start(string id)
		{
			if (IsActive())
				return;
			ActiveID = id;
		}
		public void Done()
		{
			ActiveID = "";
		}
		public bool IsActive(string id = "")
		{
			if (id == "")
				return ActiveID != "";
			return ActiveID == id;
		}
	}

	/// <summary>
	/// Dropping the candidate each frame makes hovering re-establish it on every pass, so a handle
	/// the mouse has left cannot keep it.
	/// </summary>
	public void Update() {
		// object is hovered, but mouse is not pressed and also nothing is active.
		// because it is at "Update", it is called every frame so it's enough to update once.
		_candidate.Done();
	}
	Vector3 _cuttingPlaneMoveStart = default;
	private Vector3 _originalCenter;
	/// <summary>
	/// Builds a drag plane that contains the handle's normal and faces the camera as far as
	/// possible, by removing the normal component from the view direction.
	/// </summary>
	private static Vector3 _computeProjectionPlaneNormal(Camera camera, Vector3 normal)
	{
		Vector3 vOut;
		var vCamDir = (camera.Position - camera.Target);
		vCamDir = vCamDir.Normalized();
		var vCamDirF = vCamDir.AsF();
		vOut = (vCamDirF - Vector3.Project(vCamDirF, normal)).Normalized();
		// When the camera looks straight along the normal the result is near zero, so a
		// perpendicular is taken from Up, or from Right if normal is parallel to Up.
		if (vOut.LengthSquared() < 0.0001f) {
			vOut = Vector3.Cross(normal, Vector3.Up).Normalized();
			if (vOut.LengthSquared() < 0.0001f) {
				vOut = Vector3.Cross(normal, Vector3.Right).Normalized();
			}
		}
		return vOut;
	}

	/// <returns>releaced or not</returns>
	public bool ShowCuttingPlane(Drawer drawer, string id, ref Vector3 center, Quaternion rotationFromXY, Vector2 planeSize, System.Drawing.Color color
		, Camera camera, Vector2 localMousePos, Vector2 screenSize, double manipScale = 1.0)
	{
		var normal = Vector3.Rotate(Vector3.Up, rotationFromXY);

		// The inverse of the current transform brings the screen ray into the same local space as
		// center and normal.
		var invertedMat = Utils.MatrixInvert(RLGL2.rlGetMatrixTransform());

		// 1. hover test - no action is active and mouse is just hovering the object.
		// 2. check mouse down - object was hovered just before and user clicked mouse.
		// 3. start move - we assume mouse is down and user dragged mouse.
		// 4. drag move - now center is changed.
		// 5. release - end.

		bool isInPlanePos = false;
		// Hover and press are only checked while no handle of any ID is dragging, so one drag
		// blocks all other handles.
		if (!_active.IsActive())// do not compute when active because it can be still false.
		{
			var ray = Utils.GetScreenToWorldRay(localMousePos, camera, (int)screenSize.X, (int)screenSize.Y);
			var rayStartPos = ray.Position;
			var rayDir = ray.Direction;
			// The direction is rebuilt from two transformed points, 1000 units apart, instead of
			// transforming the direction itself.
			ray.Position = Utils.Vector3Transform(rayStartPos, invertedMat);
			var p1 = Utils.Vector3Transform(rayStartPos + rayDir * 1000f, invertedMat);
			ray.Direction = (p1 - ray.Position).Normalized();
			isInPlanePos = Utils.RayVsPlane(ray, center, normal, out var isect);
			if (isInPlanePos) {
				// if the cutting plane is in center, user can grab and move plane. but if user clicked outside of plane, it is not candidate.
				var isectFromCenter = Vector3.Rotate(isect - center, rotationFromXY.Inverted);
				var halfSizeX = planeSize.X * 0.5f;
				var halfSizeY = planeSize.Y * 0.5f;
				isInPlanePos = isectFromCenter.X >= -halfSizeX && isectFromCenter.X <= halfSizeX
					&& isectFromCenter.Y >= -halfSizeY && isectFromCenter.Y <= halfSizeY;
			}
			if (isInPlanePos) {
				_candidate.Start(id);
			}
			if (_candidate.IsActive(id) && !isInPlanePos) {
				// candidate is required on the object to start moving. if mouse moved off plane, it's not candidate anymore.
				_candidate.Done();
			}
			// The press only starts a drag if the ray hits the drag plane; the hit point and the
			// center are kept as the drag origin.
			if (_candidate.IsActive(id) && drawer.InputManager.IsMouseJustDown(MouseButton.Left)) {
				var projNormal = _computeProjectionPlaneNormal(camera, normal);
				if (Utils.RayVsPlane(ray, center, projNormal, out _cuttingPlaneMoveStart)) {
					_originalCenter = center;
					_active.Start(id);
				}
			}
		}

		// drag moving.
		bool releaceInGrabbing = false;
		Vector3 normalMove = Vector3.Zero;
		if (_active.IsActive(id)) {
			var ray = Utils.GetScreenToWorldRay(localMousePos, camera, (int)screenSize.X, (int)screenSize.Y);
			var rayStartPos = ray.Position;
			var rayDir = ray.Direction;
			ray.Position = Utils.Vector3Transform(rayStartPos, invertedMat);
			var p1 = Utils.Vector3Transform(rayStartPos + rayDir * 1000f, invertedMat);
			ray.Direction = (p1 - ray.Position).Normalized();
			// The drag plane contains the normal, so moving center along the normal leaves it
			// unchanged and the start point stays valid.
			var projNormal = _computeProjectionPlaneNormal(camera, normal);
			var orgPos = _cuttingPlaneMoveStart;
			// A missed ray falls back to the start point, which makes the move zero and returns
			// center to its drag-start position.
			if (!Utils.RayVsPlane(ray, center, projNormal, out var nowMoveTargetPos))
				nowMoveTargetPos = orgPos;
			// Only the part of the mouse movement along the normal counts: start (0,0,0), now
			// (3,1,0), normal (0,1,0) gives (0,1,0).
			var moveDistance = nowMoveTargetPos - orgPos;
			moveDistance = Vector3.Project(moveDistance, normal);
			normalMove += moveDistance;
			// The move is applied to the drag-start center rather than added each frame, so it
			// does not accumulate.
			var position = _originalCenter + normalMove;
			center = position;
			// Releasing ends the drag and makes this call return true for that one frame.
			if (!drawer.InputManager.IsMouseDown(MouseButton.Left)) {
				releaceInGrabbing = true;
				_active.Done();
			}
		}


		// Idle planes are drawn at 60% of the color's alpha: 255 becomes 153.
		var highlight = _candidate.IsActive(id) || _active.IsActive(id);
		drawer.DrawPlane(center, rotationFromXY, planeSize,
			highlight ? color : System.Drawing.Color.FromArgb((int)(color.A * 0.6), color));


		// Both boxes use a size from the camera distance divided by manipScale; they are only
		// drawn, since the hover test uses the plane rectangle.
		var unit = drawer.GetScaleToKeepSizeByDistance(camera, center, 2f, 100) / manipScale;
		var manipBoxSize = Vector3d.One * unit;
		// normal manip 
		drawer.DrawBox(center, manipBoxSize.AsF(), System.Drawing.Color.FromArgb(100, System.Drawing.Color.White));

		// move manip
		var manipBoxPos = center + normal * (float)unit;
		drawer.DrawBox(manipBoxPos, (new Vector3d(2.0, 0.5, 0.5) * unit).AsF(),
			System.Drawing.Color.FromArgb(100, System.Drawing.Color.Red));
		return releaceInGrabbing;
	}
	public bool ShowManipBox3(Drawer drawer, string id, ref ManipBox3 manipBox, System.Drawing.Color color
		, Camera camera, Vector2 localMousePosOnScreen, Vector2 screenSize)
	{
		var walls = manipBox.GetBoxWalls();
		// Walls are sorted nearest-first by squared center distance to the camera, so the nearest
		// hovered wall claims the candidate before walls behind it.
		System.Array.Sort(walls, (a, b) => {
			var toACamA = a.Item3.AsD() - camera.Position;
			var dA = (double)toACamA.LengthSquared();
			return dA.CompareTo((b.Item3.AsD() - camera.Position).LengthSquared());
		});
		var changed = false;
		foreach (var item in walls) {
			var center = item.Item2;
			// Each wall gets its own ID from id plus the enum value, e.g. "box" with Top gives
			// "box2".
			ShowCuttingPlane(drawer, id + (int)item.Item1, ref center, item.Item4,
				item.Item5, color, camera, localMousePosOnScreen, screenSize);
			if (!changed && !center.Equals(item.Item2)) {
                changed = true;
                var wallNormal = Vector3.Rotate(Vector3.Up, item.Item4);
                // Walls are rebuilt from the box each frame while ShowCuttingPlane returns the
                // drag-start position plus the total move, so this difference is only the step
                // since the last frame.
                var distance = center - item.Item2;
                var projectedDistance = Vector3.Dot(wallNormal, distance);
                manipBox.MoveWall(item.Item1, projectedDistance);
            }
        }
		// The result is always false; changes reach the caller through manipBox.
		return false;
    }

}
