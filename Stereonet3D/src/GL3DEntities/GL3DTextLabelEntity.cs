/*
 * Renders a text string into a texture and shows it on a world-space quad drawn with the
 * textured-quad shader, facing the chosen axis.
 */
using OpenTK.Mathematics;

namespace Stereonet3D.GL3DEntities;

/// <summary>
/// Represents a clean 3D text label entity using texture-based rendering.
/// </summary>
public class GL3DTextLabelEntity : GL3DEntityBase
{
    private readonly TexturedQuad _quad;
    private readonly ShaderRenderingProfile _renderingProfile;

    public GL3DTextLabelEntity(
        string text,
        Vector3 position,
        QuadOrientation orientation = QuadOrientation.FacingPlusX,
        float worldSize = 0.15f,
        string fontFamily = "Arial",
        float fontSize = 28.0f,
        System.Drawing.Color? textColor = null)
    {
        // Black is used when no text color is given.
        var textTexture = TextRenderer.RenderTextToTexture(text, fontFamily, fontSize, textColor ?? System.Drawing.Color.Black);

        // Quad height is fixed at worldSize and width scales by the texture's aspect ratio; for
        // example, a 200x50 texture at 0.15 gives a 0.6 by 0.15 quad.
        float aspectRatio = (float)textTexture.Width / textTexture.Height;
        float quadWidth = worldSize * aspectRatio;
        float quadHeight = worldSize;

        _quad = new(textTexture.TextureId, position, quadWidth, quadHeight, orientation);
        _renderingProfile = _quad.GetDisplayProfile();
    }

    public override Shader Shader => ShaderRegistry.TexturedQuad;

    public override void Draw(Shader shader)
    {
        if (!IsVisible) return;
        _quad.Render(shader, _renderingProfile);
    }

    public override void Dispose() => _quad?.Dispose();
}
