/*
 * Picks the template for a split row: a SplitTime whose Length equals int.MaxValue gets
 * PlusTouchTemplate, and anything else, including null or a non-SplitTime item, gets
 * SplitTimeTemplate.
 */
using LanviTia.Gen7.Swimming.Common.DatabaseModels;

using System.Windows;
using System.Windows.Controls;

namespace LanviTia.Gen7.Swimming.ClientWin32.MainModule.Selectors
{
    public class SplitTemplateSelector : DataTemplateSelector
    {
        public DataTemplate PlusTouchTemplate { get; set; }
        public DataTemplate SplitTimeTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var splitTime = item as SplitTime;

            if (splitTime?.Length == int.MaxValue) return PlusTouchTemplate;
            return SplitTimeTemplate;
        }
    }
}
