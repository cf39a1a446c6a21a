/*
 * Window that lists divisions. It creates a DivisionViewModel that holds a reference back to this
 * window, uses it as the DataContext, moves keyboard focus once on first load, and closes when OK
 * is clicked.
 */
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;
using Melrivex.Common;


namespace Melrivex.Views.DivisionView
{
    /// <summary>
    /// Interaction logic for DivisionScreen.xaml
    /// </summary>
    public partial class DivisionScreen : MetroWindow
    {
        //Declare the ViewModel
        private DivisionViewModel viewModel;
        public DivisionScreen()
        {
            InitializeComponent();
            //Assign DataContext to ViewModel
            viewModel = new DivisionViewModel(this);
            this.DataContext = viewModel;
            
            Loaded += MainWindow_Loaded;


        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Move focus on the created res form
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
            // MoveFocus with Next sends keyboard focus to the next element in tab order, so the
            // user can start typing at once.
            MoveFocus(tRequest);

            // Removing the handler stops a later Loaded event from moving focus again.
            Loaded -= this.MainWindow_Loaded;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {

            // OK only closes the window; changes come from the view model's commands, not from
            // here.
            Close();
        }
    }
}
