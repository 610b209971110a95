/*
 * Draws a set of planes as one point per plane, placed at the plane's pole, and keeps their
 * display state on the GPU. Pole trend/plunge values go into a static vertex buffer. Per-plane
 * color, flags and selection id go into a dynamic attribute buffer, both filled from a
 * PlaneFactory's arrays. Attribute changes are made through PlaneFactory views and then pushed to
 * the GPU, either one 16-byte record at a time (Update) or the whole buffer (UpdateAll,
 * SetSelectionId). The class registers a display profile and a selecting profile, and
 * GetBufferInfo tells the profiles which buffer and stride each struct type uses. Constructor and
 * mutators issue GL calls and need a current context.
 */
using System.Runtime.InteropServices;
using DipsData;
using BearingData = DipsData.BearingData;
using OpenTK.Graphics.OpenGL;
using System.Windows.Media;
using System.Collections.Generic;


namespace Stereonet3D
{
    /// <summary>
    /// 平面データの描画・属性管理を担うクラス。
    /// 平面のトレンド・プランジと描画属性をGPUバッファで維持し、
    /// 描画や選択操作のターゲットとなるエンティティとして機能します。
    /// </summary>
    public class Planes3D : SelectableEntityBase
    {
        // ==================== フィールド・プロパティ ====================
        
        // GPU上に展開された頂点データ（方位角・傾斜角のペア）
        private readonly PlaneFactory planes;

        // 頂点バッファ
        private int _vertexBufferObject;
        // 属性バッファ
        private int _vertexAttributeBufferObject;
        // プログラムごとのVAO
        private readonly Dictionary<int, int> _vaoByProgram = new();

        /// <summary>
        /// Planesオブジェクトに格納された頂点数（全体が操作対象の最大キャパシティ）
        /// </summary>
        public override int VertexCount => planes._vertices.Length;
            

        /// <summary>
        /// 平面群（Trend/Plungeデータ）を与えてPlanes3Dインスタンスを初期化する。
        /// 頂点データ・属性データのGPUバッファ生成も行う。
        /// </summary>
        public Planes3D(IEnumerable<BearingData.Planar> planesIn)
        {
            // Each input plane becomes one vertex holding its pole's trend and plunge converted to
            // float. The plane count sets the size of both arrays.
            planes = new PlaneFactory(
                planesIn.Select(x=>new PlaneFactory.PlaneTPsPacked{
                    Trend = (float)x.GetPoleBearing().Trend,
                    Plunge = (float)x.GetPoleBearing().Plunge
                }).ToArray()
            );

            // Two separate buffers are created: positions, which are not rewritten in the code
            // here, and attributes, which are re-uploaded whenever state changes.
            _vertexBufferObject = GL.GenBuffer();
            _vertexAttributeBufferObject = GL.GenBuffer();

            // 頂点バッファ
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexBufferObject);
            // The upload size is the plane count × 12 bytes; for example, 100 planes upload 1,200
            // bytes.
            GL.BufferData(BufferTarget.ArrayBuffer, planes._vertices.Length *
                System.Runtime.InteropServices.Marshal.SizeOf<PlaneFactory.PlaneTPsPacked>(),
                planes._vertices, BufferUsageHint.StaticDraw);

