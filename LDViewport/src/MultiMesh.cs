/*
 * Keeps a CPU-side float array of per-instance data for drawing one base mesh many times, and
 * copies the changed part of it into a GPU vertex buffer. Each instance owns a fixed-size slot: a
 * 4x4 transform built from scale, rotation and position, then an RGBA color, then any custom
 * properties at the offsets the builder assigned in the order they were added. The add and set
 * methods widen a dirty index range. Upload creates the buffer on its first call and afterwards
 * sends only the slots from the lowest to the highest dirty index, then resets that range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace LDViewport;


/// <summary>
/// Per-instance input values; WriteInstanceToBuffer turns Position, Scale and Rotation into one
/// matrix and Color into four floats.
/// </summary>
public struct MeshInstance
{
	public Vector3 Position;
	public Vector3 Scale;
	public Quaternion Rotation;
	public System.Drawing.Color Color;
	public float Selected;

	// Constructor for simple instances
	public MeshInstance(Vector3 position, System.Drawing.Color color)
	{
		Position = position;
		// Unit scale and identity rotation make the built transform a pure translation by
		// position.
		Scale = Vector3.One;
		Rotation = Quaternion.Identity;
		Color = color;
		Selected = 0.0f;
	}

	// Full constructor with all properties
	public MeshInstance(Vector3 position, Vector3 scale, Quaternion rotation, System.Drawing.Color color, float selected = 0.0f)
	{
		Position = position;
		Scale = scale;
		Rotation = rotation;
		Color = color;
		Selected = selected;
	}
}

/// <summary>
/// Represents a custom instance property that can be added to MultiMesh
/// </summary>
public class InstanceProperty
{
	public string Name;
	public Type Type;
	public int FloatCount;
	/// <summary>
	/// Float index of the first component inside an instance slot, counted from the slot start; the
	/// first property added gets 20, since the base data fills floats 0..19.
	/// </summary>
	public int BufferOffset;
	/// <summary>
	/// Stored boxed and cast back to Type on every write, so it must hold a value of exactly that
	/// type; AddInstanceProperty&lt;T&gt; guarantees this.
	/// </summary>
	public object DefaultValue;
	/// <summary>
	/// Stays -1 until CacheAttributeLocations finds the name in a shader; rlDrawMultiMesh skips
	/// properties still at -1.
	/// </summary>
	public int AttributeLocation = -1; // Cached GPU location

	/// <summary>
	/// Bool and int each take one float slot. Any other unlisted type throws here, so
	/// AddInstanceProperty fails before adding the property or moving the offset.
	/// </summary>
	public InstanceProperty(string name, Type type, int bufferOffset, object defaultValue)
	{
		Name = name;
		Type = type;
		BufferOffset = bufferOffset;
		DefaultValue = defaultValue;

		// Determine how many floats this type needs
		if (type == typeof(float))
			FloatCount = 1;
		else if (type == typeof(bool))
			FloatCount = 1;
		else if (type == typeof(int))
			FloatCount = 1;
		else if (type == typeof(Vector2))
			FloatCount = 2;
		else if (type == typeof(Vector3))
			FloatCount = 3;
		else if (type == typeof(Vector4))
			FloatCount = 4;
		else
			throw new NotSupportedException($"Type {type.Name} is not supported as an instance property");
	}
}

/// <summary>
/// Builder for MultiMesh with custom instance properties
/// </summary>
public class MultiMeshBuilder
{
	private Mesh _baseMesh;
	private List<InstanceProperty> _properties = new List<InstanceProperty>();
	/// <summary>
	/// Custom properties are packed right after the 20 base floats.
	/// </summary>
	private int _nextOffset = MultiMesh.BaseFloatsPerInstance;

	internal MultiMeshBuilder(Mesh baseMesh)
	{
		_baseMesh = baseMesh;
	}

	/// <summary>
	/// Example: adding float "a" and then Vector3 "b" gives offsets 20 and 21 and leaves
	/// _nextOffset at 24, which is the slot size the built MultiMesh then computes.
	/// </summary>
	public MultiMeshBuilder AddInstanceProperty<T>(string name, T defaultValue)
	{
		// Rejecting duplicate names matters because lookups by name use the first match.
		if (_properties.Any(p => p.Name == name))
			throw new InvalidOperationException($"Property '{name}' already exists");

		var property = new InstanceProperty(name, typeof(T), _nextOffset, defaultValue);
		_properties.Add(property);
		_nextOffset += property.FloatCount;

		return this; // Fluent interface
	}

	public MultiMesh Build(int initialCapacity = 1024)
	{
		// The property list is passed by reference, not copied.
		return new MultiMesh(_baseMesh, _properties, initialCapacity);
	}
}

public class MultiMesh
{

	/// <summary>
	/// Floats 0..15 hold the matrix and 16..19 the color; the draw code relies on the color
	/// starting at byte 64.
	/// </summary>
	public const int BaseFloatsPerInstance = 20; // 16 (transform) + 4 (RGBA)
	public Mesh BaseMesh;
	/// <summary>
	/// List index equals slot index in the float buffer.
	/// </summary>
	public List<MeshInstance> Instances;
	/// <summary>
	/// Zero means no GPU buffer yet; Upload creates it on its first real upload.
	/// </summary>
	public uint InstanceVbo;

	// Custom properties storage
	private List<InstanceProperty> _customProperties;

	// Dynamic buffer
	private float[] _buffer;
	/// <summary>
	/// Fixes the sizes of the CPU array and the GPU buffer; AddInstance throws once it is reached.
	/// </summary>
	private readonly int _capacity;

	// Total floats per instance (base + custom)
	private int FloatsPerInstance =>
		BaseFloatsPerInstance + _customProperties.Sum(p => p.FloatCount);

	// Entry point for creating MultiMesh with custom properties
	public static MultiMeshBuilder Begin(Mesh baseMesh)
	{
		return new MultiMeshBuilder(baseMesh);
	}

	// Constructor without custom properties
	public MultiMesh(int capacity = 1024)
	{
		// BaseMesh stays null here, and rlDrawMultiMesh draws nothing until it is set.
		_capacity = capacity;
		_customProperties = new List<InstanceProperty>();
		// Example: the default 1024 slots of 20 floats give 20480 floats.
		_buffer = new float[_capacity * FloatsPerInstance];
		Instances = new List<MeshInstance>(capacity);
	}

	// Internal constructor used by MultiMeshBuilder
	internal MultiMesh(Mesh baseMesh, List<InstanceProperty> properties, int capacity)
	{
		BaseMesh = baseMesh;
		_customProperties = properties;
		_capacity = capacity;
		_buffer = new float[_capacity * FloatsPerInstance];
		Instances = new List<MeshInstance>(capacity);
	}

	/// <summary>
	/// The range is empty whenever start &gt; end; these sentinels let the first MarkDirty set both
	/// bounds to its index.
	/// </summary>
	private int _dirtyStart = int.MaxValue;
	private int _dirtyEnd = -1;

	public void AddInstance(MeshInstance instance)
	{
		if (Instances.Count >= _capacity)
		{
			throw new InvalidOperationException($"Cannot add more instances. Capacity is {_capacity}");
		}

		// The count before Add is the new instance's slot index.
		int index = Instances.Count;
		Instances.Add(instance);
		// Custom properties start at their DefaultValue; SetInstanceProperty overrides them per
		// instance.
		WriteInstanceToBuffer(index, instance);
		MarkDirty(index);
	}

	// Convenient overload for simple case (backwards compatible)
	public void AddInstance(Vector3 position, System.Drawing.Color color)
	{
		AddInstance(new MeshInstance(position, color));
	}

	/// <summary>
	/// The float array is left as is; later adds overwrite slots from index 0 onward.
	/// </summary>
	public void Clear()
	{
		Instances.Clear();
		_dirtyStart = int.MaxValue;
		_dirtyEnd = -1;
	}

	private void MarkDirty(int index)
	{
		// Example: marking 5 and then 2 gives the range 2..5, so Upload sends four slots,
		// including unchanged 3 and 4.
		_dirtyStart = Math.Min(_dirtyStart, index);
		_dirtyEnd = Math.Max(_dirtyEnd, index);
	}

	// Expose custom properties for rendering
	public List<InstanceProperty> GetCustomProperties()
	{
		return _customProperties;
	}

	// Cache attribute locations for performance
	public void CacheAttributeLocations(uint shader)
	{
		var glContext = RLGL2.GL;
		// Without a GL context, locations stay as they were.
		if (glContext == null) return;

		foreach (var prop in _customProperties)
		{
			// GL returns -1 for a name that is not an active attribute of the shader.
			prop.AttributeLocation = glContext.GetAttribLocation(shader, prop.Name);
		}
	}

	private void WriteInstanceToBuffer(int index, MeshInstance inst)
	{
		// Build transformation matrix: Scale -> Rotate -> Translate
		var scale = Utils.MatrixScale(inst.Scale.X, inst.Scale.Y, inst.Scale.Z);
		var rotate = Utils.QuaternionToMatrix(inst.Rotation);
		var translate = Utils.MatrixTranslate(inst.Position.X, inst.Position.Y, inst.Position.Z);

		var transform = Utils.MatrixMultiply(Utils.MatrixMultiply(scale, rotate), translate);

		// Example: slot 3 with 20 floats per instance starts at float 60.
		int offset = index * FloatsPerInstance;

		// Write transform matrix (16 floats)
		_buffer[offset + 0] = transform.m0;
		_buffer[offset + 1] = transform.m1;
		_buffer[offset + 2] = transform.m2;
		_buffer[offset + 3] = transform.m3;
		_buffer[offset + 4] = transform.m4;
		_buffer[offset + 5] = transform.m5;
		_buffer[offset + 6] = transform.m6;
		_buffer[offset + 7] = transform.m7;
		_buffer[offset + 8] = transform.m8;
		_buffer[offset + 9] = transform.m9;
		_buffer[offset + 10] = transform.m10;
		_buffer[offset + 11] = transform.m11;
		_buffer[offset + 12] = transform.m12;
		_buffer[offset + 13] = transform.m13;
		_buffer[offset + 14] = transform.m14;
		_buffer[offset + 15] = transform.m15;

		// Write color (4 floats)
		_buffer[offset + 16] = inst.Color.R / 255f;
		// Dividing by 255 maps color bytes to 0..1, e.g. 128 becomes about 0.502.
		_buffer[offset + 17] = inst.Color.G / 255f;
		_buffer[offset + 18] = inst.Color.B / 255f;
		_buffer[offset + 19] = inst.Color.A / 255f;

		// Write custom properties
		foreach (var prop in _customProperties)
		{
			// The boxed default is unboxed with a cast matching prop.Type, the same cast chain
			// SetInstanceProperty uses.
			var value = prop.DefaultValue;
			int propOffset = prop.BufferOffset;

			if (prop.Type == typeof(float))
			{
				_buffer[offset + propOffset] = (float)value;
			}
			else if (prop.Type == typeof(bool))
			{
				// Bools are stored as 1.0 or 0.0.
				_buffer[offset + propOffset] = (bool)value ? 1.0f : 0.0f;
			}
			else if (prop.Type == typeof(int))
			{
				// The int is converted to float; values beyond 2^24 in magnitude lose precision.
				_buffer[offset + propOffset] = (int)value;
			}
			else if (prop.Type == typeof(Vector2))
			{
				var v = (Vector2)value;
				_buffer[offset + propOffset] = v.X;
				_buffer[offset + propOffset + 1] = v.Y;
			}
			else if (prop.Type == typeof(Vector3))
			{
				var v = (Vector3)value;
				_buffer[offset + propOffset] = v.X;
				_buffer[offset + propOffset + 1] = v.Y;
				_buffer[offset + propOffset + 2] = v.Z;
			}
			else if (prop.Type == typeof(Vector4))
			{
				var v = (Vector4)value;
				_buffer[offset + propOffset] = v.X;
				_buffer[offset + propOffset + 1] = v.Y;
				_buffer[offset + propOffset + 2] = v.Z;
				_buffer[offset + propOffset + 3] = v.W;
			}
		}
	}

	/// <summary>
	/// An out-of-range index returns silently; only floats 16..19 of the slot are rewritten.
	/// </summary>
	public void SetColor(int index, System.Drawing.Color color)
	{
		if (index < 0 || index >= Instances.Count) return;

		// MeshInstance is a struct, so the list element is copied, changed and stored back.
		var inst = Instances[index];
		inst.Color = color;
		Instances[index] = inst;

		int offset = index * FloatsPerInstance;
		_buffer[offset + 16] = color.R / 255f;
		_buffer[offset + 17] = color.G / 255f;
		_buffer[offset + 18] = color.B / 255f;
		_buffer[offset + 19] = color.A / 255f;
		MarkDirty(index);
	}

	public void SetSelected(int index, float selected)
	{
		if (index < 0 || index >= Instances.Count) return;

		var inst = Instances[index];
		inst.Selected = selected;
		Instances[index] = inst;
		MarkDirty(index);;
	}

	// Custom property setter
	public void SetInstanceProperty<T>(int index, string name, T value)
	{
		// The index is checked before the name and type, so a bad index returns quietly even with
		// an unknown name.
		if (index < 0 || index >= Instances.Count) return;

		// Find property definition
		var prop = _customProperties.FirstOrDefault(p => p.Name == name);
		if (prop == null)
			throw new InvalidOperationException($"Property '{name}' does not exist");

		// T must match the registered type exactly; passing an int for a float property throws.
		if (prop.Type != typeof(T))
			throw new InvalidOperationException($"Property '{name}' is of type {prop.Type.Name}, not {typeof(T).Name}");

		int offset = index * FloatsPerInstance + prop.BufferOffset;

		if (prop.Type == typeof(float))
		{
			// Casting through object is needed because a generic T cannot be cast directly to
			// float.
			_buffer[offset] = (float)(object)value;
		}
		else if (prop.Type == typeof(bool))
		{
			_buffer[offset] = (bool)(object)value ? 1.0f : 0.0f;
		}
		else if (prop.Type == typeof(int))
		{
			_buffer[offset] = (int)(object)value;
		}
		else if (prop.Type == typeof(Vector2))
		{
			var v = (Vector2)(object)value;
			_buffer[offset] = v.X;
			_buffer[offset + 1] = v.Y;
		}
		else if (prop.Type == typeof(Vector3))
		{
			var v = (Vector3)(object)value;
			_buffer[offset] = v.X;
			_buffer[offset + 1] = v.Y;
			_buffer[offset + 2] = v.Z;
		}
		else if (prop.Type == typeof(Vector4))
		{
			var v = (Vector4)(object)value;
			_buffer[offset] = v.X;
			_buffer[offset + 1] = v.Y;
			_buffer[offset + 2] = v.Z;
			_buffer[offset + 3] = v.W;
		}

		MarkDirty(index);
	}


	public int Count => Instances.Count;

	/// <summary>
	/// True means the next AddInstance would throw.
	/// </summary>
	public bool IsFilled()
	{
		return Instances.Count >= _capacity;
	}

	/// <summary>
	/// Runs the action on this instance; nothing is uploaded until Upload.
	/// </summary>
	public void Change(Action<MultiMesh> action)
	{
		action.Invoke(this);
	}


	public unsafe void Upload()
	{
		if (_dirtyStart > _dirtyEnd)
		{
			// Nothing changed
			return;
		}

		// With no instances it returns before touching GL and keeps the dirty range.
		if (Instances.Count == 0)
		{
			return;
		}

		var glContext = RLGL2.GL;
		if (glContext == null) return;


		// The first upload sends the whole capacity-sized array, unused slots included, so the GPU
		// buffer is allocated once and later BufferSubData calls stay in bounds.
		if (InstanceVbo == 0)
		{
			// Initial upload - create buffer
			InstanceVbo = glContext.GenBuffer();
			glContext.BindBuffer(Silk.NET.OpenGL.BufferTargetARB.ArrayBuffer, InstanceVbo);

			fixed (float* ptr = _buffer)
			{
				// Example: 1024 slots of 20 floats of 4 bytes each come to 81920 bytes.
				glContext.BufferData(
					Silk.NET.OpenGL.BufferTargetARB.ArrayBuffer,
					(nuint)(_capacity * FloatsPerInstance * sizeof(float)),
					ptr,
					Silk.NET.OpenGL.BufferUsageARB.DynamicDraw
				);
			}
			glContext.BindBuffer(Silk.NET.OpenGL.BufferTargetARB.ArrayBuffer, 0);

			_dirtyStart = int.MaxValue;
			_dirtyEnd = -1;
			return;
		}

		// Partial update - only upload what changed	
		glContext.BindBuffer(Silk.NET.OpenGL.BufferTargetARB.ArrayBuffer, InstanceVbo);

		// Example: dirty range 2..5 with 20 floats gives offset 40 floats, count 4, byteOffset 160
		// and byteSize 320.
		int offset = _dirtyStart * FloatsPerInstance;
		int count = _dirtyEnd - _dirtyStart + 1;
		int byteOffset = offset * sizeof(float);
		int byteSize = count * FloatsPerInstance * sizeof(float);

		fixed (float* ptr = _buffer)
		{
			// The source pointer is advanced by the same float offset as the destination, so CPU
			// and GPU slots line up.
			glContext.BufferSubData(
				Silk.NET.OpenGL.BufferTargetARB.ArrayBuffer,
				byteOffset,
				(nuint)byteSize,
				ptr + offset
			);
		}

		glContext.BindBuffer(Silk.NET.OpenGL.BufferTargetARB.ArrayBuffer, 0);

		// Reset dirty region
		_dirtyStart = int.MaxValue;
		_dirtyEnd = -1;
	}

}
