#version 330 core
// Picking pass of SelectingPole (after shaderPole.vert): writes the 24-bit selecting id as RGB
// bytes, R high and B low, which SelectionManager reads back from its RGB8 texture as
// (R << 16) + (G << 8) + B.

flat in uint vSelectingId;

out vec4 FragColor;

void main()
{
    uint id = vSelectingId;
    FragColor = vec4(float((id >> 16) & 0xFFu) / 255.0,
                     float((id >> 8) & 0xFFu) / 255.0,
                     float(id & 0xFFu) / 255.0,
                     1.0);
}
