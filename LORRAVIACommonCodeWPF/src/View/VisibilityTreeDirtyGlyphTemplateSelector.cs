/*
 * Shows the hint template for items implementing IVisibilityTreeDirtyHint and the empty template
 * for everything else, including null.
 */
using LORRAVIA.CommonCode;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA.CommonCode_WPF.View;

public class VisibilityTreeDirtyGlyphTemplateSelector : DataTemplateSelector
{
  public DataTemplate HintTemplate
  {
    get;
    set;
  }

  public DataTemplate EmptyTemplate
  {
    get;
    set;
  }

  public override DataTemplate SelectTemplate(object item, DependencyObject container)
  {
    if (item is IVisibilityTreeDirtyHint)
    {
      return HintTemplate;
    }

    return EmptyTemplate;
  }
}
