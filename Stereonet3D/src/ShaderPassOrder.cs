/*
 * Maps a shader to a pass number by comparing it with the ShaderRegistry properties. ContourLevel
 * gets 5, the three selecting shaders get 10, and every other shader gets 0, including any shader
 * not listed, such as PoleVectorLines.
 */
namespace Stereonet3D
{
    public static class ShaderPassOrder
    {
        public static int Get(Shader shader)
        {
            if (shader == ShaderRegistry.ContourLevel)
                return 5;

            if (shader == ShaderRegistry.Plane)
                return 0;

            if (shader == ShaderRegistry.Polyline)
                return 0;

            if (shader == ShaderRegistry.Pole)
                return 0;

            if (shader == ShaderRegistry.PositionColor)
                return 0;

            if (shader == ShaderRegistry.TexturedQuad)
                return 0;

            if (shader == ShaderRegistry.SelectingLine)
                return 10;

            if (shader == ShaderRegistry.SelectingPlane)
                return 10;

            if (shader == ShaderRegistry.SelectingPole)
                return 10;

            return 0;
        }
    }
}
