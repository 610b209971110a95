#version 330 core
// Plane and SelectingPlane: each input point is a plane given by its pole (trend, plunge in
// radians) and becomes the plane's great circle on the unit sphere, a closed line strip.

layout(points) in;
layout(line_strip, max_vertices = 91) out;

const int SEGMENTS = 90;
const float TWO_PI = 6.28318530718;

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
    // A plane whose visible flag is clear emits nothing, so it is neither drawn nor picked.
    if ((gOtherData[0] & 1u) == 0u)
        return;

    float trend = gTrendPlunge[0].x;
    float plunge = gTrendPlunge[0].y;

    // X east, Y north, Z up, as TrendPlunge.GetVector3D; positive plunge points down. The strike
    // is the horizontal direction square to the pole's trend; the dip vector completes the pair
    // spanning the plane.
    vec3 pole = vec3(sin(trend) * cos(plunge), cos(trend) * cos(plunge), -sin(plunge));
    vec3 strike = vec3(cos(trend), -sin(trend), 0.0);
    vec3 dip = cross(pole, strike);

    for (int i = 0; i <= SEGMENTS; i++)
    {
        float angle = TWO_PI * float(i) / float(SEGMENTS);
        vec3 point = cos(angle) * strike + sin(angle) * dip;
        gl_Position = vec4(point, 1.0) * model * view * projection;
        vColor = gColor[0];
        vSelectingId = gOtherData[0] >> 8;
        EmitVertex();
    }
    EndPrimitive();
}
