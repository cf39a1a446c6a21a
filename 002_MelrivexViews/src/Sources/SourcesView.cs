/*
 * UserControl listing sources: creates a SourcesViewModel from the optional dataset and window and
 * makes it the DataContext.
 */
using Melrivex.Common;
using System.Windows.Controls;
using MahApps.Metro.Controls;

namespace Melrivex.Views.Sources
{
    public partial class SourcesView : UserControl
    {
        private SourcesViewModel viewModel;

        public SourcesView(DataSet dataset = null, MetroWindow window = null)
        {
            InitializeComponent();

            viewModel = new SourcesViewModel(_dataset: dataset, window: window);
            DataContext = viewModel;
        }
    }
}
