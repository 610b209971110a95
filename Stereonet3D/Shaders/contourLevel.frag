#version 330 core
// ContourLevel: the level's colour texture, its alpha scaled by the level's global alpha.

in vec2 vTexCoord;

uniform sampler2D uColorTex;
uniform float uGlobalAlpha;

out vec4 FragColor;

void main()
{
    vec4 color = texture(uColorTex, vTexCoord);
    FragColor = vec4(color.rgb, color.a * uGlobalAlpha);
}
