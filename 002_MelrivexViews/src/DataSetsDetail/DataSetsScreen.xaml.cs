/*
 * Hosts the dataset detail view model next to a sources list for the same dataset. Closing the
 * window is routed to the view model's OnWindowClosing, and on the first load keyboard focus moves
 * to the first focusable element.
 */
using Melrivex.Common;
using Melrivex.Views.Sources;
using System.Windows;
using System.Windows.Input;
using MahApps.Metro.Controls;

namespace Melrivex.Views.DataSetsDetail
{
    /// <summary>
    /// Interaction logic for DataSetsScreen.xaml
    /// </summary>
    public partial class DataSetsScreen : MetroWindow
    {
        DataSetsDetailViewModel viewModel;

        public DataSetsScreen(DataSet dataset)
        {
            InitializeComponent();
            viewModel = new DataSetsDetailViewModel(dataset, this);
            this.DataContext = viewModel;
            // The source list selects the dataset's source.
            SourcesHost.Content = new SourcesView(dataset, this);

            this.Closing += viewModel.OnWindowClosing;

            Loaded += _Loaded;
        }

        private void _Loaded(object sender, RoutedEventArgs e)
        {
            MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            // Loaded can fire more than once in WPF; unsubscribing keeps focus from jumping on
            // later loads.
            Loaded -= this._Loaded;
        }
    }
}
