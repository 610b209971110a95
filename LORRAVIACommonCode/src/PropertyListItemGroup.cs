/*
 * Holds a display name, an icon key and a view model object for one group in a property list, all
 * settable after construction.
 */
namespace LORRAVIA.CommonCode;

public class PropertyListItemGroup
{
    public PropertyListItemGroup(string name, string iconKey, object viewModel)
    {
        Name = name;
        IconKey = iconKey;
        this.viewModel = viewModel;
    }

    public string Name { get; set; }

    public string IconKey { get; set; }

    public object viewModel { get; set; }
}
