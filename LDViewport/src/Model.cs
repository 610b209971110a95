using LDViewport;

namespace LDViewport
{

    /// <summary>
    /// Represents a 3D model with its mesh data and transformation matrix.
    /// </summary>
    public class Model
    {
        /// <summary>
        /// Only valid after Geometry.ComputeAABB has run; it is not kept up to date when Meshes or
        /// Transform change.
        /// </summary>
        public AABB BoundingBox;

        /// <summary>
        /// Gets or sets the array of meshes that make up this model.
        /// A model can have multiple meshes, each with their own vertex data.
        /// </summary>
        public Mesh[] Meshes = System.Array.Empty<Mesh>();

        /// <summary>
        /// Gets or sets the 4x4 transformation matrix representing the model's position, rotation, and scale.
        /// This matrix transforms the model from its local space to world space.
        /// </summary>
        public RLGL2.Matrix Transform = RLGL2.Matrix.Identity;
    }
}
