/*
 * Defines two immutable value types that describe how an entity's vertex data reaches a shader.
 * VertexAttributeDescriptor names one shader attribute, its component count and type, the struct
 * type it is read from, and its byte offset inside that struct. ShaderRenderingProfile groups the
 * descriptors with a primitive type and optional callbacks run before and after a draw. Entities
 * register profiles and pass them back to Render. StructType is matched against the keys an entity
 * returns from GetBufferInfo, which decides the buffer and stride used for the attribute.
 */
using OpenTK.Graphics.OpenGL;

namespace Stereonet3D
{
    /// <summary>
    /// 頂点属性（シェーダー属性名・要素数・データ型・構造体内オフセット）を記述する構造体。
    /// </summary>
    public readonly struct VertexAttributeDescriptor : IEquatable<VertexAttributeDescriptor>
    {
        public string AttributeName { get; }
        public int ComponentCount { get; }
        public VertexAttribPointerType DataType { get; }
        public bool Required { get; }
        public int OffsetInStruct { get; }
        /// <summary>
        /// This is the struct type that selects the source buffer and stride through the entity's
        /// GetBufferInfo map, for example OverlayVertex or PlaneFactory.PlaneAttributesPacked.
        /// </summary>
        public Type? StructType { get; }

        public VertexAttributeDescriptor(
            string attributeName,
            int componentCount,
            VertexAttribPointerType dataType,
            Type? structType,
            int offsetInStruct,
            bool required = true)
        {
            AttributeName = attributeName;
            ComponentCount = componentCount;
            DataType = dataType;
            StructType = structType;
            OffsetInStruct = offsetInStruct;
            Required = required;
        }

        /// <summary>
        /// Equality is field by field, so two descriptors built separately with the same values
        /// compare equal.
        /// </summary>
        public bool Equals(VertexAttributeDescriptor other) =>
            AttributeName == other.AttributeName &&
            ComponentCount == other.ComponentCount &&
            DataType == other.DataType &&
            Required == other.Required &&
            OffsetInStruct == other.OffsetInStruct &&
            EqualityComparer<Type?>.Default.Equals(StructType, other.StructType);

        public override bool Equals(object? obj) =>
            obj is VertexAttributeDescriptor other && Equals(other);

        /// <summary>
        /// The hash uses the same six fields as Equals, so equal descriptors always hash alike.
        /// </summary>
        public override int GetHashCode() =>
            HashCode.Combine(
                AttributeName,
                ComponentCount,
                DataType,
                Required,
                OffsetInStruct,
                StructType);
    }

    /// <summary>
    /// 描画ターンにおいて、実際にOpenGLを操作するための「プロファイル」。
    /// 各I3DEntity/IPlane3D実装は、用途やパフォーマンス上の理由から一つ以上のプロファイルをRegisterで登録する。
    /// </summary>
    public readonly struct ShaderRenderingProfile : IEquatable<ShaderRenderingProfile>
    {
        public ShaderProfileKind Kind { get; }

        public IReadOnlyList<VertexAttributeDescriptor> AttributeDescriptors { get; }
        /// <summary>
        /// If no primitive type is given, the default enum value is 0, which in OpenGL is points.
        /// </summary>
        public PrimitiveType PrimitiveType { get; } // Lines, Triangles等
        public Action<Shader>? PreRenderSetup { get; }
        public Action<Shader>? PostRenderCleanup { get; }

        public ShaderRenderingProfile(
            ShaderProfileKind profileKind,
            IEnumerable<VertexAttributeDescriptor> attributeDescriptors,
            PrimitiveType primitiveType = default,
            Action<Shader>? preRenderSetup = null,
            Action<Shader>? postRenderCleanup = null)
        {
            Kind = profileKind;
            // The descriptors are copied into a new list, so later changes to the caller's
            // sequence do not change this profile.
            AttributeDescriptors = attributeDescriptors.ToList().AsReadOnly();
            PrimitiveType = primitiveType;
            PreRenderSetup = preRenderSetup;
            PostRenderCleanup = postRenderCleanup;
        }

        /// <summary>
        /// Descriptors are compared in order. Callbacks use delegate equality, so two profiles
        /// built by separate calls with new lambdas are not equal even when their code is
        /// identical.
        /// </summary>
        public bool Equals(ShaderRenderingProfile other) =>
            Kind == other.Kind &&
            PrimitiveType == other.PrimitiveType &&
            AttributeDescriptors.SequenceEqual(other.AttributeDescriptors) &&
            EqualityComparer<Action<Shader>?>.Default.Equals(PreRenderSetup, other.PreRenderSetup) &&
            EqualityComparer<Action<Shader>?>.Default.Equals(PostRenderCleanup, other.PostRenderCleanup);

        public override bool Equals(object? obj) =>
            obj is ShaderRenderingProfile other && Equals(other);

        /// <summary>
        /// The hash uses only the kind, primitive type and descriptor count. It stays consistent
        /// with Equals, since equal profiles always have the same count, but different profiles
        /// with the same count collide.
        /// </summary>
        public override int GetHashCode() =>
            HashCode.Combine(
                Kind,
                PrimitiveType,
                AttributeDescriptors.Count);
    }
}
