/*
 * Compiles a shader from vertex and fragment source through RLGL2.rlLoadShaderCode. It then
 * records the locations of the standard attributes and uniforms in a 32-entry table indexed by
 * RLGL2.ShaderLocIndex, and returns both in a Shader.
 */
using System;
using Silk.NET.OpenGL;

namespace LDViewport;

public class Shader
{
    public uint Id { get; private set; }
    public Int32[] Locs { get; private set; }

    private Shader(uint id, Int32[] locs)
    {
        Id = id;
        Locs = locs;
    }
    public static Shader LoadFromCode(GL gl, string vertexCode, string fragmentCode)
    {
        uint vertexShaderId = RLGL2.rlLoadShaderCode(vertexCode, fragmentCode);

        //Get shader locations
        Int32[] locs = new Int32[32];
        // Every slot starts at -1, the value OpenGL also returns for a name the program lacks, so
        // unset and missing entries read alike.
        for (int i = 0; i < 32; i++)
        {
            locs[i] = -1;
        }

        // Locations are looked up on the id returned above, which OpenGL requires to be a linked
        // program object.
        locs[(int)RLGL2.ShaderLocIndex.Vertex_PositionIndex] = gl.GetAttribLocation(vertexShaderId, "vertexPosition");
        locs[(int)RLGL2.ShaderLocIndex.Vertex_TexcoordIndex01] = gl.GetAttribLocation(vertexShaderId, "vertexTexCoord");
        locs[(int)RLGL2.ShaderLocIndex.Vertex_NormalIndex] = gl.GetAttribLocation(vertexShaderId, "vertexNormal");
        locs[(int)RLGL2.ShaderLocIndex.Vertex_ColorIndex] = gl.GetAttribLocation(vertexShaderId, "vertexColor");
        locs[(int)RLGL2.ShaderLocIndex.Mvp] = gl.GetUniformLocation(vertexShaderId, "mvp");
        locs[(int)RLGL2.ShaderLocIndex.Matrix_ModelIndex] = gl.GetUniformLocation(vertexShaderId, "matModel");
        locs[(int)RLGL2.ShaderLocIndex.ColDiffuse] = gl.GetUniformLocation(vertexShaderId, "colDiffuse");
        locs[(int)RLGL2.ShaderLocIndex.Map_DiffuseIndex] = gl.GetUniformLocation(vertexShaderId, "texture0");
        return new Shader(vertexShaderId, locs);
    }
}
