/*
 * Holds two parallel arrays for a set of planes: one position record per plane (trend and plunge)
 * and one attribute record per plane (color, flags and a selection id), matched by index. Both use
 * fixed explicit layouts so the arrays can be passed straight to GPU buffer uploads. The indexer
 * returns a small view that reads and writes both arrays at one index. Edits through the view
 * change only these arrays; Planes3D uploads them afterwards.
 */
using OpenTK.Mathematics;
using System.Runtime.InteropServices;
using System.Windows.Media;

namespace Stereonet3D
{
    /// <summary>
    /// 平面データの格納と平面属性の操作を担うクラス。
    /// </summary>
    public class PlaneFactory
    {
        /// <summary>
        /// 平面の頂点（方位・傾斜）パック構造体。平面1個あたり12バイト。
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 12)]
        public struct PlaneTPsPacked
        {
            /// <summary>
            /// The struct is declared as 12 bytes with fields at 0 and 4; bytes 8–11 have no field,
            /// so the array stride is 12.
            /// </summary>
            [FieldOffset(0)] // Trend
            public float Trend;
            [FieldOffset(4)] // Plunge
            public float Plunge;
        }

        /// <summary>
        /// 平面の描画属性（色・表示状態など）を格納するパック構造体。平面1個あたり16バイト。
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 16)]
        public struct PlaneAttributesPacked
        {
            /// <summary>
            /// 指定selectingIdを、描画属性構造体に反映する
            ///  下位8bitを保持しつつ上位24bitにselectingIdを詰め込む
            /// </summary>
            /// <param name="selectingId"> selectingId（下位24bitを使用） </param>
            public void SetSelectingId(uint selectingId)
            {
                // Keeps only bits 0–7, where the Visible, Highlighted and Selected flags live, and
                // drops any previous selection id.
                uint mask = (uint)nonColorAttribues & 0xFF;
                // The id's low 24 bits go into bits 8–31. For example, flags Visible|Selected (5)
                // and id 0x000123 give 0x00012305. An id of 0x01000002 is cut to 0x000002, so ids
                // above 0xFFFFFF wrap.
                uint nextAttributes = mask | ((selectingId & 0xFFFFFF) << 8);

                this.nonColorAttribues = (PlaneRenderAttribues)nextAttributes;

            }

            /// <summary>
            /// Color channels are kept as floats from 0 to 1 at offsets 0, 4 and 8, followed by the
            /// packed flags and id word at 12, for 16 bytes per plane.
            /// </summary>
            [FieldOffset(0)] // R
            private float R;
            [FieldOffset(4)] // G
            private float G;
            [FieldOffset(8)] // B
            private float B;
            [FieldOffset(12)]
            private PlaneRenderAttribues nonColorAttribues;

            /// <summary>
            /// Flags use the low three bits only; the selection id shares the same 32-bit word
            /// above bit 7.
            /// </summary>
            [Flags]
            private enum PlaneRenderAttribues : uint
            {
                None = 0,
                Visible     = 1 << 0,
                Highlighted = 1 << 1,
                Selected    = 1 << 2,
                All         = uint.MaxValue
            }

            public Color Color
            {
                // The getter converts each float back to a byte by truncation and always returns
                // an opaque color, since alpha is not stored. For example, Colors.Green (0, 128,
                // 0) is stored as (0, ≈0.502, 0).
                get => Color.FromRgb((byte)(R * 255f), (byte)(G * 255f), (byte)(B * 255f));
                set
                {
                    R = value.R / 255f;
                    G = value.G / 255f;
                    B = value.B / 255f;
                }
            }

            public bool Visible
            {
                // Each flag property sets or clears only its own bit, so the other flags and the
                // selection id bits are left unchanged.
                get => (nonColorAttribues & PlaneRenderAttribues.Visible) == PlaneRenderAttribues.Visible;
                set 
                {
                    if(value)
                        nonColorAttribues |= PlaneRenderAttribues.Visible;
                    else
                        nonColorAttribues &= ~PlaneRenderAttribues.Visible;
                }
            }
            public bool Highlight
            {
                get => (nonColorAttribues & PlaneRenderAttribues.Highlighted) == PlaneRenderAttribues.Highlighted;
                set
                {
                    if(value)
                        nonColorAttribues |= PlaneRenderAttribues.Highlighted;
                    else
                        nonColorAttribues &= ~PlaneRenderAttribues.Highlighted;
                }
            }
            public bool Selected
            {
                get => (nonColorAttribues & PlaneRenderAttribues.Selected) == PlaneRenderAttribues.Selected;
                set
                {
                    if(value)
                        nonColorAttribues |= PlaneRenderAttribues.Selected;
                    else
                        nonColorAttribues &= ~PlaneRenderAttribues.Selected;
                }
            }
        }

        /// <summary>
        /// Every call creates a new view; the index is checked only when a property of the view
        /// touches the arrays, where an out-of-range index throws.
        /// </summary>
        public IPlane3D this[int i] => new IndexPlane(this, i);


        // シェーダーからアクセスするための実データ群
        public readonly PlaneTPsPacked[] _vertices;
        /// <summary>
        /// Same length as _vertices, created in the constructor. Element i describes the plane
        /// whose position is _vertices[i].
        /// </summary>
        public readonly PlaneAttributesPacked[] _planeRenderAttributes;

        public PlaneFactory(PlaneTPsPacked[] vertices)
        {
            // The caller's array is kept by reference, so later writes to it and writes through
            // this class affect the same data.
            _vertices = vertices;

            _planeRenderAttributes = new PlaneAttributesPacked[_vertices.Length];
            for (int i = 0; i < _planeRenderAttributes.Length; i++)
            {
                // A ref local edits the array element in place; a copy of the struct would leave
                // the array unchanged.
                ref var att = ref _planeRenderAttributes[i];
                att.Visible = true;
                att.Highlight = false;
                att.Selected = false;
                // Every plane starts visible, not highlighted, not selected and green, with a
                // selection id of 0 from the default struct.
                att.Color = Colors.Green; // 平面の初期カラー
            }
        }

        // 単一の平面＋属性へのアクセス用ビュー
        readonly struct IndexPlane : IPlane3D
        {
            /// <summary>
            /// The view holds only the owner and an index, so every property read or write goes to
            /// the owner's arrays, not to a copy.
            /// </summary>
            readonly PlaneFactory source;
            readonly int index;

            public IndexPlane(PlaneFactory source, int index)
            {
                this.source = source;
                this.index = index;
            }

            public float Trend
            {
                // Writes index the array element directly, so they change the stored struct and
                // not a temporary copy.
                get => source._vertices[index].Trend;
                set => source._vertices[index].Trend = value;
            }
            
            public float Plunge
            {
                get => source._vertices[index].Plunge;
                set => source._vertices[index].Plunge = value;
            }

            public bool Visible
            {
                get => source._planeRenderAttributes[index].Visible;
                set => source._planeRenderAttributes[index].Visible = value;
            }
            public bool Highlighted
            {
                get => source._planeRenderAttributes[index].Highlight;
                set => source._planeRenderAttributes[index].Highlight = value;
            }
            public bool Selected
            {
                get => source._planeRenderAttributes[index].Selected;
                set => source._planeRenderAttributes[index].Selected = value;
            }
            public Color Color
            {
                get => source._planeRenderAttributes[index].Color;
                set => source._planeRenderAttributes[index].Color = value;
            }
        }
    }
}
