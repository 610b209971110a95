/*
 * Base for objects drawn through shader rendering profiles. The constructor registers profiles
 * through an overridable hook. Render skips disposed objects and unregistered profiles, then runs
 * the profile's setup delegate, binds a VAO, draws VertexCount vertices from vertex 0 and runs the
 * cleanup delegate. Each VAO is built on first use for a shader handle and profile pair by
 * matching each attribute's struct type to a buffer from GetBufferInfo, then cached. Dispose
 * deletes the cached VAOs once.
 */
using OpenTK.Graphics.OpenGL;

namespace Stereonet3D;

using System;
using System.Collections.Generic;
using System.Linq;

public abstract class ShaderCompatibleEntityBase : IShaderCompatible, IDisposable
{
    /// <summary>
    /// Keyed by program handle as well as profile because attribute locations belong to a linked
    /// program, so one entity drawn by two shaders gets two VAOs.
    /// </summary>
    protected readonly Dictionary<(int shaderHandle, ShaderRenderingProfile profile), int> _vaoCache = [];
    protected readonly HashSet<ShaderRenderingProfile> _supportedProfiles = [];
    public bool IsDisposed { get; private set; } = false;

    protected ShaderCompatibleEntityBase()
    {
        // This runs before any derived constructor body, so overrides of the registration hooks
        // must not rely on fields that constructor sets.
        RegisterStandardRenderingProfiles();
    }

    public abstract int VertexCount { get; }

    /// <summary>
    /// Registers the standard profiles for the derived class.
    /// </summary>
    protected virtual void RegisterStandardRenderingProfiles()
    {
        RegisterDisplayProfile();
    }

    protected void RegisterProfile(ShaderRenderingProfile profile)
    {
        _supportedProfiles.Add(profile);
    }

    protected abstract void RegisterDisplayProfile();
    protected abstract Dictionary<Type, (int vbo, int stride)> GetBufferInfo();

    // --- VAO Management & Generic Render ---
    protected int GetOrCreateVao(Shader shader, ShaderRenderingProfile profile)
    {
        var cacheKey = (shader.Handle, profile);
        if (_vaoCache.TryGetValue(cacheKey,
                out var vao))
        {
            return vao;
        }

        vao = GL.GenVertexArray();
        GL.BindVertexArray(vao);

        Dictionary<Type, (int vbo, int stride)> buffersForVao = GetBufferInfo();

        foreach (var attrDesc in profile.AttributeDescriptors)
        {
            // A location below zero means the linked program has no such input. The descriptor is
            // then skipped, so a profile may list more attributes than a given shader uses.
            var location = shader.GetAttribLocation(attrDesc.AttributeName);
            if (location < 0)
            {
                continue; // Skip if required and not found, skip if optional
            }

            // A descriptor whose struct type has no entry in the buffer map is also left disabled.
            // This lets position and attribute data come from separate VBOs, each with its own
            // stride.
            if (attrDesc.StructType != null && buffersForVao.TryGetValue(attrDesc.StructType, out var bufferInfo))
            {
                GL.BindBuffer(BufferTarget.ArrayBuffer,
                    bufferInfo.vbo); // Bind VBO for the specific attribute's source data
                GL.EnableVertexAttribArray(location);

                // Use explicit check for uint type
                if (attrDesc.DataType == VertexAttribPointerType.UnsignedInt)
                {
                    GL.VertexAttribIPointer(location, attrDesc.ComponentCount, (VertexAttribIntegerType)attrDesc.DataType,
                        bufferInfo.stride, // Use stride of the buffer containing this attribute
                        (nint)attrDesc.OffsetInStruct);
                }
                else // Float or other types
                {
                    GL.VertexAttribPointer(location, attrDesc.ComponentCount, attrDesc.DataType,
                        false, // normalized (typically false for floats)
                        bufferInfo.stride, // Use stride of the buffer containing this attribute
                        attrDesc.OffsetInStruct);
                }
            }
        }

        // The new VAO is still bound on return; Render binds it again anyway.
        _vaoCache[cacheKey] = vao;
        return vao;
    }

    public IEnumerable<ShaderRenderingProfile> GetSupportedProfiles() => _supportedProfiles;

    public bool SupportsProfile(ShaderRenderingProfile profile)
    {
        return _supportedProfiles.Contains(profile);
    }

    public virtual void Render(Shader shader, ShaderRenderingProfile profile)
    {
        // Both guards return silently, so drawing with an unregistered profile produces no output
        // and no error.
        if (IsDisposed) return;
        if (!SupportsProfile(profile)) return;

        // Setup runs before the VAO bind and the draw, so GL state it sets (widths, blending,
        // textures, uniforms) applies to this draw.
        profile.PreRenderSetup?.Invoke(shader);
        var vao = GetOrCreateVao(shader, profile);
        GL.BindVertexArray(vao);
        GL.DrawArrays(profile.PrimitiveType, 0, VertexCount);
        profile.PostRenderCleanup?.Invoke(shader);
    }

    // Helper to get the primary display profile if needed externally
    public virtual ShaderRenderingProfile GetDisplayProfile()
    {
        // Returns the first registered profile whose Kind is Display, or the default value if none
        // was registered.
        return GetSupportedProfiles()
            .FirstOrDefault(p => p.Kind == ShaderProfileKind.Display);
    }

    public virtual void Dispose()
    {
        if (IsDisposed) return;

        // The flag is set before deletion so a second call returns at the guard. Only the cached
        // VAOs are deleted here, not buffers from GetBufferInfo.
        IsDisposed = true;

        // Delete VAOs
        foreach (var kvp in _vaoCache)
        {
            GL.DeleteVertexArray(kvp.Value);
        }

        _vaoCache.Clear();
    }
}
