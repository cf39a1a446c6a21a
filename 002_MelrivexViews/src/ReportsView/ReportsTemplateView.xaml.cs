using Melrivex.Common;
using System.Windows;
using System.Windows.Controls;

namespace Melrivex.Views.ReportsView
{
    /// <summary>
    /// Interaction logic for ReportsTemplateView.xaml
    /// </summary>
    public partial class ReportsTemplateView : UserControl
    {
        private ReportsTemplateViewModel viewModel;

        public ReportsTemplateView()
        {
            InitializeComponent();
            // Creating the view model reads all templates and builds the report view for the
            // default template.
            viewModel = new ReportsTemplateViewModel();
            DataContext = viewModel;
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The chosen template drives the view model; a null selection falls back to the default.
            viewModel.ReportTemplate = (sender as ComboBox)?.SelectedItem as ReportTemplate;
        }


    }
}
