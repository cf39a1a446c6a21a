/*
 * A window that shows an entity's depreciation years and binds to a view model built with this
 * window, so that its commands can show dialogs over it.
 */
using Melrivex.Common;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Input;

namespace Melrivex.Views.DepreciationYearView
{
    /// <summary>
    /// Interaction logic for YearScreen.xaml
    /// </summary>
    public partial class YearScreen : MetroWindow
    {
        private DepreciationYearViewModel viewModel;

        public YearScreen(Entity entity)
        {
            InitializeComponent();
            viewModel = new DepreciationYearViewModel(entity, this);
            DataContext = viewModel;
            Loaded += MainWindow_Loaded;
        }

        /// <summary>
        /// Moves focus to the first focusable element, then unhooks itself so that later Loaded
        /// events do nothing.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var request = new TraversalRequest(FocusNavigationDirection.Next);
            this.MoveFocus(request);

            Loaded -= MainWindow_Loaded;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
