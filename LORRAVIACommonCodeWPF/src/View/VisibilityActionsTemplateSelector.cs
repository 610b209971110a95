/*
 * Chooses which action-button template a grid cell shows, based on the capabilities its row
 * implements.
 */
using DevExpress.Xpf.Grid;
using LORRAVIA.CommonCode;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA.CommonCode_WPF.View;

public class VisibilityActionsTemplateSelector : DataTemplateSelector
{
  public DataTemplate ExportDeletableVisibilityObjectTemplate
  {
    get;
    set;
  }

  public DataTemplate DeletableVisibilityObjectTemplate
  {
    get;
    set;
  }

  public DataTemplate ImportExportableVisibilityObjectTemplate
  {
    get;
    set;
  }

  public DataTemplate VisibilityObjectTemplate
  {
    get;
    set;
  }

  /// <summary>
  /// Checks run in order: deletable and exportable together, then deletable alone, then
  /// import-exportable. Any other item, including non-cell items and rows that are not
  /// IVisibilityObject, gets VisibilityObjectTemplate.
  /// </summary>
  public override DataTemplate SelectTemplate(object item, DependencyObject container)
  {
    if (item is EditGridCellData data)
    {
      if (data.Row is IVisibilityObject)
      {
        if ((data.Row as IDeletableVisibilityObject) != null && (data.Row as IExportableVisibilityObject) != null)
        {
          return ExportDeletableVisibilityObjectTemplate;
        }
        else if (data.Row is IDeletableVisibilityObject)
        {
          return DeletableVisibilityObjectTemplate;
        }
        else if (data.Row is IImportExportableVisibilityObject)
        {
          return ImportExportableVisibilityObjectTemplate;
        }
      }
    }

    return VisibilityObjectTemplate;
  }
}
