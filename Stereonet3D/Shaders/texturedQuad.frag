#version 330 core
// TexturedQuad (text labels): the label texture on unit 0, blended by its alpha.

in vec2 vTexCoord;

uniform sampler2D textTexture;

out vec4 FragColor;

void main()
{
    FragColor = texture(textTexture, vTexCoord);
}
