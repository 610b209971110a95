#version 330 core
// Shared fragment stage of Plane, PoleVectorLines, Polyline and PositionColor: the colour the
// earlier stage passes on.

in vec3 vColor;

out vec4 FragColor;

void main()
{
    FragColor = vec4(vColor, 1.0);
}
