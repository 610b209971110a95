/*
 * Names a ribbon category and owns its observable tab collection; Clear calls Clear on every tab
 * first and only then empties the collection itself.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
namespace LORRAVIA.CommonCode.Ribbons
{
    public class CategoryModel: ObservableObject
    {
        public virtual string Name { get; set; }
        public virtual ObservableCollection<RibbonTabModel> Tabs { get; private set; } = new ObservableCollection<RibbonTabModel>();

        public CategoryModel(string name)
        {
            Name = name;
        }

        public void Clear()
        {
            foreach (RibbonTabModel tab in Tabs)
            {
                tab.Clear();
            }
            Tabs.Clear();
        }
    }
}