            // 属性バッファ
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexAttributeBufferObject);
            // The upload size is the plane count × 16 bytes. DynamicDraw fits the repeated
            // re-uploads done by the mutators below.
            GL.BufferData(BufferTarget.ArrayBuffer, planes._planeRenderAttributes.Length *
                Marshal.SizeOf<PlaneFactory.PlaneAttributesPacked>(),
                planes._planeRenderAttributes,
                BufferUsageHint.DynamicDraw);
        }

        /// <summary>
        /// 選択IDを全ての平面属性に対して設定し、GPUに反映する。選択色レンダ時用。
        /// </summary>
        /// <param name="selectionId">各頂点に付与する選択ID</param>
        public override void SetSelectionId(uint selectionId)
        {
            // The same id is written into every plane, keeping each plane's flag bits and
            // replacing any earlier id, and then the whole attribute buffer is re-sent.
            for (int i = 0; i < planes._planeRenderAttributes.Length; i++)
            {
                planes._planeRenderAttributes[i].SetSelectingId(selectionId);
            }
            // 属性バッファの更新
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexAttributeBufferObject);
            GL.BufferData(BufferTarget.ArrayBuffer, planes._planeRenderAttributes.Length * Marshal.SizeOf<PlaneFactory.PlaneAttributesPacked>(), planes._planeRenderAttributes, BufferUsageHint.DynamicDraw
            );
        }

        /// <summary>
        /// 指定indexの平面に操作用デリゲートを適用し、その属性をGPUに部分反映する
        /// </summary>
        /// <param name="index">操作対象(変更するPlaneの位置)</param>
        /// <param name="toDo">操作用デリゲート</param>
        public void Update(int index, Action<IPlane3D> toDo)
        {
            // The delegate edits the CPU arrays through a view; the upload below then sends that
            // plane's attribute record.
            toDo.Invoke(planes[index]);

            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexAttributeBufferObject);
            // The offset is index × 16 and the length is 16; for example, index 3 rewrites bytes
            // 48–63. Only the attribute record is sent, and the position buffer is left as it was.
            GL.BufferSubData(
                BufferTarget.ArrayBuffer,
                // 影響部分のバッファオフセット開始位置
                nint.Zero + (index *
                System.Runtime.InteropServices.Marshal.SizeOf<PlaneFactory.PlaneAttributesPacked>()),

                // 影響部分のバッファ書き換えサイズ
                System.Runtime.InteropServices.Marshal.SizeOf<PlaneFactory.PlaneAttributesPacked>(),

                [planes._planeRenderAttributes[index]]
            );
        }

        /// <summary>
        /// 全平面に操作用デリゲートを適用し、属性バッファ全体をGPUに反映する
        /// </summary>
        /// <param name="toDo"> 属性操作用デリゲート </param>
        public void UpdateAll(Action<IPlane3D> toDo)
        {
            // The loop runs over the vertex count, which equals the attribute count because both
            // arrays are built with the same length.
            for (int i = 0; i < planes._vertices.Length; i++)
            {
                var plane = planes[i];
                toDo.Invoke(plane);
            }

            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexAttributeBufferObject);
            // BufferData re-sends the full attribute array in one call, after all delegate edits
            // have run.
            GL.BufferData(
                BufferTarget.ArrayBuffer,
                planes._planeRenderAttributes.Length * Marshal.SizeOf<PlaneFactory.PlaneAttributesPacked>(),
                planes._planeRenderAttributes,
                BufferUsageHint.DynamicDraw
            );
        }

        // ==================== 選択関連 ====================

        /// <summary>
        /// 選択状態を全属性に反映し、GPUに反映する
        /// </summary>
        /// <param name="selected">選択状態のブール値</param>
        public override void SetSelected(bool selected)
        {
            // Every plane gets the same selected state in one pass, followed by a single full
            // upload.
            UpdateAll( (IPlane3D plane) =>
            {
                plane.Selected = selected;
            });
        }


        // 一括色設定
        public void SetBaseColor(Color color)
        {
            // Sets every plane to one color and re-uploads the attribute buffer once.
            UpdateAll((IPlane3D plane) =>
            {
                plane.Color = color;
            });
        }
        /// <summary>
        /// GLレイヤー用のPlanes表示用描画プロファイルを登録します。
        /// </summary>
        protected override void RegisterDisplayProfile()
        {
            // The display profile is built only from the position struct type; the selecting
            // profile below is also given the attribute struct, which carries the selection id.
            var profile = ShaderRenderingProfileHelper.CreatePlaneGeometryDisplayProfile<PlaneFactory.PlaneTPsPacked>(
                profileKind: ShaderProfileKind.Display,
                positionOffset: 0,
                otherDataOffset: 12
            );
            RegisterProfile(profile);
        }

        /// <summary>
        /// GLレイヤー用のPlanes用選択プロファイルを登録します。
        /// </summary>
        protected override void RegisterSelectionProfile()
        {
            var profile = ShaderRenderingProfileHelper.CreatePlaneGeometrySelectingProfile
                <PlaneFactory.PlaneTPsPacked, PlaneFactory.PlaneAttributesPacked>(
                profileKind: ShaderProfileKind.Selecting,
                positionOffset: 0,
                otherDataOffset: 12
            );
            RegisterProfile(profile);
        }

        /// <summary>
        /// 生成者ごとのバッファ参照情報を返す。
        /// 
        /// このメソッドが返す辞書のキーを対応する属性構造体とし、
        /// バッファと、バッファ中の構造体のサイズ（ストライド）を割り当てる。
        /// </summary>
        /// <returns>属性構造体の型をキーとした、VBOとストライドの辞書</returns>
        protected override Dictionary<Type, (int vbo, int stride)> GetBufferInfo()
        {
            // Keys are the struct types that attribute descriptors refer to: positions come from
            // the vertex buffer with stride 12, and attributes from the attribute buffer with
            // stride 16.
            return new Dictionary<Type, (int VBO, int Stride)>
            {
                { typeof(PlaneFactory.PlaneTPsPacked), (_vertexBufferObject, Marshal.SizeOf<PlaneFactory.PlaneTPsPacked>()) },
                { typeof(PlaneFactory.PlaneAttributesPacked), (_vertexAttributeBufferObject, Marshal.SizeOf<PlaneFactory.PlaneAttributesPacked>()) },
            };
        }

        /// <summary>
        /// Same effect as SetBaseColor: every plane's color is set and the attribute buffer is
        /// fully re-uploaded.
        /// </summary>
        public void SetColor(Color color)
        {
            UpdateAll( (IPlane3D plane) =>
            {
                plane.Color = color;
            });

        }

        /// <summary>
        /// Selection passes use the plane selecting shader.
        /// </summary>
        public override Shader GetSelectionShader()
        {
            return ShaderRegistry.SelectingPlane;
        }


        /// <summary>
        /// Planes3Dが所有するGPUリソース（VAO含む）を解放。
        /// </summary>
        public override void Dispose()
        {
            // Each handle is zeroed after deletion, so a second Dispose skips the buffer deletion.
            if (_vertexBufferObject != 0)
            {
                GL.DeleteBuffer(_vertexBufferObject);
                _vertexBufferObject = 0;
            }

            if (_vertexAttributeBufferObject != 0)
            {
                GL.DeleteBuffer(_vertexAttributeBufferObject);
                _vertexAttributeBufferObject = 0;
            }

            // Deletes every vertex array recorded in _vaoByProgram and empties the dictionary.
            foreach (var entry in _vaoByProgram)
            {
                GL.DeleteVertexArray(entry.Value);
            }
            _vaoByProgram.Clear();

            // Base cleanup runs last, after this class's own buffers are released.
            base.Dispose();
        }
    }

}
