/*
 * Adds an observable flag for whether a contextual ribbon category is visible; everything else
 * comes from CategoryModel.
 */
namespace LORRAVIA.CommonCode.Ribbons
{
    public partial class CategoryContextualModel : CategoryModel
    {
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private bool isContextualVisible;
        public CategoryContextualModel(string name) : base(name) { }
    }
}
