#version 330 core
// PoleVectorLines: each input point is a pole (trend, plunge in radians) and becomes the line from
// the centre of the sphere to the pole on the unit sphere.

layout(points) in;
layout(line_strip, max_vertices = 2) out;

// Binding point 0, filled by Stereonet3D.UpdateCameraUbo. The matrices are OpenTK's, made for row
// vectors, so the point comes first: point * model * view * projection.
layout(std140) uniform Camera
{
    mat4 model;
    mat4 view;
    mat4 projection;
};

in vec2 gTrendPlunge[];
in vec3 gColor[];
flat in uint gOtherData[];

out vec3 vColor;
flat out uint vSelectingId;

void main()
{
    // A pole whose visible flag is clear emits nothing.
    if ((gOtherData[0] & 1u) == 0u)
        return;

    float trend = gTrendPlunge[0].x;
    float plunge = gTrendPlunge[0].y;
    // X east, Y north, Z up, as TrendPlunge.GetVector3D; positive plunge points down.
    vec3 pole = vec3(sin(trend) * cos(plunge), cos(trend) * cos(plunge), -sin(plunge));

    gl_Position = vec4(0.0, 0.0, 0.0, 1.0) * model * view * projection;
    vColor = gColor[0];
    vSelectingId = gOtherData[0] >> 8;
    EmitVertex();

    gl_Position = vec4(pole, 1.0) * model * view * projection;
    vColor = gColor[0];
    vSelectingId = gOtherData[0] >> 8;
    EmitVertex();
    EndPrimitive();
}
