/*
 * User control that creates a ClientDataViewModel and binds it as its DataContext.
 */
using System.Windows.Controls;
using Melrivex.Common;

namespace Melrivex.Views
{
    public partial class ClientDataView : UserControl
    {
        private ClientDataViewModel viewModel;
        public ClientDataView()
        {
            InitializeComponent();
            viewModel = new ClientDataViewModel();
            this.DataContext = viewModel;
        }
    }
}
