/*
 * Dialog that lists the given data sets grouped by entity name and ordered by entity sort order,
 * and closes with a true dialog result once the update command runs with a selection. The window
 * is its own data context, so the XAML bindings and command handlers read the properties defined
 * here.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using Melrivex.Common;
using System.Collections;
using MahApps.Metro.Controls;
using System.ComponentModel;

namespace Melrivex.Views
{
	/// <summary>
	/// Dialog for picking a data set, grouped by entity.
	/// </summary>
	public partial class SelectDataset
	{
        public IEnumerable<DataSet> DataSets { get; set; }
        public CollectionViewSource DataSetsViewSource { get; set; }
        public DataSet SelectedDataSet { get; set; }

        #region Window/UI Handling 
        public SelectDataset(IEnumerable<DataSet> dataSets)
        {
            DataSets = dataSets;
            // With null input no view source is created and DataSetsViewSource stays null.
            if (DataSets != null)
            {
                DataSetsViewSource = new CollectionViewSource();
                DataSetsViewSource.Source = DataSets;
                // Both are property paths resolved on each DataSet: it groups by its entity's
                // Name, then sorts ascending by that entity's SortOrder.
                DataSetsViewSource.View.GroupDescriptions.Add(new PropertyGroupDescription("Entity.Name"));
                DataSetsViewSource.View.SortDescriptions.Add(new SortDescription("Entity.SortOrder", ListSortDirection.Ascending));
            }

            InitializeComponent();
            // Bind to myself, to manage commands
            DataContext = this;
        }

        #endregion Window/UI Handling

        #region Screen Eventhandling
        /// <summary>
        /// Handler for ogbect level commands
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Update_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command stays disabled until SelectedDataSet is non-null, and marking the event
            // handled stops the query routing further.
            e.CanExecute = SelectedDataSet != null;
            e.Handled = true;
        }

        private void Update_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DialogResult = true;
            Close();
            e.Handled = true;
        }
        #endregion Screen Eventhandling
    }
}
