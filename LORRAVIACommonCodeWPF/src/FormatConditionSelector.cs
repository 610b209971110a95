/*
 * Chooses a DataTemplate for a FormattingRule by its Type: Background rules get BackgroundTemplate
 * and Font rules FontTemplate. Any other item or rule type yields null, leaving WPF's default
 * template choice.
 */
using LORRAVIA.CommonCode;
using System;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA.CommonCode_WPF
{
    public class FormatConditionSelector : DataTemplateSelector
    {
        public DataTemplate BackgroundTemplate { get; set; }
        public DataTemplate FontTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is not FormattingRule conditionRule)
                return null;

            return conditionRule.Type switch
            {
                FormattingType.Background => BackgroundTemplate,
                FormattingType.Font => FontTemplate,
                _ => null
            };
        }
    }
}
