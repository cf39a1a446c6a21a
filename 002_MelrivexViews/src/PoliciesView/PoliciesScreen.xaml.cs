using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;
using Melrivex.Common;


namespace Melrivex.Views.PoliciesView
{
    /// <summary>
    /// Interaction logic for Policies.xaml
    /// </summary>
    public partial class PoliciesScreen : MetroWindow
    {
        public PoliciesScreen()
        {
            // The view model is not kept in a field; the DataContext alone holds it.
            InitializeComponent();
            //Assign DataContext to ViewModel
            this.DataContext = new PoliciesViewModel();

            Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Move focus on the created res form
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
            // Moves keyboard focus into the first focusable control after the window appears.
            MoveFocus(tRequest);

            // Detached after the first run, so focus moves only on the first load.
            Loaded -= this.MainWindow_Loaded;
        }


    }
}
