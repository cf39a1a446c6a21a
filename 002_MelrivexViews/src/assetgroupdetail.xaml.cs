using Melrivex.Common;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using MahApps.Metro.Controls;

namespace Melrivex.Views
{
    /// <summary>
    /// Interaction logic for AssetGroupDetail.xaml
    /// </summary>
    public partial class AssetGroupDetail
    {
        /// <summary>
        /// The asset group we are editing, passed in from parent view
        /// </summary>
        private AssetGroup AssetGroup { get; set; }

        #region Window/UI Handling 
        public AssetGroupDetail(AssetGroup assetGroup)
        {
            InitializeComponent();
            // Edits go straight into the passed object; BeginEdit lets Cancel or a failed save
            // roll them back.
            AssetGroup = assetGroup;
            // Bind to models
            DataContext = AssetGroup;
            // Set up a transaction for edits
            AssetGroup.BeginEdit();
            // Set focus on first element
            Loaded += MainWindow_Loaded;

        }

        #endregion Window/UI Handling

        #region Screen Eventhandling

        /// <summary>
        /// Focus on firts control as set on screen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Moves focus from the window to its first tab stop. Unhooking keeps this to the first
            // load.
            TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
            MoveFocus(request);
            Loaded -= MainWindow_Loaded;
        }

        private void Update_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            AssetGroupRepository repo = new AssetGroupRepository();
            bool success = repo.Save(AssetGroup);
            if (success)
            {
                // Commits before closing, so the caller gets a true result along with the kept
                // edits.
                AssetGroup.EndEdit();
                DialogResult = true;
                Close();
            }
            else
            {
                // save failed: discard the edits and close
                AssetGroup.CancelEdit();
                // DialogResult is never set here, so ShowDialog returns false to the caller.
                Close();
            }
        }
        private void Update_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // CommandManager re-polls this, so the Save button stays disabled while the group is
            // invalid.
            e.CanExecute = AssetGroup != null && AssetGroup.IsValid();
            e.Handled = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            AssetGroup.CancelEdit();
            Close();
        }
        #endregion Screen Eventhandling

        private void AssetGroupScreen_Closing(object sender, CancelEventArgs e)
        {
            // This also runs when the window frame's close button is used, so those edits are
            // rolled back too.
            AssetGroup.CancelEdit();
        }
    }
}
