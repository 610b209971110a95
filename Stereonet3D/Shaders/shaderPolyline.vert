#version 330 core
// Polyline and SelectingLine: line strips through (trend, plunge) vertices in radians, placed on
// the unit sphere (Polyline, Polylines, Overlay). Overlay binds no colour array and sets a constant
// colour on attribute location 1, so aColor must stay at location 1. Polylines and Overlay bind no
// aOtherData; only the selecting pass (Polyline) reads the id.

layout(location = 0) in vec2 aPosition;
layout(location = 1) in vec3 aColor;
layout(location = 2) in uint aOtherData; // bits 0-7 flags, bits 8-31 selecting id

// Binding point 0, filled by Stereonet3D.UpdateCameraUbo. The matrices are OpenTK's, made for row
// vectors, so the point comes first: point * model * view * projection.
layout(std140) uniform Camera
{
    mat4 model;
    mat4 view;
    mat4 projection;
};

out vec3 vColor;
flat out uint vSelectingId;

void main()
{
    float trend = aPosition.x;
    float plunge = aPosition.y;
    // X east, Y north, Z up, as TrendPlunge.GetVector3D; positive plunge points down, negative
    // plunge up.
    vec3 point = vec3(sin(trend) * cos(plunge), cos(trend) * cos(plunge), -sin(plunge));
    gl_Position = vec4(point, 1.0) * model * view * projection;
    vColor = aColor;
    vSelectingId = aOtherData >> 8;
}
