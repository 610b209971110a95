#version 330 core
// TexturedQuad (text labels): TexturedQuad.QuadVertex, aPosition XYZ at 0 and aTexCoord UV at 12.

layout(location = 0) in vec3 aPosition;
layout(location = 1) in vec2 aTexCoord;

// Binding point 0, filled by Stereonet3D.UpdateCameraUbo. The matrices are OpenTK's, made for row
// vectors, so the point comes first: point * model * view * projection.
layout(std140) uniform Camera
{
    mat4 model;
    mat4 view;
    mat4 projection;
};

out vec2 vTexCoord;

void main()
{
    gl_Position = vec4(aPosition, 1.0) * model * view * projection;
    vTexCoord = aTexCoord;
}
