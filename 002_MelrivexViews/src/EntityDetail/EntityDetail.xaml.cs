/*
 * Window that shows one entity. It binds an EntityDetailViewModel built from the entity and the
 * isWelcome flag, passes its Closing event to the view model, and moves keyboard focus forward on
 * the first load.
 */
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;
using Melrivex.Common;

namespace Melrivex.Views.EntityDetail
{
    /// <summary>
    /// Interaction logic for EntityDetail.xaml
    /// </summary>
    public partial class EntityDetail : MetroWindow
    {
        //Declare the ViewModel
        private EntityDetailViewModel viewModel;
        /// <summary>
        /// isWelcome defaults to false, and the add and edit commands pass only the entity.
        /// </summary>
        public EntityDetail(Entity entity, bool isWelcome = false)
        {
            InitializeComponent();
            //Assign DataContext to ViewModel
            viewModel = new EntityDetailViewModel(entity, isWelcome);
            this.DataContext = viewModel;

            // Hooking Closing lets the view model's OnWindowClosing run when the window closes.
            this.Closing += viewModel.OnWindowClosing;

            Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Move focus on the created res form
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
            MoveFocus(tRequest);

            // The handler removes itself so focus moves only on the first Loaded.
            Loaded -= this.MainWindow_Loaded;
        }
    }
}
