/*
 * Hosts the pool-allocation window. The constructor builds a PoolAllocationViewModel from this
 * window and the given year and makes it the DataContext before InitializeComponent, so bindings
 * resolve against it as soon as the XAML loads. On first load, keyboard focus moves to the next
 * focusable element. When a DataGrid cell gets focus, focus is handed to the first control inside
 * the cell, and a check box there is toggled.
 */
using MahApps.Metro.Controls;
using Melrivex.Common;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melrivex.Views.PoolAllocation
{
    public partial class PoolAllocationScreen : MahApps.Metro.Controls.MetroWindow
    {
        public bool IsYearEditable { get; set; }
        public PoolAllocationViewModel ViewModel { get; set; }

        public PoolAllocationScreen(DepreciationYear year)
        {

            // The view model receives this window so that its commands can show dialogs over it.
            ViewModel = new PoolAllocationViewModel(this, year);
            this.DataContext = ViewModel;

            InitializeComponent();

            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);

        }

        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var tRequest = new TraversalRequest(FocusNavigationDirection.Next);
            MoveFocus(tRequest);
            // Detaching the handler makes the focus move run only on the first Loaded event.
            Loaded -= new RoutedEventHandler(MainWindow_Loaded);
        }

        private void DataGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            // Lookup for the source to be DataGridCell
            if (e.OriginalSource.GetType() == typeof(DataGridCell))
            {
                // Cells that hold no Control give null here, and then the focus event is left
                // alone.
                Control control = (e.OriginalSource as DataGridCell).GetFirstChildByType<Control>();

                if (control != null)
                {
                    control.Focus();

                    // Toggling here lets one click on the cell flip the box. A null IsChecked
                    // stays null, because negating a nullable bool keeps null.
                    if (control is CheckBox)
                    {
                        ((CheckBox)control).IsChecked = !((CheckBox)control).IsChecked;
                    }
                }
            }
        }
    }
}
