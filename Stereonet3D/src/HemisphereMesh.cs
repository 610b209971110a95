/*
 * Builds a flat triangle list that covers a hemisphere in angle space, one vertex per trend/plunge
 * pair in radians. Trend runs from 0 to 2π around the circle, and plunge runs from 0 to π/2. Each
 * grid cell becomes two triangles written straight into Vertices, so no index buffer is needed.
 * The packed 8-byte vertex gives a tight stride of two floats for upload.
 */
using System.Runtime.InteropServices;

namespace Stereonet3D
{
    /// <summary>
    /// 半球面を球面分割したトライアングル配列（8byte×N）を生成するクラス。
    /// 
    /// - 1つの頂点（3D空間上の点）は「トレンド・プランジ」2つの角度で構成されます。
    /// - 1トライアングル＝3頂点、1頂点＝8バイト（Trend: float, Plunge: float の2個）。
    /// </summary>
    public class HemisphereMesh
    {
        // 頂点配列。トレンド・プランジパラメータ群。
        // [StructLayout(LayoutKind.Explicit, Size = 8)] により、1要素8バイト固定。
        /// <summary>
        /// 8バイト＝トレンド(float)+プランジ(float)で構成される頂点の構造体。
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 8)]
        public struct VertexTPPacked
        {
            /// <summary>
            /// Trend at offset 0 and Plunge at offset 4 fill the 8 bytes exactly, so the array
            /// stride is 8 with no padding.
            /// </summary>
            [FieldOffset(0)] public float Trend;
            [FieldOffset(4)] public float Plunge;
        }

        /// <summary>
        /// 生成された頂点配列。三角形リスト状でgl.DrawArraysにそのまま渡せます。
        /// </summary>
        public VertexTPPacked[] Vertices { get; private set; }

        /// <summary>
        /// 指定した分割数で半球メッシュを生成します。
        /// </summary>
        /// <param name="trendSegments">
        /// トレンド方向（周回方向）の分割数
        /// </param>
        /// <param name="plungeSegments">
        /// プランジ方向（高さ方向）の分割数
        /// </param>
        public HemisphereMesh(int trendSegments = 360, int plungeSegments = 90)
        {
            // Everything is generated here once; Vertices is not rebuilt afterwards.
            GenerateMesh(trendSegments, plungeSegments);
        }

        /// <summary>
        /// トライアングル型VertexTPPacked配列を作る内部メソッド。
        /// 1つのトレンド&プランジ格子領域ごとに2三角形（=6頂点）を格納する。
        /// </summary>
        private void GenerateMesh(int trendSegments, int plungeSegments)
        {
            // Six vertices per cell: with the defaults, 360 × 90 × 6 = 194,400 vertices. If either
            // count is 0 the array is empty, the loops do not run, and Vertices ends up empty.
            var vertices = new VertexTPPacked[trendSegments * plungeSegments * 6]; // 3角形*2

            // Angular size of one cell: with 360 trend segments each step is 2π/360 ≈ 0.01745 rad
            // (1°); with 90 plunge segments each step is (π/2)/90, also 1°.
            float trendStep = (float)(2 * Math.PI / trendSegments);
            float plungeStep = (float)(Math.PI / 2 / plungeSegments);

            int vertexIndex = 0;
            for (int i =0; i< trendSegments; i++)
            {
                for (int j = 0; j < plungeSegments; j++)
                {
                    // Corners are computed from the index each time rather than accumulated, so
                    // rounding does not build up. On the last column i+1 equals trendSegments, so
                    // trend2 is 2π and the ring closes on the angle of column 0.
                    float trend1 = i * trendStep;
                    float trend2 = (i+1) * trendStep;
                    float plunge1 = j * plungeStep;
                    float plunge2 = (j+1) * plungeStep;

                    // Triangle 1
                    vertices[vertexIndex++] = new VertexTPPacked
                    {
                        Trend = trend1,
                        Plunge = plunge1
                    };
                    // The first triangle is (trend1, plunge1), (trend2, plunge1), (trend1,
                    // plunge2): the lower edge of the cell plus its upper-left corner.
                    vertices[vertexIndex++] = new VertexTPPacked
                    {
                        Trend = trend2,
                        Plunge = plunge1
                    };
                    vertices[vertexIndex++] = new VertexTPPacked
                    {
                        Trend = trend1,
                        Plunge = plunge2
                    };

                    // Triangle 2
                    vertices[vertexIndex++] = new VertexTPPacked
                    {
                        Trend = trend2,
                        Plunge = plunge1
                    };
                    // The second triangle is (trend2, plunge1), (trend2, plunge2), (trend1,
                    // plunge2), filling the rest of the cell. It shares the diagonal from (trend2,
                    // plunge1) to (trend1, plunge2) with the first triangle.
                    vertices[vertexIndex++] = new VertexTPPacked
                    {
                        Trend = trend2,
                        Plunge = plunge2
                    };
                    vertices[vertexIndex++] = new VertexTPPacked
                    {
                        Trend = trend1,
                        Plunge = plunge2
                    };
                }
            }

            // The array is assigned only after it is fully written, so Vertices never exposes a
            // partly filled mesh.
            Vertices = vertices;
        }
    }
}
