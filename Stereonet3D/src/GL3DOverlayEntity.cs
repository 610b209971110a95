/*
 * Wraps an Overlay so the layer can draw it under the Polyline shader. The constructor builds the
 * overlay, which creates its GPU buffer, and fetches its display profile once. Draw forwards that
 * cached profile on every frame, and Dispose releases the overlay's GPU resources.
 */
using DipsData;
using BearingData = DipsData.BearingData;
using System.Drawing;
using OpenTK.Mathematics;

namespace Stereonet3D
{
    /// <summary>
    /// Overlay用の3Dエンティティクラス。
    /// 
    /// GL3DEntityBaseを継承し、Overlay専用の
    /// シェーダー制御を実装します。
    /// </summary>
    public class GL3DOverlayEntity : GL3DEntityBase
    {
        private readonly Overlay overlay;
        /// <summary>
        /// Fetched once in the constructor and reused on every Draw, so the profile is not looked
        /// up per frame.
        /// </summary>
        private readonly ShaderRenderingProfile _renderingProfile;

        /// <summary>
        /// OverlayEntityのコンストラクタ。
        /// </summary>
        /// <param name="curves">曲線データのリスト</param>
        /// <param name="color">描画色</param>
        public GL3DOverlayEntity(List<IList<BearingData.TrendPlunge>> curves, Color color)
            : base()
        {
            // Overlayオブジェクトの初期化
            overlay = new Overlay(curves, color);
            // 描画プロファイルを事前取得
            _renderingProfile = overlay.GetDisplayProfile();
        }

        /// <summary>
        /// このエンティティに紐づくシェーダー。
        /// OverlayはPolylineシェーダーを使用。
        /// </summary>
        public override Shader Shader => ShaderRegistry.Polyline;

        /// <summary>
        /// Overlayの描画処理。曲線ごとにラインストリップとして描画。
        /// </summary>
        public override void Draw(Shader shader)
        {
            // The layer already skips hidden entities; this check makes a direct call on a hidden
            // entity draw nothing too.
            if(!IsVisible) return;
            overlay.Render(shader, _renderingProfile);
        }

        /// <summary>
        /// Overlayのリソースを解放します。
        /// </summary>
        public override void Dispose()
        {
            overlay?.Dispose();
        }
    }
}
