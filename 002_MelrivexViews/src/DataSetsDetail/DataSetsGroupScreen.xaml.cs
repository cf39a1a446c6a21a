/*
 * Window for editing a dataset as a group dataset. Its constructor forces the group settings onto
 * the dataset, then binds a DataSetsDetailViewModel that gets both the dataset and this window. It
 * also hooks the view model's closing handler and moves focus once on first load.
 */
using Melrivex.Common;
using System.Windows;
using System.Windows.Input;
using MahApps.Metro.Controls;

namespace Melrivex.Views.DataSetsDetail
{
    /// <summary>
    /// Interaction logic for DataSetsScreen.xaml
    /// </summary>
    public partial class DataSetsGroupScreen : MetroWindow
    {
        //Declare the ViewModel
        DataSetsDetailViewModel viewModel;

        public DataSetsGroupScreen(DataSet dataset)
        {

            // These flags are set on the dataset before the view model is built, so editing starts
            // in group mode with auto calculation on and annexure splitting off.
            dataset.IsGroupDataSet = true;
            dataset.IsAutoCalculate = true;
            dataset.IsSplitIntoAnnexures = false;

            InitializeComponent();
            //Assign DataContext to ViewModel
            viewModel = new DataSetsDetailViewModel(dataset, this);
            this.DataContext = viewModel;

            // The view model's OnWindowClosing receives the window's Closing event.
            this.Closing += viewModel.OnWindowClosing;

            Loaded += _Loaded;
        }

        private void _Loaded(object sender, RoutedEventArgs e)
        {
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
            MoveFocus(tRequest);

            // Unhooking makes the focus move happen on the first Loaded only.
            Loaded -= this._Loaded;
        }
    }
}
