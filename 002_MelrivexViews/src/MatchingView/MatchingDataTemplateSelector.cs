/*
 * Picks the WPF DataTemplate for each Sorting row: lines get one template, and headers get one of
 * two templates depending on whether their COA is user-created.
 */
using Melrivex.Common;
using System.Windows;
using System.Windows.Controls;

namespace Melrivex.Views.MatchingView
{
    public class MatchingDataTemplateSelector : DataTemplateSelector
    {
        public Control Owner { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;

            // Items that are not Sorting, or containers that are not FrameworkElements, fall
            // through to null, so WPF applies its default template.
            if (item != null && (item is Sorting) && element != null)
            {
                Sorting a = item as Sorting;
                if (a.Type == LineType.Line)
                    return element.FindResource("LineTemplate") as DataTemplate;

                if (a.Type == LineType.Header)
                {
                    if (a.COA.IsUserCreated)
                        return element.FindResource("UserHeaderTemplate") as DataTemplate;

                    return element.FindResource("MasterHeaderTemplate") as DataTemplate;
                }
            }
            // Sorting types other than Line or Header also end here.
            return null;
        }
    }
}
