/*
 * Chooses the row template for report layout items. A Sorting of LineType.Line gets
 * ReportLineTemplate, any other Sorting with a COA gets ReportHeaderTemplate, and everything else
 * gets null, so the default presentation applies.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Melrivex.Common;

namespace Melrivex.Views.ReportsView
{
    public class ReportTemplateSelector : DataTemplateSelector
    {
        public Control Owner { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = container as FrameworkElement;
            if (item != null && item is Sorting && element != null)
            {
                var Sorting = item as Sorting;
                if (Sorting.Type == LineType.Line)
                {
                    // FindResource searches upward from the container and throws if the key is not
                    // found.
                    return element.FindResource("ReportLineTemplate") as DataTemplate;
                }
                else if (Sorting.COA != null)
                {
                    return element.FindResource("ReportHeaderTemplate") as DataTemplate;
                }
            }

            return null;
        }
    }
}
