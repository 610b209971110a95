/*
 * Builds a GPU shader program from source files: the vertex, fragment and optional geometry stages
 * are read, compiled, attached, linked, then detached and deleted, and any compile or link failure
 * throws with the driver's info log. After linking, the program's "Camera" uniform block, if it
 * has one, is tied to binding point 0, and the location of each active uniform is cached by name.
 * The setters look uniforms up in that cache. Two instances count as equal when their ShaderID
 * matches, whatever their GL handles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using OpenTK.Graphics.OpenGL;
using OpenTK.Mathematics;

namespace Stereonet3D
{
    /// <summary>
    /// Equality and hashing use ShaderID alone, so two instances built with the same ID act as one
    /// key in hashed collections even if they wrap different programs.
    /// </summary>
    public class Shader : IEquatable<Shader>
    {
        public readonly int Handle;
        public int CameraBlockIndex { get; private set; } = -1;
        public readonly Guid ShaderID;

        // Performance optimization: Cache uniform locations
        private readonly Dictionary<string, int> _uniformLocations;

        public Shader(Guid shaderID, string vertPath, string fragPath, string geometryPath = null)
        {
            ShaderID = shaderID;

            string shaderSource = File.ReadAllText(vertPath);
            int vertexShader = GL.CreateShader(ShaderType.VertexShader);
            GL.ShaderSource(vertexShader, shaderSource);
            CompileShader(vertexShader);

            shaderSource = File.ReadAllText(fragPath);
            int fragmentShader = GL.CreateShader(ShaderType.FragmentShader);
            GL.ShaderSource(fragmentShader, shaderSource);
            CompileShader(fragmentShader);

            // Holds -1 until a geometry path is given; it is attached, detached and deleted only
            // under that same null check.
            int geometryShader = -1;
            if (geometryPath != null)
            {
                shaderSource = File.ReadAllText(geometryPath);
                geometryShader = GL.CreateShader(ShaderType.GeometryShader);
                GL.ShaderSource(geometryShader, shaderSource);
                CompileShader(geometryShader);
            }

            Handle = GL.CreateProgram();
            GL.AttachShader(Handle, vertexShader);
            GL.AttachShader(Handle, fragmentShader);
            if (geometryPath != null)
                GL.AttachShader(Handle, geometryShader);

            LinkProgram(Handle);
            // Once linked, the program keeps its own executable, so the stage objects can be
            // detached and deleted here without affecting Handle.
            GL.DetachShader(Handle, vertexShader);
            GL.DetachShader(Handle, fragmentShader);
            if (geometryPath != null)
                GL.DetachShader(Handle, geometryShader);

            GL.DeleteShader(fragmentShader);
            GL.DeleteShader(vertexShader);
            if (geometryPath != null)
                GL.DeleteShader(geometryShader);


            // Look up Camera UBO block and bind to binding point 0
            CameraBlockIndex = GL.GetUniformBlockIndex(Handle, "Camera");
            // Binding every program that declares a Camera block to point 0 lets a single buffer
            // bound at that point feed them all.
            if (CameraBlockIndex != -1)
            {
                GL.UniformBlockBinding(Handle, CameraBlockIndex, 0);
            }

            // Cache uniform locations for faster access
            GL.GetProgram(Handle, GetProgramParameterName.ActiveUniforms, out var uniformCount);
            _uniformLocations = new Dictionary<string, int>();
            
            // Only uniforms the linked program keeps active are cached, so a setter called with
            // any other name throws KeyNotFoundException from the dictionary lookup.
            for (int i = 0; i < uniformCount; i++)
            {
                var actualName = GL.GetActiveUniform(Handle, i, out _, out _);
                var location = GL.GetUniformLocation(Handle, actualName);
                _uniformLocations.Add(actualName, location);
            }
        }

        private static void CompileShader(int shader)
        {
            GL.CompileShader(shader);
            GL.GetShader(shader, ShaderParameter.CompileStatus, out var code);
            if (code != (int)All.True)
                throw new Exception($"Error occurred whilst compiling Shader({shader}).\n\n{GL.GetShaderInfoLog(shader)}");
        }

        private static void LinkProgram(int program)
        {
            GL.LinkProgram(program);
            GL.GetProgram(program, GetProgramParameterName.LinkStatus, out var code);
            if (code != (int)All.True)
                throw new Exception($"Error occurred whilst linking Program({program}) - {GL.GetProgramInfoLog(program)} ");
        }

        public void Use()
        {
            GL.UseProgram(Handle);
        }

        public int GetAttribLocation(string attribName)
        {
            return GL.GetAttribLocation(Handle, attribName);
        }

        // Uniform setters
        public void SetInt(string name, int data)
        {
            // glUniform writes to whichever program is current, so each setter activates this
            // program first; as a side effect, this program stays bound after the call.
            GL.UseProgram(Handle);
            GL.Uniform1(_uniformLocations[name], data);
        }

        public void SetFloat(string name, float data)
        {
            GL.UseProgram(Handle);
            GL.Uniform1(_uniformLocations[name], data);
        }

        public void SetMatrix4(string name, Matrix4 data)
        {
            GL.UseProgram(Handle);
            // Passing true transposes the matrix on upload, which turns OpenTK's row-major Matrix4
            // layout into the column-major layout GLSL expects.
            GL.UniformMatrix4(_uniformLocations[name], true, ref data);
        }

        public void SetVector3(string name, Vector3 data)
        {
            GL.UseProgram(Handle);
            GL.Uniform3(_uniformLocations[name], data);
        }

        public void SetVector4(string name, Vector4 data)
        {
            GL.UseProgram(Handle);
            GL.Uniform4(_uniformLocations[name], data);
        }

        public bool Equals(Shader other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return ShaderID.Equals(other.ShaderID);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Shader);
        }

        public override int GetHashCode()
        {
            return ShaderID.GetHashCode();
        }

        // Equality operators
        public static bool operator ==(Shader left, Shader right) => Equals(left, right);
        /// <summary>
        /// Both operators go through object.Equals, which handles nulls before reaching
        /// Equals(Shader): two nulls compare equal, and null against a shader compares unequal.
        /// </summary>
        public static bool operator !=(Shader left, Shader right) => !Equals(left, right);
    }
}
