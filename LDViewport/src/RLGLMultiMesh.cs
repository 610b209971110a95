/*
 * Draws all instances of a MultiMesh, or a range of them, with one instanced GL call.
 * rlDrawMultiMesh first calls Upload so the buffer holds current data, then sets the MVP and
 * diffuse-color uniforms. It points attributes 4..7 at the transform rows, 8 at the color and each
 * located custom property at its offset, all with divisor 1 so they advance per instance. After
 * drawing it resets those divisors and disables the attributes so later draws using those slots
 * are unaffected.
 */
using System;
using Silk.NET.OpenGL;
using System.Linq;
using RLGL = LDViewport.RLGL2;

namespace LDViewport;




public static class RLGLMultiMesh
{
	private static uint _defaultShader;
	/// <summary>
	/// Guards Initialize so the default shader id is fetched once.
	/// </summary>
	private static bool _initialized = false;

	public static void Initialize()
	{
		if (_initialized) return;
		_defaultShader = RLGL.rlGetShaderIdDefault();
		_initialized = true;
	}

	/// <summary>
	/// Initializes lazily on first use.
	/// </summary>
	public static uint GetDefaultShader()
	{
		if (!_initialized) Initialize();
		return _defaultShader;
	}



	// Draw MultiMesh with current properties
	public static unsafe void rlDrawMultiMesh(MultiMesh multiMesh, Shader shader, int offset = 0, int count = -1)
	{
		if (!_initialized) Initialize();

		var glContext = RLGL2.GL;
		if (glContext == null) return;

		// A missing base mesh or an empty instance list draws nothing.
		if (multiMesh.BaseMesh == null || multiMesh.Instances.Count == 0)
			return;

		// Upload runs before binding InstanceVbo because the first upload is what creates that
		// buffer.
		multiMesh.Upload();

		// Example: with 10 instances and offset 3, count -1 gives 7, count 20 is clamped to 7, and
		// offset 12 gives -2 and returns.
		int drawCount = count < 0 ? multiMesh.Instances.Count - offset : count;
		drawCount = Math.Min(drawCount, multiMesh.Instances.Count - offset);
		if (drawCount <= 0) return;

		var mesh = multiMesh.BaseMesh;

		// Use shader
		RLGL2.rlEnableShader(shader.Id);

		// Calculate model-view-projection matrix
		var matModelView = RLGL2.rlGetMatrixModelview();
		var matModel = RLGL2.rlGetMatrixTransform();
		var matProjection = RLGL2.rlGetMatrixProjection();
		// Combines the model, model-view and projection matrices in that order.
		var matModelViewProjection = Utils.MatrixMultiply(Utils.MatrixMultiply(matModel, matModelView), matProjection);

		// Set MVP uniform in shader
		int mvpLoc = shader.Locs[(int)ShaderLocationIndex.MatrixMvp];
		if (mvpLoc != -1)
		{
			RLGL.rlSetUniformMatrix(mvpLoc, matModelViewProjection);
		}

		// Set white color uniform
		int colDiffuseLoc = shader.Locs[(int)ShaderLocationIndex.ColorDiffuse];
		// Skipped when the shader has no diffuse-color location; otherwise it is set to opaque
		// white.
		if (colDiffuseLoc != -1)
		{
			float* whiteColor = stackalloc float[4];
			whiteColor[0] = 1.0f;  // R
			whiteColor[1] = 1.0f;  // G
			whiteColor[2] = 1.0f;  // B
			whiteColor[3] = 1.0f;  // A
			RLGL.rlSetUniform(colDiffuseLoc, (void*)whiteColor, (int)ShaderUniformDataType.Vec4, 1);
		}

		// Bind VAO with mesh data
		glContext.BindVertexArray(mesh.VaoId);

		// Bind instance buffer with offset
		glContext.BindBuffer(BufferTargetARB.ArrayBuffer, multiMesh.InstanceVbo);

		// Set up instance attributes
		int floatsPerInstance = MultiMesh.BaseFloatsPerInstance +
							   multiMesh.GetCustomProperties().Sum(p => p.FloatCount);
		uint stride = (uint)(floatsPerInstance * sizeof(float));
		// Shifts every instance attribute so the draw's first instance reads slot offset; e.g.
		// offset 3 with 20 floats is 240 bytes.
		nuint baseOffset = (nuint)(offset * floatsPerInstance * sizeof(float));

		// Instance transform matrix (mat4) - 4 vec4s at locations 4..7
		for (uint i = 0; i < 4; i++)
		{
			uint attrIndex = 4u + i;
			glContext.EnableVertexAttribArray(attrIndex);
			glContext.VertexAttribPointer(attrIndex, 4, VertexAttribPointerType.Float, false,
				stride, (void*)(baseOffset + i * 4 * sizeof(float)));
			glContext.VertexAttribDivisor(attrIndex, 1);
		}

		// Instance color (vec4) at location 8
		glContext.EnableVertexAttribArray(8u);
		// 64 bytes skips the 16 matrix floats to reach the color.
		glContext.VertexAttribPointer(8u, 4, VertexAttribPointerType.Float,
			false, stride, (void*)((nint)baseOffset + 64));
		glContext.VertexAttribDivisor(8u, 1);

		// Custom instance properties
		foreach (var prop in multiMesh.GetCustomProperties())
		{
			// Properties whose location was never cached or not found get no attribute.
			if (prop.AttributeLocation != -1)
			{
				glContext.EnableVertexAttribArray((uint)prop.AttributeLocation);
				glContext.VertexAttribPointer((uint)prop.AttributeLocation, prop.FloatCount,
					VertexAttribPointerType.Float, false, stride,
					(void*)((nint)baseOffset + prop.BufferOffset * sizeof(float)));
				glContext.VertexAttribDivisor((uint)prop.AttributeLocation, 1);
			}
		}

		// Draw instanced
		if (mesh.Indices != null && mesh.VboIndices > 0)
		{
			// Indexed instanced drawing
			glContext.BindBuffer(BufferTargetARB.ElementArrayBuffer, mesh.VboIndices);
			// Indices are read as 16-bit unsigned values, drawing Indices.Length of them per
			// instance.
			glContext.DrawElementsInstanced(PrimitiveType.Triangles, (uint)mesh.Indices.Length,
				DrawElementsType.UnsignedShort, (void*)0, (uint)drawCount);
			glContext.BindBuffer(BufferTargetARB.ElementArrayBuffer, 0);
		}
		else
		{
			// Array instanced drawing
			glContext.DrawArraysInstanced(PrimitiveType.Triangles, 0, (uint)mesh.VertexCount, (uint)drawCount);
		}

		// Clean up - disable instance attributes
		for (uint i = 0; i < 4; i++)
		{
			uint attrIndex = 4u + i;
			// A divisor left at 1 would make later draws on this attribute advance per instance.
			glContext.VertexAttribDivisor(attrIndex, 0);
			glContext.DisableVertexAttribArray(attrIndex);
		}
		glContext.VertexAttribDivisor(8u, 0);
		glContext.DisableVertexAttribArray(8u);

		// Disable custom property attributes
		foreach (var prop in multiMesh.GetCustomProperties())
		{
			if (prop.AttributeLocation != -1)
			{
				glContext.VertexAttribDivisor((uint)prop.AttributeLocation, 0);
				glContext.DisableVertexAttribArray((uint)prop.AttributeLocation);
			}
		}

		glContext.BindBuffer(BufferTargetARB.ArrayBuffer, 0);
		glContext.BindVertexArray(0);
	}
}
