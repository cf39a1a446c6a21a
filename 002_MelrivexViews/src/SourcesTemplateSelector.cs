/*
 * Picks a data template for Source items from resources found from the container, giving an entry
 * whose Id is 0 its own template.
 */
using Melrivex.Common;
using System.Windows;
using System.Windows.Controls;

namespace Melrivex.Views
{
    public class SourcesTemplateSelector : DataTemplateSelector
    {
        public Control Owner
        {
            get;
            set;
        }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item != null && item is Source && container is FrameworkElement)
            {
                Source businessItem = item as Source;
                FrameworkElement element = container as FrameworkElement;

                // An Id of 0 picks AddSourceTemplate, while any other Id, such as 5, picks
                // SourceTemplate. Non-Source items or non-FrameworkElement containers get null,
                // meaning the default template.
                if (businessItem.Id == 0)
                {
                    return element.FindResource("AddSourceTemplate") as DataTemplate;
                }

                return element.FindResource("SourceTemplate") as DataTemplate;
            }
            return null;
        }
    }
}
