using System;
using System.Windows;
using System.Windows.Input;
using OpenTK.Mathematics;

namespace Stereonet3D
{
    /// <summary>
    /// Trackball camera control for the 3D stereonet. Dragging with the left button turns the camera
    /// about the target as if a ball under the cursor were rolled, dragging with the right or middle
    /// button pans camera and target together, and the wheel dollies toward the target by
    /// Stereonet3D's zoom step per notch. ForceRotate and ForcePan make every button rotate or pan;
    /// NoRotate and NoPan switch those gestures off. Camera changes raise TballStateChange, and
    /// Update rebuilds the camera's view matrix.
    /// </summary>
    public class TrackBallControls
    {
        /// <summary>
        /// Radians of turn per device-independent pixel of drag.
        /// </summary>
        private const float RotateRadiansPerPixel = 0.01f;
        /// <summary>
        /// Pan distance per pixel, as a fraction of the camera's distance to the target.
        /// </summary>
        private const float PanFractionPerPixel = 0.002f;
        /// <summary>
        /// A press has to move this many pixels before it counts as a drag, so plain clicks stay
        /// clicks for selection.
        /// </summary>
        private const double DragThresholdPixels = 3.0;
        private const float WheelZoomInFactor = 0.8f;
        private const float WheelZoomOutFactor = 1.25f;
        private const float MinimumDistance = 1e-3f;

        private enum Gesture { None, Rotate, Pan }

        private readonly Camera3D _camera;
        private readonly FrameworkElement _control;
        private Vector3 _target = Vector3.Zero;
        private Gesture _gesture = Gesture.None;
        private Point _pressPosition;
        private Point _lastPosition;

        public bool NoRotate { get; set; }
        public bool NoPan { get; set; }
        public bool ForceRotate { get; set; }
        public bool ForcePan { get; set; }

        /// <summary>
        /// True while a rotate or pan gesture has moved past the click threshold.
        /// </summary>
        public bool IsDragging { get; private set; }

        /// <summary>
        /// Raised whenever the camera has changed and the view needs to be drawn again.
        /// </summary>
        public event Action? TballStateChange;

        /// <summary>
        /// The target starts at the origin, where Stereonet3D points the camera.
        /// </summary>
        public TrackBallControls(Camera3D camera, FrameworkElement control)
        {
            _camera = camera ?? throw new ArgumentNullException(nameof(camera));
            _control = control ?? throw new ArgumentNullException(nameof(control));

            _control.MouseDown += OnMouseDown;
            _control.MouseMove += OnMouseMove;
            _control.MouseUp += OnMouseUp;
            _control.MouseWheel += OnMouseWheel;
        }

        /// <summary>
        /// Rebuilds the camera's view matrix from its position, up vector and the target.
        /// </summary>
        public void Update()
        {
            _camera.LookAt(_target);
        }

        /// <summary>
        /// Moves the target to newTarget and the camera with it, keeping the viewing direction and
        /// distance.
        /// </summary>
        public void RecenterTarget(Vector3 newTarget)
        {
            var offset = _camera.Pos - _target;
            _target = newTarget;
            _camera.Pos = newTarget + offset;
            Changed();
        }

        /// <summary>
        /// Places the camera distance units from the target along its current viewing direction.
        /// </summary>
        public void SetDistance(float distance)
        {
            var offset = _camera.Pos - _target;
            if (offset.Length <= 0f)
                return;
            _camera.Pos = _target + offset.Normalized() * Math.Max(MinimumDistance, distance);
            Changed();
        }

        /// <summary>
        /// Multiplies the camera's distance to the target by factor (below 1 moves closer).
        /// </summary>
        public void ZoomByFactor(float factor)
        {
            SetDistance((_camera.Pos - _target).Length * factor);
        }

        private Gesture GestureFor(MouseButton button)
        {
            Gesture wanted = ForcePan ? Gesture.Pan
                : ForceRotate ? Gesture.Rotate
                : button == MouseButton.Left ? Gesture.Rotate
                : button is MouseButton.Right or MouseButton.Middle ? Gesture.Pan
                : Gesture.None;
            if (wanted == Gesture.Rotate && NoRotate)
                return Gesture.None;
            if (wanted == Gesture.Pan && NoPan)
                return Gesture.None;
            return wanted;
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_gesture != Gesture.None)
                return;
            _gesture = GestureFor(e.ChangedButton);
            if (_gesture == Gesture.None)
                return;
            _pressPosition = _lastPosition = e.GetPosition(_control);
            IsDragging = false;
            _control.CaptureMouse();
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (_gesture == Gesture.None)
                return;

            var position = e.GetPosition(_control);
            if (!IsDragging)
            {
                if ((position - _pressPosition).Length < DragThresholdPixels)
                    return;
                IsDragging = true;
            }

            float dx = (float)(position.X - _lastPosition.X);
            float dy = (float)(position.Y - _lastPosition.Y);
            _lastPosition = position;

            if (_gesture == Gesture.Rotate)
                Rotate(dx, dy);
            else
                Pan(dx, dy);
            Changed();
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_gesture == Gesture.None)
                return;
            _gesture = Gesture.None;
            IsDragging = false;
            _control.ReleaseMouseCapture();
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta == 0)
                return;
            ZoomByFactor(e.Delta > 0 ? WheelZoomInFactor : WheelZoomOutFactor);
        }

        /// <summary>
        /// Rolls the view: the scene turns in the direction of the drag, about the axis in the
        /// screen plane perpendicular to it. Camera position and up vector turn together.
        /// </summary>
        private void Rotate(float dx, float dy)
        {
            var offset = _camera.Pos - _target;
            if (offset.Length <= 0f)
                return;

            var eyeDirection = offset.Normalized();
            var up = (_camera.Up - eyeDirection * Vector3.Dot(_camera.Up, eyeDirection)).Normalized();
            var right = Vector3.Cross(up, eyeDirection).Normalized();

            // Screen y grows downward, so a drag up moves the camera down over the ball.
            var move = right * dx - up * dy;
            float angle = MathF.Sqrt(dx * dx + dy * dy) * RotateRadiansPerPixel;
            if (angle <= 0f)
                return;
            var axis = Vector3.Cross(move, eyeDirection).Normalized();

            _camera.Pos = _target + RotateAboutAxis(offset, axis, angle);
            _camera.Up = RotateAboutAxis(up, axis, angle);
        }

        /// <summary>
        /// Slides camera and target in the screen plane so the scene follows the cursor.
        /// </summary>
        private void Pan(float dx, float dy)
        {
            var offset = _camera.Pos - _target;
            float distance = offset.Length;
            if (distance <= 0f)
                return;

            var eyeDirection = offset / distance;
            var up = (_camera.Up - eyeDirection * Vector3.Dot(_camera.Up, eyeDirection)).Normalized();
            var right = Vector3.Cross(up, eyeDirection).Normalized();

            var shift = (right * -dx + up * dy) * (distance * PanFractionPerPixel);
            _camera.Pos = _camera.Pos + shift;
            _target = _target + shift;
        }

        /// <summary>
        /// Rodrigues' rotation of v by angle radians about the unit axis.
        /// </summary>
        private static Vector3 RotateAboutAxis(Vector3 v, Vector3 axis, float angle)
        {
            float c = MathF.Cos(angle);
            float s = MathF.Sin(angle);
            return v * c + Vector3.Cross(axis, v) * s + axis * (Vector3.Dot(axis, v) * (1f - c));
        }

        private void Changed()
        {
            Update();
            TballStateChange?.Invoke();
        }
    }
}
