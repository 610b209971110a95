using System.Windows;
using System.Windows.Controls;

namespace DipsApp.Views;

/// <summary>
/// Picks the view registered (as a typed data template in the resources) for a view model's type
/// or the nearest of its base types, and the plain form view when none is registered.
/// </summary>
public sealed class ViewTemplateSelector : DataTemplateSelector
{
   public static ViewTemplateSelector Instance { get; } = new();

   private static readonly DataTemplate PlainForm = new() { VisualTree = new FrameworkElementFactory(typeof(PlainFormView)) };

   public override DataTemplate? SelectTemplate(object? item, DependencyObject container)
   {
      if (item is null)
         return null;
      for (Type? type = item.GetType(); type != null; type = type.BaseType)
      {
         if ((container as FrameworkElement)?.TryFindResource(new DataTemplateKey(type)) is DataTemplate template)
            return template;
      }
      return PlainForm;
   }
}
