using DipsData;
using DipsStereonet;
using OpenTK.Mathematics;

namespace Stereonet3D
{
    /// <summary>
    /// 3D camera for a 3D scene.
    /// Provides view matrix calculation from position, up vector and target.
    /// </summary>
    public class Camera3D
    {
        #region Public Properties
        
        /// <summary>
        /// Gets or sets the up vector for the camera coordinate system.
        /// </summary>
        public Vector3 Up
        {
            get => _up; 
            set => _up = value;
        }
        
        /// <summary>
        /// Gets or sets the position of the camera in 3D space.
        /// </summary>
        public Vector3 Pos
        {
            // This setter does not rebuild ViewMatrix. Call LookAt again after changing Pos or Up.
            get => _pos; 
            set => _pos = value;
        }
        
        /// <summary>
        /// Gets or sets the view transformation matrix for the camera.
        /// </summary>
        public Matrix4 ViewMatrix
        {
            get => _viewMatrix;
            set => _viewMatrix = value;
        }
        
        #endregion

        #region Private Fields
        
        /// <summary>
        /// The up vector defining the camera's vertical orientation.
        /// </summary>
        private Vector3 _up;
        
        /// <summary>
        /// The current position of the camera in world coordinates.
        /// </summary>
        public Vector3 _pos;
        
        /// <summary>
        /// The view transformation matrix that transforms world coordinates to view space.
        /// </summary>
        private Matrix4 _viewMatrix;
        
        #endregion
        
        #region Constructor
        
        /// <summary>
        /// Initializes a new instance of the Camera3D class.
        /// </summary>
        public Camera3D()
        {
            // These defaults give the identity view, with +Y up, until LookAt is called.
            _pos = Vector3.Zero;
            _up = new Vector3(0, 1, 0);
            _viewMatrix = Matrix4.Identity;
        }
        
        #endregion
        
        #region Public Methods
        
        /// <summary>
        /// Sets up the camera to look at a target point.
        /// </summary>
        /// <param name="target">The 3D point that the camera should look at.</param>
        public void LookAt(Vector3 target)
        {
            // If target equals _pos, or the view direction is parallel to _up, the resulting
            // matrix is degenerate.
            _viewMatrix = Matrix4.LookAt(_pos, target, _up);
        }
        
        #endregion
    }
}
