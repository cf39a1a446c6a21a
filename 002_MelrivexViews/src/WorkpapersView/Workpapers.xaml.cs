/*
 * User control for workpapers. It creates a WorkpapersViewModel as its DataContext and loads the
 * starter list once, on the first Loaded event.
 */
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Melrivex.Views.WorkpapersView
{
    /// <summary>
    /// Interaction logic for Workpapers.xaml
    /// </summary>
    public partial class Workpapers : UserControl
    {

        readonly WorkpapersViewModel _viewModel;
        /// <summary>
        /// WPF can raise Loaded more than once, for example when the control re-enters the visual
        /// tree, so this flag limits the fetch to the first time.
        /// </summary>
        bool _initialised = false;

        public Workpapers()
        {
            InitializeComponent();

            _viewModel = new WorkpapersViewModel();
            this.DataContext = _viewModel;

            this.Loaded += OnLoaded;
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!_initialised)
            {
                // The flag is set before the await, so a Loaded that arrives mid-fetch does not
                // start a second one.
                _initialised = true;

                await _viewModel.GetStarters();
            }
        }
    }
}
