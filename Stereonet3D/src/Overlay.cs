/*
 * Holds a set of polylines given as trend/plunge points, packs them into one GPU vertex buffer,
 * and draws them as separate line strips with a single multi-draw call. The constructor flattens
 * the curves and records where each one starts and how many points it has. RegisterDisplayProfile
 * describes the two-float position attribute and sets the line width and a constant color around
 * the draw. Render applies that profile to the vertex array for the given shader. The constructor
 * issues GL calls, so it needs a current context.
 */
using DipsData;
using BearingData = DipsData.BearingData;
using OpenTK.Graphics.OpenGL;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Stereonet3D
{
    public class Overlay : ShaderCompatibleEntityBase
    {
        /// <summary>
        /// All curves are stored back to back in one array; _vertexIndexStarts and _vertexCounts
        /// mark where each curve lies in it.
        /// </summary>
        private readonly OverlayVertex[] _vertices;
        private readonly int[] _vertexIndexStarts;
        private readonly int[] _vertexCounts;
        private readonly int _vertexBufferObject;
        private readonly Color _lineColor;

        /// <summary>
        /// The GL calls in the constructor need a current context. The buffer is filled once with
        /// StaticDraw and never rewritten.
        /// </summary>
        public Overlay(IList<IList<BearingData.TrendPlunge>> curves, Color lineColor)
        {
            _lineColor = lineColor;
            InitializeVertexDataFromCurves(curves, out _vertices, out _vertexIndexStarts, out _vertexCounts);

            _vertexBufferObject = GL.GenBuffer();
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexBufferObject);
            // The byte size is the point count times 8; for example, 5 points upload 40 bytes.
            GL.BufferData(BufferTarget.ArrayBuffer, _vertices.Length * Marshal.SizeOf<OverlayVertex>(), _vertices,
                         BufferUsageHint.StaticDraw);
        }

        /// <summary>
        /// 全頂点数(最大キャパシティ)を返す
        /// </summary>
        public override int VertexCount => _vertices.Length;


        // ==================== 初期化関連 ====================

        // 曲線群から頂点配列と、各曲線の開始位置・頂点数を生成する
        private void InitializeVertexDataFromCurves(IList<IList<BearingData.TrendPlunge>> curves, 
            out OverlayVertex[] vertices, out int[] vertexIndexStarts, out int[] vertexCounts)
        {
            var verticesList = new List<OverlayVertex>();
            var startIndices = new List<int>();
            var counts = new List<int>();

            foreach (var curve in curves)
            {
                // Null or empty curves are skipped, so they get no start/count entry and no
                // zero-length strip is drawn. For curves of 3 points, null and 2 points, the
                // result is 5 vertices, starts [0, 3] and counts [3, 2].
                if (curve == null || curve.Count == 0) continue;
                
                // The start is taken before the points are appended, so it is the index of the
                // curve's first point.
                startIndices.Add(verticesList.Count);
                
                foreach (var point in curve)
                {
                    verticesList.Add(new OverlayVertex
                    {
                        Trend = (float)point.Trend,
                        Plunge = (float)point.Plunge
                    });
                }
                
                counts.Add(curve.Count);
            }
            
            vertices = verticesList.ToArray();
            vertexIndexStarts = startIndices.ToArray();
            vertexCounts = counts.ToArray();
        }



        // ==================== バッファ関連 ====================

        [StructLayout(LayoutKind.Explicit, Size = 8)] // 2 floats × 4 bytes
        public struct OverlayVertex
        {
            [FieldOffset(0)] public float Trend;
            [FieldOffset(4)] public float Plunge;
        }


        // ==================== 描画プロファイル ====================
        
        protected override Dictionary<Type, (int vbo, int stride)> GetBufferInfo()
        {
            // Maps the vertex struct type to this overlay's buffer and its 8-byte stride;
            // attribute descriptors whose StructType is OverlayVertex are read from this buffer.
            return new Dictionary<Type, (int VBO, int Stride)>
            {
                { typeof(OverlayVertex), (_vertexBufferObject, Marshal.SizeOf<OverlayVertex>()) },
            };
        }

        /// <summary>
        /// Overlayの描画プロファイル（位置属性とラインストリップ描画）を登録します。
        /// </summary>
        protected override void RegisterDisplayProfile()
        {
            // aPosition reads both floats (trend and plunge) from offset 0. Color is not in the
            // buffer; it is set as a constant in the setup step.
            VertexAttributeDescriptor[] positionAttributes = [
                new VertexAttributeDescriptor
                    (   
                        attributeName: "aPosition",
                        componentCount: 2,
                        dataType: VertexAttribPointerType.Float,
                        structType: typeof(OverlayVertex),
                        offsetInStruct: 0,
                        required: true
                    )
            ];

            var profile =  new ShaderRenderingProfile(
                profileKind: ShaderProfileKind.Display,
                attributeDescriptors: positionAttributes,
                
                primitiveType: PrimitiveType.LineStrip,

                preRenderSetup: _ => 
                {
                    // The constant color for attribute location 1 comes from the line color scaled
                    // to 0–1; for example, RGB (255, 128, 0) becomes (1.0, ≈0.502, 0.0).
                    GL.LineWidth(1.0f);
                    // 色属性(location 1)を定数値で指定
                    GL.VertexAttrib3(1, 
                        _lineColor.R/255.0f, _lineColor.G/255.0f, _lineColor.B/255.0f);
                },
                postRenderCleanup: _ =>
                {
                    // Puts the line width back to 1 after the draw.
                    GL.LineWidth(1.0f);
                }
            );
            RegisterProfile(profile);
        }

        public override void Render(Shader shader, ShaderRenderingProfile profile)
        {
            // A profile this overlay did not register is ignored without drawing.
            if(!SupportsProfile(profile)) return;
            
            profile.PreRenderSetup?.Invoke(shader);

            GL.BindVertexArray(GetOrCreateVao(shader, profile));

            // MultiDrawArrays draws each curve as its own strip, so the last point of one curve is
            // not joined to the first point of the next. The draw count equals the number of
            // non-empty curves.
            GL.MultiDrawArrays(PrimitiveType.LineStrip, _vertexIndexStarts, _vertexCounts, _vertexIndexStarts.Length);
            // The vertex array is unbound after drawing, so later vertex array state changes do
            // not alter this one.
            GL.BindVertexArray(0);

            profile.PostRenderCleanup?.Invoke(shader); // 復元

        }

        
        /// <summary>
        /// リソースの解放
        /// </summary>
        public override void Dispose()
        {
            // Base resources are released first, then the vertex buffer owned by this overlay.
            base.Dispose();
            
            if (_vertexBufferObject != 0)
            {
                GL.DeleteBuffer(_vertexBufferObject);
            }
        }
    }
}
