/*
 * Hosts a depreciation report by building a WrapperViewModel from the report and the application's
 * main window and using it as the control's DataContext for its bindings.
 */
#region Using Directives

using System.Windows.Controls;

using Melrivex.Common;

#endregion Using Directives

namespace Melrivex.Views.DepreciationReports
{
    public partial class Wrapper : UserControl
    {
        private WrapperViewModel ViewModel { get; set; }

        public Wrapper(DepreciationReport report)
        {
            InitializeComponent();

            ViewModel = new WrapperViewModel(report, AppState.MainWindow);
            DataContext = ViewModel;
        }
    }
}
