#version 330 core
// Poles: one point per pole. aPosition is (trend, plunge) in radians (PoleFactory.PoleTPsPacked),
// aColor and aOtherData come from PoleFactory.PoleAttributesPacked (RGB at 0, flags and id at 12).
// Also the vertex stage of SelectingPole, whose profile binds no colour.

layout(location = 0) in vec2 aPosition;
layout(location = 1) in vec3 aColor;
layout(location = 2) in uint aOtherData; // bits 0-7 flags (bit 0 = visible), bits 8-31 selecting id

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
    // X east, Y north, Z up, as TrendPlunge.GetVector3D; positive plunge points down.
    vec3 point = vec3(sin(trend) * cos(plunge), cos(trend) * cos(plunge), -sin(plunge));
    gl_Position = vec4(point, 1.0) * model * view * projection;
    // A pole whose visible flag is clear is put outside the clip volume, so it is neither drawn
    // nor picked.
    if ((aOtherData & 1u) == 0u)
        gl_Position = vec4(0.0, 0.0, 2.0, 1.0);
    vColor = aColor;
    vSelectingId = aOtherData >> 8;
}
