/*
 * Adds a selected flag that requests a redraw when it changes, and makes an entity selectable only
 * while it is visible.
 */
namespace Stereonet3D
{
    /// <summary>
    /// 選択可能な3D描画エンティティの基底クラス
    /// </summary>
    public abstract class GL3DSelectableEntityBase : GL3DEntityBase, ISelectable3DEntity
    {
        private bool _isSelected;

        public virtual bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Invalidation is raised only on a real change, so setting the same value again
                // requests no redraw.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnInvalidateRequested();
                }
            }
        }

        /// <summary>
        /// A null result from GetSelectableEntity is ignored, so a derived class without a
        /// selectable object still changes visibility without error.
        /// </summary>
        protected override void OnVisibilityChanged(bool isVisible)
        {
            // 表示状態に合わせて選択可否を切り替える
            GetSelectableEntity()?.SetSelectableEnabled(isVisible);
        }


        /// <summary>
        /// GL3DエンティティからSelectableEntityを取得します
        /// 各派生クラスで適切なSelectableEntityオブジェクトを返す必要があります
        /// </summary>
        public abstract ISelectableEntity GetSelectableEntity();
    }
}
