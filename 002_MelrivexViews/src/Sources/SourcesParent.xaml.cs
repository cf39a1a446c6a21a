/*
 * Standalone window that hosts a SourcesView with no dataset, passing itself as the window for
 * dialogs; the Cancel button closes it.
 */
using MahApps.Metro.Controls;
using Melrivex.Common;
using System.Windows;
using System.Windows.Controls;

namespace Melrivex.Views.Sources
{
    public partial class SourcesParent : MetroWindow
    {
        public SourcesParent()
        {
            InitializeComponent();

            mainView.Content = new SourcesView(window: this);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
