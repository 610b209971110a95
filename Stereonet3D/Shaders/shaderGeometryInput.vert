#version 330 core
// Vertex stage of Plane, SelectingPlane and PoleVectorLines: each point is one item, handed as it
// is to the geometry shader, which builds the drawn shape. aPosition is (trend, plunge) in radians
// (PlaneFactory.PlaneTPsPacked or PoleFactory.PoleTPsPacked); aColor and aOtherData come from the
// matching attributes struct (RGB at 0, flags and id at 12). The selecting profiles bind no colour.

layout(location = 0) in vec2 aPosition;
layout(location = 1) in vec3 aColor;
layout(location = 2) in uint aOtherData; // bits 0-7 flags (bit 0 = visible), bits 8-31 selecting id

out vec2 gTrendPlunge;
out vec3 gColor;
flat out uint gOtherData;

void main()
{
    gTrendPlunge = aPosition;
    gColor = aColor;
    gOtherData = aOtherData;
    gl_Position = vec4(0.0, 0.0, 0.0, 1.0);
}
