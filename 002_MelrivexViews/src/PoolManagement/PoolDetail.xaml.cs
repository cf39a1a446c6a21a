/*
 * Hosts the pool detail window. It makes a PoolDetailViewModel for the given year its DataContext
 * before InitializeComponent, so bindings resolve on load.
 */
using MahApps.Metro.Controls;
using Melrivex.Common;
using MahApps.Metro.Controls.Dialogs;
using System.Windows.Input;
using System.Windows;

namespace Melrivex.Views.PoolManagement
{
    public partial class PoolDetail : MahApps.Metro.Controls.MetroWindow
    {
        public bool IsYearEditable { get; set; }
        public PoolDetailViewModel ViewModel { get; set; }

        public PoolDetail(DepreciationYear year)
        {

            ViewModel = new PoolDetailViewModel(this, year);
            this.DataContext = ViewModel;

            InitializeComponent();

            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);

        }

        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var tRequest = new TraversalRequest(FocusNavigationDirection.Next);
            MoveFocus(tRequest);
            // The handler removes itself, so focus moves to the next element only on the first
            // Loaded event.
            Loaded -= new RoutedEventHandler(MainWindow_Loaded);
        }

    }
}
