#version 330 core
// PositionColor: Cartesian vertices with a colour (CartesianPolylines for axes and centre cross,
// Arrow3D): aPosition XYZ at 0 and aColor RGB at 12.

layout(location = 0) in vec3 aPosition;
layout(location = 1) in vec3 aColor;

// Binding point 0, filled by Stereonet3D.UpdateCameraUbo. The matrices are OpenTK's, made for row
// vectors, so the point comes first: point * model * view * projection.
layout(std140) uniform Camera
{
    mat4 model;
    mat4 view;
    mat4 projection;
};

out vec3 vColor;

void main()
{
    gl_Position = vec4(aPosition, 1.0) * model * view * projection;
    vColor = aColor;
}
