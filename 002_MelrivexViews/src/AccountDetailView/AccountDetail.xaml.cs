/*
 * Shows one account's detail window. It builds the view model from the given dataset and account
 * and binds it as the data context. When the window loads, it moves keyboard focus forward once.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Melrivex.Common;
using MahApps.Metro.Controls;

namespace Melrivex.Views.AccountDetailView
{
    /// <summary>
    /// Interaction logic for AccountDetail.xaml
    /// </summary>
    public partial class AccountDetail : MetroWindow
    {
        private AccountDetailViewModel viewModel;

        public AccountDetail(DataSet dataset, Accounts account)
        {
            InitializeComponent();
            // The view model throws for a null dataset or account, so construction stops before
            // the data context is set.
            viewModel = new AccountDetailViewModel(dataset, account, this);
            DataContext = viewModel;
            Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
            MoveFocus(tRequest);
            // Unsubscribing limits the focus move to the first Loaded event, since WPF can raise
            // Loaded again when the window is reloaded.
            Loaded -= MainWindow_Loaded;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
