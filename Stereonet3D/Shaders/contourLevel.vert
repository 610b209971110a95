#version 330 core
// ContourLevel: the hemisphere mesh (HemisphereMesh.VertexTPPacked, trend and plunge in radians;
// Contour3D binds it on location 0) placed on the unit sphere, where its triangles wind
// counter-clockwise seen from outside (the face culling of Contour3D's two phases relies on that),
// textured with the level's colour texture. The texture covers the lower-hemisphere equal-angle
// stereonet as ContourMesh3D lays it out: projected x and y from -1..1 map to 0..1.

layout(location = 0) in vec2 aPosition;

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
    float trend = aPosition.x;
    float plunge = aPosition.y;
    // X east, Y north, Z up, as TrendPlunge.GetVector3D; positive plunge points down.
    vec3 point = vec3(sin(trend) * cos(plunge), cos(trend) * cos(plunge), -sin(plunge));
    gl_Position = vec4(point, 1.0) * model * view * projection;

    // Equal-angle projection as StereographicProjection2D.BearingToLogical computes it.
    float r = tan((1.57079632679 - plunge) / 2.0);
    vec2 logical = vec2(r * sin(trend), r * cos(trend));
    vTexCoord = (logical + 1.0) * 0.5;
}
