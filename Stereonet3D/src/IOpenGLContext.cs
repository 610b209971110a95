/*
 * Contract for making an OpenGL context current, with a plain and a forced variant.
 */
namespace Stereonet3D
{
    public interface IOpenGLContext
    {
        void MakeCurrent();
        void ForceMakeCurrent();
    }
}
